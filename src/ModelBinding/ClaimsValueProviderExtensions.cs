using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Mvc;

namespace Jalnovik.AspNetCore.ModelBinding;

/// <summary>
/// An extension class for adding a claims value to <see cref="ModelBindingContext"/>.
/// </summary>
public static class ClaimsValueProviderExtensions {
  #region ClaimsValueProvider extension methods

  /// <summary>
  /// Adds a claims value provider.
  /// </summary>
  public static void AddClaimsValueProvider([NotNull] this MvcOptions options) {
    // Appended last, so factories already registered are consulted first when a parameter has no
    // binding source attribute.
    options.ValueProviderFactories.Add(new ClaimsValueProviderFactory());
  }

  #endregion
}
