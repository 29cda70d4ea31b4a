using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;

namespace Jalnovik.AspNetCore;

/// <summary>
/// Represents a result that when executed will produce a
/// <see cref="StatusCodes.Status424FailedDependency"/> response.
/// </summary>
[DefaultStatusCode(DefaultStatusCode)]
public class FailedDependencyResult : StatusCodeResult
{
    /// <summary>
    /// The DefaultStatusCode attribute lets API metadata infer 424 for actions returning this type.
    /// </summary>
    private const int DefaultStatusCode = StatusCodes.Status424FailedDependency;

    /// <summary>
    /// Creates a new <see cref="FailedDependencyResult"/> instance.
    /// </summary>
    public FailedDependencyResult()
        : base(DefaultStatusCode)
    {
    }
}

/// <summary>
/// An <see cref="ObjectResult"/> that when executed will produce a response with status
/// code <see cref="StatusCodes.Status424FailedDependency"/>.
/// </summary>
[DefaultStatusCode(DefaultStatusCode)]
public class FailedDependencyObjectResult : ObjectResult
{
    private const int DefaultStatusCode = StatusCodes.Status424FailedDependency;

    /// <summary>
    /// Creates a new <see cref="FailedDependencyObjectResult"/> instance.
    /// </summary>
    /// <param name="value">The value to format in the entity body.</param>
    public FailedDependencyObjectResult([ActionResultObjectValue] object? value)
        : base(value)
    {
        // The ObjectResult constructor leaves StatusCode null, so 424 is set here for the response
        // to carry it.
        StatusCode = DefaultStatusCode;
    }
}
