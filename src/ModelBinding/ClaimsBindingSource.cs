/*
 * Defines one shared binding source with id "Claims" that is not greedy and marked as coming from
 * the request.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Jalnovik.AspNetCore.ModelBinding;

internal class ClaimsBindingSource : BindingSource {
  private ClaimsBindingSource() : base(
    "Claims", "ClaimsBindingSource", false, true
  ) { }

  public static readonly ClaimsBindingSource BindingSource = new();
}
