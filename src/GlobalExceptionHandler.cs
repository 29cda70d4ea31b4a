/*
 * Turns unhandled request exceptions into log entries and, only when the host runs in the Staging
 * environment, into a problem-details response. TryHandleAsync first logs through LogException,
 * which picks a log level from the exception type. In Staging it builds a ProblemDetails whose
 * status and title come from the two static mapping switches, adds correlation extensions and
 * writes it through the injected problem-details service. In every other environment it returns
 * false, so later handlers or the default pipeline produce the response.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;

namespace Jalnovik.AspNetCore;

public class GlobalExceptionHandler : IExceptionHandler
{
    private readonly ILogger<GlobalExceptionHandler> logger;
    private readonly IProblemDetailsService problemDetailsService;
    private readonly IHostEnvironment hostEnvironment;
    
    public GlobalExceptionHandler(ILogger<GlobalExceptionHandler> logger, IHostEnvironment hostEnvironment, IProblemDetailsService problemDetailsService)
    {
        this.logger = logger;
        this.hostEnvironment = hostEnvironment;
        this.problemDetailsService = problemDetailsService;
    }

    public async ValueTask<bool> TryHandleAsync(
        HttpContext httpContext,
        Exception exception,
        CancellationToken cancellationToken)
    {
        // Unpack aggregate exceptions to log each inner exception              
        if (exception is AggregateException aggregateException)
        {
            // Flatten unwraps nested aggregates down to their leaf exceptions; the aggregate
            // itself is still logged below, so an aggregate holding two exceptions yields three
            // log entries.
            var flattened = aggregateException.Flatten();
            foreach (var innerException in flattened.InnerExceptions)
            {
                this.LogException(httpContext, innerException);
            }
        }

        this.LogException(httpContext, exception);

        // The response is written only in Staging; elsewhere the exception is logged but left
        // unhandled.
        if (this.hostEnvironment.IsStaging())
        {
            // Status is mapped before the title because the fallback title depends on it.
            var statusCode = GlobalExceptionHandler.MapProblemDetailStatusCode(exception);
            var title = GlobalExceptionHandler.MapProblemDetailTitle(exception, statusCode);
            // The detail exposes the runtime type name and message, e.g. "KeyNotFoundException:
            // ..." followed by that exception's message.
            var detail = $"{exception.GetType().Name}: {exception.Message}";

            var problem = new ProblemDetails()
            {
                Status = statusCode,
                Title = title,
                Type = $"https://httpstatuses.com/{statusCode}",
                Detail = detail,
                Instance = httpContext.Request.Path
            };

            // Trace identifier lets a client report correlate with the log entries written above.
            problem.Extensions["traceId"] = httpContext.TraceIdentifier;

            // Uses the caller's X-Request-ID header when present, otherwise falls back to the
            // trace identifier; several header values are joined into one string by
            // StringValues.ToString.
            problem.Extensions["requestId"] =
                httpContext.Request.Headers.TryGetValue("X-Request-ID", out var rid)
                    ? rid.ToString()
                    : httpContext.TraceIdentifier;

            problem.Extensions["method"] = httpContext.Request.Method;
            problem.Extensions["path"] = httpContext.Request.Path.ToString();

            // Enrich known cancellation        
            if (exception is OperationCanceledException)
            {
                // The mapped status is already 499 for cancellations; this block mainly replaces
                // the type, title and detail with fixed wording.
                problem.Status = StatusCodes.Status499ClientClosedRequest; // Nginx convention — commonly logged     
                problem.Type = "about:blank";
                problem.Title = "Client Closed Request";
                problem.Detail =
                    "The operation was canceled (likely by the client disconnecting).";
            }


            // Discards status, headers and buffered body set before the exception so they don't
            // mix with the problem response.
            httpContext.Response.Clear();

            // Status is always set by this point, so the 500 fallback only applies if that
            // assignment is changed.
            httpContext.Response.StatusCode = problem.Status ?? StatusCodes.Status500InternalServerError;
            httpContext.Response.ContentType = "application/problem+json";

            // The exception is passed along with the problem so the writer can use it.
            await this.problemDetailsService.WriteAsync(new()
            {
                HttpContext = httpContext,
                ProblemDetails = problem,
                Exception = exception
            }).ConfigureAwait(false);
            
            // Returning true stops other exception handlers from running for this request.
            return true; // handled                                  
        }

        // Let ASP.NET Core emit a generic 500 or route to UseExceptionHandler.     
        return false;
    }

    private void LogException(HttpContext httpContext, Exception exception)
    {
        // Arms match top to bottom on the runtime type, so TaskCanceledException, being an
        // OperationCanceledException, logs at Information, and FileNotFoundException is caught by
        // the IOException pattern too.
        var logLevel = exception switch
        {
            OperationCanceledException => LogLevel.Information,
            ArgumentException => LogLevel.Warning,
            KeyNotFoundException => LogLevel.Warning,
            UnauthorizedAccessException => LogLevel.Warning,
            TimeoutException => LogLevel.Warning,
            InvalidOperationException => LogLevel.Error,
            HttpRequestException => LogLevel.Error,
            FileNotFoundException or IOException => LogLevel.Error,            
            _ => LogLevel.Error
        };

        // Request may be null here, so method and path fall back to a placeholder rather than
        // throwing inside the handler.
        var method = httpContext.Request?.Method ?? "<unknown>";
        var path = httpContext.Request?.Path.ToString() ?? "<unknown>";
        var message = $"Unhandled exception during request {method} {path}";
        
        // Dispatches to the level-specific logger method chosen above, passing the exception so
        // its stack trace is recorded.
        switch (logLevel)
        {
            case LogLevel.Trace:
                this.logger.LogTrace(exception, message);
                break;
            case LogLevel.Debug:
                this.logger.LogDebug(exception, message);
                break;
            case LogLevel.Information:
                this.logger.LogInformation(exception, message);
                break;
            case LogLevel.Warning:
                this.logger.LogWarning(exception, message);
                break;
            case LogLevel.Error:
                this.logger.LogError(exception, message);
                break;
            case LogLevel.Critical:                
                this.logger.LogCritical(exception, message);
                break;
        }
    }
    
    /// <summary>
    /// Order matters: ArgumentNullException precedes ArgumentException and FileNotFoundException
    /// precedes IOException, so a missing file gives 404 rather than 503. An HttpRequestException
    /// carrying 502 yields 502; one without a status code falls through to 500.
    /// </summary>
    private static int MapProblemDetailStatusCode(Exception ex) => ex switch
    {
        OperationCanceledException          => StatusCodes.Status499ClientClosedRequest,
        ArgumentNullException               => StatusCodes.Status400BadRequest,
        ArgumentException                   => StatusCodes.Status400BadRequest,
        KeyNotFoundException                => StatusCodes.Status404NotFound,
        UnauthorizedAccessException         => StatusCodes.Status401Unauthorized,
        TimeoutException                    => StatusCodes.Status504GatewayTimeout,
        InvalidOperationException           => StatusCodes.Status409Conflict,
        FileNotFoundException               => StatusCodes.Status404NotFound,
        IOException                         => StatusCodes.Status503ServiceUnavailable,
        HttpRequestException hre when hre.StatusCode.HasValue
                                            => (int)hre.StatusCode.Value,
        _                                   => StatusCodes.Status500InternalServerError
    };

    /// <summary>
    /// Titles follow the same type order as the status map; an HttpRequestException always gets
    /// "HTTP request failed." whatever its status, and the fallback arm picks its text from the
    /// mapped status.
    /// </summary>
    private static string MapProblemDetailTitle(Exception ex, int statusCode) => ex switch
    {
        OperationCanceledException          => "Client Closed Request",
        ArgumentNullException               => "Invalid or missing argument.",
        ArgumentException                   => "Invalid argument.",
        KeyNotFoundException                => "Resource not found.",
        UnauthorizedAccessException         => "Unauthorized.",
        TimeoutException                    => "Upstream timeout.",
        InvalidOperationException           => "Invalid operation.",
        FileNotFoundException               => "File not found.",
        IOException                         => "I/O error.",
        HttpRequestException                => "HTTP request failed.",
        _                                   => statusCode == StatusCodes.Status500InternalServerError ? "Internal Server Error" : "Request failed."
    };
}
