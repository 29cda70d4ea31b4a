//#region Using Directives

using Asp.Versioning;
using Asp.Versioning.ApiExplorer;
using Asp.Versioning.OData;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json.Serialization.Metadata;

using static Jalnovik.AssemblyUtilities.EntryAssemblyUtils;
using Jalnovik.AspNetCore.HealthChecks;
using Jalnovik.Extensions.OpenTelemetry;

//#endregion Using Directives

namespace Jalnovik.AspNetCore;

/// <summary>
/// A mutable options record that gathers the settings an ASP.NET Core host uses for routing, CORS,
/// forwarded headers, API versioning and explorer, OpenAPI info, form limits, localization,
/// rate-limit exclusions, JSON resolution and OData. Each setting lives in a private field seeded
/// from a static default factory and is exposed through a plain get/set property. Validate returns
/// the base record's results first and then adds null, blank and format checks for this record's
/// own settings. ToString, PrintMembers, GetHashCode, Equals and the copy constructor each list
/// every field by hand, so a new setting must be added to all five or printing, equality and `with`
/// cloning will silently ignore it.
/// </summary>
public record AspNetCoreOptions : ApplicationEnvironment, IValidatableObject
{
    //#region Defaults

    private const long DefaultBodyLengthLimit = 1500000000L;

    /// <summary>
    /// Every Default property is expression-bodied, so each read builds a new object; field
    /// initializers therefore give each AspNetCoreOptions instance its own defaults rather than one
    /// shared instance. Generated URLs are lowercased, query strings keep their case, and no
    /// trailing slash is appended.
    /// </summary>
    private static RouteOptions DefaultRouteOptions => new RouteOptions
    {
        AppendTrailingSlash = false,
        LowercaseUrls = true,
        LowercaseQueryStrings = false
    };

    /// <summary>
    /// Only the two listed header names are processed. The known-network list starts empty,
    /// AllowAllProxies is off, and at most two forwarded entries are applied per request.
    /// </summary>
    private static JalnovikForwardedHeadersOptions DefaultForwardedHeadersOptions =>
        new JalnovikForwardedHeadersOptions
        {
            ForwardedHeaders = ["XForwardedFor", "XForwardedProto"],
            KnownIPNetworks = [],
            ForwardLimit = 2,
            AllowAllProxies = false
        };

    /// <summary>
    /// The default CORS policy permits any origin, method and header but leaves credentials off.
    /// </summary>
    private static CorsOptions DefaultCorsAllowAllOptions => new CorsOptions
    {
        PolicyName = "AllowAll",
        AllowAnyOrigin = true,
        AllowAnyMethod = true,
        AllowAnyHeader = true,
        AllowCredentials = false
    };

    /// <summary>
    /// Reads the entry assembly's title, description and informational version each time it is
    /// evaluated. The attribute silences the trimming warning those assembly-metadata reads raise.
    /// </summary>
    [UnconditionalSuppressMessage("Trimming", "IL2026:Members annotated with 'RequiresUnreferencedCodeAttribute' require dynamic access otherwise can break functionality when trimming application code", Justification = "Reviewed")]
    private static OpenApiInfo DefaultOpenApiInfo => new OpenApiInfo
    {
        Title = GetAssemblyTitle(),
        Description = GetAssemblyDescription(),
        Version = GetAssemblyInformationalVersion()
    };

    /// <summary>
    /// The group name format puts a literal 'v' before the formatted version. Versions are
    /// substituted into route templates, and a request without a version is treated as the default
    /// version.
    /// </summary>
    private static ApiExplorerOptions DefaultApiExplorerOptions => new ApiExplorerOptions
    {
        GroupNameFormat = "'v'VVV",
        SubstituteApiVersionInUrl = true,
        AssumeDefaultVersionWhenUnspecified = true
    };

    /// <summary>
    /// The version may come from a URL segment, the x-api-version header, the api-version query key
    /// or the media-type parameter named version. When none is given, 1.0 is assumed. Supported
    /// versions are reported in responses, and a request for an unsupported version gets 400
    /// instead of the library's default status.
    /// </summary>
    private static ApiVersioningOptions DefaultApiVersioningOptions => new ApiVersioningOptions
    {
        DefaultApiVersion = new ApiVersion(1, 0),
        ApiVersionReader = ApiVersionReader.Combine(
            new UrlSegmentApiVersionReader(),
            new HeaderApiVersionReader("x-api-version"),
            new QueryStringApiVersionReader("api-version"),
            new MediaTypeApiVersionReader("version")),
        ReportApiVersions = true,
        AssumeDefaultVersionWhenUnspecified = true,
        UnsupportedApiVersionStatusCode = StatusCodes.Status400BadRequest
    };

    /// <summary>
    /// With inference suppressed, action parameters are not bound from inferred sources such as the
    /// body, so they need explicit binding attributes.
    /// </summary>
    private static ApiBehaviorOptions DefaultApiBehaviorOptions => new ApiBehaviorOptions
    {
        SuppressInferBindingSourcesForParameters = true
    };

    /// <summary>
    /// Both body limits use DefaultBodyLengthLimit, 1,500,000,000 bytes. Keys are capped at 256
    /// characters and single values at 1,048,576 characters. The separate MultipartBodyLengthLimit
    /// property starts at the same number, but it is its own field, and setting it does not change
    /// this FormOptions instance.
    /// </summary>
    private static FormOptions DefaultFormOptions => new FormOptions
    {
        BufferBody = true,
        BufferBodyLengthLimit = DefaultBodyLengthLimit,
        MemoryBufferThreshold = FormOptions.DefaultMemoryBufferThreshold,
        KeyLengthLimit = 256,
        ValueLengthLimit = 1048576,
        ValueCountLimit = FormReader.DefaultValueCountLimit,
        MultipartBoundaryLengthLimit = 256,
        MultipartHeadersCountLimit = 32,
        MultipartHeadersLengthLimit = MultipartReader.DefaultHeadersLengthLimit,
        MultipartBodyLengthLimit = DefaultBodyLengthLimit
    };

    /// <summary>
    /// Providers run in list order and the first culture found wins, so Accept-Language outranks
    /// the culture cookie. When neither yields a culture, "en" is used.
    /// </summary>
    private static RequestLocalizationOptions DefaultRequestLocalizationOptions =>
        new RequestLocalizationOptions
        {
            RequestCultureProviders =
            [
                new AcceptLanguageHeaderRequestCultureProvider(),
                new CookieRequestCultureProvider()
            ],
            DefaultRequestCulture = new RequestCulture("en"),
            FallBackToParentCultures = true,
            FallBackToParentUICultures = true,
            CultureInfoUseUserOverride = true,
            ApplyCurrentCultureToResponseHeaders = true
        };

    //#endregion Defaults

    //#region Fields

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private IConfiguration? _configuration;

    /// <summary>
    /// Defaults to WebApi when neither configuration nor code sets a type.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private AspNetCoreApplicationType _applicationType = AspNetCoreApplicationType.WebApi;

    /// <summary>
    /// Initialized from the default factory, so every new instance starts with a fresh RouteOptions
    /// object.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private RouteOptions _routeOptions = DefaultRouteOptions;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private HealthChecksHostOptions _healthChecksHostOptions = new HealthChecksHostOptions();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private OpenTelemetryOptions _openTelemetryOptions = new OpenTelemetryOptions();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private CorsOptions _corsOptions =
        DefaultCorsAllowAllOptions;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _enableApiExplorer = true;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private OpenApiInfo _openApiInfo = DefaultOpenApiInfo;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ApiExplorerOptions _apiExplorerOptions = DefaultApiExplorerOptions;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ApiVersioningOptions _apiVersioningOptions = DefaultApiVersioningOptions;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ApiBehaviorOptions _apiBehaviorOptions = DefaultApiBehaviorOptions;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private JalnovikForwardedHeadersOptions _forwardedHeadersOptions =
        DefaultForwardedHeadersOptions;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private RequestLocalizationOptions _requestLocalizationOptions =
        DefaultRequestLocalizationOptions;

    /// <summary>
    /// Empty by default. Validate rejects null and also rejects any array that contains a blank
    /// entry.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string[] _dependencyContainedResources = [];

    /// <summary>
    /// Starts at 1,500,000,000. Validate only requires it to be above zero.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long _multipartBodyLengthLimit = DefaultBodyLengthLimit;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private FormOptions _formOptions = DefaultFormOptions;

    /// <summary>
    /// The default entry already satisfies Validate's leading-slash rule.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string[] _globalRateLimitExcludePathSegments = ["/APM"];

    /// <summary>
    /// Null means no resolver has been supplied.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private IJsonTypeInfoResolver? _typeInfoResolver;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _odataRoutePrefix = "odata";

    /// <summary>
    /// Starts as an empty sequence, which means no model configurations.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private IEnumerable<IModelConfiguration> _odataModelConfigurations = [];

    //#endregion Fields

    //#region Constructors

    public AspNetCoreOptions() { }

    /// <summary>
    /// Only stores the configuration; every other setting keeps its field default.
    /// </summary>
    public AspNetCoreOptions(IConfiguration configuration) =>
        Configuration = configuration;

    //#endregion Constructors

    //#region Properties

    public IConfiguration? Configuration
    {
        get => _configuration;
        set => _configuration = value;
    }

    public AspNetCoreApplicationType ApplicationType
    {
        get => _applicationType;
        set => _applicationType = value;
    }

    /// <summary>
    /// A null value is caught by this attribute, because Validate itself has no null check for
    /// RouteOptions.
    /// </summary>
    [Required]
    public RouteOptions RouteOptions
    {
        get => _routeOptions;
        set => _routeOptions = value;
    }

    /// <summary>
    /// Tells options validation to recurse into the nested object's own validation attributes
    /// instead of checking only that the reference is present.
    /// </summary>
    [ValidateObjectMembers]
    public HealthChecksHostOptions HealthChecksHostOptions
    {
        get => _healthChecksHostOptions;
        set => _healthChecksHostOptions = value;
    }

    [ValidateObjectMembers]
    public OpenTelemetryOptions OpenTelemetryOptions
    {
        get => _openTelemetryOptions;
        set => _openTelemetryOptions = value;
    }

    [ValidateObjectMembers]
    public CorsOptions CorsOptions
    {
        get => _corsOptions;
        set => _corsOptions = value;
    }

    public bool EnableApiExplorer
    {
        get => _enableApiExplorer;
        set => _enableApiExplorer = value;
    }

    public OpenApiInfo OpenApiInfo
    {
        get => _openApiInfo;
        set => _openApiInfo = value;
    }

    public ApiExplorerOptions ApiExplorerOptions
    {
        get => _apiExplorerOptions;
        set => _apiExplorerOptions = value;
    }

    public ApiVersioningOptions ApiVersioningOptions
    {
        get => _apiVersioningOptions;
        set => _apiVersioningOptions = value;
    }

    public ApiBehaviorOptions ApiBehaviorOptions
    {
        get => _apiBehaviorOptions;
        set => _apiBehaviorOptions = value;
    }

    [ValidateObjectMembers]
    public JalnovikForwardedHeadersOptions ForwardedHeadersOptions
    {
        get => _forwardedHeadersOptions;
        set => _forwardedHeadersOptions = value;
    }


    /// <summary>
    /// Binds from the configuration key "LocalizationOptions" instead of the property name.
    /// </summary>
    [ConfigurationKeyName("LocalizationOptions")]
    public RequestLocalizationOptions RequestLocalizationOptions
    {
        get => _requestLocalizationOptions;
        set => _requestLocalizationOptions = value;
    }

    public string[] DependencyContainedResources
    {
        get => _dependencyContainedResources;
        set => _dependencyContainedResources = value;
    }

    /// <summary>
    /// Independent of FormOptions.MultipartBodyLengthLimit; keeping the two numbers aligned is up
    /// to the caller.
    /// </summary>
    public long MultipartBodyLengthLimit
    {
        get => _multipartBodyLengthLimit;
        set => _multipartBodyLengthLimit = value;
    }

    public FormOptions FormOptions
    {
        get => _formOptions;
        set => _formOptions = value;
    }

    /// <summary>
    /// Path segments that the global rate limiter must skip
    /// (exempt), for example <c>/APM</c>.
    /// Each entry must start with <c>/</c>.
    /// </summary>
    public string[] GlobalRateLimitExcludePathSegments
    {
        get => _globalRateLimitExcludePathSegments;
        set => _globalRateLimitExcludePathSegments = value;
    }

    /// <summary>
    /// Gets or sets an optional <see cref="IJsonTypeInfoResolver"/>
    /// used to control serialization.
    /// </summary>
    public IJsonTypeInfoResolver? TypeInfoResolver
    {
        get => _typeInfoResolver;
        set => _typeInfoResolver = value;
    }

    /// <summary>
    /// Gets or sets the route prefix used for OData v4 endpoints.
    /// Defaults to <c>"odata"</c>.
    /// </summary>
    public string ODataRoutePrefix
    {
        get => _odataRoutePrefix;
        set => _odataRoutePrefix = value;
    }

    /// <summary>
    /// Gets or sets the <see cref="IModelConfiguration"/> instances
    /// providing the OData entity data models.
    /// </summary>
    public IEnumerable<IModelConfiguration> ODataModelConfigurations
    {
        get => _odataModelConfigurations;
        set => _odataModelConfigurations = value;
    }

    //#endregion Properties

    //#region Methods

    public new IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Because the record re-lists IValidatableObject, validation through the interface reaches
        // this hiding method; a call through a variable typed as the base type runs the base
        // version only. Results are produced lazily, so nothing is checked until the sequence is
        // enumerated.
        foreach (ValidationResult result in base.Validate(validationContext))
            yield return result;

        // Each null check adds its own result and does not stop the method, so one pass can report
        // several missing objects.
        if (HealthChecksHostOptions is null)
            yield return new ValidationResult(
                "HealthChecksHostOptions cannot be null.",
                [nameof(HealthChecksHostOptions)]);

        if (OpenTelemetryOptions is null)
            yield return new ValidationResult(
                "OpenTelemetryOptions cannot be null.",
                [nameof(OpenTelemetryOptions)]);

        if (CorsOptions is null)
            yield return new ValidationResult(
                "CorsOptions cannot be null.",
                [nameof(CorsOptions)]);

        if (OpenApiInfo is null)
            yield return new ValidationResult(
                "OpenApiInfo cannot be null.",
                [nameof(OpenApiInfo)]);

        if (ApiExplorerOptions is null)
            yield return new ValidationResult(
                "ApiExplorerOptions cannot be null.",
                [nameof(ApiExplorerOptions)]);

        if (ApiVersioningOptions is null)
            yield return new ValidationResult(
                "ApiVersioningOptions cannot be null.",
                [nameof(ApiVersioningOptions)]);

        if (ApiBehaviorOptions is null)
            yield return new ValidationResult(
                "ApiBehaviorOptions cannot be null.",
                [nameof(ApiBehaviorOptions)]);

        if (RequestLocalizationOptions is null)
            yield return new ValidationResult(
                "RequestLocalizationOptions cannot be null.",
                [nameof(RequestLocalizationOptions)]);

        // The blank check runs first, so Contains is only reached on a non-null value. For
        // example, "   " produces the first message and "my odata" produces the second. Only the
        // space character is rejected; other characters are not checked here.
        if (string.IsNullOrWhiteSpace(ODataRoutePrefix))
            yield return new ValidationResult(
                "ODataRoutePrefix cannot be null or whitespace.",
                [nameof(ODataRoutePrefix)]);
        else if (ODataRoutePrefix.Contains(' ', StringComparison.Ordinal))
            yield return new ValidationResult(
                "ODataRoutePrefix cannot contain spaces.",
                [nameof(ODataRoutePrefix)]);

        // A null array yields no result here. Each entry without a leading slash gets its own
        // message, but the first blank entry ends the loop. For ["/APM", "health", " ", "x"], the
        // code reports "health" and the blank entry, and never reaches "x".
        if (GlobalRateLimitExcludePathSegments is not null)
            for (int i = 0; i < GlobalRateLimitExcludePathSegments.Length; i++)
                if (string.IsNullOrWhiteSpace(GlobalRateLimitExcludePathSegments[i]))
                {
                    // Reported once no matter how many blank entries follow, because the loop
                    // stops right after it.
                    yield return new ValidationResult(
                        "GlobalRateLimitExcludePathSegments cannot contain blank entries.",
                        [nameof(GlobalRateLimitExcludePathSegments)]);
                    break;
                }
                else if (!GlobalRateLimitExcludePathSegments[i].StartsWith('/'))
                    yield return new ValidationResult(
                        $"GlobalRateLimitExcludePathSegments entry '{GlobalRateLimitExcludePathSegments[i]}' must start with '/'.",
                        [nameof(GlobalRateLimitExcludePathSegments)]);

        // Zero and negative values are rejected; no upper bound is checked.
        if (MultipartBodyLengthLimit <= 0)
            yield return new ValidationResult(
                "MultipartBodyLengthLimit must be a positive value.",
                [nameof(MultipartBodyLengthLimit)]);


        // Unlike GlobalRateLimitExcludePathSegments, a null array is an error here. As with that
        // array, only the first blank entry is reported.
        if (DependencyContainedResources is null)
            yield return new ValidationResult(
                "DependencyContainedResources cannot be null.",
                [nameof(DependencyContainedResources)]);
        else
            for (int i = 0; i < DependencyContainedResources.Length; i++)
                if (string.IsNullOrWhiteSpace(DependencyContainedResources[i]))
                {
                    yield return new ValidationResult(
                        "DependencyContainedResources cannot contain blank entries.",
                        [nameof(DependencyContainedResources)]);
                    break;
                }
    }

    //#endregion Methods
    //#region Printing

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        // The type name is written as a literal, so renaming the record means editing this string.
        sb.Append("AspNetCoreOptions");
        sb.Append(" { ");
        // The trailing space is added only when PrintMembers reports that it wrote something; this
        // override always returns true.
        if (PrintMembers(sb))
            sb.Append(' ');
        sb.Append('}');
        return sb.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        // Base members are printed first, and the comma is added only if the base wrote any.
        if (base.PrintMembers(builder))
            builder.Append(", ");
        builder.Append("Configuration = ");
        // StringBuilder.Append(object) writes nothing for null and otherwise calls ToString, so
        // null settings appear as an empty value after the equals sign.
        builder.Append(Configuration);
        builder.Append(", ApplicationType = ");
        builder.Append(ApplicationType.ToString());
        builder.Append(", RouteOptions = ");
        builder.Append(RouteOptions);
        builder.Append(", HealthChecksHostOptions = ");
        builder.Append(HealthChecksHostOptions);
        builder.Append(", OpenTelemetryOptions = ");
        builder.Append(OpenTelemetryOptions);
        builder.Append(", CorsOptions = ");
        builder.Append(CorsOptions);
        builder.Append(", EnableApiExplorer = ");
        builder.Append(EnableApiExplorer.ToString());
        builder.Append(", OpenApiInfo = ");
        builder.Append(OpenApiInfo);
        builder.Append(", ApiExplorerOptions = ");
        builder.Append(ApiExplorerOptions);
        builder.Append(", ApiVersioningOptions = ");
        builder.Append(ApiVersioningOptions);
        builder.Append(", ApiBehaviorOptions = ");
        builder.Append(ApiBehaviorOptions);
        builder.Append(", ForwardedHeadersOptions = ");
        builder.Append(ForwardedHeadersOptions);
        builder.Append(", RequestLocalizationOptions = ");
        builder.Append(RequestLocalizationOptions);
        builder.Append(", DependencyContainedResources = ");
        // Arrays are appended through their own ToString, so this prints the array type name
        // rather than the entries; the same holds for GlobalRateLimitExcludePathSegments below.
        builder.Append(DependencyContainedResources);
        builder.Append(", MultipartBodyLengthLimit = ");
        builder.Append(MultipartBodyLengthLimit.ToString());
        builder.Append(", FormOptions = ");
        builder.Append(FormOptions);
        builder.Append(", GlobalRateLimitExcludePathSegments = ");
        builder.Append(GlobalRateLimitExcludePathSegments);
        builder.Append(", TypeInfoResolver = ");
        builder.Append(TypeInfoResolver);
        builder.Append(", ODataRoutePrefix = ");
        builder.Append(ODataRoutePrefix);
        builder.Append(", ODataModelConfigurations = ");
        builder.Append(ODataModelConfigurations);
        return true;
    }

    //#endregion Printing
    //#region Equality

    public override int GetHashCode()
    {
        // Starts from the base hash and folds in each member by multiplying by -1521134295 and
        // adding that member's hash. In the default unchecked context the multiplication wraps on
        // overflow rather than throwing.
        int hashCode = base.GetHashCode() * -1521134295 + EqualityComparer<IConfiguration?>.Default.GetHashCode(Configuration);
        hashCode = hashCode * -1521134295 + EqualityComparer<AspNetCoreApplicationType>.Default.GetHashCode(ApplicationType);
        hashCode = hashCode * -1521134295 + EqualityComparer<RouteOptions>.Default.GetHashCode(RouteOptions);
        hashCode = hashCode * -1521134295 + EqualityComparer<HealthChecksHostOptions>.Default.GetHashCode(HealthChecksHostOptions);
        hashCode = hashCode * -1521134295 + EqualityComparer<OpenTelemetryOptions>.Default.GetHashCode(OpenTelemetryOptions);
        hashCode = hashCode * -1521134295 + EqualityComparer<CorsOptions>.Default.GetHashCode(CorsOptions);
        hashCode = hashCode * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(EnableApiExplorer);
        hashCode = hashCode * -1521134295 + EqualityComparer<OpenApiInfo?>.Default.GetHashCode(OpenApiInfo);
        hashCode = hashCode * -1521134295 + EqualityComparer<ApiExplorerOptions?>.Default.GetHashCode(ApiExplorerOptions);
        hashCode = hashCode * -1521134295 + EqualityComparer<ApiVersioningOptions?>.Default.GetHashCode(ApiVersioningOptions);
        hashCode = hashCode * -1521134295 + EqualityComparer<ApiBehaviorOptions?>.Default.GetHashCode(ApiBehaviorOptions);
        hashCode = hashCode * -1521134295 + EqualityComparer<JalnovikForwardedHeadersOptions>.Default.GetHashCode(ForwardedHeadersOptions);
        hashCode = hashCode * -1521134295 + EqualityComparer<RequestLocalizationOptions?>.Default.GetHashCode(RequestLocalizationOptions);
        // The default comparer for arrays uses reference identity, so two instances holding equal
        // entries in different arrays hash differently. This agrees with Equals, which compares
        // the same arrays the same way.
        hashCode = hashCode * -1521134295 + EqualityComparer<string[]?>.Default.GetHashCode(DependencyContainedResources);
        hashCode = hashCode * -1521134295 + EqualityComparer<long>.Default.GetHashCode(MultipartBodyLengthLimit);
        hashCode = hashCode * -1521134295 + EqualityComparer<FormOptions?>.Default.GetHashCode(FormOptions);
        hashCode = hashCode * -1521134295 + EqualityComparer<string[]?>.Default.GetHashCode(GlobalRateLimitExcludePathSegments);
        hashCode = hashCode * -1521134295 + EqualityComparer<IJsonTypeInfoResolver?>.Default.GetHashCode(TypeInfoResolver);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ODataRoutePrefix);
        hashCode = hashCode * -1521134295 + EqualityComparer<IEnumerable<IModelConfiguration>>.Default.GetHashCode(ODataModelConfigurations);
        return hashCode;
    }

    /// <summary>
    /// Returns true at once for the same reference. Otherwise it requires base.Equals and then
    /// compares each member in the same order as GetHashCode, using each type's default equality.
    /// The null-forgiving other! assumes base.Equals returned false for a null argument, because
    /// the &amp;&amp; chain then stops before any member of other is read.
    /// </summary>
    public virtual bool Equals(AspNetCoreOptions? other) => (object)this == other || (base.Equals(other) && EqualityComparer<IConfiguration?>.Default.Equals(Configuration, other!.Configuration) && EqualityComparer<AspNetCoreApplicationType>.Default.Equals(ApplicationType, other.ApplicationType) && EqualityComparer<RouteOptions>.Default.Equals(RouteOptions, other.RouteOptions) && EqualityComparer<HealthChecksHostOptions>.Default.Equals(HealthChecksHostOptions, other.HealthChecksHostOptions) && EqualityComparer<OpenTelemetryOptions>.Default.Equals(OpenTelemetryOptions, other.OpenTelemetryOptions) && EqualityComparer<CorsOptions>.Default.Equals(CorsOptions, other.CorsOptions) && EqualityComparer<bool>.Default.Equals(EnableApiExplorer, other.EnableApiExplorer) && EqualityComparer<OpenApiInfo?>.Default.Equals(OpenApiInfo, other.OpenApiInfo) && EqualityComparer<ApiExplorerOptions?>.Default.Equals(ApiExplorerOptions, other.ApiExplorerOptions) && EqualityComparer<ApiVersioningOptions?>.Default.Equals(ApiVersioningOptions, other.ApiVersioningOptions) && EqualityComparer<ApiBehaviorOptions?>.Default.Equals(ApiBehaviorOptions, other.ApiBehaviorOptions) && EqualityComparer<JalnovikForwardedHeadersOptions>.Default.Equals(ForwardedHeadersOptions, other.ForwardedHeadersOptions) && EqualityComparer<RequestLocalizationOptions?>.Default.Equals(RequestLocalizationOptions, other.RequestLocalizationOptions) && EqualityComparer<string[]?>.Default.Equals(DependencyContainedResources, other.DependencyContainedResources) && EqualityComparer<long>.Default.Equals(MultipartBodyLengthLimit, other.MultipartBodyLengthLimit) && EqualityComparer<FormOptions?>.Default.Equals(FormOptions, other.FormOptions) && EqualityComparer<string[]?>.Default.Equals(GlobalRateLimitExcludePathSegments, other.GlobalRateLimitExcludePathSegments) && EqualityComparer<IJsonTypeInfoResolver?>.Default.Equals(TypeInfoResolver, other.TypeInfoResolver) && EqualityComparer<string>.Default.Equals(ODataRoutePrefix, other.ODataRoutePrefix) && EqualityComparer<IEnumerable<IModelConfiguration>>.Default.Equals(ODataModelConfigurations, other.ODataModelConfigurations));
    //#endregion Equality

    //#region Cloning

    protected AspNetCoreOptions(AspNetCoreOptions original) : base(original)
    {
        // Runs when a `with` expression clones the record. Each field is assigned directly, so
        // reference-typed settings such as RouteOptions, FormOptions and the arrays are shared
        // with the original, and changing a property inside one of them in the clone also changes
        // the original.
        _configuration = original._configuration;
        _applicationType = original._applicationType;
        _routeOptions = original._routeOptions;
        _healthChecksHostOptions = original._healthChecksHostOptions;
        _openTelemetryOptions = original._openTelemetryOptions;
        _corsOptions = original._corsOptions;
        _enableApiExplorer = original._enableApiExplorer;
        _openApiInfo = original._openApiInfo;
        _apiExplorerOptions = original._apiExplorerOptions;
        _apiVersioningOptions = original._apiVersioningOptions;
        _apiBehaviorOptions = original._apiBehaviorOptions;
        _forwardedHeadersOptions = original._forwardedHeadersOptions;
        _requestLocalizationOptions = original._requestLocalizationOptions;
        _dependencyContainedResources = original._dependencyContainedResources;
        _multipartBodyLengthLimit = original._multipartBodyLengthLimit;
        _formOptions = original._formOptions;
        _globalRateLimitExcludePathSegments = original._globalRateLimitExcludePathSegments;
        _typeInfoResolver = original._typeInfoResolver;
        _odataRoutePrefix = original._odataRoutePrefix;
        // ODataModelConfigurations is copied as the same enumerable reference, so a lazy sequence
        // is not evaluated here and is enumerated separately by whichever copy reads it.
        _odataModelConfigurations = original._odataModelConfigurations;
    }

    //#endregion Cloning
}
