namespace Jalnovik.ComponentModel.Attributes;

/// <summary>
/// Marks a property that OData updates leave as it is: a PUT copy skips it, and a PATCH keeps its value
/// while <see cref="Value" /> is <c>true</c>.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ODataNotUpdateAttribute(bool value = true) : Attribute
{
    /// <summary>
    /// Gets a value indicating whether a PATCH keeps the property's value.
    /// </summary>
    public bool Value { get; } = value;
}
