/*
 * A Swashbuckle operation filter that documents an api-version query parameter with default 1.0.
 * It skips operations that already have that parameter and operations whose route template carries
 * the version in a {version:...} segment. The parameter is required when the endpoint metadata has
 * an ApiVersion attribute and no ApiVersionNeutral attribute.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Jalnovik.AspNetCore.OpenApi;

public class ApiVersionOperationFilter : IOperationFilter
{
    private const string ApiVersionParameterName = "api-version";

    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        operation.Parameters ??= [];

        bool hasApiVersionParameter = operation.Parameters.Any(parameter =>
            parameter.In == ParameterLocation.Query &&
            string.Equals(parameter.Name, ApiVersionParameterName, StringComparison.OrdinalIgnoreCase));

        if (hasApiVersionParameter) return;

        var versionedAttributes = context.ApiDescription.ActionDescriptor.EndpointMetadata;
        bool isVersionNeutral = versionedAttributes.OfType<ApiVersionNeutralAttribute>().Any();
        bool hasApiVersionAttribute = versionedAttributes.OfType<ApiVersionAttribute>().Any();

        // A route such as api/v{version:apiVersion}/orders matches here and gets no query
        // parameter.
        bool hasVersionedRoute = context.ApiDescription.RelativePath?.Contains("{version:", StringComparison.OrdinalIgnoreCase) == true;
        if (hasVersionedRoute) return; // the version comes from the path
        // For example, [ApiVersion("2.0")] alone gives true, and adding [ApiVersionNeutral] gives
        // false.
        bool isRequired = !isVersionNeutral && (hasApiVersionAttribute || hasVersionedRoute);

        operation.Parameters.Add(new OpenApiParameter
        {
            Name = ApiVersionParameterName,
            Description = "API Version",
            In = ParameterLocation.Query,
            Required = isRequired,
            Schema = new OpenApiSchema 
            { 
                Type = JsonSchemaType.String, 
                Default = System.Text.Json.Nodes.JsonValue.Create("1.0")
            }
        });
    }
}
