using Microsoft.Extensions.Options;
using System.ComponentModel.DataAnnotations;
namespace Jalnovik.AspNetCore.HealthChecks {
    [OptionsValidator]
    internal sealed partial class HealthChecksHostOptionsValidator : IValidateOptions<HealthChecksHostOptions> {}
}
