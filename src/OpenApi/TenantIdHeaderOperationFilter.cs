/*
 * Ensures each operation documents an optional string header named x-tenant-id. The header is
 * added unless a header parameter with that name, compared case-insensitively, already exists.
 */
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Jalnovik.AspNetCore.OpenApi;

/// <summary>
/// This is an operation filter that adds the tenant identifier header to an OpenAPI operation.
/// </summary>
public class TenantIdHeaderOperationFilter : IOperationFilter
{
    private const string TenantIdHeaderName = "x-tenant-id";

    /// <inheritdoc />
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        // The filter does not depend on the context; the discard only references it, with no
        // effect.
        _ = context;

        operation.Parameters ??= [];
        // A query or path parameter with the same name does not count, so the header is still
        // added next to it.
        var hasTenantIdParameter = operation.Parameters.Any(
            parameter => parameter.In == ParameterLocation.Header
                         && string.Equals(parameter.Name, TenantIdHeaderName, StringComparison.OrdinalIgnoreCase));

        if (hasTenantIdParameter)
        {
            return;
        }

        operation.Parameters.Add(new OpenApiParameter
        {
            Name = TenantIdHeaderName,
            Description = "Tenant Identifier",
            In = ParameterLocation.Header,
            Required = false,
            Schema = new OpenApiSchema
            {
                Type = JsonSchemaType.String
            }
        });
    }
}
