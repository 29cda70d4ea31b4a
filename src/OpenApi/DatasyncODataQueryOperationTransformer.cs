/*
 * Adds the six optional OData query-string parameters to the OpenAPI description of query actions
 * on controllers that carry the Datasync controller filter. TransformAsync first checks the action
 * with IsDatasyncQueryOperation, then copies each entry of the static Parameters table into the
 * operation, skipping names it already declares regardless of case. Each added parameter is a
 * fresh clone, so no two operations share an instance.
 */
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.OpenApi;
using System.Collections.Frozen;
namespace Jalnovik.AspNetCore.OpenApi;

public sealed class DatasyncODataQueryOperationTransformer : IOpenApiOperationTransformer {
    public Task TransformAsync(OpenApiOperation operation, OpenApiOperationTransformerContext context, CancellationToken cancellationToken) {
        // Only target query actions
        if (!IsDatasyncQueryOperation(context)) {
            return Task.CompletedTask;
        }

        // Ensure Parameters is initialized (can be null in your setup/SDK version)
        operation.Parameters ??= [];

        // Avoid duplicates by name case-insensitively.
        var existing = operation
            .Parameters
            .Select(p => p.Name)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // The name set is built once, before this loop, and is not updated inside it; that is
        // enough because the table's keys are already unique ignoring case. An operation that
        // already declares "$Top" keeps its own and gains the other five.
        foreach (OpenApiParameter parameter in Parameters.Values) {
            if (existing.Contains(parameter.Name)) {
                continue;
            }

            operation.Parameters.Add(CloneParameter(parameter));
        }

        return Task.CompletedTask;
    }

    private static bool IsDatasyncQueryOperation(OpenApiOperationTransformerContext context) {
        if (!IsDatasyncController(context)) {
            return false;
        }

        // A missing or null action route value yields false; "QueryById" matches, while "Create"
        // does not.
        return context.Description.ActionDescriptor.RouteValues.TryGetValue("action", out var actionName)
            && actionName is not null
            && actionName.StartsWith("Query", StringComparison.InvariantCultureIgnoreCase); // := Query && QueryById
    }

    /// <summary>
    /// The `is` test also matches filters derived from DatasyncControllerAttribute.
    /// </summary>
    private static bool IsDatasyncController(OpenApiOperationTransformerContext context)
        => context.Description.ActionDescriptor.FilterDescriptors.Any(descriptor => descriptor.Filter is CommunityToolkit.Datasync.Server.Filters.DatasyncControllerAttribute);
    /// <summary>
    /// Built once and shared by every call, with every entry an optional query parameter; the
    /// null-forgiving Name holds because each tuple supplies a name.
    /// </summary>
    private static readonly FrozenDictionary<string, OpenApiParameter> Parameters = new List<(string Name, string Description, OpenApiSchema? Schema)>() {
        ("$count", "Whether to include the total count of items matching the query in the result.", new OpenApiSchema { Type = Microsoft.OpenApi.JsonSchemaType.Boolean }),
        ("$filter", "The filter to apply to the query.", new OpenApiSchema { Type = Microsoft.OpenApi.JsonSchemaType.String }),
        ("$orderby", "The comma-separated list of ordering instructions to apply to the query.", new OpenApiSchema { Type = Microsoft.OpenApi.JsonSchemaType.String }),
        ("$select", "The comma-separated list of fields to return in the results.", new OpenApiSchema { Type = Microsoft.OpenApi.JsonSchemaType.String }),
        ("$skip", "The number of items to skip.", new OpenApiSchema { Type = Microsoft.OpenApi.JsonSchemaType.Integer, Format = "int32" }),
        ("$top", "The number of items to return.", new OpenApiSchema { Type = Microsoft.OpenApi.JsonSchemaType.Integer, Format = "int32" })
    }.Select(p => new OpenApiParameter {
        Name = p.Name,
        Description = p.Description,
        Required = false,
        In = ParameterLocation.Query,
        Schema = p.Schema
    }).ToFrozenDictionary(p => p.Name!, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Copies only the name, description, required flag and location, plus the schema's type and
    /// format; any other property keeps its default. A fresh copy keeps later edits to one
    /// operation's parameter out of the shared table.
    /// </summary>
    private static OpenApiParameter CloneParameter(OpenApiParameter parameter) {
        return new OpenApiParameter {
            Name = parameter.Name,
            Description = parameter.Description,
            Required = parameter.Required,
            In = parameter.In,
            // Don't reuse the same instance.
            Schema = parameter.Schema is null ? null : new OpenApiSchema {
                Type = parameter.Schema.Type,
                Format = parameter.Schema.Format
            }
        };
    }
}
