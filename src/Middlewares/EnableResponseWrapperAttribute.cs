namespace Jalnovik.AspNetCore.Middlewares;

/// <summary>
/// Enables the Jalnovik response wrapper for a specific action or controller.
/// Use this to override global configuration when only wrapping specific endpoints.
/// </summary>
/// <param name="wrapSuccessResponses">Whether to wrap successful (2xx) responses. Defaults to false.</param>
/// <param name="wrapErrorResponses">Whether to wrap error (4xx/5xx) responses. Defaults to false.</param>
/// <param name="wrapPlainTextContent">Whether to wrap plain text content. Defaults to true.</param>
/// <example>
/// <code>
/// [EnableJalnovikResponseWrapper(wrapSuccessResponses: true)]
/// public class UsersController : ControllerBase
/// {
///     // This endpoint will use wrapper regardless of global configuration
///     [HttpGet]
///     public IActionResult GetUsers() => Ok(users);
///     
///     // This endpoint will not be wrapped
///     [DisableJalnovikResponseWrapper]
///     [HttpGet("download")]
///     public IActionResult DownloadFile() => File(bytes, "image/png");
/// }
/// </code>
/// </example>
/// <remarks>
/// <para>
/// This attribute overrides global configuration but can be overridden by 
/// <see cref="DisableJalnovikResponseWrapperAttribute"/> at the method level.
/// </para>
/// <para>
/// Precedence: Method &gt; Controller &gt; Global Config
/// </para>
/// </remarks>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
public sealed class EnableJalnovikResponseWrapperAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="EnableJalnovikResponseWrapperAttribute"/> class.
    /// </summary>
    /// <param name="wrapSuccessResponses">Whether to wrap successful (2xx) responses.</param>
    /// <param name="wrapErrorResponses">Whether to wrap error (4xx/5xx) responses.</param>
    /// <param name="wrapPlainTextContent">Whether to wrap plain text content.</param>
    public EnableJalnovikResponseWrapperAttribute(
        bool wrapSuccessResponses = false, 
        bool wrapErrorResponses = false,
        bool wrapPlainTextContent = true)
    {
        // Properties are get-only and assigned only here, so an attribute instance's flags are
        // fixed once it is constructed.
        WrapSuccessResponses = wrapSuccessResponses;
        // Success and error wrapping both default to false, so a bare
        // [EnableJalnovikResponseWrapper] opts into neither status class by its own arguments;
        // callers must name the ones they want.
        WrapErrorResponses = wrapErrorResponses;
        // Plain-text wrapping is the only flag that defaults to true; pass false explicitly for
        // endpoints that must return raw strings.
        WrapPlainTextContent = wrapPlainTextContent;
    }

    /// <summary>
    /// Gets a value indicating whether to wrap successful responses.
    /// </summary>
    public bool WrapSuccessResponses { get; }

    /// <summary>
    /// Gets a value indicating whether to wrap error responses.
    /// </summary>
    public bool WrapErrorResponses { get; }

    /// <summary>
    /// Gets a value indicating whether to wrap plain text content.
    /// </summary>
    public bool WrapPlainTextContent { get; }
}
