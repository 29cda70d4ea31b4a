/*
 * Adds OData system query options as optional query parameters to operations whose endpoint
 * metadata carries an EnableQueryAttribute, limited to the options that attribute allows. A shared
 * frozen table holds one template parameter per option. Apply passes each template through
 * IsAllowed, skips names the operation already has, and adds a copy of each remaining template so
 * the shared templates themselves are never attached to an operation. Names are compared
 * case-insensitively, so an existing "$Top" prevents "$top" from being added.
 */
using Microsoft.AspNetCore.OData.Query;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;
using System.Collections.Frozen;

namespace Jalnovik.AspNetCore.OpenApi;

/// <summary>
/// Represents an operation filter that adds the OData query parameters to operations decorated with
/// <see cref="EnableQueryAttribute"/>. Only the query options allowed by the attribute are added, and
/// parameters that are already present on the operation are left untouched.
/// </summary>
internal class ODataQueryOperationFilter : IOperationFilter
{
    /// <summary>
    /// Built once for the type; every template is optional, located in the query string, and typed
    /// as boolean, string or 32-bit integer.
    /// </summary>
    private static readonly FrozenDictionary<string, OpenApiParameter> Parameters = new List<(string name, string description, OpenApiSchema schema)>
    {
        ("$count", "Indicates whether the total count of items should be returned. Example: true.", new OpenApiSchema { Type = JsonSchemaType.Boolean }),
        ("$filter", "Boolean expression used to filter the results. Examples: Status eq 'Active'; Price gt 100 and Category eq 'Books'; startswith(Name,'A').", new() { Type = JsonSchemaType.String }),
        ("$orderby", "Comma-separated list of properties to order the results by. Example: CreatedDate desc.", new() { Type = JsonSchemaType.String }),
        ("$select", "Comma-separated list of properties to include in the response. Example: Id,Name,CreatedDate.", new() { Type = JsonSchemaType.String }),
        ("$skip", "Number of records to skip before returning results. Example: 20.", new() { Type = JsonSchemaType.Integer, Format = "int32" }),
        ("$top", "Maximum number of records to return. Example: 10.", new() { Type = JsonSchemaType.Integer, Format = "int32" }),
        ("$expand", "Comma-separated list of related entities to expand in-line. Example: Orders,Customer.", new() { Type = JsonSchemaType.String }),
        ("$compute", "Defines computed properties usable in other query options. Examples: Price mul Quantity as LineTotal; year(OrderDate) as OrderYear.", new() { Type = JsonSchemaType.String }),
        ("$search", "Search expression applied to the results. Example: azure.", new() { Type = JsonSchemaType.String }),
        ("$apply", "Applies transformations such as groupby or aggregate. Example: groupby((Category), aggregate(Price with sum as Total)).", new() { Type = JsonSchemaType.String }),
        ("$skiptoken", "Paging continuation token returned by a previous response. Example: opaque-skip-token.", new() { Type = JsonSchemaType.String }),
        ("$deltatoken", "Returns only changes since the provided delta token. Example: opaque-delta-token.", new() { Type = JsonSchemaType.String }),
        ("$format", "Response format override. Example: application/json.", new() { Type = JsonSchemaType.String })
    }.Select(p => new OpenApiParameter { Name = p.name, Description = p.description, Required = false, In = ParameterLocation.Query, Schema = p.schema }).ToFrozenDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);

    /// <inheritdoc />
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        // Parameters is made non-null before the attribute check, so operations without
        // EnableQuery also leave with an empty list rather than null.
        operation.Parameters ??= [];
        // Only the first EnableQueryAttribute found in the endpoint metadata decides which options
        // are allowed.
        var queryAttribute = context.ApiDescription.ActionDescriptor.EndpointMetadata.OfType<EnableQueryAttribute>().FirstOrDefault();
        if (queryAttribute is null)
        {
            return;
        }

        // The existing names are captured once before the loop; the table keys are distinct, so
        // additions made in the loop cannot produce duplicates.
        HashSet<string> existingParameterNames = operation.Parameters.Select(p => p.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var allowed = queryAttribute.AllowedQueryOptions;
        foreach (var parameter in Parameters.Values)
        {
            // Example: AllowedQueryOptions = Filter | Top adds $filter and $top, plus $skiptoken,
            // $deltatoken and $format, because IsAllowed has no flag for those; $count, $orderby
            // and the rest are left out.
            if (IsAllowed(parameter.Name, allowed) && !existingParameterNames.Contains(parameter.Name))
            {
                operation.Parameters.Add(CloneParameter(parameter));
            }
        }
    }

    /// <summary>
    /// The switch matches exact lowercase names, which are the names the table uses. Any name
    /// without its own case, here $skiptoken, $deltatoken and $format, is reported as allowed
    /// whatever the flags are.
    /// </summary>
    private static bool IsAllowed(string parameterName, AllowedQueryOptions allowed)
        => parameterName switch
        {
            "$count" => allowed.HasFlag(AllowedQueryOptions.Count),
            "$filter" => allowed.HasFlag(AllowedQueryOptions.Filter),
            "$orderby" => allowed.HasFlag(AllowedQueryOptions.OrderBy),
            "$select" => allowed.HasFlag(AllowedQueryOptions.Select),
            "$top" => allowed.HasFlag(AllowedQueryOptions.Top),
            "$skip" => allowed.HasFlag(AllowedQueryOptions.Skip),
            "$expand" => allowed.HasFlag(AllowedQueryOptions.Expand),
            "$search" => allowed.HasFlag(AllowedQueryOptions.Search),
            "$compute" => allowed.HasFlag(AllowedQueryOptions.Compute),
            "$apply" => allowed.HasFlag(AllowedQueryOptions.Apply),
            _ => true,
        };

    /// <summary>
    /// Copies the name, location, description and required flag, and creates a new schema carrying
    /// only Type and Format, so later changes to an operation's parameter do not alter the shared
    /// template.
    /// </summary>
    private static OpenApiParameter CloneParameter(OpenApiParameter parameter)
        => new()
        {
            Name = parameter.Name,
            In = parameter.In,
            Description = parameter.Description,
            Required = parameter.Required,
            Schema = parameter.Schema is null ? null : new OpenApiSchema { Type = parameter.Schema.Type, Format = parameter.Schema.Format },
        };
}
