/*
 * Supplies model-binding values from the current user's claims, matching model names against claim
 * types.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Jalnovik.AspNetCore.ModelBinding;

internal class ClaimsValueProvider(
  BindingSource bindingSource,
  ClaimsPrincipal claimsPrincipal
) : BindingSourceValueProvider(bindingSource) {
  private readonly ClaimsPrincipal claimsPrincipal = claimsPrincipal;

  #region IValueProvider members

  /// <inheritdoc/>
  public override bool ContainsPrefix(string prefix) =>
    claimsPrincipal.HasClaim(claim => string.Equals(claim.Type, prefix, StringComparison.Ordinal))
  ;

  /// <inheritdoc/>
  public override ValueProviderResult GetValue(string key) {
    // Takes the value of every claim with this type, so two claims of one type give a two-element
    // result that can bind to a collection.
    string[] claimValues = claimsPrincipal.FindAll(key).Select(claim => claim.Value).ToArray();
    // With no match, it returns None so the binder treats the value as absent.
    if (claimValues.Length == 0) return ValueProviderResult.None;

    // Values are parsed with the invariant culture, whatever the request's culture is.
    return new(claimValues, CultureInfo.InvariantCulture);
  }

  #endregion
}
