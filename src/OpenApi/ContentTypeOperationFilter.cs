/*
 * A Swashbuckle operation filter for operations whose relative path contains none of the
 * configured OData route component keys. For each of their responses it replaces the content map
 * with four fixed media types and adds application/problem+json for common error status codes.
 * Operations on OData routes are left untouched.
 */
using Microsoft.AspNetCore.OData;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Jalnovik.AspNetCore.OpenApi;

public class ContentTypeOperationFilter : IOperationFilter
{
    private readonly IServiceProvider serviceProvider;

    public ContentTypeOperationFilter(IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider;
    }
    
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        string? relativePath = context.ApiDescription.RelativePath;
        var options = serviceProvider.GetService<IOptions<ODataOptions>>();
        // The route component keys are route prefixes, and the test below is a case-sensitive
        // substring match, so a key odata matches the path odata/Orders but not OData/Orders.
        if (options.Value != null)
        {
            // OData
            if (!options.Value.RouteComponents.Keys.Any(key => relativePath!.Contains(key)))
            {
                string[] errorStatusCodes = ["400", "401", "403", "404", "500"];

                foreach (var response in operation.Responses)
                {
                    if (response.Value is not OpenApiResponse openApiResponse)
                        continue;

                    // Any content already documented for the response, schemas included, is
                    // discarded.
                    openApiResponse.Content = new Dictionary<string, OpenApiMediaType>(StringComparer.Ordinal)
                    {
                        ["application/json"] = new OpenApiMediaType(),
                        ["application/octet-stream"] = new OpenApiMediaType(),
                        ["application/x-www-form-urlencoded"] = new OpenApiMediaType(),
                        ["text/plain"] = new OpenApiMediaType()
                    };

                    // Status keys are compared ordinally, so 404 gains a fifth media type while
                    // 200 keeps four.
                    if (errorStatusCodes.Contains(response.Key, StringComparer.Ordinal))
                    {
                        openApiResponse.Content.TryAdd("application/problem+json", new OpenApiMediaType());
                    }
                }

            }
        }
    }
};
