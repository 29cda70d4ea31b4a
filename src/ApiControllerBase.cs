/*
 * Provides an abstract base for API controllers. Its attributes declare ProblemDetails bodies in
 * application/problem+json for a fixed set of 4xx and 5xx status codes, so those responses are
 * documented on every derived action. Two FailedDependency helpers build 424 results, one empty
 * and one with a body. Both are marked NonAction so routing never exposes them as endpoints, and
 * both are virtual so derived controllers can override them.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;

namespace Jalnovik.AspNetCore;

/// <summary>
/// Represents a base class for API controllers.
/// </summary>
[ApiController]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest, "application/problem+json")]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized, "application/problem+json")]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden, "application/problem+json")]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status405MethodNotAllowed, "application/problem+json")]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status408RequestTimeout, "application/problem+json")]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict, "application/problem+json")]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status415UnsupportedMediaType, "application/problem+json")]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status422UnprocessableEntity, "application/problem+json")]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status424FailedDependency, "application/problem+json")]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError, "application/problem+json")]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status502BadGateway, "application/problem+json")]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status503ServiceUnavailable, "application/problem+json")]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status504GatewayTimeout, "application/problem+json")]
public abstract class ApiControllerBase : ControllerBase
{
    /// <summary>
    /// Creates an <see cref="FailedDependencyResult"/> that produces an
    /// empty 424 - Failed Dependency response.
    /// </summary>
    [NonAction]
    public virtual FailedDependencyResult FailedDependency()
    {
        // The result carries status 424 and no body of its own.
        return new FailedDependencyResult();
    }

    /// <summary>
    /// Creates an <see cref="FailedDependencyObjectResult"/> that produces a
    /// 424 Failed Dependency response with the given value.
    /// </summary>
    [NonAction]
    public virtual FailedDependencyObjectResult FailedDependency([ActionResultObjectValue] object? value)
    {
        // A null value is allowed. The status is fixed to 424 in the result's constructor, and the
        // body is formatted through content negotiation like any ObjectResult.
        return new FailedDependencyObjectResult(value);
    }
}
