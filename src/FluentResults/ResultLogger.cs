/*
 * Declares two mutable data holders, one for a success flag and one for a message-and-code error,
 * plus an IResultLogger that forwards FluentResults log calls to an injected ILogger.
 */
using FluentResults;
using Microsoft.Extensions.Logging;

namespace Jalnovik.AspNetCore.FluentResults;

public class FluentWebResult(bool isSuccess, IEnumerable<FluentWebResultError> errors) {
    public bool IsSuccess { get; set; } = isSuccess;
    public IEnumerable<FluentWebResultError> Errors { get; set; } = errors;
}

public class FluentWebResultError(string message, string code) {
    public string Message { get; set; } = message;
    public string Code { get; set; } = code;
}

public class CustomResultLogger(ILogger logger) : IResultLogger {
    private readonly ILogger logger = logger;

    public void Log(string context, string content, ResultBase result, LogLevel logLevel) {
        // Passes the reasons' messages, the content and the context as template arguments in that
        // order; the generic overload below differs only in using TContext's full type name as the
        // context.
        logger.Log(logLevel, "Result: {0} {1} <{2}>", result.Reasons.Select(reason => reason.Message), content, context);
    }

    public void Log<TContext>(string content, ResultBase result, LogLevel logLevel) {
        logger.Log(logLevel, "Result: {0} {1} <{2}>", result.Reasons.Select(reason => reason.Message), content, typeof(TContext).FullName);
    }
}
