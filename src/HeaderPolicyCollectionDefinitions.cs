using Microsoft.AspNetCore.Builder;

namespace Jalnovik.AspNetCore;

/// <summary>
/// Provides the security header policies of the Jalnovik pipelines.
/// </summary>
public static class HeaderPolicyCollectionDefinitions
{
    /// <summary>
    /// Gets the default security headers (X-Content-Type-Options, X-Frame-Options, Referrer-Policy and the rest
    /// of NetEscapades' default set).
    /// </summary>
    public static HeaderPolicyCollection GetDefaultSecurityHeaders()
        => new HeaderPolicyCollection().AddDefaultSecurityHeaders();
}
