/*
 * Holds the entry-assembly lookup in a settable delegate, so callers can swap it.
 */
using System.Reflection;

public static class TestAssemblyUtils
{
    public static Func<Assembly?> GetEntryAssembly = () => Assembly.GetEntryAssembly();
}
