/*
 * Builds a WebApplication on an in-memory TestServer with logging providers cleared, then
 * registers the library's services with the optional options callback. It adds this assembly's
 * controllers together with the claim and property value providers, and gives each app its own
 * in-memory EF Core database. StartAsync chooses either the gateway pipeline or the regular
 * pipeline, then starts the host. ClientAsync is the shortcut the HTTP tests use to get a client
 * for a new app.
 */
using Jalnovik.AspNetCore.ModelBinding;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Jalnovik.AspNetCore.Tests;

/// <summary>Starts the library as a web app does: AddAspNetCoreServices, then a pipeline, on a TestServer.</summary>
internal static class TestApp
{
    public static async Task<WebApplication> StartAsync(
        Action<AspNetCoreOptions>? configureOptions = null,
        string environment = "Production",
        bool gateway = false,
        Action<WebApplication>? middlewareConfigure = null,
        Action<WebApplication>? endpointConfigure = null)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { EnvironmentName = environment });
        builder.WebHost.UseTestServer();
        builder.Logging.ClearProviders();
        builder.AddAspNetCoreServices(configureOptions);
        // Without this application part, the test controllers in this assembly would not be
        // discovered.
        builder.Services.AddControllers().AddApplicationPart(typeof(TestApp).Assembly);
        builder.Services.Configure<MvcOptions>(mvc =>
        {
            mvc.AddClaimsValueProvider();
            mvc.AddPropertyValueProvider();
        });
        // The name is generated once per app, so every context in the app shares one store and
        // separate apps never share data.
        string database = Guid.NewGuid().ToString();
        builder.Services.AddDbContext<TestDbContext>(db => db.UseInMemoryDatabase(database));
        // SettingsController receives this instance through its constructor.
        builder.Services.AddSingleton(new Settings { Id = Guid.NewGuid(), Theme = "light" });

        WebApplication app = builder.Build();
        if (gateway)
        {
            // In gateway mode, endpoints are configured before the gateway pipeline is added, and
            // middlewareConfigure is not used.
            endpointConfigure?.Invoke(app);
            app.UseAspNetCoreAppGatewayPipeline(configureOptions);
        }
        else
        {
            app.UseAspNetCorePipeline(configureOptions, middlewareConfigure, endpointConfigure);
        }
        await app.StartAsync();
        return app;
    }

    public static async Task<HttpClient> ClientAsync(Action<AspNetCoreOptions>? configureOptions = null, string environment = "Production")
        => (await StartAsync(configureOptions, environment)).GetTestClient();
}
