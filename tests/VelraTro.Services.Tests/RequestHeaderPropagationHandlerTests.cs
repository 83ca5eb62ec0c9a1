/*
 * Tests RequestHeaderPropagationHandler by placing it in front of a recording inner handler inside
 * an HttpClient and sending one GET to a fixed target. The shared SendAsync helper builds a
 * service provider that holds an IHttpContextAccessor for the given incoming request, or for none,
 * plus a logger that keeps every formatted message. Each test can then inspect both the outgoing
 * request and the log. The facts cover headers copied with rewrites and masking, headers that are
 * dropped, and the identifying headers added when there is no incoming request.
 */
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Xunit;

namespace VelraTro.Services.Tests;

public class RequestHeaderPropagationHandlerTests
{
    /// <summary>
    /// Ends the handler chain: it keeps the last request it receives and answers 200, so GetAsync
    /// completes without any network call.
    /// </summary>
    private sealed class RecordingHandler : HttpMessageHandler
    {
        public HttpRequestMessage Request { get; private set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Request = request;
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK));
        }
    }

    /// <summary>
    /// Stores each formatted message; IsEnabled is true for every level, so nothing the handler
    /// logs is filtered out.
    /// </summary>
    private sealed class ListLogger : ILogger<RequestHeaderPropagationHandler>
    {
        public List<string> Messages { get; } = new();
        public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;
        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            => Messages.Add(formatter(state, exception));
    }

    /// <summary>
    /// The incoming context may be null, and the accessor then reports no current request. The
    /// returned request is the one that reached the inner handler, after the propagation handler
    /// changed it.
    /// </summary>
    private static async Task<(HttpRequestMessage Request, ListLogger Logger)> SendAsync(HttpContext incoming)
    {
        var logger = new ListLogger();
        var provider = new ServiceCollection()
            .AddSingleton<IHttpContextAccessor>(new HttpContextAccessor { HttpContext = incoming })
            .AddSingleton<ILogger<RequestHeaderPropagationHandler>>(logger)
            .BuildServiceProvider();
        var recorder = new RecordingHandler();
        using var client = new HttpClient(new RequestHeaderPropagationHandler(provider) { InnerHandler = recorder });

        await client.GetAsync("http://target.example/orders?id=1");

        return (recorder.Request, logger);
    }

    [Fact]
    public async Task Incoming_headers_are_passed_on_with_the_targets_host_and_masked_in_the_log()
    {
        var incoming = new DefaultHttpContext();
        incoming.Request.Scheme = "http";
        incoming.Request.Host = new HostString("incoming.example");
        incoming.Request.Path = "/api/orders";
        incoming.Request.Headers["Authorization"] = "Bearer secret-token";
        incoming.Request.Headers["X-Trace"] = "t1";
        incoming.Request.Headers["Origin-Request-Url"] = "http://elsewhere.example/";
        incoming.Request.Headers["Referer"] = "http://elsewhere.example/";

        var (request, logger) = await SendAsync(incoming);

        // Host comes from the outgoing URL, not from the incoming request. Origin-Request-Url is
        // likewise replaced by the outgoing URL, while Referer is rebuilt from the incoming
        // scheme, host and path.
        Assert.Equal("target.example", request.Headers.Host);
        Assert.Equal("Bearer secret-token", request.Headers.GetValues("Authorization").Single());
        Assert.Equal("t1", request.Headers.GetValues("X-Trace").Single());
        Assert.Equal("http://target.example/orders?id=1", request.Headers.GetValues("Origin-Request-Url").Single());
        Assert.Equal("http://incoming.example/api/orders", request.Headers.GetValues("Referer").Single());
        // Exactly one log message is expected, and it shows the Authorization value as asterisks
        // instead of the token.
        var log = Assert.Single(logger.Messages);
        Assert.Contains("Authorization=******", log);
        Assert.DoesNotContain("secret-token", log);
    }

    [Fact]
    public async Task Compression_and_hop_by_hop_headers_are_not_passed_on()
    {
        var incoming = new DefaultHttpContext();
        incoming.Request.Scheme = "http";
        incoming.Request.Host = new HostString("incoming.example");
        incoming.Request.Headers["Accept-Encoding"] = "gzip, br";
        incoming.Request.Headers["Connection"] = "Upgrade";
        incoming.Request.Headers["Upgrade"] = "websocket";
        incoming.Request.Headers["Expect"] = "100-continue";
        incoming.Request.Headers["Transfer-Encoding"] = "chunked";

        var (request, _) = await SendAsync(incoming);

        // None of the compression or connection-level headers set above may reach the outgoing
        // request.
        Assert.Empty(request.Headers.AcceptEncoding);
        Assert.Empty(request.Headers.Connection);
        Assert.Empty(request.Headers.Upgrade);
        Assert.Empty(request.Headers.Expect);
        Assert.Empty(request.Headers.TransferEncoding);
    }

    [Fact]
    public async Task Without_an_incoming_request_the_client_identifies_itself()
    {
        // A null context stands for a call made outside any incoming request. The handler then
        // adds its own User-Agent, AppType, ClientType and Version headers, and Version must equal
        // the running runtime's version.
        var (request, _) = await SendAsync(null);

        Assert.NotEmpty(request.Headers.UserAgent);
        Assert.NotEmpty(request.Headers.GetValues("AppType").Single());
        Assert.Equal("Service", request.Headers.GetValues("ClientType").Single());
        Assert.Equal(Environment.Version.ToString(), request.Headers.GetValues("Version").Single());
    }
}
