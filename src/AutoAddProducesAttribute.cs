using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;

namespace Jalnovik.AspNetCore;

/// <summary>
/// Automatically adds <see cref="ProducesAttribute" /> to actions within a controller without requiring
/// changes to individual action methods. The attribute can be applied at the controller or base-controller level.
/// </summary>
/// <remarks>
/// <para>
/// This attribute uses the constructor-based approach: you supply one or more content types when the attribute
/// is constructed. Unlike <see cref="AutoAddProducesResponseTypeAttribute" />, it <i>does</i> support
/// whitespace-only content types, passing them straight through to the underlying
/// <see cref="ProducesAttribute" />.
/// </para>
/// <para>
/// Actions that already declare <see cref="ProducesAttribute" /> metadata are left untouched, so explicit
/// action-level configuration always takes precedence.
/// </para>
/// </remarks>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
public sealed class AutoAddProducesAttribute : Attribute, IControllerModelConvention
{
	/// <summary>
	/// Built lazily: the constructor checks run only when Apply calls this, so bad content types
	/// throw while conventions are applied, not when the attribute is read. Each call yields a new
	/// instance, so overrides set for one action never reach another.
	/// </summary>
	private readonly Func<ProducesAttribute> attributeFactory;

	/// <summary>
	/// Optional type of the response value. When set, it overrides the type of the added
	/// <see cref="ProducesAttribute" />.
	/// </summary>
	public Type? ResponseType { get; set; }

	/// <summary>
	/// Human-readable description of the response.
	/// </summary>
	public string? Description { get; set; }

	/// <summary>
	/// Adds <see cref="ProducesAttribute" /> to the controller's actions using a single content type delivered as
	/// a ctor argument.
	/// </summary>
	/// <param name="contentType">Content type for responses served by this format.</param>
	/// <param name="additionalContentTypes">Optional additional content types supported by the action.</param>
	public AutoAddProducesAttribute(string contentType, params string[] additionalContentTypes)
		: this(() =>
		{
			ArgumentException.ThrowIfNullOrEmpty(contentType);
			// An explicit null passed for the params array is treated as no additional content
			// types.
			var normalizedAdditionalContentTypes = additionalContentTypes ?? [];
			ValidateContentTypes(normalizedAdditionalContentTypes);
			return new ProducesAttribute(contentType, normalizedAdditionalContentTypes);
		})
	{
	}

	/// <summary>
	/// Adds <see cref="ProducesAttribute" /> to the controller's actions using an array of one or more content
	/// types. The first entry becomes the primary <see cref="ProducesAttribute.ContentType" />; the remainder
	/// populate <see cref="ProducesAttribute.AdditionalContentTypes" />. Whitespace-only entries are accepted
	/// and passed straight through to <see cref="ProducesAttribute" />.
	/// </summary>
	/// <param name="contentTypes">Non-empty array of content types describing responses from the annotated actions.</param>
	/// <exception cref="ArgumentNullException"><paramref name="contentTypes" /> is <c>null</c>.</exception>
	/// <exception cref="ArgumentException"><paramref name="contentTypes" /> is empty, or contains a <c>null</c> or empty entry.</exception>
	public AutoAddProducesAttribute(params string[] contentTypes)
		: this(() =>
		{
			ArgumentNullException.ThrowIfNull(contentTypes);
			if (contentTypes.Length == 0)
			{
				throw new ArgumentException("At least one content type is required.", nameof(contentTypes));
			}
			ValidateContentTypes(contentTypes);
			// Example: ["application/json", "text/csv", "text/plain"] gives primary
			// application/json and additional [text/csv, text/plain]; a one-entry array gives an
			// empty additional list.
			return new ProducesAttribute(contentTypes[0], contentTypes.Length > 1 ? contentTypes[1..] : []);
		})
	{
	}

	/// <inheritdoc />
	public void Apply(ControllerModel controller)
	{
		ArgumentNullException.ThrowIfNull(controller);

		foreach (var action in controller.Actions)
		{
			if (action is null) { continue; }
			// This also sees the filter added by an earlier instance on the same controller, so
			// with several of these attributes only the first one applied reaches each action.
			if (HasExistingProducesMetadata(action))
			{
				continue;
			}

			var producesAttribute = attributeFactory();
			ApplyOverrides(producesAttribute);
			action.Filters.Add(producesAttribute);
		}
	}

	private AutoAddProducesAttribute(Func<ProducesAttribute> attributeFactory)
	{
		this.attributeFactory = attributeFactory
			?? throw new ArgumentNullException(nameof(attributeFactory));
	}

	private void ApplyOverrides(ProducesAttribute producesAttribute)
	{
		if (ResponseType is not null)
		{
			producesAttribute.Type = ResponseType;
		}

		// A null or whitespace-only description leaves the attribute's own description unchanged.
		if (!string.IsNullOrWhiteSpace(Description))
		{
			producesAttribute.Description = Description;
		}
	}

	private static bool HasExistingProducesMetadata(ActionModel action)
		=> action.Attributes.OfType<ProducesAttribute>().Any()
			|| action.Filters.OfType<ProducesAttribute>().Any();

	private static void ValidateContentTypes(string[] contentTypes)
	{
		foreach (var contentType in contentTypes)
		{
			ArgumentException.ThrowIfNullOrEmpty(contentType);
		}
	}
}
