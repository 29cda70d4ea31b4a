using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Jalnovik.AspNetCore.HealthChecks;
using Jalnovik.AspNetCore.Middlewares;
using RobotsTxt;

namespace Jalnovik.AspNetCore;

/// <summary>
/// Provides extension methods for <see cref="WebApplication" /> to configure a default pipeline for ASP.NET
/// Core web API applications.
/// </summary>
public static class WebApplicationExtensions
{
	/// <summary>
	/// Configures the application's request processing pipeline and route-mapping surface using
	/// Jalnovik defaults.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Two opt-in callbacks participate in the pipeline at well-defined points:
	/// </para>
	/// <list type="bullet">
	///   <item>
	///     <description>
	///       <paramref name="middlewareConfigure" /> runs after <c>UseRequestLocalization()</c> and before
	///       <c>MapControllers()</c>, so any cross-cutting middleware (CORS, custom auth, request/response
	///       transforms, telemetry) executes within the middleware tree.
	///     </description>
	///   </item>
	///   <item>
	///     <description>
	///       <paramref name="endpointConfigure" /> runs after <c>MapControllers()</c> and before
	///       <c>UseSecureApiEndpoint()</c>, so callers can map additional endpoints (health checks,
	///       operational views, custom Minimal-API routes).
	///     </description>
	///   </item>
	/// </list>
	/// </remarks>
	/// <param name="app">The <see cref="WebApplication" /> being configured.</param>
	/// <param name="configureOptions">Optional delegate that configures <see cref="AspNetCoreOptions" />.</param>
	/// <param name="middlewareConfigure">
	/// Optional delegate invoked once between request-localization and endpoint mapping. Use for CORS,
	/// custom auth, request/response middleware that must run inside the framework's middleware order.
	/// </param>
	/// <param name="endpointConfigure">
	/// Optional delegate invoked once after controllers are mapped and before
	/// <c>UseSecureApiEndpoint()</c>. Use to map extra endpoints.
	/// </param>
	public static void UseAspNetCorePipeline(this WebApplication app, Action<AspNetCoreOptions>? configureOptions = null, Action<WebApplication>? middlewareConfigure = null, Action<WebApplication>? endpointConfigure = null)
	{
		// A fresh instance on each call: only configureOptions shapes it, and the changes are seen
		// nowhere outside this method.
		AspNetCoreOptions options = new();
		configureOptions?.Invoke(options);

		app.UseJalnovikAppInfoHeaders(options);
		app.UseSecurityHeaders(HeaderPolicyCollectionDefinitions.GetDefaultSecurityHeaders());
		// The parameterless overload reads forwarded-header settings from DI, so this property
		// acts here only as an on/off switch.
		if (options.ForwardedHeadersOptions is not null)
		{
			app.UseForwardedHeaders();
		}
		app.UseResponseCompression(); // must be before middleware that reads the response, and before UseStaticFiles
		app.UseHttpLogging();
		app.UseDefaultErrorHandling();

		if (options.EnableApiExplorer)
		{
			app.MapOpenApiEndpoints(options);
			app.MapApiExplorerEndpoints(options);
		}

		app.UseSecureCommunication();
		app.UseRobotsTxt();
		app.UseCors(options.CorsOptions.PolicyName);
		app.UsePathBase(options.HostPathBase!); // without it, built links and proxy redirects are mis-prefixed
		app.UseStaticFiles();
		// Routing comes before authentication and authorization so authorization can see the
		// selected endpoint's metadata.
		app.UseRouting();
		app.MapHealthCheckEndpoints();
		// Authentication must precede authorization so the user is known when policies are
		// evaluated.
		app.UseAuthentication();
		app.UseAuthorization();
		app.UseRequestLocalization(options.RequestLocalizationOptions.ToAction());
		// Middleware added here runs after routing, auth and localization, so it sees the matched
		// endpoint, the user and the request culture.
		middlewareConfigure?.Invoke(app);
		app.MapControllers();
		endpointConfigure?.Invoke(app);
		app.UseSecureApiEndpoint();
		app.UseDefaultResponseHandling();
	}

	/// <summary>
	/// Configures a reduced request pipeline for an application gateway using Jalnovik defaults: rate
	/// limiting, app info and security headers, HTTP logging, secure communication, robots.txt and health
	/// check endpoints.
	/// </summary>
	/// <param name="app">The <see cref="WebApplication" /> being configured.</param>
	/// <param name="configureOptions">Optional delegate that configures <see cref="AspNetCoreOptions" />.</param>
	public static void UseAspNetCoreAppGatewayPipeline(this WebApplication app, Action<AspNetCoreOptions>? configureOptions = null)
	{
		AspNetCoreOptions options = new();
		configureOptions?.Invoke(options);

		// Rate limiting comes first, so rejected requests never reach the rest of this pipeline.
		app.UseRateLimiter();
		app.UseJalnovikAppInfoHeaders(options);
		app.UseSecurityHeaders(HeaderPolicyCollectionDefinitions.GetDefaultSecurityHeaders());
		app.UseHttpLogging();
		app.UseSecureCommunication();
		app.UseRobotsTxt();
		app.MapHealthCheckEndpoints();
	}
}
