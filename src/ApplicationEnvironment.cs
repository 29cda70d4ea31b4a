/*
 * Holds the application's identity and hosting settings as an options record. The constructor
 * fills a blank AppName or Version from the entry assembly's title and informational version, then
 * falls back to fixed text. Validate repeats that defaulting and rejects a HostPathBase without a
 * leading slash. ApplicationEnvironmentValidator connects this check to options validation.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Options;
using Jalnovik.AssemblyUtilities;

namespace Jalnovik.AspNetCore;

public record ApplicationEnvironment : IValidatableObject
{
    #region Properties

    public string? AppName { get; set; }
    public string? Version { get; set; }
    /// <summary>
    /// Skips blank parts. AppName "Shop" with Version "2.1" gives "Shop:2.1", and with a blank
    /// Version it gives "Shop".
    /// </summary>
    public string AppFullName =>
        string.Join(':', new[] { AppName, Version }.Where(s => !string.IsNullOrWhiteSpace(s)));
    public string? HostPathBase { get; set; } = "/";
    public Uri? ReverseProxyUri { get; set; }

    #endregion

    #region Validation

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Configuration binding may set blanks after construction, so the defaults are applied
        // again here.
        SetDefaultAppName();
        SetDefaultAppVersion();

        // Null or empty passes. A value such as "api" or " " fails.
        if(!string.IsNullOrEmpty(HostPathBase) && !HostPathBase.StartsWith('/'))
        {
            yield return new ValidationResult(
                "HostPathBase must start with a forward slash (/).",
                [nameof(HostPathBase)]);
        }
    }

    #endregion

    #region Utility Functions

    /// <summary>
    /// Sets the default application name.
    /// </summary>
    public ApplicationEnvironment()
    {
        SetDefaultAppName();
        SetDefaultAppVersion();
    }

    private void SetDefaultAppName()
    {
        if(string.IsNullOrWhiteSpace(AppName))
        {
            AppName = EntryAssemblyUtils.GetAssemblyTitle();

            if(string.IsNullOrWhiteSpace(AppName))
            {
                AppName = "Untitled Application";
            }
        }
    }

    private void SetDefaultAppVersion()
    {
        if(string.IsNullOrWhiteSpace(Version))
        {
            Version = EntryAssemblyUtils.GetAssemblyInformationalVersion();

            if(string.IsNullOrWhiteSpace(Version))
            {
                Version = "1.0.0";
            }
        }
    }

    #endregion
}

/// <summary>
/// Validator for ApplicationEnvironment.
/// </summary>
[OptionsValidator]
public partial record ApplicationEnvironmentValidator : IValidateOptions<ApplicationEnvironment>;
