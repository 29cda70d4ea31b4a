namespace Jalnovik.ComponentModel.Attributes;

/// <summary>
/// Removes a field or property from the generated OpenAPI schema.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public sealed class OpenApiIgnoreAttribute : Attribute
{
}
