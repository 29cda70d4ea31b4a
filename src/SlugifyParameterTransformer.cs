using Jalnovik.WebUtilities;
using Microsoft.AspNetCore.Routing;

namespace Jalnovik.AspNetCore;

internal class SlugifyParameterTransformer : IOutboundParameterTransformer
{
    // If source ...Controller ends up in the route construction, this will end up transforming the name of that placeholder.
    // It does not modify the class this is transforming.
    // It will also remove "ODataController" and "Default".

    public string TransformOutbound(object? value)
    {
        // Null route values map to null rather than a slug; the null-forgiving operator only
        // silences the non-nullable return type.
        if (value is null) return null!;

        SlugifyOptions slugifyOptions = SlugifyOptions.SeoFriendly;
        // Assigned on every call, replacing whatever word list these options already held.
        slugifyOptions.WordsToRemove =
        [
            "Controller",
            "ODataController",
            "ApiController",
            "Default",
            "Index",
            "Endpoint",
            "Endpoints",
        ];

        return SlugUtils.Slugify(value.ToString()!, "", "", slugifyOptions);
    }
}
