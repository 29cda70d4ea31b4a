using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Jalnovik.AspNetCore;

/// <summary>
/// Represents the configuration options for Cross-Origin Resource Sharing (CORS).
/// </summary>
/// <remarks>
/// This options class defines the settings used to control and customize CORS policies.
/// It includes properties for specifying allowed origins, methods, headers, and other CORS-related configurations.
/// </remarks>
public class CorsOptions: IValidatableObject {

	/// <summary>
	/// Gets or sets the name of the CORS policy.
	/// </summary>
	/// <remarks>
	/// The policy name is used to identify the CORS policy that is being configured.
	/// It is a required property and must not be empty.
	/// </remarks>
	[Required(AllowEmptyStrings = false)]
	public string? PolicyName { get; set; }

	/// <summary>
	/// Gets or sets the allowed origins.
	/// An origin must be in the format "scheme://host:port" (such as https://client.example:5001).
	/// </summary>
	public string[] AllowedOrigins { get; set; } = [];

	/// <summary>
	/// Gets or sets a value indicating whether the CORS policy allows any origin.
	/// </summary>
	/// <remarks>
	/// Setting this property to <c>true</c> permits access to resources from any origin.
	/// This is a convenient shorthand for using a wildcard '*' in the <see cref="AllowedOrigins"/> property.
	/// Note: Cannot be used with AllowCredentials = true per CORS specification.
	/// </remarks>
	public bool AllowAnyOrigin { get; set; }

	/// <summary>
	/// An array of allowed HTTP methods that can be used in CORS requests.
	/// These methods are typically standard HTTP methods such as GET, POST, PUT, DELETE, etc.
	/// </summary>
	public string[] AllowedMethods { get; set; } = [];

	/// <summary>
	/// Gets or sets a value indicating whether the CORS policy allows any HTTP method.
	/// </summary>
	public bool AllowAnyMethod { get; set; }

	/// <summary>
	/// Gets or sets the allowed headers for CORS requests.
	/// These can include custom headers like 'X-Api-Key' or any other headers that the client is allowed to send.
	/// </summary>
	public string[] AllowedHeaders { get; set; } = [];

	/// <summary>
	/// Gets or sets a value indicating whether the CORS policy allows any header.
	/// </summary>
	public bool AllowAnyHeader { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether credentials are allowed for cross-origin requests.
	/// </summary>
	/// <remarks>
	/// When set to <c>true</c>, the server allows the browser to include credentials such as cookies
	/// and authorization headers in cross-origin requests. Cannot be used with AllowAnyOrigin = true.
	/// </remarks>
	public bool AllowCredentials { get; set; }

	/// <summary>
	/// Validates the current CorsOptions instance to ensure configuration consistency.
	/// </summary>
	public System.Collections.Generic.IEnumerable<ValidationResult> Validate(ValidationContext validationContext) {
		// PolicyName is checked here as well as by the Required attribute, so a blank name is
		// reported even when only this method is invoked.
		if (string.IsNullOrWhiteSpace(PolicyName)) {
			yield return new ValidationResult(
				"PolicyName is required.",
				[nameof(PolicyName)]
			);
		}
		// Each check below is independent and yields its own result, so one instance can report
		// several problems at once.
		if (AllowCredentials && AllowAnyOrigin) {
			yield return new ValidationResult(
				"AllowCredentials cannot be true when AllowAnyOrigin is enabled.",
				[nameof(AllowCredentials), nameof(AllowAnyOrigin)]
			);
		}
		// When AllowAnyOrigin is true the origin list is not checked at all, so whatever it
		// contains is ignored here.
		if (!AllowAnyOrigin) {
			// A null array is treated like an empty one, because the setter accepts null even
			// though the default is an empty array.
			if (AllowedOrigins == null || AllowedOrigins.Length == 0) {
				yield return new ValidationResult(
					"Specify at least one allowed origin when AllowAnyOrigin is false.",
					[nameof(AllowedOrigins)]
				);
			} else if (HasNullOrWhiteSpace(AllowedOrigins)) {
				yield return new ValidationResult(
					"AllowedOrigins cannot contain empty entries.",
					[nameof(AllowedOrigins)]
				);
			}
		}
		// Methods follow the same rule as origins: the list is required and must have no blank
		// entries unless AllowAnyMethod is set.
		if (!AllowAnyMethod) {
			if (AllowedMethods == null || AllowedMethods.Length == 0) {
				yield return new ValidationResult(
					"Specify at least one allowed method when AllowAnyMethod is false.",
					[nameof(AllowedMethods)]
				);
			} else if (HasNullOrWhiteSpace(AllowedMethods)) {
				yield return new ValidationResult(
					"AllowedMethods cannot contain empty entries.",
					[nameof(AllowedMethods)]
				);
			}
		}
		// Headers follow the same rule: the list is required and must have no blank entries unless
		// AllowAnyHeader is set.
		if (!AllowAnyHeader) {
			if (AllowedHeaders == null || AllowedHeaders.Length == 0) {
				yield return new ValidationResult(
					"Specify at least one allowed header when AllowAnyHeader is false.",
					[nameof(AllowedHeaders)]
				);
			} else if (HasNullOrWhiteSpace(AllowedHeaders)) {
				yield return new ValidationResult(
					"AllowedHeaders cannot contain empty entries.",
					[nameof(AllowedHeaders)]
				);
			}
		}
	}

	/// <summary>
	/// Returns true at the first null, empty or whitespace-only entry. An empty array yields false,
	/// but callers only reach this after checking that the length is non-zero.
	/// </summary>
	private static bool HasNullOrWhiteSpace(string[] values) {
		foreach (var value in values) {
			if (string.IsNullOrWhiteSpace(value)) {
				return true;
			}

		}
		return false;
	}
}

/// <summary>
/// Validates <see cref="JalnovikForwardedHeadersOptions"/> using the source generator.
/// </summary>
/// <remarks>
/// Validation logic is defined in the <see cref="IValidatableObject.Validate"/> implementation.
/// Register via DI: <c>services.AddSingleton&lt;IValidateOptions&lt;JalnovikForwardedHeadersOptions&gt;, JalnovikForwardedHeadersOptionsValidator&gt;();</c>
/// </remarks>
[OptionsValidator]
public partial record JalnovikForwardedHeadersOptionsValidator : IValidateOptions<JalnovikForwardedHeadersOptions>;
