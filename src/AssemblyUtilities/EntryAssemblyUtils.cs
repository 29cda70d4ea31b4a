/*
 * Reads descriptive metadata (title, versions, description, company, product) from the entry
 * assembly by reflection. Each public getter hands a selector to GetFromEntryAssembly, which
 * fetches the assembly from EntryAssemblyTestUtils and runs the selector only when one is found. A
 * missing assembly or a missing attribute yields null, which every getter turns into an empty
 * string, so callers never receive null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Jalnovik.AssemblyUtilities;

internal static class EntryAssemblyUtils
{
    [RequiresUnreferencedCode("Uses reflection to get entry assembly information.")]
    public static string GetAssemblyTitle()
    {
        return GetFromEntryAssembly(assembly =>
        {
            var titleAttribute = assembly.GetCustomAttribute<AssemblyTitleAttribute>();
            // Without a title attribute the file name stands in, e.g. an assembly at
            // "/app/Tool.dll" gives "Tool".
            return titleAttribute?.Title ?? Path.GetFileNameWithoutExtension(assembly.Location);
        }) ?? string.Empty;
    }

    [RequiresUnreferencedCode("Uses reflection to get entry assembly information.")]
    public static string GetAssemblyVersion()
    {
        return GetFromEntryAssembly(a => a.GetName().Version?.ToString()) ?? string.Empty;
    }

    [RequiresUnreferencedCode("Uses reflection to get entry assembly information.")]
    public static string GetAssemblyFileVersion()
    {
        // Returns the attribute's text as written, without parsing it into a Version.
        return GetFromEntryAssembly(a => a.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version) ?? string.Empty;
    }

    [RequiresUnreferencedCode("Uses reflection to get entry assembly information.")]
    public static string GetAssemblyInformationalVersion()
    {
        return GetFromEntryAssembly(a => a.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion) ?? string.Empty;
    }

    [RequiresUnreferencedCode("Uses reflection to get entry assembly information.")]
    public static string GetAssemblyDescription()
    {
        return GetFromEntryAssembly(a => a.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description) ?? string.Empty;
    }

    [RequiresUnreferencedCode("Uses reflection to get entry assembly information.")]
    public static string GetAssemblyCompany()
    {
        return GetFromEntryAssembly(a => a.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company) ?? string.Empty;
    }

    [RequiresUnreferencedCode("Uses reflection to get entry assembly information.")]
    public static string GetAssemblyProduct()
    {
        return GetFromEntryAssembly(a => a.GetCustomAttribute<AssemblyProductAttribute>()?.Product) ?? string.Empty;
    }

    [RequiresUnreferencedCode("Uses reflection to get entry assembly information.")]
    private static TResult? GetFromEntryAssembly<TResult>(Func<Assembly, TResult?> valueSelector)
    {
        var assembly = EntryAssemblyTestUtils.GetEntryAssembly();
        // The selectors only see a non-null assembly, so none of them has to check it themselves.
        if (assembly == null)
        {
            return default(TResult?);
        }

        return valueSelector(assembly);
    }
}
