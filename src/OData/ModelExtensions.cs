/*
 * Copies property values from one object to another of the same type, reading public properties of
 * T through reflection and skipping some of them. A property is copied only if it can be read and
 * written, carries no ODataNotUpdateAttribute and its type is not a generic collection, with
 * byte[] allowed through. The private helpers carry out these type and attribute checks.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Jalnovik.ComponentModel.Attributes;

namespace Jalnovik.AspNetCore.OData;

public static class ModelExtensions
{
    public static void Copy<T>(this T from, T to)
    {
        // The filter runs against the static type T, so properties declared only on a derived
        // runtime type of from or to are not seen.
        PropertyInfo[] properties = typeof(T).GetProperties()
            .Where(property => property.CanRead && property.CanWrite && !HasODataNotUpdateAttribute(property) && IsValidPropertyType(property.PropertyType))
            .ToArray();

        foreach (PropertyInfo property in properties)
        {
            property.SetValue(to, property.GetValue(from));
        }
    }

    /// <summary>
    /// The first check covers a type that is itself the generic interface, such as
    /// ICollection&lt;int&gt;, because the interface list of an interface does not contain the
    /// interface itself.
    /// </summary>
    private static bool IsImplementsGenericInterface([NotNull] this Type type, Type interfaceType) =>
        type.IsGenericType(interfaceType) || type.GetTypeInfo().ImplementedInterfaces.Any(info => info.IsGenericType(interfaceType));

    private static bool IsGenericType([NotNull] this Type type, Type genericType) =>
        type.IsGenericType && type.GetGenericTypeDefinition() == genericType;

    /// <summary>
    /// byte[] implements ICollection&lt;byte&gt;, so without the explicit exception binary values
    /// would be skipped along with List&lt;T&gt; or other collections.
    /// </summary>
    private static bool IsValidPropertyType(Type propertyType) => !propertyType.IsImplementsGenericInterface(typeof(ICollection<>)) || propertyType == typeof(byte[]);

    /// <summary>
    /// A property is excluded as soon as the attribute is present, whatever its Value. Inherited
    /// attributes are searched too.
    /// </summary>
    private static bool HasODataNotUpdateAttribute(PropertyInfo propertyInfo) => propertyInfo.GetCustomAttributes(typeof(ODataNotUpdateAttribute), true).Length != 0;
}
