/*
 * A Swashbuckle operation filter that adds an optional Accept-Language header to each operation.
 * It fills the header's allowed values from the supported cultures of the current
 * RequestLocalizationOptions when those options are registered.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Jalnovik.AspNetCore.OpenApi;

public class AcceptLanguageOperationFilter : IOperationFilter
{
    private readonly IServiceProvider serviceProvider;
    
    public AcceptLanguageOperationFilter(IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider;
    }
    
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        operation.Parameters ??= [];

        // The culture list is read from CurrentValue on every call. Names are deduplicated
        // ignoring case, so en-US and en-us give one entry, the first seen. Without the options
        // service or any supported cultures, enumValues stays null.
        List<System.Text.Json.Nodes.JsonNode>? enumValues=
            serviceProvider.GetService(typeof(IOptionsMonitor<RequestLocalizationOptions>))
                is IOptionsMonitor<RequestLocalizationOptions> localizationOptions
            ? localizationOptions.CurrentValue?.SupportedCultures?
                .Select(culture => culture.Name)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(name => System.Text.Json.Nodes.JsonValue.Create(name))
                .OfType<System.Text.Json.Nodes.JsonNode>()
                .ToList()
            : null;

        operation.Parameters.Add(new OpenApiParameter
        {
            Name = "Accept-Language",
            Description = "Supported Languages",
            In = ParameterLocation.Header,
            Required = false,
            Schema = new OpenApiSchema
            {
                Type = JsonSchemaType.String,
                Enum = enumValues!
            }
        });        
    }
};
