using System.Text.Json.Serialization;

namespace Jalnovik.AspNetCore;

/// <summary>
/// Represents an item in an enumeration.
/// </summary>
[System.Diagnostics.DebuggerDisplay("EnumItem Value:{Value}, Name:{Name}, DisplayName:{DisplayName}")]
public record EnumItem
{
    /// <summary>
    /// Gets or sets the name of the enum item.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the value of the enum item.
    /// </summary>
    public int Value { get; set; }

    /// <summary>
    /// Gets or sets the display name of the enum item.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public string? DisplayName { get; set; }

    /// <summary>
    /// Gets or sets the description of the enum item.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public string? Description { get; set; }

    /// <summary>
    /// Gets or sets the short name of the enum item.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public string? ShortName { get; set; }

    /// <summary>
    /// Gets or sets the group name of the enum item.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public string? GroupName { get; set; }

    /// <summary>
    /// Gets or sets the order of the enum item.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public int? Order { get; set; }

    /// <summary>
    /// Gets or sets the prompt of the enum item.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public string? Prompt { get; set; }
}
