namespace Jalnovik.Extensions.Http;

/// <summary>
/// The JSON envelope of a wrapped error response.
/// </summary>
/// <typeparam name="TError">The type of the error.</typeparam>
/// <param name="StatusCode">The HTTP status code of the response.</param>
/// <param name="Error">The original error of the response.</param>
public record ApiErrorJsonResponse<TError>(int StatusCode, TError Error);
