/*
 * Holds application naming, version and hosting settings, and reports a validation error when a
 * non-empty host path base lacks a leading slash.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;


namespace Jalnovik.AspNetCore
{
public class Environment : IValidatableObject
{
  public string AppName { get; set; } = "Untitled Jalnovik Application";

  public string Version { get; set; } = "1.0.0";

	public string VersionDescriptor { get; set; } = string.Empty;

  /// <summary>
  /// Joins only non-empty parts with a hyphen, so Version 1.0.0 with descriptor beta gives
  /// 1.0.0-beta, and an empty descriptor gives 1.0.0.
  /// </summary>
  public string VersionFull => string.Join
  (
    '-',
    new string[]{ Version, VersionDescriptor }.Where
    (
      s => !string.IsNullOrEmpty(s)
    )
  );

  public string HostPathBase { get; set; } = "/";

  public Uri ReverseProxyUri { get; set; }

  public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
  {
    // A null or empty base passes.
    if(!string.IsNullOrEmpty(HostPathBase) && !HostPathBase.StartsWith('/'))
    {
      yield return new ValidationResult
      (
        "HostPathBase must start with a forward slash (/).",
        [ nameof(HostPathBase) ]
      );
    }
  }
}
}
