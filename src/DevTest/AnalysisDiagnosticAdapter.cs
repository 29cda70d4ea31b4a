/*
 * Logs the middleware-analysis diagnostic events raised when a middleware starts, throws or
 * finishes. Each handler builds a MiddlewareAnalysisLog from the event values plus the request
 * path, and passes it with a readable message to the LogMiddlewareAnalysis logger extension.
 * DiagnosticName binds each method to one event name, and the adapter fills the parameters from
 * the event payload by name.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DiagnosticAdapter;
using Microsoft.Extensions.Logging;

namespace Jalnovik.AspNetCore.DevTest;

public class AnalysisDiagnosticAdapter(ILogger<AnalysisDiagnosticAdapter> logger)
{
  /// <summary>
  /// These strings must match the emitted event names exactly, or the handlers never run.
  /// </summary>
  public const string AspNetCoreMiddlewareStarting = "Microsoft.AspNetCore.MiddlewareAnalysis.MiddlewareStarting";
  public const string AspNetCoreMiddlewareException = "Microsoft.AspNetCore.MiddlewareAnalysis.MiddlewareException";
  public const string AspNetCoreMiddlewareFinished = "Microsoft.AspNetCore.MiddlewareAnalysis.MiddlewareFinished";

  private readonly ILogger<AnalysisDiagnosticAdapter> logger = logger;

  [DiagnosticName(AspNetCoreMiddlewareStarting)]
  public void OnMiddlewareStarting(HttpContext httpContext, string name, Guid instance, long timestamp)
  {
    // A start event carries no duration, so 0 is recorded.
    MiddlewareAnalysisLog info = new()
    {
      Name = name,
      Path = httpContext.Request.Path,
      Instance = instance,
      Timestamp = timestamp,
      Duration = 0
    };
    logger.LogMiddlewareAnalysis(info, $"MiddlewareStarting: '{name}'; Request Path: '{httpContext.Request.Path}'", null);
  }

  [DiagnosticName(AspNetCoreMiddlewareException)]
  public void OnMiddlewareException(Exception exception, HttpContext httpContext, string name, Guid instance, long timestamp, long duration)
  {
    MiddlewareAnalysisLog info = new()
    {
      Name = name,
      Path = httpContext.Request.Path,
      Instance = instance,
      Timestamp = timestamp,
      Duration = duration
    };
    // The exception is passed as well as its message, so the logger gets the full exception.
    logger.LogMiddlewareAnalysis(info, $"MiddlewareException: '{name}'; '{exception.Message}'", exception);
  }

  [DiagnosticName(AspNetCoreMiddlewareFinished)]
  public void OnMiddlewareFinished(HttpContext httpContext, string name, Guid instance, long timestamp, long duration)
  {
    MiddlewareAnalysisLog info = new()
    {
      Name = name,
      Path = httpContext.Request.Path,
      Instance = instance,
      Timestamp = timestamp,
      Duration = duration
    };
    // The status code is read when the middleware finishes, so it shows the response as it stands
    // then.
    logger.LogMiddlewareAnalysis(info, $"MiddlewareFinished: '{name}'; Status: '{httpContext.Response.StatusCode}'; Request Path: '{httpContext.Request.Path}'", null);
  }
}

/// <summary>
/// Instance, Timestamp and Duration are copied from the event unchanged.
/// </summary>
public class MiddlewareAnalysisLog
{
  public string? Name { get; set; }
  public string? Path { get; set; }
  public Guid Instance { get; set; }
  public long Timestamp { get; set; }
  public long Duration { get; set; }
}
