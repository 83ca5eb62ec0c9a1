/*
 * Tests GeneralOrderService, which gets its IServiceContext from a service provider instead of
 * taking it directly. Create registers the ClaimsServiceContext unless asked not to, so one test
 * can check the defaults the service reports with no context. Write methods here take the user id
 * as an argument, and the repository call log shows which id reached each call.
 */
using Microsoft.Extensions.DependencyInjection;
using VelraTro.Model;
using Xunit;

namespace VelraTro.Services.Tests;

public class GeneralServiceTests
{
    private static (GeneralOrderService Service, OrderRepository Repository, ClaimsServiceContext Context) Create(bool registerContext = true)
    {
        var repository = new OrderRepository();
        repository.Items.Add(new Order { Id = 1, Name = "First", Amount = 10m });
        repository.Items.Add(new Order { Id = 2, Name = "Second", Amount = 20m });
        var context = new ClaimsServiceContext();
        var services = new ServiceCollection();
        if (registerContext)
        {
            services.AddSingleton<IServiceContext>(context);
        }
        return (new GeneralOrderService(services.BuildServiceProvider(), repository), repository, context);
    }

    [Fact]
    public async Task Reads_go_through_the_repository_and_convert_to_responses()
    {
        var (service, repository, _) = Create();

        Assert.Equal("First", service.Get<OrderResponse>(1).Name);
        // An ascending sort by Id is expected to reach the repository as "Id Asc".
        Assert.Equal(new[] { 1L, 2L }, service.GetList<OrderResponse>(10, new Dictionary<string, OrderType> { ["Id"] = OrderType.Asc }).Select(o => o.Id));
        Assert.Equal(("GetList", (object)"Id Asc"), repository.Calls.Last());

        // Page 2 of size 1 over the two stored orders, as the tuple below expects, holds only the
        // second order.
        var page = await service.GetPagedAsync<OrderResponse>(1, 2, new { }, "Id");
        Assert.Equal((2, 1, 2L), (page.PageIndex, page.PageSize, page.TotalCount));
        Assert.Equal("Second", page.Items.Single().Name);

        Assert.Equal(2, await service.CountAsync(new { }));
        // Only ids 1 and 2 are stored, so id 3 does not exist.
        Assert.False(await service.ExistsAsync(3L));
        Assert.Equal("Second", (await service.GetAsync<OrderResponse>(2L)).Name);
    }

    [Fact]
    public async Task Writes_hand_the_callers_user_id_to_the_repository()
    {
        var (service, repository, _) = Create();

        service.Add(new Order { Id = 3, Name = "Third" }, 11L);
        Assert.True(await service.UpdateAsync(new OrderRequest { Id = 1, Name = "Renamed" }, 12L));
        Assert.True(await service.LogicDeleteAsync(2L, 13L));
        Assert.True(service.Delete(3L));

        Assert.Equal(("Renamed", 10m), (repository.Items[0].Name, repository.Items[0].Amount));
        // The ids 11, 12 and 13 are the ones passed to Add, UpdateAsync and LogicDeleteAsync, in
        // that order; Delete takes no user id.
        Assert.Equal(new object[] { 11L, 12L, 13L }, repository.Calls.Where(c => c.Method is "Add" or "Update" or "LogicDelete").Select(c => c.Argument));
    }

    [Fact]
    public void Without_a_registered_context_the_current_user_has_defaults()
    {
        var (service, _, _) = Create(registerContext: false);

        Assert.False(service.IsAuthenticated);
        Assert.Equal(Guid.Empty, service.RequestBatchNo);
        Assert.Equal(0L, service.GetUserId<long>());
        Assert.Equal(string.Empty, service.RealName);
        Assert.Equal(string.Empty, service.CurrentAccountType);
        Assert.Equal(0L, service.GetClaimValue<long>(ClaimNames.CorpId));
    }

    [Fact]
    public void ProjectId_falls_back_to_the_claim_and_RealName_to_the_nickname()
    {
        var (general, _, context) = Create();
        // An OrderService over the same context, so both services can be checked for the same
        // fallbacks.
        var baseService = new OrderService(context, new OrderRepository());
        context.Claims[ClaimNames.NickName] = "wei";
        context.Claims[ClaimNames.ProjectId] = "8";

        Assert.Equal(("wei", 8L), (general.RealName, general.ProjectId));
        Assert.Equal(("wei", 8L), (baseService.RealName, baseService.ProjectId));

        // Once set, the ProjectId request parameter takes precedence over the claim, and the
        // RealName claim over the nickname.
        context.Parameters["ProjectId"] = "9";
        context.Claims[ClaimNames.RealName] = "Wang Wei";
        Assert.Equal(("Wang Wei", 9L), (general.RealName, general.ProjectId));
        Assert.Equal(("Wang Wei", 9L), (baseService.RealName, baseService.ProjectId));
    }
}
