/*
 * Checks how BaseSubscriberService picks its gateway address: a default for each hosting
 * environment unless a GatewayUri setting is present. GatewaySubscriber only exposes the
 * GatewayUri member to the test, and GatewayIn builds a provider holding nothing but an
 * IWebHostEnvironment with the chosen name.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Xunit;

namespace VelraTro.Services.Tests;

public class GatewaySubscriber : BaseSubscriberService
{
    public GatewaySubscriber(IServiceProvider provider) : base(provider)
    {
    }

    public Uri Gateway => GatewayUri;
}

public class BaseSubscriberServiceTests
{
    private sealed class WebHostEnvironment : IWebHostEnvironment
    {
        public string EnvironmentName { get; set; }
        public string ApplicationName { get; set; }
        public string WebRootPath { get; set; }
        public IFileProvider WebRootFileProvider { get; set; }
        public string ContentRootPath { get; set; }
        public IFileProvider ContentRootFileProvider { get; set; }
    }

    /// <summary>
    /// Builds a new provider per call, so each environment name is read afresh.
    /// </summary>
    private static Uri GatewayIn(string environmentName)
        => new GatewaySubscriber(new ServiceCollection()
            .AddSingleton<IWebHostEnvironment>(new WebHostEnvironment { EnvironmentName = environmentName })
            .BuildServiceProvider()).Gateway;

    [Fact]
    public void GatewayUri_is_the_setting_else_the_default_of_the_environment()
    {
        Assert.Equal(new Uri("https://dev-api.gateway.example"), GatewayIn("Development"));
        Assert.Equal(new Uri("https://api.gateway.example"), GatewayIn("Production"));

        // The environment variable is process-wide, so the finally block clears it again for tests
        // that run afterwards.
        Environment.SetEnvironmentVariable("GatewayUri", "http://127.0.0.1:5080/");
        try
        {
            Assert.Equal(new Uri("http://127.0.0.1:5080/"), GatewayIn("Development"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("GatewayUri", null);
        }
    }
}
