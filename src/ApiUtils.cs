using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Reflection;

namespace Jalnovik.AspNetCore;

/// <summary>
/// A utility class for API-related operations.
/// </summary>
public static class ApiUtils
{
    /// <summary>
    /// Retrieves an enumerable collection of enum items from the specified enum type.
    /// </summary>
    [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicFields)]
    public static IEnumerable<EnumItem> GetEnumItems<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicFields)] T>() where T : Enum
    {
        Type type = typeof(T);

        // Enum.GetValues yields only declared members, so each ToString below is a declared field
        // name and GetMember finds it.
        IEnumerable<T> values = Enum.GetValues(type).Cast<T>();

        List<EnumItem> enums = [];

        foreach(T value in values)
        {
            MemberInfo memberInfo = type.GetMember(value.ToString()).First();
            DisplayAttribute? displayAttribute = memberInfo.GetCustomAttribute<DisplayAttribute>();

            // Convert.ToInt32 throws OverflowException when an underlying value lies outside int
            // range, such as a uint member above int.MaxValue.
            enums.Add(new EnumItem
            {
                Value = Convert.ToInt32(value),
                Name = value.ToString(),
                DisplayName = displayAttribute?.GetName() ?? value.ToString(),
                Description = displayAttribute?.GetDescription(),
                ShortName = displayAttribute?.GetShortName(),
                GroupName = displayAttribute?.GetGroupName(),
                Order = displayAttribute?.GetOrder(),
                Prompt = displayAttribute?.GetPrompt()
            });
        }

        return enums;
    }

    /// <summary>
    /// Retrieves an enum object from the specified enum type.
    /// </summary>
    public static EnumObject GetEnumAsObject<T>() where T : Enum
    {
        Type enumType = typeof(T);

        EnumObject item = new()
        {
            Name = enumType.Name,
            AllowMultipleValues = enumType.IsDefined(typeof(FlagsAttribute), inherit: false),
            Items = GetEnumItems<T>()
        };

        return item;
    }

    /// <summary>
    /// Determines whether the specified IP address represents localhost (IPv4 or IPv6).
    /// </summary>
    /// <returns>
    /// <c>true</c> for null/blank input (local tooling such as HTTP.http can omit the remote IP),
    /// "localhost", IPv4 loopback (127.x.x.x), or IPv6 loopback (::1); otherwise <c>false</c>.
    /// </returns>
    public static bool IsLocalMachineIpAddress(string? ipAddress)
    {
        if (string.IsNullOrWhiteSpace(ipAddress))
        {
            // No remote IP implies local tooling (e.g., HTTP.http from Rider/VS Code), including
            // when running inside a container behind a Docker default bridge whose source IP rewrite
            // would otherwise classify the request as non-local.
            return true;
        }

        string normalized = ipAddress.Trim();
        // X-Forwarded-For may contain multiple IPs. Use the last one, which the nearest proxy added; the first is set by the client.
        int commaIndex = normalized.LastIndexOf(',');
        if (commaIndex >= 0)
        {
            normalized = normalized[(commaIndex + 1)..];
        }

        normalized = normalized.Trim();

        // "localhost" is a host name, not an address, so it is checked before parsing.
        if (normalized.Equals("localhost", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (!IPAddress.TryParse(normalized, out IPAddress? parsed))
        {
            return false;
        }

        if (IPAddress.IsLoopback(parsed))
        {
            return true;
        }

        return parsed.IsIPv4MappedToIPv6 && IPAddress.IsLoopback(parsed.MapToIPv4());
    }

    /// <summary>
    /// Returns true for paths that are commonly used by tools and infrastructure and must bypass rate limiting.
    /// This list is intentionally conservative and centralized so it can be reused by global rate limiters.
    /// </summary>
    public static bool IsRateLimitingIgnorePath(string? path)
    {
        // Null or blank paths return false from both checks, so they stay rate limited.
        if (IsAnonymousEndpoint(path))
        {
            return true;
        }

        if (IsOpenApiSpecificationAndDocumentationEndpoint(path))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks if a request path is an anonymous endpoint that does not require authentication,
    /// like OpenAPI specification and documentation endpoints, health checks, metrics, and
    /// other common endpoints used by tools and infrastructure.
    /// </summary>
    public static bool IsAnonymousEndpoint(string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        // Surrounding whitespace is trimmed, so " /health" matches.
        path = path.Trim();

        // Common "anonymous" infra/dev endpoints.
        if(path.Equals("/robots.txt", StringComparison.OrdinalIgnoreCase) ||
           path.Equals("/human.txt", StringComparison.OrdinalIgnoreCase) ||
           path.Equals("/llms.txt", StringComparison.OrdinalIgnoreCase) ||
           path.Equals("/favicon.ico", StringComparison.OrdinalIgnoreCase) ||
           path.StartsWith("/robots", StringComparison.OrdinalIgnoreCase) ||
           path.StartsWith("/health", StringComparison.OrdinalIgnoreCase) ||
           path.StartsWith("/healthz", StringComparison.OrdinalIgnoreCase) ||
           path.StartsWith("/ready", StringComparison.OrdinalIgnoreCase) ||
           path.StartsWith("/live", StringComparison.OrdinalIgnoreCase) ||
           path.StartsWith("/metrics", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Determines if a request path matches the OpenAPI Specification and documentation endpoints.
    /// </summary>
    public static bool IsOpenApiSpecificationAndDocumentationEndpoint(string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        path = path.Trim();

        // Common OpenAPI JSON/UI paths.
        if(path.StartsWith("/swagger", StringComparison.OrdinalIgnoreCase) ||
           path.StartsWith("/scalar", StringComparison.OrdinalIgnoreCase) ||
           path.StartsWith("/openapi", StringComparison.OrdinalIgnoreCase) ||
           path.StartsWith("/api-docs", StringComparison.OrdinalIgnoreCase) ||
           path.StartsWith("/redoc", StringComparison.OrdinalIgnoreCase) ||
           path.StartsWith("/rapidoc", StringComparison.OrdinalIgnoreCase) ||
           path.StartsWith("/docs", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return false;
    }
}
