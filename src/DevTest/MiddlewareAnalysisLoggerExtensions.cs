using Microsoft.Extensions.Logging;

namespace Jalnovik.AspNetCore.DevTest;

/// <summary>
/// Logs the middleware analysis events of <see cref="AnalysisDiagnosticAdapter" />.
/// </summary>
public static class MiddlewareAnalysisLoggerExtensions
{
    /// <summary>
    /// Logs <paramref name="message" /> with the fields of <paramref name="log" /> as structured values:
    /// at <see cref="LogLevel.Error" /> when <paramref name="exception" /> is given, else at <see cref="LogLevel.Debug" />.
    /// </summary>
    public static void LogMiddlewareAnalysis(this ILogger logger, MiddlewareAnalysisLog log, string message, Exception? exception)
    {
        logger.Log(
            exception is null ? LogLevel.Debug : LogLevel.Error,
            exception,
            "{Message} (Name: {Name}, Path: {Path}, Instance: {Instance}, Timestamp: {Timestamp}, Duration: {Duration})",
            message, log.Name, log.Path, log.Instance, log.Timestamp, log.Duration);
    }
}
