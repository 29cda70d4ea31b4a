namespace Jalnovik.Extensions.OpenTelemetry;

/// <summary>
/// Represents the OpenTelemetry settings of an application.
/// </summary>
public record OpenTelemetryOptions;
