/*
 * Registers the services the Jalnovik pipelines depend on in one call, driven by an
 * AspNetCoreOptions object that is built from configuration, adjusted by the caller's delegate and
 * validated before anything is added. Most framework option types are filled through CopyTo, which
 * copies only values that differ from a fresh instance's defaults, so values the framework set
 * stay in place. OpenAPI and Swagger generation are added only when the API explorer is enabled,
 * with one Swagger document per API version group. A global fixed-window rate limiter partitions
 * traffic by client IP, and exempt paths share one unlimited partition.
 */
using System.Reflection;
using System.Threading.RateLimiting;
using Asp.Versioning.ApiExplorer;
using Jalnovik.AspNetCore.Compression;
using Jalnovik.AspNetCore.OData;
using Jalnovik.AspNetCore.OpenApi;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.OData;
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using RobotsTxt;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Jalnovik.AspNetCore;

/// <summary>
/// Provides extension methods for <see cref="WebApplicationBuilder" /> to register the services that the
/// pipelines of <see cref="WebApplicationExtensions" /> use.
/// </summary>
public static class WebApplicationBuilderExtensions
{
    /// <summary>
    /// Each client IP gets this many permits per window, so the 101st request inside one window is
    /// rejected with 429.
    /// </summary>
    private const int GlobalRateLimitPermitLimit = 100;
    private static readonly TimeSpan GlobalRateLimitWindow = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Registers the services of the Jalnovik pipelines from validated <see cref="AspNetCoreOptions" />: MVC
    /// controllers, OData, API versioning, OpenAPI documents, response compression, HTTP logging, problem details,
    /// CORS, forwarded headers, request localization, robots.txt, health checks, authentication, authorization
    /// and rate limiting.
    /// </summary>
    /// <param name="builder">The <see cref="WebApplicationBuilder" /> being configured.</param>
    /// <param name="configureOptions">Optional delegate that configures <see cref="AspNetCoreOptions" />; pass the
    /// same one to the pipeline.</param>
    /// <exception cref="OptionsValidationException">The options are not valid.</exception>
    public static WebApplicationBuilder AddAspNetCoreServices(this WebApplicationBuilder builder, Action<AspNetCoreOptions>? configureOptions = null)
    {
        // The delegate runs after the options are built from configuration, so any value it sets
        // overrides the configured one.
        AspNetCoreOptions options = new(builder.Configuration);
        configureOptions?.Invoke(options);

        // Validation happens before any registration, so invalid options throw with every failure
        // and add nothing to the service collection.
        ValidateOptionsResult validation = new AspNetCoreOptionsValidator().Validate(Options.DefaultName, options);
        if (validation.Failed)
        {
            throw new OptionsValidationException(Options.DefaultName, typeof(AspNetCoreOptions), validation.Failures);
        }

        IServiceCollection services = builder.Services;

        IMvcBuilder mvc = services.AddControllers(mvcOptions =>
        {
            // Route tokens such as [controller] and [action] pass through
            // SlugifyParameterTransformer before templates are built.
            mvcOptions.Conventions.Add(new RouteTokenTransformerConvention(new SlugifyParameterTransformer()));
            mvcOptions.Filters.Add<ModelStateFeatureFilter>();
        });
        if (options.TypeInfoResolver is not null)
        {
            // Inserting at index 0 makes the caller's resolver come before the resolvers already
            // in the chain; when it is null, the chain is left as it is.
            mvc.AddJsonOptions(json => json.JsonSerializerOptions.TypeInfoResolverChain.Insert(0, options.TypeInfoResolver));
        }
        // Each EDM model that is found is served under ODataRoutePrefix, and SetMaxTop(null)
        // leaves $top without an upper bound.
        mvc.AddOData(odata => odata
            .AddRouteComponents(options.ODataRoutePrefix, JalnovikODataUtils.FindAndBuildEdmModels())
            .Filter().OrderBy().Select().Expand().Count().SetMaxTop(null));
        services.Configure(CopyTo(options.RouteOptions));
        services.Configure(CopyTo(options.ApiBehaviorOptions));
        services.Configure<FormOptions>(formOptions =>
        {
            CopyTo(options.FormOptions)(formOptions);
            // This is set after the copy, so this limit replaces any MultipartBodyLengthLimit held
            // in options.FormOptions.
            formOptions.MultipartBodyLengthLimit = options.MultipartBodyLengthLimit;
        });

        // The version groups of the API explorer feed the Swagger documents and the Swagger UI
        // entries.
        services.AddApiVersioning(CopyTo(options.ApiVersioningOptions))
            .AddMvc()
            .AddApiExplorer(CopyTo(options.ApiExplorerOptions));

        // Both generators, Microsoft.AspNetCore.OpenApi and Swashbuckle, are registered only when
        // this flag is set.
        if (options.EnableApiExplorer)
        {
            services.AddOpenApi(openApi =>
            {
                openApi.AddOperationTransformer<ODataQueryOperationTransformer>();
                openApi.AddOperationTransformer<ODataDeltaOperationTransformer>();
                openApi.AddSchemaTransformer<ODataDeltaSchemaTransformer>();
                openApi.AddDocumentTransformer((document, _, _) =>
                {
                    // Each generated document has its Info replaced by the configured OpenApiInfo.
                    document.Info = options.OpenApiInfo;
                    return Task.CompletedTask;
                });
            });
            services.AddSwaggerGen(swagger =>
            {
                swagger.ResolveConflictingActions(descriptions => descriptions.First()); // OData maps one action at several equal templates
                swagger.OperationFilter<AcceptContentTypeOperationFilter>();
                swagger.OperationFilter<AcceptEncodingOperationFilter>();
                swagger.OperationFilter<AcceptLanguageOperationFilter>();
                swagger.OperationFilter<ApiVersionOperationFilter>();
                swagger.OperationFilter<ContentTypeOperationFilter>();
                swagger.OperationFilter<ODataDeltaOperationFilter>();
                swagger.OperationFilter<ODataQueryOperationFilter>();
                swagger.OperationFilter<TenantIdHeaderOperationFilter>();
                swagger.SchemaFilter<ODataDeltaSchemaFilter>();
                swagger.SchemaFilter<OpenApiIgnoreSchemaFilter>();
            });
            // This is deferred through the options system because the version descriptions come
            // from a container service; every group name becomes a document with the same
            // OpenApiInfo.
            services.AddOptions<SwaggerGenOptions>().Configure<IApiVersionDescriptionProvider>((swagger, provider) =>
            {
                foreach (ApiVersionDescription description in provider.ApiVersionDescriptions)
                {
                    swagger.SwaggerDoc(description.GroupName, options.OpenApiInfo);
                }
            });
        }

        // Three compression providers are registered, and the request's Accept-Encoding chooses
        // among them; EnableForHttps also lets compression run over HTTPS.
        services.AddResponseCompression(compression =>
        {
            compression.EnableForHttps = true;
            compression.Providers.Add<ZStandardCompressionProvider>();
            compression.Providers.Add<BrotliCompressionProvider>();
            compression.Providers.Add<GzipCompressionProvider>();
        });
        services.AddHttpLogging(_ => { });
        services.AddProblemDetails();
        // This works together with AddProblemDetails and the pipeline's UseExceptionHandler step
        // to answer unhandled exceptions.
        services.AddExceptionHandler<GlobalExceptionHandler>();

        CorsOptions cors = options.CorsOptions;
        // One named policy is built; each Allow flag picks the permissive call, otherwise the
        // explicit list or DisallowCredentials is used.
        services.AddCors(corsOptions => corsOptions.AddPolicy(cors.PolicyName!, policy =>
        {
            _ = cors.AllowAnyOrigin ? policy.AllowAnyOrigin() : policy.WithOrigins(cors.AllowedOrigins);
            _ = cors.AllowAnyMethod ? policy.AllowAnyMethod() : policy.WithMethods(cors.AllowedMethods);
            _ = cors.AllowAnyHeader ? policy.AllowAnyHeader() : policy.WithHeaders(cors.AllowedHeaders);
            _ = cors.AllowCredentials ? policy.AllowCredentials() : policy.DisallowCredentials();
        }));

        if (options.ForwardedHeadersOptions is not null)
        {
            // This is registered only when configured, converted to the framework type and added
            // as a ready IOptions singleton, so it is not merged with other Configure calls.
            services.AddSingleton(Options.Create(options.ForwardedHeadersOptions.ToForwardedHeadersOptions()));
        }
        services.Configure(options.RequestLocalizationOptions.ToAction());
        // Any type that includes the WebAppWithApi flag gets the web-app robots.txt, and every
        // other type gets the web-API one.
        services.AddStaticRobotsTxt(options.ApplicationType.HasFlag(AspNetCoreApplicationType.WebAppWithApi)
            ? RobotsTxtDefinitions.GetDefaultRobotsTxtForWebAppWithApi()
            : RobotsTxtDefinitions.GetDefaultRobotsTxtForWebApi());
        services.AddHealthChecks();
        // MapHealthCheckEndpoints reads this singleton to get the path it maps.
        services.AddSingleton(Options.Create(options.HealthChecksHostOptions));
        services.AddAuthentication();
        services.AddAuthorization();

        services.AddRateLimiter(rateLimiter =>
        {
            rateLimiter.RejectionStatusCode = StatusCodes.Status429TooManyRequests;
            // Ignored paths, and paths that start with an excluded segment, share the unlimited
            // partition; for example, exclusion /health covers /health/live but not /healthz.
            // Every other request is counted per remote IP, and a missing IP falls into the
            // empty-string partition that all such clients share.
            rateLimiter.GlobalLimiter = PartitionedRateLimiter.Create<HttpContext, string>(context =>
                ApiUtils.IsRateLimitingIgnorePath(context.Request.Path)
                || options.GlobalRateLimitExcludePathSegments.Any(segment => context.Request.Path.StartsWithSegments(segment, StringComparison.OrdinalIgnoreCase))
                    ? RateLimitPartition.GetNoLimiter("unlimited")
                    : RateLimitPartition.GetFixedWindowLimiter(
                        context.Connection.RemoteIpAddress?.ToString() ?? string.Empty,
                        _ => new FixedWindowRateLimiterOptions { PermitLimit = GlobalRateLimitPermitLimit, Window = GlobalRateLimitWindow }));
        });

        return builder;
    }

    /// <summary>
    /// Creates an action that sets on the framework's options each value of <paramref name="source" /> that is
    /// set and differs from the type's default; collections stay as the framework built them.
    /// </summary>
    private static Action<T> CopyTo<T>(T source) where T : class, new()
        => target =>
        {
            // A fresh T gives the defaults to compare against, so a target value is kept unless
            // the source holds something different.
            T defaults = new();
            foreach (PropertyInfo property in typeof(T).GetProperties().Where(property => property.CanWrite))
            {
                object? value = property.GetValue(source);
                // Null values, collections and values equal to the default are skipped; for
                // example, a bool left false is not copied, while a true one is.
                if (value is not null and not System.Collections.ICollection && !Equals(value, property.GetValue(defaults)))
                {
                    property.SetValue(target, value);
                }
            }
        };
}
