using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Formatters;

namespace Jalnovik.AspNetCore;

/// <summary>
/// Automatically adds <see cref="ProducesResponseTypeAttribute" /> to actions within a controller without
/// requiring changes to individual action methods. The attribute can be applied at the controller or
/// base-controller level.
/// </summary>
/// <remarks>
/// <para>
/// This attribute uses the constructor-based approach: you supply the status code and optionally the content
/// type(s) when the attribute is constructed. Content types delivered via the ctors that take a
/// <c>contentType</c> must not be <c>null</c> or empty; otherwise an <see cref="ArgumentException" /> is
/// thrown when the convention is applied.
/// </para>
/// <para>
/// <see cref="ProducesResponseTypeAttribute" /> is intended primarily for OpenAPI code generators such as
/// NSwag: it provides a response <see cref="Type" /> so generators can produce strongly-typed return values
/// (for example an NSwag <c>TypedResponse&lt;T&gt;</c> like <c>FileResponse</c> for file-download endpoints).
/// It can also affect response format selection when the action declares multiple response types, and its
/// mere presence registers the applicable status code/type for API discovery, OpenAPI generation, and
/// diagnostics.
/// </para>
/// <para>
/// Actions that already declare metadata for the same <see cref="ProducesResponseTypeAttribute.StatusCode" />
/// are left untouched, so explicit action-level configuration always takes precedence.
/// </para>
/// </remarks>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
public sealed class AutoAddProducesResponseTypeAttribute : Attribute, IControllerModelConvention
{
	/// <summary>
	/// Invoked once per action by Apply, so null or empty content types throw only then. Each
	/// action gets its own attribute, which the overrides may change.
	/// </summary>
	private readonly Func<ProducesResponseTypeAttribute> attributeFactory;
	/// <summary>
	/// Held apart from the factory so the duplicate check can compare status codes without building
	/// an attribute, which might throw.
	/// </summary>
	private readonly int statusCode;

	/// <summary>
	/// Optional type of the response value. When set, it overrides the response type of the added
	/// <see cref="ProducesResponseTypeAttribute" />.
	/// </summary>
	public Type? ResponseType { get; set; }

	/// <summary>
	/// Human-readable description of the response.
	/// </summary>
	public string? Description { get; set; }

	/// <summary>
	/// Adds <see cref="ProducesResponseTypeAttribute" /> to the controller's actions, using only the HTTP status
	/// code. For code-generation scenarios prefer an overload that supplies a <c>responseType</c>.
	/// </summary>
	/// <param name="statusCode">HTTP status code advertised by the actions for which this applies.</param>
	public AutoAddProducesResponseTypeAttribute(int statusCode)
		: this(() => new ProducesResponseTypeAttribute(statusCode), statusCode)
	{
	}

	/// <summary>
	/// Adds <see cref="ProducesResponseTypeAttribute" /> to the controller's actions using a contentType delivered
	/// as the second ctor argument.
	/// </summary>
	/// <param name="statusCode">HTTP status code advertised by the actions for which this applies.</param>
	/// <param name="contentType">Content type for responses served by this format.</param>
	/// <param name="additionalContentTypes">Optional additional content types supported by the action.</param>
	public AutoAddProducesResponseTypeAttribute(int statusCode, string contentType, params string[] additionalContentTypes)
		: this(() =>
		{
			ArgumentException.ThrowIfNullOrEmpty(contentType);
			// An explicit null passed for the params array is treated as no additional content
			// types.
			var normalizedAdditionalContentTypes = additionalContentTypes ?? [];
			// When only content types are given, the declared response type is void.
			return new ProducesResponseTypeAttribute(typeof(void), statusCode, contentType, normalizedAdditionalContentTypes);
		}, statusCode)
	{
	}

	/// <summary>
	/// Adds <see cref="ProducesResponseTypeAttribute" /> to the controller's actions with a response
	/// <see cref="Type" />, which OpenAPI code generators (such as NSwag) use to produce strongly-typed return
	/// values (for example an NSwag <c>TypedResponse&lt;T&gt;</c> such as <c>FileResponse</c> for
	/// file-download endpoints). This overload uses only the HTTP status code and response type, leaving the
	/// media types supplied to the OpenAPI specification to the default media type.
	/// </summary>
	/// <param name="responseType">The type represented by the declared status code (used for code generation).</param>
	/// <param name="statusCode">HTTP status code advertised by the actions for which this applies.</param>
	public AutoAddProducesResponseTypeAttribute(Type responseType, int statusCode)
		: this(() => new ProducesResponseTypeAttribute(responseType ?? throw new ArgumentNullException(nameof(responseType)), statusCode), statusCode)
	{
	}

	/// <summary>
	/// Adds <see cref="ProducesResponseTypeAttribute" /> to the controller's actions with a response
	/// <see cref="Type" /> and content types, passed straight through to
	/// <see cref="ProducesResponseTypeAttribute" />.
	/// </summary>
	/// <param name="responseType">The type represented by the declared status code.</param>
	/// <param name="statusCode">HTTP status code advertised by the actions for which this applies.</param>
	/// <param name="contentType">Content type for responses served by this format.</param>
	/// <param name="additionalContentTypes">Optional additional content types supported by the action.</param>
	public AutoAddProducesResponseTypeAttribute(Type responseType, int statusCode, string contentType, params string[] additionalContentTypes)
		: this(() =>
		{
			ArgumentNullException.ThrowIfNull(responseType);
			ArgumentException.ThrowIfNullOrEmpty(contentType);
			var normalizedAdditionalContentTypes = additionalContentTypes ?? [];
			return new ProducesResponseTypeAttribute(responseType, statusCode, contentType, normalizedAdditionalContentTypes);
		}, statusCode)
	{
	}

	/// <inheritdoc />
	public void Apply(ControllerModel controller)
	{
		ArgumentNullException.ThrowIfNull(controller);

		foreach (var action in controller.Actions)
		{
			if (action is null) { continue; }
			// Only metadata for this same status code blocks the add, so an action declaring 200
			// still receives an auto-added 404. A second instance with the same code sees the
			// first one's filter and is skipped.
			if (HasExistingResponseMetadata(action))
			{
				continue;
			}

			var producesAttribute = attributeFactory();
			ApplyOverrides(producesAttribute);
			// The duplicate check scans Filters only for this wrapper type, so the attribute is
			// added wrapped rather than bare.
			action.Filters.Add(new ProducesResponseTypeFilterMetadata(producesAttribute));
		}
	}

	private AutoAddProducesResponseTypeAttribute(Func<ProducesResponseTypeAttribute> attributeFactory, int statusCode)
	{
		this.attributeFactory = attributeFactory
			?? throw new ArgumentNullException(nameof(attributeFactory));
		this.statusCode = statusCode;
	}

	private void ApplyOverrides(ProducesResponseTypeAttribute producesAttribute)
	{
		if (ResponseType is not null)
		{
			producesAttribute.Type = ResponseType;
		}

		if (!string.IsNullOrWhiteSpace(Description))
		{
			producesAttribute.Description = Description;
		}
	}

	/// <summary>
	/// Attributes match by status code alone; filters match only when they are this wrapper, so a
	/// bare ProducesResponseTypeAttribute placed in Filters elsewhere does not block the add.
	/// </summary>
	private bool HasExistingResponseMetadata(ActionModel action)
		=> action.Attributes
			.OfType<ProducesResponseTypeAttribute>()
			.Any(attr => attr.StatusCode == statusCode)
			|| action.Filters
				.OfType<ProducesResponseTypeFilterMetadata>()
				.Any(filter => filter.StatusCode == statusCode);

	/// <summary>
	/// Exposes the wrapped attribute's status code, type, description and content types to API
	/// discovery as filter metadata.
	/// </summary>
	private sealed class ProducesResponseTypeFilterMetadata(ProducesResponseTypeAttribute attribute) : IFilterMetadata, IApiResponseMetadataProvider
	{
		private readonly ProducesResponseTypeAttribute attribute = attribute
			?? throw new ArgumentNullException(nameof(attribute));

		public int StatusCode => attribute.StatusCode;

		public Type? Type => attribute.Type;

		public string? Description => attribute.Description;

		public void SetContentTypes(MediaTypeCollection contentTypes)
		{
			// A null collection is rejected here before the call is forwarded to the wrapped
			// attribute.
			ArgumentNullException.ThrowIfNull(contentTypes);
			// The attribute implements SetContentTypes explicitly, so the call goes through the interface.
#pragma warning disable IDE0004
			((IApiResponseMetadataProvider)attribute).SetContentTypes(contentTypes);
#pragma warning restore IDE0004
		}
	}
}
