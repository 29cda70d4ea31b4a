using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using ForwardedHeadersFlags = Microsoft.AspNetCore.HttpOverrides.ForwardedHeaders;

namespace Jalnovik.AspNetCore;

/// <summary>
/// Represents configuration options for processing forwarded HTTP headers in ASP.NET Core applications.
/// These options are used to configure middleware that processes headers like X-Forwarded-For and X-Forwarded-Proto.
/// </summary>
public record JalnovikForwardedHeadersOptions: IValidatableObject {
	/// <summary>
	/// Gets or sets which forwarded headers should be processed.
	/// Valid values are: None, XForwardedFor, XForwardedProto, XForwardedHost, XForwardedPrefix, All.
	/// </summary>
	public string[] ForwardedHeaders { get; set; } = [nameof(ForwardedHeadersFlags.XForwardedFor), nameof(ForwardedHeadersFlags.XForwardedProto)];

	/// <summary>
	/// Gets or sets the list of known proxies from which to accept forwarded headers.
	/// Each string should be a valid IP address.
	/// </summary>
	public string[] KnownProxies { get; set; } = [];

	/// <summary>
	/// Gets or sets a list of known networks from which to accept forwarded headers.
	/// Each string should be in CIDR notation (e.g., "192.168.1.0/24").
	/// </summary>
	public string[] KnownIPNetworks { get; set; } = [];

	/// <summary>
	/// Gets or sets the maximum number of entries allowed in forwarded headers.
	/// </summary>
	public int ForwardLimit { get; set; } = 2;

	/// <summary>
	/// Gets or sets the header name used to identify the originating IP address of the client.
	/// </summary>
	public string ForwardedForHeaderName { get; set; } = "X-Forwarded-For";

	/// <summary>
	/// Gets or sets the header name used to identify the originating protocol of the client.
	/// </summary>
	public string ForwardedProtoHeaderName { get; set; } = "X-Forwarded-Proto";

	/// <summary>
	/// Gets or sets the header name used to identify the host of the client.
	/// </summary>
	public string ForwardedHostHeaderName { get; set; } = "X-Forwarded-Host";

	/// <summary>
	/// Gets or sets the header name used to identify the prefix of the client.
	/// </summary>
	public string ForwardedPrefixHeaderName { get; set; } = "X-Forwarded-Prefix";

	/// <summary>
	/// Gets or sets the header name used to identify the original IP address of the client.
	/// </summary>
	public string OriginalForHeaderName { get; set; } = "X-Original-For";

	/// <summary>
	/// Gets or sets the header name used to identify the original protocol of the client.
	/// </summary>
	public string OriginalProtoHeaderName { get; set; } = "X-Original-Proto";

	/// <summary>
	/// Gets or sets the header name used to identify the original host of the client.
	/// </summary>
	public string OriginalHostHeaderName { get; set; } = "X-Original-Host";

	/// <summary>
	/// Gets or sets whether the number of headers must match exactly.
	/// </summary>
	public bool RequireHeaderSymmetry { get; set; }

	/// <summary>
	/// Gets or sets whether or not to allow connections from all proxies.
	/// </summary>
	public bool AllowAllProxies { get; set; }

	/// <summary>
	/// Validates the current JalnovikForwardedHeadersOptions instance to ensure configuration consistency.
	/// </summary>
	public System.Collections.Generic.IEnumerable<ValidationResult> Validate(ValidationContext validationContext) {
		// ForwardedHeaders validation
		if (ForwardedHeaders == null || ForwardedHeaders.Length == 0) {
			// A null or empty array is reported once, and none of the per-entry checks below run.
			yield return new ValidationResult(
				"ForwardedHeaders cannot be null or empty. Valid values: 'None', 'XForwardedFor', 'XForwardedProto', 'XForwardedHost', 'XForwardedPrefix', 'All'.",
				[nameof(ForwardedHeaders)]
			);
		} else {
			// Matching ignores case, so "xforwardedfor" is accepted. This agrees with the
			// case-insensitive matching in ParseForwardedHeaders.
			var validValues = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
				nameof(ForwardedHeadersFlags.None),
				nameof(ForwardedHeadersFlags.XForwardedFor),
				nameof(ForwardedHeadersFlags.XForwardedProto),
				nameof(ForwardedHeadersFlags.XForwardedHost),
				nameof(ForwardedHeadersFlags.XForwardedPrefix),
				nameof(ForwardedHeadersFlags.All)
			};

			foreach (var header in ForwardedHeaders) {
				if (string.IsNullOrWhiteSpace(header)) {
					yield return new ValidationResult(
						"ForwardedHeaders cannot contain empty entries.",
						[nameof(ForwardedHeaders)]
					);
					// The loop stops at the first blank entry, so later entries, valid or not, go
					// unchecked and add no further results.
					break;
				}

				// Each unknown value yields its own result; for example, ["Foo", "Bar"] gives two.
				if (!validValues.Contains(header)) {
					yield return new ValidationResult(
						$"Invalid value in ForwardedHeaders: '{header}'. Valid values are: 'None', 'XForwardedFor', 'XForwardedProto', 'XForwardedHost', 'XForwardedPrefix', 'All'.",
						[nameof(ForwardedHeaders)]
					);
				}
			}

			// Security warning for XForwardedHost
			if (ForwardedHeaders.Any(h => string.Equals(h, nameof(ForwardedHeadersFlags.XForwardedHost), StringComparison.OrdinalIgnoreCase))) {
				// Only a literal 'XForwardedHost' entry triggers this; an 'All' entry is caught by
				// the next check.
				yield return new ValidationResult(
					"ForwardedHeaders contains 'XForwardedHost' which can enable host header attacks. Consider using only 'XForwardedFor' and 'XForwardedProto'.",
					[nameof(ForwardedHeaders)]
				);
			}

			// Warning if 'All' is used
			if (ForwardedHeaders.Any(h => string.Equals(h, nameof(ForwardedHeadersFlags.All), StringComparison.OrdinalIgnoreCase))) {
				yield return new ValidationResult(
					"ForwardedHeaders contains 'All' which includes XForwardedHost and can enable host header attacks. Consider explicitly specifying only the headers you need.",
					[nameof(ForwardedHeaders)]
				);
			}

			// Warning if mixing 'None' with other values
			if (ForwardedHeaders.Any(h => string.Equals(h, nameof(ForwardedHeadersFlags.None), StringComparison.OrdinalIgnoreCase)) && ForwardedHeaders.Length > 1) {
				// For example, ["None", "XForwardedFor"] hits this. ["None", "None"] also does,
				// since only the array length is compared.
				yield return new ValidationResult(
					"ForwardedHeaders contains 'None' along with other values. 'None' should be used alone.",
					[nameof(ForwardedHeaders)]
				);
			}

			// Warning if mixing 'All' with other values
			if (ForwardedHeaders.Any(h => string.Equals(h, nameof(ForwardedHeadersFlags.All), StringComparison.OrdinalIgnoreCase)) && ForwardedHeaders.Length > 1) {
				// Only the count is compared, so ["All", "All"] is reported here just like ["All",
				// "XForwardedFor"].
				yield return new ValidationResult(
					"ForwardedHeaders contains 'All' along with other values. 'All' should be used alone.",
					[nameof(ForwardedHeaders)]
				);
			}
		}

		// KnownProxies validation
		if (KnownProxies != null && KnownProxies.Length > 0) {
			// An empty or null array skips this block, leaving no proxies configured from options.
			foreach (var proxy in KnownProxies) {
				if (string.IsNullOrWhiteSpace(proxy)) {
					yield return new ValidationResult(
						"KnownProxies cannot contain empty entries.",
						[nameof(KnownProxies)]
					);
					// After a blank entry the remaining proxies are not checked.
					break;
				}

				// IPAddress.TryParse accepts both IPv4 and IPv6 text.
				if (!IPAddress.TryParse(proxy, out _)) {
					yield return new ValidationResult(
						$"Invalid IP address in KnownProxies: '{proxy}'.",
						[nameof(KnownProxies)]
					);
				}
			}
		}

		// KnownIPNetworks validation
		if (KnownIPNetworks != null && KnownIPNetworks.Length > 0) {
			foreach (var network in KnownIPNetworks) {
				if (string.IsNullOrWhiteSpace(network)) {
					yield return new ValidationResult(
						"KnownNetworks cannot contain empty entries.",
						[nameof(KnownIPNetworks)]
					);
					break;
				}

				// Basic CIDR format validation (contains /)
				if (!network.Contains('/', StringComparison.Ordinal)) {
					yield return new ValidationResult(
						$"Invalid CIDR notation in KnownNetworks: '{network}'. Expected format: '192.168.1.0/24'.",
						[nameof(KnownIPNetworks)]
					);
				}
			}
		}

		// ForwardLimit validation
		if (ForwardLimit < 1) {
			// Zero and negative limits are rejected; the default is 2.
			yield return new ValidationResult(
				"ForwardLimit must be greater than 0 or null.",
				[nameof(ForwardLimit)]
			);
		}

		// Header name validation
		if (string.IsNullOrWhiteSpace(ForwardedForHeaderName)) {
			// Each header name is copied directly into ASP.NET Core's ForwardedHeadersOptions by
			// ToForwardedHeadersOptions, so none may be blank.
			yield return new ValidationResult(
				"ForwardedForHeaderName cannot be null or whitespace.",
				[nameof(ForwardedForHeaderName)]
			);
		}

		if (string.IsNullOrWhiteSpace(ForwardedProtoHeaderName)) {
			yield return new ValidationResult(
				"ForwardedProtoHeaderName cannot be null or whitespace.",
				[nameof(ForwardedProtoHeaderName)]
			);
		}

		if (string.IsNullOrWhiteSpace(ForwardedHostHeaderName)) {
			yield return new ValidationResult(
				"ForwardedHostHeaderName cannot be null or whitespace.",
				[nameof(ForwardedHostHeaderName)]
			);
		}

		if (string.IsNullOrWhiteSpace(ForwardedPrefixHeaderName)) {
			yield return new ValidationResult(
				"ForwardedPrefixHeaderName cannot be null or whitespace.",
				[nameof(ForwardedPrefixHeaderName)]
			);
		}

		if (string.IsNullOrWhiteSpace(OriginalForHeaderName)) {
			yield return new ValidationResult(
				"OriginalForHeaderName cannot be null or whitespace.",
				[nameof(OriginalForHeaderName)]
			);
		}

		if (string.IsNullOrWhiteSpace(OriginalProtoHeaderName)) {
			yield return new ValidationResult(
				"OriginalProtoHeaderName cannot be null or whitespace.",
				[nameof(OriginalProtoHeaderName)]
			);
		}

		if (string.IsNullOrWhiteSpace(OriginalHostHeaderName)) {
			yield return new ValidationResult(
				"OriginalHostHeaderName cannot be null or whitespace.",
				[nameof(OriginalHostHeaderName)]
			);
		}
	}
}
