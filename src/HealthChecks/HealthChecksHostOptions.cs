using System.ComponentModel.DataAnnotations;

namespace Jalnovik.AspNetCore.HealthChecks;

/// <summary>
/// Represents the settings of the health check endpoints.
/// </summary>
public record HealthChecksHostOptions
{
    /// <summary>
    /// Gets or sets the path at which the health checks are mapped. Defaults to <c>/health</c>.
    /// </summary>
    [Required]
    public string Path { get; set; } = "/health";
}
