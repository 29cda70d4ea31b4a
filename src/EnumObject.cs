namespace Jalnovik.AspNetCore;

/// <summary>
/// Represents an object that contains information about multiple values in an enum type.
/// </summary>
[System.Diagnostics.DebuggerDisplay("Enum Name: {Name}, AllowMultipleValues: {AllowMultipleValues}")]
public record EnumObject
{
    /// <summary>
    /// Gets or sets the name of the enum object.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether multiple values are allowed in the enum.
    /// </summary>
    public bool AllowMultipleValues { get; set; }

    /// <summary>
    /// Gets or sets the collection of enum items.
    /// </summary>
    public virtual IEnumerable<EnumItem> Items { get; set; } = [];
}
