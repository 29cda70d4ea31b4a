using System.Text.RegularExpressions;

namespace Jalnovik.WebUtilities;

/// <summary>
/// Builds URL slugs.
/// </summary>
public static partial class SlugUtils
{
    /// <summary>
    /// Splits <paramref name="value" /> into words at case changes and separators, drops the
    /// <see cref="SlugifyOptions.WordsToRemove" />, and joins the lower-case words by '-', between
    /// <paramref name="prefix" /> and <paramref name="suffix" />.
    /// </summary>
    public static string Slugify(string value, string prefix, string suffix, SlugifyOptions options)
    {
        IEnumerable<string> words = WordRegex().Matches(value)
            .Select(match => match.Value)
            .Where(word => !options.WordsToRemove.Contains(word, StringComparer.OrdinalIgnoreCase))
            .Select(word => word.ToLowerInvariant());

        return prefix + string.Join('-', words) + suffix;
    }

    [GeneratedRegex("[A-Z]+(?![a-z])|[A-Z]?[a-z]+|[0-9]+")]
    private static partial Regex WordRegex();
}
