using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Options;
using Jalnovik.AspNetCore.HealthChecks;
using Jalnovik.Extensions.OpenTelemetry;


namespace Jalnovik.AspNetCore
{
    /// <summary>
    /// Provides validation logic for an instance of <see cref="AspNetCoreOptions"/>.
    /// </summary>
    [OptionsValidator]
    [SuppressMessage("Naming", "CA1716: Identifiers should not match keywords", Justification = "Names are specified by the MS API.")]
    [SuppressMessage("Performance", "CA1812: Instantiated by MS Options source generator.")]
    public partial record AspNetCoreOptionsValidator(): IValidateOptions<AspNetCoreOptions>;
}
