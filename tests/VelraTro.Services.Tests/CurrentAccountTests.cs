/*
 * Runs the account lookups of OrderService against the LaborAccount program, started as a separate
 * process whose answers come from its accounts.json. LaborAccountStub is a class fixture, so the
 * process starts once before the first test of CurrentAccountTests and is killed after the last.
 * Each test builds its own TestCache and service container, with an INTERNAL named HttpClient and
 * optionally an incoming HttpContext, so cached accounts do not carry over between tests.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching;
using Microsoft.Extensions.DependencyInjection;
using VelraTro.Model;
using Xunit;

namespace VelraTro.Services.Tests;

/// <summary>
/// Starts stubs/LaborAccount on a free loopback port for the tests of this class.
/// </summary>
public sealed class LaborAccountStub : IAsyncLifetime
{
    private Process _process;

    public Uri BaseAddress { get; private set; }

    public async Task InitializeAsync()
    {
        // Binding port 0 lets the system choose a free loopback port, which is read and released
        // so the child process can listen on it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        BaseAddress = new Uri($"http://127.0.0.1:{port}");

        var root = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the test output folder to the first directory that contains
        // stubs/LaborAccount.
        while (!Directory.Exists(Path.Combine(root.FullName, "stubs", "LaborAccount")))
        {
            root = root.Parent;
        }
        var start = new ProcessStartInfo("dotnet", $"run --project \"{Path.Combine(root.FullName, "stubs", "LaborAccount")}\" -- --urls {BaseAddress} --Logging:LogLevel:Default=Warning")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        _process = Process.Start(start);
        // Redirected output must be read, or the child can block once its pipe buffer fills; these
        // empty handlers drain it.
        _process.OutputDataReceived += (_, _) => { };
        _process.ErrorDataReceived += (_, _) => { };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();

        using var client = new HttpClient { BaseAddress = BaseAddress };
        // Polls every half second, and any HTTP response, even a not-found for "/", means the
        // server is listening. Connection failures are swallowed only before the three-minute
        // deadline and while the process runs; after that the exception ends the fixture setup.
        for (var stopAt = DateTime.UtcNow.AddMinutes(3); ; await Task.Delay(500))
        {
            try
            {
                await client.GetAsync("/");
                return;
            }
            catch (HttpRequestException) when (DateTime.UtcNow < stopAt && !_process.HasExited)
            {
            }
        }
    }

    public Task DisposeAsync()
    {
        // dotnet run starts the app as a child process, so the whole tree is killed.
        _process?.Kill(entireProcessTree: true);
        return Task.CompletedTask;
    }
}

public class CurrentAccountTests : IClassFixture<LaborAccountStub>
{
    /// <summary>
    /// Key for owner 3, project 9 and personnel 1001, the claims set in Create.
    /// </summary>
    private const string CacheKey = "CURRENT_ACCOUNT_INFO_3:9:1001";
    private readonly LaborAccountStub _stub;

    public CurrentAccountTests(LaborAccountStub stub)
    {
        _stub = stub;
    }

    /// <summary>
    /// A member of owner 3 and project 9, with the INTERNAL client at the given address.
    /// </summary>
    private static (OrderService Service, TestCache Cache) Create(Uri internalAddress, long personnelId = 1001, HttpContext incoming = null)
    {
        var cache = new TestCache();
        var services = new ServiceCollection().AddSingleton<ICache>(cache);
        services.AddHttpClient("INTERNAL", client => client.BaseAddress = internalAddress);
        if (incoming != null)
        {
            services.AddSingleton<IHttpContextAccessor>(new HttpContextAccessor { HttpContext = incoming });
        }
        var context = new ClaimsServiceContext(services.BuildServiceProvider());
        context.Claims[ClaimTypes.NameIdentifier] = personnelId.ToString();
        context.Claims[ClaimNames.OwnerId] = "3";
        context.Claims[ClaimNames.ProjectId] = "9";
        return (new OrderService(context, new OrderRepository()), cache);
    }

    [Fact]
    public async Task Current_account_is_fetched_once_then_answered_from_the_cache()
    {
        var (service, cache) = Create(_stub.BaseAddress);

        Assert.Equal("Li Lei", (await service.GetCurrentAccountAsync()).AccountName);
        Assert.Equal("Li Lei", ((CurrentAccount)cache.Entries[CacheKey]).AccountName);

        // Overwriting the cached entry shows that the second read is answered from the cache and
        // not from the LaborAccount program.
        cache.Entries[CacheKey] = new CurrentAccount { AccountName = "Cached" };
        Assert.Equal("Cached", (await service.GetCurrentAccountAsync()).AccountName);
    }

    [Fact]
    public async Task An_unknown_personnel_gets_no_account_and_nothing_is_cached()
    {
        var (service, cache) = Create(_stub.BaseAddress, personnelId: 4040);

        // Personnel 4040 has no match, so the program answers isSuccessful false; the service is
        // expected to return null and cache nothing.
        Assert.Null(await service.GetCurrentAccountAsync());
        Assert.Empty(cache.Entries);
    }

    [Fact]
    public async Task With_an_incoming_request_the_call_goes_to_its_address()
    {
        var incoming = new DefaultHttpContext();
        incoming.Request.Scheme = "http";
        incoming.Request.Host = new HostString(_stub.BaseAddress.Authority);
        incoming.Request.Headers["X-Trace"] = "t1";
        incoming.Request.Headers["Transfer-Encoding"] = "chunked";
        // The INTERNAL client points elsewhere, so the expected answer can only come through the
        // incoming request's scheme and host.
        var (service, _) = Create(new Uri("http://127.0.0.1:9/"), incoming: incoming);

        Assert.Equal("Han Meimei", (await service.GetPersonnelInfoAsync(personnelId: 1002)).AccountName);
    }

    [Fact]
    public async Task Personnel_id_is_found_by_card()
    {
        var (service, _) = Create(_stub.BaseAddress);

        Assert.Equal(1002L, await service.GetPersonnelIdAsync((CardType)1, "110101199202022345"));
    }

    [Fact]
    public async Task A_stored_account_is_answered_until_it_is_removed()
    {
        var (service, _) = Create(_stub.BaseAddress);

        Assert.True(await service.StoreCurrentAccountAsync(() => new CurrentAccount { AccountName = "Stored" }));
        Assert.Equal("Stored", (await service.GetCurrentAccountAsync()).AccountName);

        // After removal, the next read is expected to fetch from the LaborAccount program again.
        Assert.True(await service.RemoveCurrentAccountAsync(0));
        Assert.Equal("Li Lei", (await service.GetCurrentAccountAsync()).AccountName);
    }
}
