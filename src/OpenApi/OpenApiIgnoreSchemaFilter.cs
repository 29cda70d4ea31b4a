/*
 * Removes from a schema the properties whose backing field or property carries
 * OpenApiIgnoreAttribute. Each ignored member is mapped to a schema key through
 * JsonPropertyNameAttribute or, if that is absent, by lowering its first character, and that key
 * is removed when present.
 */
using Microsoft.OpenApi;
using Jalnovik.ComponentModel.Attributes;
using Swashbuckle.AspNetCore.SwaggerGen;
using System.Reflection;
using System.Text.Json.Serialization;

namespace Jalnovik.AspNetCore.OpenApi;

/// <summary>
/// A schema filter that removes members marked with <see cref="OpenApiIgnoreAttribute"/> from generated
/// schema properties.
/// </summary>
public class OpenApiIgnoreSchemaFilter : ISchemaFilter
{
    private const BindingFlags BindingAttributes = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <inheritdoc />
    public void Apply(IOpenApiSchema schema, SchemaFilterContext context)
    {
        var properties = schema.Properties;
        if (properties is null || properties.Count == 0)
        {
            return;
        }

        // Includes public and non-public instance members but no static ones; private members
        // declared on base types are not returned by these reflection calls.
        var memberInfos = context.Type.GetFields(BindingAttributes).Cast<MemberInfo>()
            .Concat(context.Type.GetProperties(BindingAttributes));

        var excludedNames = memberInfos
            .Where(m => m.GetCustomAttribute<OpenApiIgnoreAttribute>() is not null)
            .Select(m => m.GetCustomAttribute<JsonPropertyNameAttribute>()?.Name ?? ToCamelCase(m.Name));

        foreach (var excludedName in excludedNames.Where(excludedName => properties.ContainsKey(excludedName)))
        {
            properties.Remove(excludedName);
        }
    }

    /// <summary>
    /// Only the first character is lowered, so "URLPath" becomes "uRLPath"; a schema key spelled
    /// differently is not matched and stays.
    /// </summary>
    private static string ToCamelCase(string value)
        => string.IsNullOrEmpty(value) ? value : char.ToLowerInvariant(value[0]) + value[1..];
}
