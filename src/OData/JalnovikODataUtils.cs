/*
 * Builds a single OData EDM model from every loaded assembly. Each concrete class implementing
 * IEdmModelConfigurator is created through its parameterless constructor and adds its entity sets
 * and types to one shared convention builder. The model is produced only after every configurator
 * has run.
 */
using System.Reflection;
using Microsoft.OData.Edm;
using Microsoft.OData.ModelBuilder;

namespace Jalnovik.AspNetCore.OData;

public interface IEdmModelConfigurator
{
    void Configure( ODataConventionModelBuilder builder );
}
public static class JalnovikODataUtils
{
    public static IEdmModel FindAndBuildEdmModels()
    {
        var builder = new ODataConventionModelBuilder();
        var assemblies = AppDomain.CurrentDomain.GetAssemblies();
        var configurators = assemblies
            .SelectMany( assembly =>
            {
                // If some types in an assembly fail to load, the types that did load are still
                // scanned. OfType drops the null entries in the partial array.
                try { return assembly.GetTypes(); }
                catch ( ReflectionTypeLoadException ex ) { return ex.Types.OfType<Type>(); }
            } )
            .Where( type =>
                typeof( IEdmModelConfigurator ).IsAssignableFrom( type )
                && !type.IsAbstract
                && type.IsClass
            )
            .Select( type => Activator.CreateInstance( type ) as IEdmModelConfigurator )
            .ToArray();
        foreach ( var configurator in configurators )
            configurator.Configure( builder );

        return builder.GetEdmModel();
    }
}
