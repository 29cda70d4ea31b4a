// Stand-in for Asp.Versioning.OData's IModelConfiguration (package Asp.Versioning.OData), which NuGet does not serve here.
// AspNetCoreOptions only holds a list of them; no member is called.
namespace Asp.Versioning.OData;

/// <summary>Configures an OData entity data model.</summary>
public interface IModelConfiguration
{
}
