using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Jalnovik.AspNetCore.ModelBinding;

/// <summary>
/// Binds a parameter or property to a value stored as a type property.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
public sealed class FromPropertyAttribute(
  string name
) : Attribute, IBindingSourceMetadata, IModelNameProvider {
  /// <summary>
  /// Gets the <see cref="Microsoft.AspNetCore.Mvc.ModelBinding.BindingSource" /> of the parameter or property.
  /// </summary>
  /// <returns>The <see cref="Microsoft.AspNetCore.Mvc.ModelBinding.BindingSource" />.</returns>
  public BindingSource BindingSource => PropertyBindingSource.BindingSource;

  /// <summary>
  /// Gets the model name.
  /// </summary>
  public string Name { get; } = name;
}
