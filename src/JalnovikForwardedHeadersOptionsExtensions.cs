/*
 * Turns the string-based forwarded-header settings into the framework's ForwardedHeadersOptions.
 * ToForwardedHeadersOptions copies the header names, the limit and the symmetry flag, and builds
 * the flags value with ParseForwardedHeaders. It then clears the default network allowlists and
 * adds each proxy address and CIDR network that parses. Entries that fail to parse are skipped
 * rather than throwing, so only the options' Validate method reports them.
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.HttpOverrides;

namespace Jalnovik.AspNetCore;

/// <summary>
/// Extension methods for converting JalnovikForwardedHeadersOptions to ASP.NET Core's ForwardedHeadersOptions.
/// </summary>
public static class JalnovikForwardedHeadersOptionsExtensions {
	/// <summary>
	/// Converts JalnovikForwardedHeadersOptions to ForwardedHeadersOptions, parsing string representations.
	/// </summary>
	public static Microsoft.AspNetCore.Builder.ForwardedHeadersOptions ToForwardedHeadersOptions(this JalnovikForwardedHeadersOptions options) {
		ArgumentNullException.ThrowIfNull(options);

		// Parse ForwardedHeaders string array
		var forwardedHeaders = ParseForwardedHeaders(options.ForwardedHeaders);

		var forwardedHeadersOptions = new Microsoft.AspNetCore.Builder.ForwardedHeadersOptions {
			ForwardedHeaders = forwardedHeaders,
			ForwardLimit = options.ForwardLimit,
			ForwardedForHeaderName = options.ForwardedForHeaderName,
			ForwardedProtoHeaderName = options.ForwardedProtoHeaderName,
			ForwardedHostHeaderName = options.ForwardedHostHeaderName,
			ForwardedPrefixHeaderName = options.ForwardedPrefixHeaderName,
			OriginalForHeaderName = options.OriginalForHeaderName,
			OriginalProtoHeaderName = options.OriginalProtoHeaderName,
			OriginalHostHeaderName = options.OriginalHostHeaderName,
			RequireHeaderSymmetry = options.RequireHeaderSymmetry
		};

		// Clear default allowlists, so that only the configured ones apply; allowing all proxies clears the default proxy too
		forwardedHeadersOptions.KnownNetworks.Clear();
		forwardedHeadersOptions.KnownIPNetworks.Clear();
		// KnownProxies is cleared only when AllowAllProxies is true; otherwise the configured
		// proxies are added alongside the entries the framework already placed there.
		if (options.AllowAllProxies) {
			forwardedHeadersOptions.KnownProxies.Clear();
		}

		// Add known proxies
		if (options.KnownProxies != null && options.KnownProxies.Length > 0) {
			foreach (var proxyString in options.KnownProxies) {
				// An address that IPAddress.TryParse rejects is dropped without any error.
				if (IPAddress.TryParse(proxyString, out var ipAddress)) {
					forwardedHeadersOptions.KnownProxies.Add(ipAddress);
				}
			}
		}

		// Add known networks
		if (options.KnownIPNetworks != null && options.KnownIPNetworks.Length > 0) {
			foreach (var networkString in options.KnownIPNetworks) {
				// A network string that TryParseIPNetwork rejects is dropped the same way.
				if (TryParseIPNetwork(networkString, out var network)) {
					forwardedHeadersOptions.KnownIPNetworks.Add(network);
				}
			}
		}

		return forwardedHeadersOptions;
	}

	/// <summary>
	/// Combines the matching flag for each name, compared case-insensitively. Blank and unknown
	/// names are ignored, and a null or empty array yields None. For example, ["xforwardedfor",
	/// "XForwardedProto"] gives XForwardedFor | XForwardedProto.
	/// </summary>
	private static ForwardedHeaders ParseForwardedHeaders(string[] headers) {
		if (headers == null || headers.Length == 0) {
			return ForwardedHeaders.None;
		}

		var result = ForwardedHeaders.None;

		foreach (var header in headers) {
			if (string.IsNullOrWhiteSpace(header))
				continue;

			// Case-insensitive matching
			if (header.Equals(nameof(ForwardedHeaders.None), StringComparison.OrdinalIgnoreCase)) {
				// ORing None adds no bits, so "None" listed with other names leaves those other
				// flags in effect.
				result |= ForwardedHeaders.None;
			} else if (header.Equals(nameof(ForwardedHeaders.XForwardedFor), StringComparison.OrdinalIgnoreCase)) {
				result |= ForwardedHeaders.XForwardedFor;
			} else if (header.Equals(nameof(ForwardedHeaders.XForwardedProto), StringComparison.OrdinalIgnoreCase)) {
				result |= ForwardedHeaders.XForwardedProto;
			} else if (header.Equals(nameof(ForwardedHeaders.XForwardedHost), StringComparison.OrdinalIgnoreCase)) {
				result |= ForwardedHeaders.XForwardedHost;
			} else if (header.Equals(nameof(ForwardedHeaders.XForwardedPrefix), StringComparison.OrdinalIgnoreCase)) {
				result |= ForwardedHeaders.XForwardedPrefix;
			} else if (header.Equals(nameof(ForwardedHeaders.All), StringComparison.OrdinalIgnoreCase)) {
				// All replaces whatever has been accumulated, and the loop stops because no later
				// name can add more bits.
				result = ForwardedHeaders.All;
				break;
			}
		}

		return result;
	}

	private static bool TryParseIPNetwork(string cidr, out System.Net.IPNetwork network) {
		// Set once at the beginning to avoid compound assignment
		network = default;

		if (string.IsNullOrWhiteSpace(cidr)) {
			return false;
		}

		// A string with no slash or with more than one slash does not split into exactly two parts
		// and is rejected.
		var parts = cidr.Split('/');
		if (parts.Length != 2) {
			return false;
		}

		if (!IPAddress.TryParse(parts[0], out var prefix)) {
			return false;
		}

		if (!int.TryParse(parts[1], out var prefixLength)) {
			return false;
		}

		// Validate prefix length based on IP version
		var maxPrefixLength = prefix.AddressFamily == AddressFamily.InterNetwork ? 32 : 128;
		if (prefixLength < 0 || prefixLength > maxPrefixLength) {
			return false;
		}

		network = new System.Net.IPNetwork(prefix, prefixLength);
		return true;
	}
}
