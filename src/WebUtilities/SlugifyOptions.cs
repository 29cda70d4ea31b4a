namespace Jalnovik.WebUtilities;

/// <summary>
/// Represents the settings of <see cref="SlugUtils.Slugify" />.
/// </summary>
public class SlugifyOptions
{
    /// <summary>
    /// Gets new settings for search-engine friendly slugs: lower-case words joined by '-'.
    /// </summary>
    public static SlugifyOptions SeoFriendly => new();

    /// <summary>
    /// Gets or sets the words that are dropped from the slug (case-insensitive).
    /// </summary>
    public string[] WordsToRemove { get; set; } = [];
}
