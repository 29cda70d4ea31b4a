/*
 * Each time value providers are built for an action, adds a claims value provider over the
 * request's current user, tagged with the shared claims binding source.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Jalnovik.AspNetCore.ModelBinding;

internal class ClaimsValueProviderFactory : IValueProviderFactory {
  public Task CreateValueProviderAsync([NotNull] ValueProviderFactoryContext context) {
    context.ValueProviders.Add(new ClaimsValueProvider(ClaimsBindingSource.BindingSource, context.ActionContext.HttpContext.User));
    return Task.CompletedTask;
  }
}
