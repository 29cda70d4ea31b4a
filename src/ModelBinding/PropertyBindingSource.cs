/*
 * Defines one shared binding source with id "Properties" that is not greedy and marked as coming
 * from the request.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Jalnovik.AspNetCore.ModelBinding;

internal class PropertyBindingSource : BindingSource {
  private PropertyBindingSource() : base(
    "Properties", "PropertyBindingSource", false, true
  ) { }

  public static readonly PropertyBindingSource BindingSource = new();
}
