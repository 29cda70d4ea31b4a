using System;
using System.Reflection;

/// <summary>
/// Used to return assemblies for tests.
/// </summary>
/// <remarks>
/// A test project can reset these delegates to test its own assemblies within a given project
/// or project folder.
/// </remarks>
public static class EntryAssemblyTestUtils
{
    /// <summary>
    /// Gets the entry assembly of the current application or <see langword="null"/> if there is no entry assembly.
    /// </summary>
    public static Func<Assembly> GetEntryAssembly = () => Assembly.GetEntryAssembly()!;
}
