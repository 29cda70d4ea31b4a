using Asp.Versioning.Conventions;
using CommunityToolkit.Datasync.Server.Filters;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;
using System.Collections.Frozen;

namespace Jalnovik.AspNetCore.OpenApi;

/// <summary>
/// Represents an operation filter that adds the OData query parameters to query operations.
/// In operations decorated with <see cref="DatasyncControllerAttribute"/>, these query parameters are generally
/// called <c>__includeTotalCount</c>, <c>__skip</c>, etc. This filter will detect those operations and add the
/// legacy parameters $count, $filter, $orderby, $select, $skip and $top where they may have been removed (as OpenAPI encourages
/// uniqueness, these previous versions of query statements are not necessary).
/// </summary>
internal sealed class DatasyncODataQueryOperationFilter : IOperationFilter
{
    /// <summary>
    /// Built once and shared by every operation. Names are keyed case-insensitively. Apply only
    /// ever adds clones, so these instances are never handed to an operation.
    /// </summary>
    private static readonly FrozenDictionary<string, OpenApiParameter> Parameters = new List<(string name, string description, OpenApiSchema schema)>
    {
        ("$count", "Whether to include the total count of items matching the query in the result.", new() { Type = JsonSchemaType.Boolean }),
        ("$filter", "The filter to apply to the query.", new() { Type = JsonSchemaType.String }),
        ("$orderby", "The comma-separated list of ordering instructions to apply to the query.", new() { Type = JsonSchemaType.String }),
        ("$select", "The comma-separated list of fields to return in the results.", new() { Type = JsonSchemaType.String }),
        ("$skip", "The number of items to skip.", new() { Type = JsonSchemaType.Integer, Format = "int32" }),
        ("$top", "The number of items to return.", new() { Type = JsonSchemaType.Integer, Format = "int32" })
    }.Select(p => new OpenApiParameter { Name = p.name, Description = p.description, Required = false, In = ParameterLocation.Query, Schema = p.schema }).ToFrozenDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);

    /// <inheritdoc />
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        // Only query actions on Datasync controllers get these parameters. All other operations
        // are left unchanged.
        if (!IsDatasyncQueryOperation(context))
        {
            return;
        }

        // Parameters can be null on an operation with no inputs.
        operation.Parameters ??= [];
        // The comparison is case-insensitive, so an existing "$Top" suppresses "$top". Differently
        // named equivalents such as "__skip" do not count as duplicates.
        HashSet<string> existingParameterNames = operation.Parameters.Select(p => p.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var parameter in Parameters.Values)
        {
            if (!existingParameterNames.Contains(parameter.Name))
            {
                // Each operation gets its own parameter and schema objects, so a later change to
                // one document entry cannot alter the shared table.
                operation.Parameters.Add(CloneParameter(parameter));
            }
        }
    }

    private static bool IsDatasyncQueryOperation(OperationFilterContext context)
    {
        if (!IsDatasyncController(context))
        {
            return false;
        }

        // This is a prefix test, so actions such as "QueryAsync" match too. A missing or null
        // action route value means no match.
        return context.ApiDescription.ActionDescriptor.RouteValues.TryGetValue("action", out var action)
            && action is not null
            && action.StartsWith("Query", StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Only matches when the attribute appears among the filter descriptors, i.e. when it is
    /// applied as a filter to the controller or action.
    /// </summary>
    private static bool IsDatasyncController(OperationFilterContext context)
        => context.ApiDescription.ActionDescriptor.FilterDescriptors.Any(descriptor => descriptor.Filter is DatasyncControllerAttribute);

    /// <summary>
    /// The schema copy keeps only Type and Format. Any other schema settings are dropped.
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
