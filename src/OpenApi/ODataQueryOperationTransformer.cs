/*
 * An OpenAPI operation transformer that adds OData query option parameters to operations whose
 * endpoint metadata has an EnableQueryAttribute. A static table of thirteen parameter templates is
 * built once. For each operation the transformer filters the templates by the attribute's
 * AllowedQueryOptions, skips names the operation already declares, and appends a copy of each
 * remaining template. Operations without the attribute are left as they are.
 */
using System.Collections.Frozen;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.OpenApi;

namespace Jalnovik.AspNetCore.OpenApi;

public sealed class ODataQueryOperationTransformer : IOpenApiOperationTransformer
{
    /// <summary>
    /// Each tuple becomes an optional query parameter keyed by its name, ignoring case, so lookups
    /// for $TOP and $top find the same entry.
    /// </summary>
    private static readonly FrozenDictionary<string, OpenApiParameter> Parameters = new List<(string Name, string Description, OpenApiSchema Schema)>
    {
        ("$count", 
         "Indicates whether the total count of items should be returned. Example: true.", 
         new OpenApiSchema { Type = JsonSchemaType.Boolean }),

        ("$filter", 
         "Boolean expression used to filter the results. Examples: Status eq 'Active'; Price gt 100 and Category eq 'Books'; startswith(Name,'A').", 
         new OpenApiSchema { Type = JsonSchemaType.String }),

        ("$orderby", 
         "Comma-separated list of properties to order the results by. Example: CreatedDate desc.", 
         new OpenApiSchema { Type = JsonSchemaType.String }),

        ("$select", 
         "Comma-separated list of properties to include in the response. Example: Id,Name,CreatedDate.", 
         new OpenApiSchema { Type = JsonSchemaType.String }),

        ("$skip", 
         "Number of records to skip before returning results. Example: 20.", 
         new OpenApiSchema { Type = JsonSchemaType.Integer, Format = "int32" }),

        ("$top", 
         "Maximum number of records to return. Example: 10.", 
         new OpenApiSchema { Type = JsonSchemaType.Integer, Format = "int32" }),

        ("$expand", 
         "Comma-separated list of related entities to expand in-line. Example: Orders,Customer.", 
         new OpenApiSchema { Type = JsonSchemaType.String }),

        ("$compute", 
         "Defines computed properties usable in other query options. Examples: Price mul Quantity as LineTotal; year(OrderDate) as OrderYear.", 
         new OpenApiSchema { Type = JsonSchemaType.String }),

        ("$search", 
         "Search expression applied to the results. Example: azure.", 
         new OpenApiSchema { Type = JsonSchemaType.String }),

        ("$apply", 
         "Applies transformations such as groupby or aggregate. Example: groupby((Category), aggregate(Price with sum as Total)).", 
         new OpenApiSchema { Type = JsonSchemaType.String }),

        ("$skiptoken", 
         "Paging continuation token returned by a previous response. Example: opaque-skip-token.", 
         new OpenApiSchema { Type = JsonSchemaType.String }),

        ("$deltatoken", 
         "Returns only changes since the provided delta token. Example: opaque-delta-token.", 
         new OpenApiSchema { Type = JsonSchemaType.String }),

        ("$format", 
         "Response format override. Example: application/json.", 
         new OpenApiSchema { Type = JsonSchemaType.String })
    }.Select(p => new OpenApiParameter
    {
        Name = p.Name,
        Description = p.Description,
        Required = false,
        In = ParameterLocation.Query,
        Schema = p.Schema
    }).ToFrozenDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);

    public Task TransformAsync(
        OpenApiOperation operation,
        OpenApiOperationTransformerContext context,
        CancellationToken cancellationToken)
    {
        // Only the first EnableQueryAttribute found in the metadata is used.
        var queryAttribute = context.Description.ActionDescriptor.EndpointMetadata.OfType<EnableQueryAttribute>().FirstOrDefault();
        if (queryAttribute is null)
            return Task.CompletedTask;

        operation.Parameters ??= [];

        // Names are collected from every parameter location and compared ignoring case, so an
        // existing path or header parameter called $Top also suppresses $top.
        var existingNames = operation
            .Parameters
            .Select(p => p.Name)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // This is a flags value. For example, Filter | Top lets $filter and $top through, rejects
        // $orderby, and still admits $skiptoken, $deltatoken and $format.
        var allowed = queryAttribute.AllowedQueryOptions;

        // Parameters are added in the frozen dictionary's enumeration order, which need not match
        // the table order.
        foreach (var openApiParameter in Parameters.Values)
        {
            var optionName = openApiParameter.Name;

            if (!IsAllowed(optionName, allowed))
                continue;

            // The set is not updated inside the loop, and it need not be, because the table names
            // are already distinct.
            if (existingNames.Contains(optionName))
                continue;

            // Clone parameter to avoid shared mutation across operations
            operation.Parameters.Add(CloneParameter(openApiParameter));
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Matching is case-sensitive, which works because the names passed in come from the table's
    /// own lowercase entries. HasFlag needs every bit of the named option to be set in allowed.
    /// </summary>
    private static bool IsAllowed(string parameterName, AllowedQueryOptions allowed) => parameterName switch
    {
        "$count"     => allowed.HasFlag(AllowedQueryOptions.Count),
        "$filter"    => allowed.HasFlag(AllowedQueryOptions.Filter),
        "$orderby"   => allowed.HasFlag(AllowedQueryOptions.OrderBy),
        "$select"    => allowed.HasFlag(AllowedQueryOptions.Select),
        "$top"       => allowed.HasFlag(AllowedQueryOptions.Top),
        "$skip"      => allowed.HasFlag(AllowedQueryOptions.Skip),
        "$expand"    => allowed.HasFlag(AllowedQueryOptions.Expand),
        "$search"    => allowed.HasFlag(AllowedQueryOptions.Search),
        "$compute"   => allowed.HasFlag(AllowedQueryOptions.Compute),
        "$apply"     => allowed.HasFlag(AllowedQueryOptions.Apply),
        
        // Always allowed OData system/control parameters
        _ => true
    };

    /// <summary>
    /// Builds a new parameter and, when a schema is present, a new schema that carries only Type
    /// and Format. Later edits to one operation's copy never reach the static table or other
    /// operations.
    /// </summary>
    private static OpenApiParameter CloneParameter(OpenApiParameter parameter) => new()
    {
        Name        = parameter.Name,
        Description = parameter.Description,
        Required    = parameter.Required,
        In          = parameter.In,
        Schema      = parameter.Schema is null
                        ? null
                        : new OpenApiSchema
                        {
                            Type   = parameter.Schema.Type,
                            Format = parameter.Schema.Format,
                        }
    };
}
