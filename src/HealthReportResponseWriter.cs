/*
 * Writes a health check report to the HTTP response as JSON, with camel-cased names, enums as
 * strings and null properties left out, or writes an empty body when there is no report. The
 * serializer options are built once, on first use, and shared by every call.
 */
using System.Threading.Tasks;
using System;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.AspNetCore.Http;
using System.Text.Json;
using System.Text.Unicode;
using System.Text.Json.Serialization;
using System.Text.Encodings.Web;

namespace Jalnovik.AspNetCore;


public static class HealthReportResponseWriter
{
    /// <summary>
    /// Lazy builds the options on first access and hands every later call the same instance.
    /// </summary>
    private static readonly Lazy<JsonSerializerOptions> JsonSerializerOptions = new(CreateJsonSerializerOptions);

    private static JsonSerializerOptions CreateJsonSerializerOptions()
    {
        var options = new JsonSerializerOptions
        {
            AllowTrailingCommas = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Encoder = JavaScriptEncoder.Create(UnicodeRanges.All),
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };
        options.Converters.Add(new JsonStringEnumConverter());
        return options;
    }

    private const string HealthCheckResponseContentType = "application/json; charset=utf-8";

    public static async Task WriteDetailResponse(HttpContext httpContext, HealthReport? healthReport)
    {

        if (healthReport is not null)
        {
            // The content type must be set before serializing, because headers can no longer
            // change once the body starts streaming.
            httpContext.Response.ContentType = HealthCheckResponseContentType;

            await JsonSerializer.SerializeAsync(
                httpContext.Response.Body,
                healthReport,
                JsonSerializerOptions.Value,
                httpContext.RequestAborted).ConfigureAwait(false);
        }
        else
        {
            // With no report, the content type is left unset and the status code untouched, and
            // the response body stays empty.
            await httpContext.Response.WriteAsync(string.Empty, httpContext.RequestAborted).ConfigureAwait(false);
        }
    }
}
