using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;

namespace Jalnovik.AspNetCore;

/// <summary>
/// Represents a base class for API controllers.
/// </summary>
[ApiController]
[ProducesResponseType(typeof(ProblemDetails), 400, "application/problem+json")]
[ProducesResponseType(typeof(ProblemDetails), 401, "application/problem+json")]
[ProducesResponseType(typeof(ProblemDetails), 403, "application/problem+json")]
[ProducesResponseType(typeof(ProblemDetails), 405, "application/problem+json")]
[ProducesResponseType(typeof(ProblemDetails), 408, "application/problem+json")]
[ProducesResponseType(typeof(ProblemDetails), 409, "application/problem+json")]
[ProducesResponseType(typeof(ProblemDetails), 415, "application/problem+json")]
[ProducesResponseType(typeof(ProblemDetails), 422, "application/problem+json")]
[ProducesResponseType(typeof(ProblemDetails), 424, "application/problem+json")]
[ProducesResponseType(typeof(ProblemDetails), 500, "application/problem+json")]
[ProducesResponseType(typeof(ProblemDetails), 502, "application/problem+json")]
[ProducesResponseType(typeof(ProblemDetails), 503, "application/problem+json")]
[ProducesResponseType(typeof(ProblemDetails), 504, "application/problem+json")]
public abstract class ApiControllerBase : ControllerBase
{
    /// <summary>
    /// Creates an <see cref="FailedDependencyResult"/> that produces an
    /// empty 424 - Failed Dependency response.
    /// </summary>
    [NonAction]
    public virtual FailedDependencyResult FailedDependency()
    {
        return new FailedDependencyResult();
    }

    /// <summary>
    /// Creates an <see cref="FailedDependencyObjectResult"/> that produces a
    /// 424 Failed Dependency response with the given value.
    /// </summary>
    [NonAction]
    public virtual FailedDependencyObjectResult FailedDependency([ActionResultObjectValue] object? value)
    {
        return new FailedDependencyObjectResult(value);
    }
}
