/*
 * A Swashbuckle operation filter that adds an optional Accept-Encoding header parameter to each
 * operation lacking one. It lists zstd, br and gzip as the allowed compression values, with zstd
 * as the default.
 */
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Jalnovik.AspNetCore.OpenApi;

public class AcceptEncodingOperationFilter : IOperationFilter
{
    private const string AcceptEncodingHeaderName = "Accept-Encoding";
    private const string ZstdEncoding = "zstd";
    private const string BrotliEncoding = "br";
    private const string GzipEncoding = "gzip";

    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        operation.Parameters ??= [];

        // Only a header-located parameter counts, compared ignoring case; when one is found the
        // operation is left as is, so running the filter twice adds the header once.
        bool hasAcceptEncodingHeader = operation.Parameters.Any(p =>
            p.In == ParameterLocation.Header &&
            string.Equals(p.Name, AcceptEncodingHeaderName, StringComparison.OrdinalIgnoreCase));

        if (hasAcceptEncodingHeader)
            return;

        var enumValues = new List<JsonNode>
        {
            JsonValue.Create(ZstdEncoding),
            JsonValue.Create(BrotliEncoding),
            JsonValue.Create(GzipEncoding)
        };

        // The new parameter is appended after any parameters the operation already has.
        operation.Parameters.Add(new OpenApiParameter
        {
            Name = AcceptEncodingHeaderName,
            Description = "Compression algorithm for response. Supported: gzip (faster), br (brotli - better compression), zstd.",
            In = ParameterLocation.Header,
            Required = false,
            Schema = new OpenApiSchema
            {
                Type = JsonSchemaType.String,
                Default = JsonValue.Create(ZstdEncoding),
                Enum = enumValues
            }
        });
    }
}
