using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics.HealthChecks;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Jalnovik.AspNetCore.HealthChecks;

/// <summary>
/// Provides extension methods for mapping the health check endpoints.
/// </summary>
public static class HealthCheckEndpointRouteBuilderExtensions
{
    /// <summary>
    /// Maps the health checks at the path of <see cref="HealthChecksHostOptions" />, answered with the detailed
    /// JSON report of <see cref="HealthReportResponseWriter.WriteDetailResponse" />.
    /// </summary>
    public static IEndpointConventionBuilder MapHealthCheckEndpoints(this IEndpointRouteBuilder endpoints)
    {
        HealthChecksHostOptions options = endpoints.ServiceProvider.GetRequiredService<IOptions<HealthChecksHostOptions>>().Value;

        return endpoints.MapHealthChecks(options.Path, new HealthCheckOptions
        {
            ResponseWriter = HealthReportResponseWriter.WriteDetailResponse
        });
    }
}
