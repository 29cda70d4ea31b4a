/*
 * Loads assemblies from disk into their own collectible load contexts, unloads them again, and
 * reads their types and attributes through reflection. UnloadAssembly finds the context that
 * LoadAssembly created from the assembly itself.
 */
using System.Reflection;
using System.Runtime.Loader;

public static class AssemblyLoaderUtils
{
    public static AssemblyName GetAssemblyName(string path)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        if (!File.Exists(path))
        {
            throw new FileNotFoundException("Assembly file not found: " + path);
        }

        return AssemblyName.GetAssemblyName(path);
    }
    public static Assembly LoadAssembly(string path)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        if (!File.Exists(path))
        {
            throw new FileNotFoundException("Assembly file not found: " + path);
        }
        var name = Path.GetFileNameWithoutExtension(path);
        // Each call makes a new collectible context named after the file, so the same file can be
        // loaded more than once side by side.
        var context = new AssemblyLoadContext(name, true);
        return context.LoadFromAssemblyPath(Path.GetFullPath(path));
    }
    public static void UnloadAssembly(Assembly assembly)
    {
        ArgumentNullException.ThrowIfNull(assembly);
        var context = AssemblyLoadContext.GetLoadContext(assembly);
        if (context != null && context.IsCollectible)
        {
            // Unload only begins unloading; collecting and waiting for finalizers lets the context
            // be reclaimed once no references to it remain.
            context.Unload();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
    public static string[] ListTypes(Assembly assembly)
    {
        ArgumentNullException.ThrowIfNull(assembly);
        IEnumerable<Type?> types;
        try
        {
            types = assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            // When some types fail to load, the ones that did load are still listed.
            types = ex.Types.Where(t => t != null);
        }
        return types.Select(t => t!.FullName ?? t!.Name).ToArray();
    }
	public static object[] GetCustomAttributesSafe(MemberInfo member, Type attributeType, bool inherit = false)
	{
		ArgumentNullException.ThrowIfNull(member);
		// Returns CustomAttributeData records instead of attribute instances, so no attribute
		// constructor runs.
		return member.GetCustomAttributesData()
			.Where(ca => ca.AttributeType == attributeType || attributeType.IsAssignableFrom(ca.AttributeType))
			.Concat(inherit && member is Type { BaseType: { } baseType }
				? GetCustomAttributesSafe(baseType, attributeType, true).Cast<CustomAttributeData>()
					.Where(ca => ca.AttributeType.GetCustomAttribute<AttributeUsageAttribute>()?.Inherited ?? true)
				: [])
			.ToArray();
	}
}
