using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using System.Diagnostics.CodeAnalysis;

namespace Jalnovik.AspNetCore.Middlewares;

/// <summary>
/// Represents the middleware that adds the standard Jalnovik-provided application information headers
/// to the current response.
/// </summary>
public class JalnovikAppInfoHeadersMiddleware
{
    private readonly RequestDelegate next;
    private readonly ApplicationEnvironment appEnvironment;

    /// <summary>
    /// Creates a new instance of the <see cref="JalnovikAppInfoHeadersMiddleware"/> type.
    /// </summary>
    /// <param name="next">The next request delegate in the pipeline.</param>
    /// <param name="appEnvironment">A reference to the current application environment.</param>
    public JalnovikAppInfoHeadersMiddleware(RequestDelegate next, IOptions<ApplicationEnvironment> appEnvironment)
    {
        ArgumentNullException.ThrowIfNull(next);
        ArgumentNullException.ThrowIfNull(appEnvironment);

        this.next = next;
        this.appEnvironment = appEnvironment.Value;
    }

    /// <summary>
    /// Invokes the middleware to update the <c>x-applications-info</c> header.
    /// </summary>
    /// <param name="context">A reference to the current <see cref="HttpContext"/> for the request.</param>
    public async Task InvokeAsync([NotNull] HttpContext context)
    {
        // OnStarting defers the write until the response is about to send headers, after the rest
        // of the pipeline has run. Headers become read-only once the response has started, so they
        // cannot be set after next returns. The callback is registered before next so it also
        // fires when downstream code starts the body.
        context.Response.OnStarting(() =>
        {
            // Headers.Add throws on an existing key, so an existing value is extended instead. For
            // example, "A" with an AppFullName of "B" becomes "A > B".
            if (string.IsNullOrWhiteSpace(context.Response.Headers["x-applications-info"]))
            {
                context.Response.Headers.Add("x-applications-info", appEnvironment.AppFullName);
            }
            else
            {
                var currentValue = context.Response.Headers["x-applications-info"];
                context.Response.Headers["x-applications-info"] = currentValue + " > " + appEnvironment.AppFullName;
            }
            return Task.CompletedTask;
        });

        await next.Invoke(context).ConfigureAwait(false);
    }
}
