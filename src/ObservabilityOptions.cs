/*
 * Holds observability settings around a default OpenTelemetry options object, and takes part in
 * validation without ever reporting an error.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Jalnovik.Extensions.OpenTelemetry;

namespace Jalnovik.AspNetCore;

public class ObservabilityOptions : IValidatableObject
{
    public OpenTelemetryOptions OpenTelemetryOptions { get; set; } = new OpenTelemetryOptions();

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Validation always passes, since this returns no results.
        return [];
    }
}
