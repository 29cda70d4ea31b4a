using Jalnovik.AspNetCore.Middlewares;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

namespace Jalnovik.AspNetCore;

/// <summary>
/// Provides the middleware and endpoint steps of <see cref="WebApplicationExtensions" />' pipelines.
/// </summary>
public static class ApplicationBuilderExtensions
{
    /// <summary>
    /// Adds the exception handler, so that an unhandled exception reaches <see cref="GlobalExceptionHandler" /> and
    /// is answered as <c>application/problem+json</c>.
    /// </summary>
    public static IApplicationBuilder UseDefaultErrorHandling(this IApplicationBuilder app)
        => app.UseExceptionHandler();

    /// <summary>
    /// Maps the Microsoft.AspNetCore.OpenApi document at <c>/openapi/{documentName}.json</c>.
    /// </summary>
    public static IEndpointConventionBuilder MapOpenApiEndpoints(this WebApplication app, AspNetCoreOptions options)
        => app.MapOpenApi();

    /// <summary>
    /// Maps the Swashbuckle document of each API version group at <c>/swagger/{groupName}/swagger.json</c> and adds
    /// Swagger UI at <c>/swagger</c> with one entry per API version.
    /// </summary>
    public static WebApplication MapApiExplorerEndpoints(this WebApplication app, AspNetCoreOptions options)
    {
        app.MapSwagger();
        app.UseSwaggerUI(ui =>
        {
            ui.DocumentTitle = options.OpenApiInfo.Title;
            foreach (var description in app.DescribeApiVersions())
            {
                ui.SwaggerEndpoint($"{description.GroupName}/swagger.json", description.GroupName);
            }
        });
        return app;
    }

    /// <summary>
    /// Adds HTTPS redirection, and HSTS outside the Development environment.
    /// </summary>
    public static WebApplication UseSecureCommunication(this WebApplication app)
    {
        app.UseHttpsRedirection();
        if (!app.Environment.IsDevelopment())
        {
            app.UseHsts();
        }
        return app;
    }

    /// <summary>
    /// Answers 401 (<c>application/problem+json</c>) to a request whose user is not authenticated, unless it is for
    /// an anonymous or OpenAPI documentation path, or comes from the local machine.
    /// </summary>
    public static IApplicationBuilder UseSecureApiEndpoint(this IApplicationBuilder app)
        => app.Use((context, next) =>
        {
            string path = context.Request.Path;
            bool allowed = ApiUtils.IsAnonymousEndpoint(path)
                || ApiUtils.IsOpenApiSpecificationAndDocumentationEndpoint(path)
                || ApiUtils.IsLocalMachineIpAddress(context.Connection.RemoteIpAddress?.ToString())
                || context.User.Identity?.IsAuthenticated == true;

            return allowed ? next(context) : Results.Problem(statusCode: StatusCodes.Status401Unauthorized).ExecuteAsync(context);
        });

    /// <summary>
    /// Adds the response wrapper (<see cref="HostBuilderExtensions.UseJalnovikResponseWrapper" />).
    /// </summary>
    public static IApplicationBuilder UseDefaultResponseHandling(this IApplicationBuilder app)
        => app.UseJalnovikResponseWrapper();
}
