/*
 * Unit-tests standalone helpers of the library without starting a server, along with two bridges
 * that forward FluentResults and DiagnosticListener events to ILogger. ListLogger captures each
 * log call's level, formatted message, exception and structured state, and it also acts as a
 * provider that returns itself for any category. Two tests change static state: the entry-assembly
 * delegate, which is restored in finally, and the global FluentResults logger.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Net;
using FluentResults;
using Jalnovik.AspNetCore.DevTest;
using Jalnovik.AspNetCore.FluentResults;
using Jalnovik.AspNetCore.OData;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Jalnovik.AspNetCore.Tests;

/// <summary>Records what is logged to it, also as the provider of every category's logger.</summary>
internal sealed class ListLogger<T> : ILogger<T>, ILoggerProvider
{
    /// <summary>
    /// Every category gets this same instance, so all loggers created through the provider write
    /// into one Entries list.
    /// </summary>
    public ILogger CreateLogger(string categoryName) => this;

    public void Dispose() { }

    public List<(LogLevel Level, string Message, Exception? Exception, IReadOnlyList<KeyValuePair<string, object?>>? State)> Entries { get; } = [];

    /// <summary>
    /// Scopes are not recorded.
    /// </summary>
    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    /// <summary>
    /// Every level is enabled, so Debug entries such as the middleware-starting event are captured
    /// too.
    /// </summary>
    public bool IsEnabled(LogLevel logLevel) => true;

    /// <summary>
    /// The formatter runs at log time to capture the final message text. The state is kept only
    /// when it is a key/value list, as structured log calls pass; otherwise it is stored as null.
    /// </summary>
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        => Entries.Add((logLevel, formatter(state, exception), exception, state as IReadOnlyList<KeyValuePair<string, object?>>));
}

public class UtilityTests
{
    /// <summary>
    /// The Flags attribute is what makes GetEnumAsObject report AllowMultipleValues as true.
    /// </summary>
    [Flags]
    private enum Access
    {
        /// <summary>
        /// Display supplies DisplayName, Description and Order. The test expects ShortName to take
        /// the Display name as well, while Write, which has no attribute, gets its member name as
        /// DisplayName.
        /// </summary>
        [Display(Name = "Read access", Description = "May read", Order = 1)]
        Read = 1,
        Write = 2
    }

    [Fact]
    public void ValidatorAcceptsTheDefaultsAndRefusesBadNestedSettings()
    {
        AspNetCoreOptionsValidator validator = new();
        // Default options pass validation with a null options name.
        Assert.True(validator.Validate(null, new AspNetCoreOptions()).Succeeded);

        // Each nested setting breaks a different rule, and the result is expected to contain all
        // four messages rather than stopping at the first one.
        AspNetCoreOptions options = new()
        {
            CorsOptions = new CorsOptions { PolicyName = "p", AllowAnyOrigin = true, AllowAnyMethod = true, AllowAnyHeader = true, AllowCredentials = true },
            ForwardedHeadersOptions = new JalnovikForwardedHeadersOptions { ForwardedHeaders = ["XForwardedFor", "XForwardedBogus"] },
            ODataRoutePrefix = "o data",
            HealthChecksHostOptions = new() { Path = "" }
        };
        ValidateOptionsResult result = validator.Validate(null, options);

        Assert.True(result.Failed);
        Assert.Contains("AllowCredentials cannot be true when AllowAnyOrigin is enabled.", result.FailureMessage);
        Assert.Contains("Invalid value in ForwardedHeaders: 'XForwardedBogus'.", result.FailureMessage);
        Assert.Contains("ODataRoutePrefix cannot contain spaces.", result.FailureMessage);
        Assert.Contains("HealthChecksHostOptions.Path", result.FailureMessage);
    }

    [Fact]
    public void ApplicationEnvironmentDefaultsComeFromTheEntryAssemblyDelegate()
    {
        Func<System.Reflection.Assembly> original = EntryAssemblyTestUtils.GetEntryAssembly;
        // The delegate is static and shared, so it is swapped only inside try and restored in
        // finally.
        EntryAssemblyTestUtils.GetEntryAssembly = () => typeof(UtilityTests).Assembly;
        try
        {
            Assert.Equal("Jalnovik.AspNetCore.Tests", new ApplicationEnvironment().AppName);
        }
        finally
        {
            EntryAssemblyTestUtils.GetEntryAssembly = original;
        }
    }

    [Fact]
    public void ToForwardedHeadersOptionsParsesFlagsProxiesAndNetworks()
    {
        ForwardedHeadersOptions options = new JalnovikForwardedHeadersOptions
        {
            ForwardedHeaders = ["xforwardedfor", "XForwardedProto"],
            KnownProxies = ["10.0.0.1", "not-an-ip"],
            KnownIPNetworks = ["10.1.0.0/16", "10.2.0.0/99"],
            ForwardLimit = 3
        }.ToForwardedHeadersOptions();

        Assert.Equal(ForwardedHeaders.XForwardedFor | ForwardedHeaders.XForwardedProto, options.ForwardedHeaders);
        Assert.Equal(3, options.ForwardLimit);
        Assert.Contains(IPAddress.Parse("10.0.0.1"), options.KnownProxies);
        Assert.Equal([new System.Net.IPNetwork(IPAddress.Parse("10.1.0.0"), 16)], options.KnownIPNetworks);

        // With AllowAllProxies set, both known lists come out empty, which also removes the
        // loopback entries that ForwardedHeadersOptions starts with.
        ForwardedHeadersOptions all = new JalnovikForwardedHeadersOptions { ForwardedHeaders = ["All"], AllowAllProxies = true }.ToForwardedHeadersOptions();
        Assert.Equal(ForwardedHeaders.All, all.ForwardedHeaders);
        Assert.Empty(all.KnownIPNetworks);
        Assert.Empty(all.KnownProxies);
    }

    /// <summary>
    /// Examples: DefaultIndex becomes an empty segment, and in GetAPIKeyEndpoint the acronym API
    /// stays one word and the Endpoint suffix is dropped.
    /// </summary>
    [Theory]
    [InlineData("WeatherForecast", "weather-forecast")]
    [InlineData("DefaultIndex", "")]
    [InlineData("GetAPIKeyEndpoint", "get-api-key")]
    public void SlugifyParameterTransformerSlugsRouteValues(string value, string expected)
        => Assert.Equal(expected, new SlugifyParameterTransformer().TransformOutbound(value));

    [Fact]
    public void ApiUtilsClassifiesAddressesAndPaths()
    {
        Assert.True(ApiUtils.IsLocalMachineIpAddress(null));
        Assert.True(ApiUtils.IsLocalMachineIpAddress("::ffff:127.0.0.1"));
        Assert.False(ApiUtils.IsLocalMachineIpAddress("127.0.0.1, 203.0.113.9"));
        Assert.True(ApiUtils.IsLocalMachineIpAddress("203.0.113.9, 127.0.0.1"));
        Assert.False(ApiUtils.IsLocalMachineIpAddress("203.0.113.9"));
        Assert.False(ApiUtils.IsLocalMachineIpAddress("not-an-ip"));

        // Paths under /healthz are anonymous, but /api/health is not.
        Assert.True(ApiUtils.IsAnonymousEndpoint("/healthz/ready"));
        Assert.False(ApiUtils.IsAnonymousEndpoint("/api/health"));
        Assert.True(ApiUtils.IsOpenApiSpecificationAndDocumentationEndpoint("/swagger/v1/swagger.json"));
        Assert.False(ApiUtils.IsRateLimitingIgnorePath("/api/things"));
    }

    [Fact]
    public void GetEnumAsObjectReadsDisplayAndFlags()
    {
        EnumObject access = ApiUtils.GetEnumAsObject<Access>();

        Assert.Equal("Access", access.Name);
        Assert.True(access.AllowMultipleValues);
        Assert.Equal(new EnumItem { Value = 1, Name = "Read", DisplayName = "Read access", Description = "May read", ShortName = "Read access", Order = 1 }, access.Items.First());
        Assert.Equal(new EnumItem { Value = 2, Name = "Write", DisplayName = "Write" }, access.Items.Last());
        // HttpStatusCode has no Flags attribute, so it allows only a single value.
        Assert.False(ApiUtils.GetEnumAsObject<HttpStatusCode>().AllowMultipleValues);
    }

    [Fact]
    public void CopySkipsODataNotUpdateProperties()
    {
        Widget target = new() { Name = "old", Code = "kept" };

        // Values flow from the new Widget into target; Code is skipped, so target keeps "kept".
        new Widget { Id = Guid.NewGuid(), Name = "new", Code = "ignored" }.Copy(target);

        Assert.Equal("new", target.Name);
        Assert.Equal("kept", target.Code);
    }

    [Fact]
    public void AssemblyLoaderUtilsReadsLoadsAndUnloadsABuiltAssembly()
    {
        // Stubs.dll must be present in the test output directory.
        string path = Path.Combine(AppContext.BaseDirectory, "Stubs.dll");

        Assert.Equal("Stubs", AssemblyLoaderUtils.GetAssemblyName(path).Name);
        System.Reflection.Assembly assembly = AssemblyLoaderUtils.LoadAssembly(path);
        // The loaded copy is a different Assembly object from the Stubs assembly this project
        // already references.
        Assert.NotSame(typeof(RobotsTxt.SectionBuilder).Assembly, assembly);
        Assert.Contains("RobotsTxt.SectionBuilder", AssemblyLoaderUtils.ListTypes(assembly));
        AssemblyLoaderUtils.UnloadAssembly(assembly);
        Assert.Throws<FileNotFoundException>(() => AssemblyLoaderUtils.LoadAssembly(path + ".missing"));
    }

    [Fact]
    public void CustomResultLoggerLogsTheReasonsThroughFluentResults()
    {
        ListLogger<UtilityTests> logger = new();
        // This sets the logger globally in FluentResults, so the following Log call reaches the
        // ListLogger.
        Result.Setup(setup => setup.Logger = new CustomResultLogger(logger));

        // The logged message carries both the context string "ordering" and the full name of the
        // type argument.
        Result.Fail("Out of stock").Log<UtilityTests>("ordering", LogLevel.Warning);

        (LogLevel level, string message, _, _) = Assert.Single(logger.Entries);
        Assert.Equal(LogLevel.Warning, level);
        Assert.Contains("ordering", message);
        Assert.Contains(typeof(UtilityTests).FullName!, message);
    }

    [Fact]
    public void AnalysisDiagnosticAdapterLogsMiddlewareEvents()
    {
        ListLogger<AnalysisDiagnosticAdapter> logger = new();
        using DiagnosticListener listener = new("Microsoft.AspNetCore");
        using IDisposable subscription = listener.SubscribeWithAdapter(new AnalysisDiagnosticAdapter(logger));
        DefaultHttpContext context = new();
        context.Request.Path = "/api/things";
        Guid instance = Guid.NewGuid();

        // The starting event is logged at Debug. The exception event is logged at Error and
        // carries the exception, with its Duration in the structured state.
        listener.Write(AnalysisDiagnosticAdapter.AspNetCoreMiddlewareStarting, new { httpContext = context, name = "Auth", instance, timestamp = 10L });
        listener.Write(AnalysisDiagnosticAdapter.AspNetCoreMiddlewareException, new { exception = new InvalidOperationException("boom"), httpContext = context, name = "Auth", instance, timestamp = 20L, duration = 10L });

        Assert.Equal([LogLevel.Debug, LogLevel.Error], logger.Entries.Select(entry => entry.Level));
        Assert.Contains("MiddlewareStarting: 'Auth'; Request Path: '/api/things'", logger.Entries[0].Message);
        Assert.Contains(new KeyValuePair<string, object?>("Instance", instance), logger.Entries[0].State!);
        Assert.Equal("boom", logger.Entries[1].Exception?.Message);
        Assert.Contains(new KeyValuePair<string, object?>("Duration", 10L), logger.Entries[1].State!);
    }
}
