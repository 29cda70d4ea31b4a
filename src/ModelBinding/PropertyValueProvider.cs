/*
 * Supplies model-binding values from a dictionary of objects, looking names up as keys and turning
 * each found value into an invariant-culture string.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Jalnovik.AspNetCore.ModelBinding;

internal class PropertyValueProvider(
  BindingSource bindingSource,
  IDictionary<object, object?> properties
) : BindingSourceValueProvider(bindingSource) {
  #region IValueProvider members

  /// <inheritdoc/>
  public override bool ContainsPrefix(string prefix) => properties.ContainsKey(prefix);

  /// <inheritdoc/>
  public override ValueProviderResult GetValue(string key) => properties.TryGetValue(key, out object? value) ? new(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture) : ValueProviderResult.None;

  #endregion
}
