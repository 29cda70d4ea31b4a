using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Mvc;

namespace Jalnovik.AspNetCore.ModelBinding;

/// <summary>
/// An extension class for adding a property value to <see cref="ModelBindingContext"/>.
/// </summary>
public static class PropertyValueProviderExtensions {
  #region PropertyValueProvider extension methods

  /// <summary>
  /// Adds a property value provider.
  /// </summary>
  public static void AddPropertyValueProvider([NotNull] this MvcOptions options) {
    // Appended last, so factories already registered are consulted first when a parameter has no
    // binding source attribute.
    options.ValueProviderFactories.Add(new PropertyValueProviderFactory());
  }

  #endregion
}
