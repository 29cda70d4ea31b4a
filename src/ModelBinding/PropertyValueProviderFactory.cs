/*
 * Each time value providers are built, adds a property value provider over the action descriptor's
 * property bag, so values come from action metadata instead of request data.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Jalnovik.AspNetCore.ModelBinding;

internal class PropertyValueProviderFactory : IValueProviderFactory {
  public Task CreateValueProviderAsync([NotNull] ValueProviderFactoryContext context) {
    context.ValueProviders.Add(new PropertyValueProvider(PropertyBindingSource.BindingSource, context.ActionContext.ActionDescriptor.Properties));
    return Task.CompletedTask;
  }
}
