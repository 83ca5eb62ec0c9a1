/*
 * Exercises OrderService, a service built on a ClaimsServiceContext and an in-memory
 * OrderRepository. The tests cover reads, writes, argument checks and the current-user values
 * taken from the context. Each test calls Create for a fresh repository holding two orders and a
 * context whose NameIdentifier claim is 7, so no state is shared between tests. The repository
 * logs each call as a method name and an argument, and the tests read that log to see what the
 * service handed on, such as the sort text or the current user id.
 */
using System.Security.Claims;
using VelraTro.Model;
using Xunit;

namespace VelraTro.Services.Tests;

public class BaseServiceTests
{
    /// <summary>
    /// Sort order passed to the list reads; the service is expected to hand it to the repository as
    /// the text "Name Desc".
    /// </summary>
    private static readonly Dictionary<string, OrderType> NameDesc = new() { ["Name"] = OrderType.Desc };

    private static (OrderService Service, OrderRepository Repository, ClaimsServiceContext Context) Create()
    {
        var repository = new OrderRepository();
        repository.Items.Add(new Order { Id = 1, Name = "First", Amount = 10m });
        repository.Items.Add(new Order { Id = 2, Name = "Second", Amount = 20m });
        var context = new ClaimsServiceContext();
        context.Claims[ClaimTypes.NameIdentifier] = "7";
        return (new OrderService(context, repository), repository, context);
    }

    [Fact]
    public async Task Reads_go_through_the_repository_and_convert_to_responses()
    {
        var (service, repository, _) = Create();

        Assert.Equal("Second", service.Get(2).Name);
        Assert.Equal("First", service.Get<OrderResponse>(1).Name);
        // The ids come back in stored order, so the sort itself is checked only through the
        // argument recorded for the last repository call.
        Assert.Equal(new[] { 1L, 2L }, service.GetList<OrderResponse>(10, NameDesc).Select(o => o.Id));
        Assert.Equal(("GetList", (object)"Name Desc"), repository.Calls.Last());

        // With two stored orders the result is expected to be page 2 of size 1, with a total count
        // of 2 and only the second order in it.
        var page = service.GetPaged<OrderResponse>(1, 2, "Amount > 0", "Id");
        Assert.Equal((2, 1, 2L), (page.PageIndex, page.PageSize, page.TotalCount));
        Assert.Equal("Second", page.Items.Single().Name);

        Assert.Equal(2, service.Count(new { }));
        Assert.True(service.Exists(1L));
        Assert.Equal("First", (await service.GetAsync<OrderResponse>(1L)).Name);
        Assert.Equal(new[] { 2L }, (await service.GetListAsync<OrderResponse>(o => o.Amount > 15m)).Select(o => o.Id));
        Assert.Equal(2, (await service.GetAllAsync<OrderResponse>()).Count());
    }

    [Fact]
    public async Task Writes_hand_the_current_user_id_to_the_repository()
    {
        var (service, repository, _) = Create();

        service.Add(new Order { Id = 3, Name = "Third" });
        await service.AddAsync(new OrderRequest { Id = 4, Name = "Fourth" });
        // LogicDelete leaves order 2 in the list while DeleteAsync removes order 3, which gives
        // the ids 1, 2 and 4 checked below.
        Assert.True(service.LogicDelete(2L));
        Assert.True(await service.DeleteAsync(3L));

        Assert.Equal(new[] { 1L, 2L, 4L }, repository.Items.Select(i => i.Id));
        Assert.Equal("Fourth", repository.Items[2].Name);
        // The current user id 7 comes from the NameIdentifier claim set in Create.
        Assert.All(repository.Calls.Where(c => c.Method is "Add" or "LogicDelete"), c => Assert.Equal(7L, c.Argument));
    }

    [Fact]
    public async Task Update_with_a_request_merges_it_onto_the_stored_entity()
    {
        var (service, repository, _) = Create();

        Assert.True(service.Update(new OrderRequest { Id = 1, Name = "Renamed" }));
        Assert.True(await service.UpdateAsync(new OrderRequest { Id = 2, Name = "Changed" }));

        // Each amount is unchanged, showing that the request's name is merged onto the stored
        // order rather than the request replacing it.
        Assert.Equal(("Renamed", 10m), (repository.Items[0].Name, repository.Items[0].Amount));
        Assert.Equal(("Changed", 20m), (repository.Items[1].Name, repository.Items[1].Amount));
        Assert.Equal(2, repository.Calls.Count(c => c.Method == "Update" && Equals(c.Argument, 7L)));
    }

    [Fact]
    public async Task Null_requests_default_ids_and_bad_list_arguments_are_refused()
    {
        var (service, _, _) = Create();

        Assert.Throws<ArgumentNullException>(() => service.Add((Order)null));
        Assert.Throws<ArgumentNullException>(() => service.Add<OrderRequest>(null));
        Assert.Throws<ArgumentNullException>(() => service.Update<OrderRequest>(null));
        await Assert.ThrowsAsync<ArgumentNullException>(() => service.UpdateAsync<OrderRequest>(null));
        // A zero id, a zero count and an empty sort dictionary are each expected to fail with
        // ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => service.GetAsync(0L));
        await Assert.ThrowsAsync<ArgumentException>(() => service.GetListAsync(0, NameDesc));
        await Assert.ThrowsAsync<ArgumentException>(() => service.GetListAsync(5, new Dictionary<string, OrderType>()));
    }

    [Fact]
    public void Current_user_is_read_from_the_context()
    {
        var (service, _, context) = Create();
        context.Claims[ClaimNames.RealName] = " Wang Wei ";
        context.Claims[ClaimNames.AccountType] = " member ";
        context.Claims[ClaimNames.CorpId] = "3";
        context.Claims[ClaimNames.TeamId] = "5";
        context.Claims[ClaimNames.ManageTeamIds] = "[5,6]";
        context.Parameters["ProjectId"] = "9";

        Assert.True(service.IsAuthenticated);
        Assert.Equal(context.RequestBatchNo, service.RequestBatchNo);
        Assert.Equal(7L, service.GetUserId<long>());
        Assert.Equal("Wang Wei", service.RealName);
        // The real name is expected to be trimmed, the account type trimmed and upper-cased, and
        // the project id read from the request parameter.
        Assert.Equal("MEMBER", service.CurrentAccountType);
        Assert.Equal(9L, service.ProjectId);
        Assert.Equal((3L, 5L), (service.Team.CorpId, service.Team.TeamId));
        // The ManageTeamIds claim holds a JSON array that is expected to become the list of
        // managed team ids.
        Assert.Equal(new[] { 5L, 6L }, service.Team.ManageTeamIds);
        Assert.Equal(string.Empty, service.GetClaimValue("missing"));
    }
}
