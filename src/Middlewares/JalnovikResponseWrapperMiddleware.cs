using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json;
using Jalnovik.Extensions.Http;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;

namespace Jalnovik.AspNetCore.Middlewares;

/// <summary>
/// Represents the middleware that wraps JSON and plain-text responses in a JSON envelope: a success as
/// <c>{"statusCode":200,"data":...}</c>, an error as <see cref="ApiErrorJsonResponse{TError}" />.
/// </summary>
/// <remarks>
/// <see cref="DisableJalnovikResponseWrapperAttribute" /> on the endpoint turns it off; otherwise the
/// <see cref="EnableJalnovikResponseWrapperAttribute" /> nearest the action decides; without either, a request
/// whose Accept header names <c>application/json+wrapped</c> has successes, errors and plain text wrapped.
/// </remarks>
public class JalnovikResponseWrapperMiddleware
{
    private const string WrappedJsonContentType = "application/json+wrapped";

    private static readonly JsonSerializerOptions JsonSerializerOptions = new(JsonSerializerDefaults.Web);

    private readonly RequestDelegate next;

    /// <summary>
    /// Creates a new instance of the <see cref="JalnovikResponseWrapperMiddleware"/> type.
    /// </summary>
    /// <param name="next">The next request delegate in the pipeline.</param>
    public JalnovikResponseWrapperMiddleware(RequestDelegate next)
    {
        ArgumentNullException.ThrowIfNull(next);

        this.next = next;
    }

    /// <summary>
    /// Invokes the middleware, buffering and wrapping the response where it is asked for.
    /// </summary>
    /// <param name="context">A reference to the current <see cref="HttpContext"/> for the request.</param>
    public async Task InvokeAsync([NotNull] HttpContext context)
    {
        EnableJalnovikResponseWrapperAttribute? settings = GetSettings(context);
        if (settings is null)
        {
            await next(context).ConfigureAwait(false);
            return;
        }

        Stream originalBody = context.Response.Body;
        using MemoryStream buffer = new();
        context.Response.Body = buffer;
        try
        {
            await next(context).ConfigureAwait(false);
        }
        finally
        {
            context.Response.Body = originalBody;
        }

        HttpResponse response = context.Response;
        bool wrapStatus = response.StatusCode is >= 200 and < 300 ? settings.WrapSuccessResponses : response.StatusCode >= 400 && settings.WrapErrorResponses;
        MediaTypeHeaderValue.TryParse(response.ContentType, out MediaTypeHeaderValue? mediaType);
        string? type = mediaType?.MediaType.Value;
        bool isJson = type is not null && (type.Equals("application/json", StringComparison.OrdinalIgnoreCase) || type.EndsWith("+json", StringComparison.OrdinalIgnoreCase));
        bool isText = settings.WrapPlainTextContent && string.Equals(type, "text/plain", StringComparison.OrdinalIgnoreCase);

        if (!wrapStatus || buffer.Length == 0 || !(isJson || isText))
        {
            buffer.Position = 0;
            await buffer.CopyToAsync(originalBody, context.RequestAborted).ConfigureAwait(false);
            return;
        }

        object content = isJson
            ? JsonSerializer.Deserialize<JsonElement>(buffer.ToArray())
            : (mediaType!.Encoding ?? Encoding.UTF8).GetString(buffer.ToArray());
        object envelope = response.StatusCode < 400
            ? new { response.StatusCode, Data = content }
            : new ApiErrorJsonResponse<object>(response.StatusCode, content);
        byte[] body = JsonSerializer.SerializeToUtf8Bytes(envelope, JsonSerializerOptions);

        response.ContentType = "application/json; charset=utf-8";
        response.ContentLength = body.Length;
        await originalBody.WriteAsync(body, context.RequestAborted).ConfigureAwait(false);
    }

    private static EnableJalnovikResponseWrapperAttribute? GetSettings(HttpContext context)
    {
        EndpointMetadataCollection? metadata = context.GetEndpoint()?.Metadata;
        if (metadata?.GetMetadata<DisableJalnovikResponseWrapperAttribute>() is not null)
        {
            return null;
        }

        return metadata?.GetMetadata<EnableJalnovikResponseWrapperAttribute>()
            ?? (context.Request.Headers.Accept.Any(accept => accept?.Contains(WrappedJsonContentType, StringComparison.OrdinalIgnoreCase) == true)
                ? new EnableJalnovikResponseWrapperAttribute(wrapSuccessResponses: true, wrapErrorResponses: true, wrapPlainTextContent: true)
                : null);
    }
}
