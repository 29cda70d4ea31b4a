/*
 * An OpenAPI schema transformer that rewrites the schema of any closed Delta<T> type to a bare
 * object, clears its properties and sets a fixed description. Schemas of other types, or schemas
 * with no resolved type, pass through unchanged.
 */
using Microsoft.AspNetCore.OData.Deltas;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.OpenApi;

namespace Jalnovik.AspNetCore.OpenApi;

public sealed class ODataDeltaSchemaTransformer : IOpenApiSchemaTransformer
{
    public Task TransformAsync(
        OpenApiSchema schema,
        OpenApiSchemaTransformerContext context,
        CancellationToken cancellationToken)
    {
        var type = context.JsonTypeInfo?.Type;
        if (type is null)
            return Task.CompletedTask;

        if (type.IsGenericType &&
            type.GetGenericTypeDefinition() == typeof(Delta<>))
        {
            schema.Type      = JsonSchemaType.Object;
            schema.Properties?.Clear();
            schema.Description = "OData Delta object (ignored for documentation)";
        }

        return Task.CompletedTask;
    }
}
