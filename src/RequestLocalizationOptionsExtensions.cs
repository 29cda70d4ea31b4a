using Microsoft.AspNetCore.Builder;

namespace Jalnovik.AspNetCore;

/// <summary>
/// Provides extension methods for <see cref="RequestLocalizationOptions" />.
/// </summary>
public static class RequestLocalizationOptionsExtensions
{
    /// <summary>
    /// Creates an action that copies the settings of <paramref name="options" /> onto other options: the default
    /// request culture, the supported cultures and UI cultures, the culture providers, and the fallback,
    /// user-override and response-header flags.
    /// </summary>
    public static Action<RequestLocalizationOptions> ToAction(this RequestLocalizationOptions options)
        => target =>
        {
            target.DefaultRequestCulture = options.DefaultRequestCulture;
            target.SupportedCultures = options.SupportedCultures;
            target.SupportedUICultures = options.SupportedUICultures;
            target.RequestCultureProviders = [.. options.RequestCultureProviders];
            target.FallBackToParentCultures = options.FallBackToParentCultures;
            target.FallBackToParentUICultures = options.FallBackToParentUICultures;
            target.CultureInfoUseUserOverride = options.CultureInfoUseUserOverride;
            target.ApplyCurrentCultureToResponseHeaders = options.ApplyCurrentCultureToResponseHeaders;
        };
}
