namespace Jalnovik.AspNetCore.Middlewares;

/// <summary>
/// Disables the response wrapper for a specific action or controller.
/// Takes precedence over <see cref="EnableJalnovikResponseWrapperAttribute"/>.
/// </summary>
/// <example>
/// <code>
/// [DisableJalnovikResponseWrapper]
/// public class FilesController : ControllerBase
/// {
///     public IActionResult Download() => File(bytes, "image/png");
/// }
/// </code>
/// </example>
/// <remarks>
/// <para>
/// This attribute takes precedence over both global configuration and <see cref="EnableJalnovikResponseWrapperAttribute"/>.
/// </para>
/// <para>
/// Useful for:
/// <list type="bullet">
/// <item>File downloads and binary responses</item>
/// <item>API endpoints that must match a specific contract</item>
/// <item>Legacy endpoints that cannot be modified</item>
/// <item>Webhook endpoints that expect raw responses</item>
/// </list>
/// </para>
/// </remarks>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
public sealed class DisableJalnovikResponseWrapperAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DisableJalnovikResponseWrapperAttribute"/> class.
    /// </summary>
    public DisableJalnovikResponseWrapperAttribute()
    {
    }
}
