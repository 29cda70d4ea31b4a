/*
 * Adds optional OData query-option parameters to an OpenAPI operation, but only when the endpoint
 * metadata contains an EnableQueryAttribute; other operations are returned untouched.
 * TransformAsync makes sure the parameter list exists, then passes each option's name, description
 * and schema type to the local upsert helper, which adds it unless a parameter with that name is
 * already present. All work is synchronous, so a completed task is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.OpenApi;

namespace Jalnovik.AspNetCore.OpenAPI.MicrosoftOpenApi.OperationTransformers;

public sealed class ODataQueryOperationTransformer : IOpenApiOperationTransformer
{

#region Interface: IOpenApiOperationTransformer

	public Task TransformAsync(OpenApiOperation operation, OpenApiOperationTransformerContext context, CancellationToken cancellationToken)
	{
		//If the API uses OData query features, insert parameter details into OpenAPI document
		if (!context.Description.ActionDescriptor.EndpointMetadata.Any((em) =>
		(
			em is EnableQueryAttribute
		)))
			return Task.CompletedTask;

		// upsert reads and appends to this list, so a null list must be replaced first.
		if (operation.Parameters == null)
		{
			operation.Parameters = new List<IOpenApiParameter>();
		}

		upsert("$filter", "A function that must evaluate to true for a record to be returned.", JsonSchemaType.String);
		upsert("$select", "Specifies a subset of properties to return. Use a comma separated list.", JsonSchemaType.String);
		upsert("$expand", "Use to add related query data.", JsonSchemaType.String);
		upsert("$orderby", "Determines what values are used to order a collection of records.", JsonSchemaType.String);
		// Only $top and $skip pass a format (int32); the other options leave Format null.
		upsert("$top", "The max number of records.", JsonSchemaType.Integer, "int32");
		upsert("$skip", "The number of records to skip.", JsonSchemaType.Integer, "int32");
		upsert("$count", "Include total count.", JsonSchemaType.Boolean);

		return Task.CompletedTask;

		void upsert(string name, string description, JsonSchemaType type, string format = null)
		{
			// Names are matched exactly and case-sensitively, regardless of location, so an
			// existing "$filter" keeps its own description and schema.
			if (operation.Parameters.Any((p) => p.Name == name))
				return;

			operation.Parameters.Add(new OpenApiParameter
			{
				Name = name,
				In = ParameterLocation.Query,
				Required = false,
				Description = description,
				Schema = new OpenApiSchema { Type = type, Format = format }
			});
		}
	}

#endregion

}
