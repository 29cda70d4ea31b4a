/*
 * Starts the whole pipeline in process through TestApp and checks each step by its effect on
 * responses. The steps covered are app-info and security headers, claim and property binding,
 * problem details for failures, option validation and framework options, CORS, zstd compression,
 * the health report, robots.txt, the authentication gate, request localization and gateway rate
 * limiting. Tests that must set the user or the remote address build the HttpContext through
 * TestServer.SendAsync, which an HttpClient request cannot do.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using Asp.Versioning;
using Jalnovik.AspNetCore.Middlewares;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ZstdSharp;

namespace Jalnovik.AspNetCore.Tests;

public class PipelineTests
{
    /// <summary>
    /// An address from a documentation range and not loopback, so UseSecureApiEndpoint's
    /// local-machine exception is not expected to let an anonymous request from it through.
    /// </summary>
    private static readonly IPAddress RemoteAddress = IPAddress.Parse("203.0.113.7");

    [Fact]
    public async Task ResponsesCarrySecurityHeadersAppInfoAndSlugifiedControllerRoutes()
    {
        // The header value joins AppName and Version with a colon, so Test and 1.2.3 give
        // Test:1.2.3.
        HttpClient client = await TestApp.ClientAsync(options => (options.AppName, options.Version) = ("Test", "1.2.3"));

        HttpResponseMessage response = await client.GetAsync("/api/weather-forecast");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("Test:1.2.3", response.Headers.GetValues("x-applications-info").Single());
        Assert.Equal("nosniff", response.Headers.GetValues("X-Content-Type-Options").Single());
        Assert.True(response.Headers.Contains("X-Frame-Options"));
        Assert.True(response.Headers.Contains("Referrer-Policy"));
    }

    [Fact]
    public async Task AppInfoHeadersWhenAddsItsHeaderOnlyWherePredicateHolds()
    {
        // The extra app-info step applies only where its predicate holds; there its entry comes
        // before the outer one, joined by " > ", giving Inner:2 > Test:1, while /api/wrapped
        // carries only Test:1.
        WebApplication app = await TestApp.StartAsync(
            options => (options.AppName, options.Version) = ("Test", "1"),
            middlewareConfigure: web => web.UseJalnovikAppInfoHeadersWhen(
                context => context.Request.Path.StartsWithSegments("/api/weather-forecast"),
                new ApplicationEnvironment { AppName = "Inner", Version = "2" }));
        HttpClient client = app.GetTestClient();

        Assert.Equal("Inner:2 > Test:1", (await client.GetAsync("/api/weather-forecast")).Headers.GetValues("x-applications-info").Single());
        Assert.Equal("Test:1", (await client.GetAsync("/api/wrapped")).Headers.GetValues("x-applications-info").Single());
    }

    [Fact]
    public async Task ClaimsBindFromTheUserAndPropertiesFromTheActionDescriptor()
    {
        WebApplication app = await TestApp.StartAsync();
        // SendAsync sets the user directly, with a sub claim of user-42 that the claim action is
        // expected to write back as its body.
        HttpContext context = await app.GetTestServer().SendAsync(c =>
        {
            c.Request.Path = "/api/weather-forecast/claim";
            c.User = new ClaimsPrincipal(new ClaimsIdentity([new Claim("sub", "user-42")], "Test"));
        });
        Assert.Equal("user-42", await new StreamReader(context.Response.Body).ReadToEndAsync());

        // The property action is expected to answer acme|none from values on its action
        // descriptor.
        Assert.Equal("acme|none", await app.GetTestClient().GetStringAsync("/api/weather-forecast/property"));
    }

    [Fact]
    public async Task FailedDependencyAnswers424()
    {
        HttpClient client = await TestApp.ClientAsync();

        // An action failing on a dependency is expected to answer 424 FailedDependency.
        Assert.Equal(HttpStatusCode.FailedDependency, (await client.GetAsync("/api/weather-forecast/dependency")).StatusCode);
    }

    /// <summary>
    /// The same KeyNotFoundException maps to 404 in Staging and to 500 in Production, and is logged
    /// in both cases.
    /// </summary>
    [Theory]
    [InlineData("Staging", HttpStatusCode.NotFound)]
    [InlineData("Production", HttpStatusCode.InternalServerError)]
    public async Task UnhandledExceptionsAnswerProblemDetails(string environment, HttpStatusCode expected)
    {
        WebApplication app = await TestApp.StartAsync(environment: environment);
        ListLogger<GlobalExceptionHandler> log = new();
        // The provider is added before the request is sent, so that the GlobalExceptionHandler
        // entry for that request can be found in its list.
        app.Services.GetRequiredService<ILoggerFactory>().AddProvider(log);

        HttpResponseMessage response = await app.GetTestClient().GetAsync("/api/weather-forecast/throw");

        Assert.Equal(expected, response.StatusCode);
        Assert.IsType<KeyNotFoundException>(log.Entries.Single(entry => entry.Message.StartsWith("Unhandled exception during request")).Exception);
        Assert.Equal("application/problem+json", response.Content.Headers.ContentType?.MediaType);
        // The status field of the problem body must match the HTTP status code.
        Assert.Equal((int)expected, (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("status").GetInt32());
    }

    [Fact]
    public async Task InvalidOptionsStopTheStartWithTheirMessage()
    {
        // Validation runs at start, so a prefix containing a space stops StartAsync with an
        // OptionsValidationException that carries the validator's message.
        OptionsValidationException exception = await Assert.ThrowsAsync<OptionsValidationException>(
            () => TestApp.StartAsync(options => options.ODataRoutePrefix = "o data"));

        Assert.Contains("ODataRoutePrefix cannot contain spaces.", exception.Message);
    }

    [Fact]
    public async Task FrameworkOptionsRunWithTheValuesOfAspNetCoreOptions()
    {
        // The first app sets KeyLengthLimit to 8 and is discarded, and the second is expected to
        // have 256, so option values from one start do not carry over to the next.
        await TestApp.StartAsync(options => options.FormOptions.KeyLengthLimit = 8);
        IServiceProvider services = (await TestApp.StartAsync(options => options.MultipartBodyLengthLimit = 1024)).Services;

        RouteOptions route = services.GetRequiredService<IOptions<RouteOptions>>().Value;
        Assert.True(route.LowercaseUrls);
        Assert.Contains("apiVersion", route.ConstraintMap.Keys);
        FormOptions form = services.GetRequiredService<IOptions<FormOptions>>().Value;
        Assert.Equal((1024, 256), (form.MultipartBodyLengthLimit, form.KeyLengthLimit));
        ApiBehaviorOptions behavior = services.GetRequiredService<IOptions<ApiBehaviorOptions>>().Value;
        Assert.True(behavior.SuppressInferBindingSourcesForParameters);
        Assert.NotNull(behavior.InvalidModelStateResponseFactory);
        Assert.True(services.GetRequiredService<IOptions<ApiVersioningOptions>>().Value.ReportApiVersions);
    }

    [Fact]
    public async Task CorsPreflightIsAnsweredForThePolicy()
    {
        // The preflight names an allowed origin and method; the policy answers 204 NoContent and
        // echoes the origin in Access-Control-Allow-Origin.
        HttpClient client = await TestApp.ClientAsync(options => options.CorsOptions = new CorsOptions
        {
            PolicyName = "Client",
            AllowedOrigins = ["https://client.example"],
            AllowedMethods = ["GET"],
            AllowAnyHeader = true
        });
        HttpRequestMessage preflight = new(HttpMethod.Options, "/api/weather-forecast");
        preflight.Headers.Add("Origin", "https://client.example");
        preflight.Headers.Add("Access-Control-Request-Method", "GET");

        HttpResponseMessage response = await client.SendAsync(preflight);

        Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
        Assert.Equal("https://client.example", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
    }

    [Fact]
    public async Task ZstdEncodedResponseDecodesToTheOriginal()
    {
        HttpClient client = await TestApp.ClientAsync();
        // The uncompressed body is fetched first as the reference; the second request asks only
        // for zstd and is decompressed with ZstdSharp before the comparison.
        string original = await client.GetStringAsync("/api/weather-forecast");
        HttpRequestMessage request = new(HttpMethod.Get, "/api/weather-forecast");
        request.Headers.Add("Accept-Encoding", "zstd");

        HttpResponseMessage response = await client.SendAsync(request);

        Assert.Equal("zstd", response.Content.Headers.ContentEncoding.Single());
        byte[] decoded = new Decompressor().Unwrap(await response.Content.ReadAsByteArrayAsync()).ToArray();
        Assert.Equal(original, System.Text.Encoding.UTF8.GetString(decoded));
    }

    [Fact]
    public async Task HealthAnswersTheJsonReport()
    {
        HttpClient client = await TestApp.ClientAsync();

        HttpResponseMessage response = await client.GetAsync("/health");

        // The health endpoint answers its detailed report as application/json, with an overall
        // status and an entries object.
        Assert.Equal("application/json", response.Content.Headers.ContentType?.MediaType);
        JsonElement report = await response.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal("Healthy", report.GetProperty("status").GetString());
        Assert.Equal(JsonValueKind.Object, report.GetProperty("entries").ValueKind);
    }

    [Fact]
    public async Task RobotsTxtDiffersBetweenWebApiAndWebAppWithApi()
    {
        // RobotsTxtOptionsBuilder ends each line with \n and joins sections with \n. The single
        // Web API section is therefore one block, while the Web app sections are parted by a blank
        // line, seen as \n\n before AI Training Bots.
        string webApi = await (await TestApp.ClientAsync()).GetStringAsync("/robots.txt");
        string webApp = await (await TestApp.ClientAsync(options => options.ApplicationType = AspNetCoreApplicationType.WebAppWithApi)).GetStringAsync("/robots.txt");

        Assert.Equal("# Disallow All Crawlers\nUser-agent: *\nDisallow: /\n", webApi);
        Assert.StartsWith("# Search Engine Bots\nUser-agent: *\nDisallow: /cart\n", webApp);
        Assert.Contains("\n\n# AI Training Bots\nUser-agent: Amazonbot\n", webApp);
    }

    [Fact]
    public async Task RemoteRequestsWithoutAUserAreRefusedOnApiPathsOnly()
    {
        TestServer server = (await TestApp.StartAsync()).GetTestServer();

        // Each request gets only a path and a remote address, so no user is ever authenticated.
        Task<HttpContext> Send(string path, IPAddress? remote) => server.SendAsync(c =>
        {
            c.Request.Path = path;
            c.Connection.RemoteIpAddress = remote;
        });

        // From a remote address, /api/weather-forecast is refused with a 401 problem response,
        // /health passes without a user, and the same API path passes from loopback as the local
        // machine.
        HttpContext refused = await Send("/api/weather-forecast", RemoteAddress);
        Assert.Equal(StatusCodes.Status401Unauthorized, refused.Response.StatusCode);
        Assert.StartsWith("application/problem+json", refused.Response.ContentType);
        Assert.Equal(StatusCodes.Status200OK, (await Send("/health", RemoteAddress)).Response.StatusCode);
        Assert.Equal(StatusCodes.Status200OK, (await Send("/api/weather-forecast", IPAddress.Loopback)).Response.StatusCode);
    }

    [Fact]
    public async Task AcceptLanguagePicksASupportedCulture()
    {
        HttpClient client = await TestApp.ClientAsync(options => options.RequestLocalizationOptions = new RequestLocalizationOptions
        {
            DefaultRequestCulture = new("en"),
            SupportedCultures = [new CultureInfo("en"), new CultureInfo("de")],
            SupportedUICultures = [new CultureInfo("en"), new CultureInfo("de")],
            ApplyCurrentCultureToResponseHeaders = true
        });
        HttpRequestMessage request = new(HttpMethod.Get, "/api/weather-forecast");
        // French is asked for first but is not supported, so German, the next choice, is taken;
        // ApplyCurrentCultureToResponseHeaders puts it in Content-Language.
        request.Headers.Add("Accept-Language", "fr;q=0.9, de;q=0.8");

        HttpResponseMessage response = await client.SendAsync(request);

        Assert.Equal("de", response.Content.Headers.ContentLanguage.Single());
    }

    [Fact]
    public async Task GatewayRateLimitsPastTheLimitButNeverHealthOrExcludedSegments()
    {
        // Gateway mode with two extra endpoints: /api/ping counts against the limit, while
        // /APM/ping sits under a segment that is expected to be excluded.
        WebApplication app = await TestApp.StartAsync(gateway: true, endpointConfigure: web =>
        {
            web.MapGet("/api/ping", () => "pong");
            web.MapGet("/APM/ping", () => "pong");
        });
        HttpClient client = app.GetTestClient();

        // The first 100 requests pass and the 101st is expected to get 429, after which /health,
        // /APM/ping and robots.txt must still answer.
        for (int i = 0; i < 100; i++)
        {
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/ping")).StatusCode);
        }

        Assert.Equal(HttpStatusCode.TooManyRequests, (await client.GetAsync("/api/ping")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/health")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/APM/ping")).StatusCode);
        Assert.StartsWith("# Disallow All Crawlers", await client.GetStringAsync("/robots.txt"));
    }
}
