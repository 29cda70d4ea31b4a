using Microsoft.AspNetCore.OData.Deltas;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Jalnovik.AspNetCore.OpenApi;

/// <summary>
/// This schema filter is used to hide schemas that are the underlying data type for the OData <see cref="Delta{T}"/> type
/// that represents a patchable record for a datasync operational setup. While the underlying type isn't exposed
/// in the controllers, it IS used in the model, and hence gets shown in the list of schema.
/// </summary>
public class ODataDeltaSchemaFilter : ISchemaFilter
{
    /// <inheritdoc />
    public void Apply(IOpenApiSchema schema, SchemaFilterContext context)
    {
        if (context.Type.IsGenericType && context.Type.GetGenericTypeDefinition() == typeof(Delta<>))
        {
            // A reference is resolved to its target, so the shared component schema itself is
            // changed. Every place that references it sees the change.
            var underlyingSchema = schema switch
            {
                OpenApiSchema openApiSchema => openApiSchema,
                OpenApiSchemaReference schemaReference => schemaReference.RecursiveTarget,
                _ => null,
            };

            if (underlyingSchema is null)
            {
                return;
            }

            underlyingSchema.Type = JsonSchemaType.Object;
            // Properties may be null. Clearing them leaves an untyped object with no listed
            // members.
            underlyingSchema.Properties?.Clear();
            underlyingSchema.Description = "OData Delta object (ignored for documentation)";
        }
    }
}
