/*
 * A Swashbuckle operation filter that documents an optional Accept request header on each
 * operation that does not already declare one. It offers the two JSON media types as choices and
 * defaults to plain JSON.
 */
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Jalnovik.AspNetCore.OpenApi;

public class AcceptContentTypeOperationFilter : IOperationFilter
{
    private const string AcceptHeaderName       = "Accept";
    private const string WrappedJsonContentType = "application/json+wrapped";
    private const string ApplicationJsonContentType = "application/json";

    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        operation.Parameters ??= [];

        // Header names match ignoring case, so an existing "accept" header parameter also stops
        // the addition; a query parameter named Accept does not.
        var hasAcceptHeader = operation.Parameters.Any(p =>
            p.In == ParameterLocation.Header &&
            string.Equals(p.Name, AcceptHeaderName, StringComparison.OrdinalIgnoreCase));

        if (hasAcceptHeader)
            return;

        // The wrapped type comes first in the enum, but the schema default is plain
        // application/json.
        var enumValues = new List<JsonNode>
        {
            JsonValue.Create(WrappedJsonContentType),
            JsonValue.Create(ApplicationJsonContentType)
        };

        operation.Parameters.Add(new OpenApiParameter
        {
            Name        = AcceptHeaderName,
            Description = "Content type for response. Use 'application/json+wrapped' as optional.",
            In          = ParameterLocation.Header,
            Required    = false,
            Schema      = new OpenApiSchema
            {
                Type    = JsonSchemaType.String,
                Default = JsonValue.Create(ApplicationJsonContentType),
                Enum    = enumValues
            }
        });
    }
}
