/*
 * Adds the app-info headers middleware and the response wrapper middleware to an ASP.NET Core
 * pipeline, either for every request or, through UseWhen, only for requests matching a predicate.
 * The header variants wrap an ApplicationEnvironment in IOptions and use a default instance when
 * none is passed.
 */
#region Usings

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Jalnovik.AspNetCore.Middlewares;

#endregion

namespace Jalnovik.AspNetCore.Middlewares;

///<summary>Extension methods for enabling Jalnovik middlewares.</summary>
public static class HostBuilderExtensions
{
    internal static IApplicationBuilder UseJalnovikAppInfoHeaders(this IApplicationBuilder builder,
        ApplicationEnvironment? options = null)
    {
        // UseMiddleware matches the extra argument to the middleware constructor, so
        // Options.Create supplies an IOptions of the given settings.
        return builder.UseMiddleware<JalnovikAppInfoHeadersMiddleware>(Microsoft.Extensions.Options.Options
                                                                             .Create(options ?? new ApplicationEnvironment()));
    }

    ///<summary>Adds the application info headers middleware for requests matching the predicate.</summary>
    public static IApplicationBuilder UseJalnovikAppInfoHeadersWhen(this IApplicationBuilder builder,
        Func<HttpContext, bool> predicate,
        ApplicationEnvironment? options = null)
    {
        // The default is made once, outside the branch lambda, so one settings object serves every
        // branched request.
        options ??= new ApplicationEnvironment();

        // The predicate runs per request; requests that fail it skip this middleware but still
        // rejoin the main pipeline.
        return builder.UseWhen(predicate,
                               applicationBuilder => applicationBuilder
                                   .UseMiddleware<JalnovikAppInfoHeadersMiddleware>(Microsoft.Extensions.Options.Options
                                                                                          .Create(options)));
    }

    ///<summary>Adds the response wrapper middleware.</summary>
    public static IApplicationBuilder UseJalnovikResponseWrapper(this IApplicationBuilder builder)
    {
        // No arguments are passed here, so the middleware's constructor must be satisfied from
        // dependency injection.
        return builder.UseMiddleware<JalnovikResponseWrapperMiddleware>();
    }

    ///<summary>Adds the response wrapper middleware for requests matching the predicate.</summary>
    public static IApplicationBuilder UseJalnovikResponseWrapperWhen(this IApplicationBuilder builder,
        Func<HttpContext, bool> predicate)
    {
        return builder.UseWhen(predicate,
                               applicationBuilder => applicationBuilder
                                   .UseMiddleware<JalnovikResponseWrapperMiddleware>());
    }
}
