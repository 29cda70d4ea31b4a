/*
 * For each action parameter whose type is constructed from Delta<>, the filter removes the
 * operation parameter with the same name and sets the request body to an open JSON object. Clients
 * then see a free-form partial-update payload instead of a query parameter. Apply runs once per
 * operation and keeps no state between calls.
 */
using Microsoft.AspNetCore.OData.Deltas;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Jalnovik.AspNetCore.OpenApi;

/// <summary>
/// Adds a request body schema to any controller action that has a Delta&lt;T&gt; parameter,
/// removing the Delta&lt;T&gt; query parameter that would otherwise be generated.
/// </summary>
public class ODataDeltaOperationFilter : IOperationFilter
{
    /// <inheritdoc />
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        var deltaGenericType = typeof(Delta<>);

        // The generic type definition is compared, so Delta<Order> and Delta<Customer> both match,
        // while non-generic types are excluded by the IsGenericType check before the call.
        var deltaParams = context.ApiDescription.ParameterDescriptions
            .Where(p => p.Type != null
                && p.Type.IsGenericType
                && p.Type.GetGenericTypeDefinition() == deltaGenericType)
            .ToList();

        foreach (var deltaParam in deltaParams)
        {
            operation.Parameters ??= [];
            // Names are compared ordinally and case-sensitively, so a generated parameter whose
            // name differs only in case stays on the operation.
            var parameter = operation.Parameters.FirstOrDefault(p => p.Name == deltaParam.Name);
            if (parameter is not null)
            {
                operation.Parameters.Remove(parameter);
            }

            // Each matching parameter assigns a new body of the same shape, so two Delta
            // parameters still leave a single body.
            operation.RequestBody = new OpenApiRequestBody
            {
                Description = "Partial update payload for OData PATCH requests. Only include the properties you want to update.",
                Required = true,
                Content = new Dictionary<string, OpenApiMediaType>(StringComparer.OrdinalIgnoreCase)
                {
                    ["application/json"] = new OpenApiMediaType
                    {
                        Schema = new OpenApiSchema
                        {
                            Type = JsonSchemaType.Object,
                            AdditionalPropertiesAllowed = true
                        }
                    }
                }
            };
        }
    }
}
