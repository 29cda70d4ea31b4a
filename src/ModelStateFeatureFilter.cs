/*
 * Action filter that, before the action runs, stores the action's ModelStateDictionary as a
 * request feature so code holding only the HttpContext can reach it.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Jalnovik.AspNetCore;

internal class ModelStateFeatureFilter() : IAsyncActionFilter {
  public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next) {
    // The feature is keyed by the private nested type, and it is set before next() so the action
    // and later filters can see it.
    context.HttpContext.Features.Set(new ModelStateFeature(context.ModelState));
    await next().ConfigureAwait(false);
  }

  private sealed class ModelStateFeature(ModelStateDictionary state) {
    public ModelStateDictionary ModelState { get; set; } = state;
  }
}
