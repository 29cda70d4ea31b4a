using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.OData.Deltas;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.OpenApi;
namespace Jalnovik.AspNetCore.OpenApi;

/// <summary>
/// An operation transformer that fixes PATCH operations to use
/// the correct delta request body as well as remove any parameters
/// that are parsed out separately.
/// </summary>
public sealed class ODataDeltaOperationTransformer : IOpenApiOperationTransformer {
    public Task TransformAsync(OpenApiOperation operation, OpenApiOperationTransformerContext context, CancellationToken cancellationToken) {
        // 1. Detect Delta parameters
        var deltaGenericType = typeof(Delta<>);

        // Matches any closed Delta<T>, such as Delta<Customer>; non-generic types are filtered out
        // first because GetGenericTypeDefinition throws on them.
        var deltaParams = context.Description.ParameterDescriptions
            .Where(p => p.Type is not null && p.Type.IsGenericType && p.Type.GetGenericTypeDefinition() == deltaGenericType)
            .ToList();

        // Without a Delta<T> parameter the operation stays as generated; otherwise its request
        // body is always replaced with a required, open JSON object.
        if (deltaParams.Count is 0) {
            return Task.CompletedTask; // No Delta<T> in this action
        }

        // 2. Remove those parameters from the OpenAPI operation
        if (operation.Parameters is not null) {
            foreach (var deltaParam in deltaParams) {
                // Find the corresponding parameter in the operation
                var opParam = operation.Parameters.FirstOrDefault(p => string.Equals(p.Name, deltaParam.Name, StringComparison.Ordinal));

                if (opParam is not null) {
                    operation.Parameters.Remove(opParam);
                }
            }
        }

        // 3. Build a request body that represents a partial update
        operation.RequestBody = new OpenApiRequestBody {
            Description = "Partial update payload for OData PATCH requests. Only include the properties you want to update.",
            Required = true,
            Content = new Dictionary<string, OpenApiMediaType>(StringComparer.OrdinalIgnoreCase) {
                ["application/json"] = new() {
                    Schema = new OpenApiSchema {
                        Type = Microsoft.OpenApi.JsonSchemaType.Object,
                        AdditionalPropertiesAllowed = true
                    }
                }
            }
        };

        return Task.CompletedTask;
    }
}
