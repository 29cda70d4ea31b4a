using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Jalnovik.AspNetCore.ModelBinding;

internal class PropertyValueProvider(
  BindingSource bindingSource
) : BindingSourceValueProvider(bindingSource) {
  #region IValueProvider members

  /// <inheritdoc/>
  public override bool ContainsPrefix(string prefix) => true;

  /// <inheritdoc/>
  public override ValueProviderResult GetValue(string key) => new((Microsoft.Extensions.Primitives.StringValues)"mock data", CultureInfo.InvariantCulture);

  #endregion
}
