/*
 * Runs real HTTP requests against a freshly started test app and checks which responses the
 * wrapper puts in an envelope and which it leaves alone. Every test goes through GetAsync, which
 * gets a client from TestApp.ClientAsync, optionally sets an Accept header, and returns the
 * response together with its body read as a string. The assertions compare exact JSON text, so the
 * envelope's property order and camel-cased names matter. The file result is checked as bytes
 * instead of as a string.
 */
using System.Net;

namespace Jalnovik.AspNetCore.Tests;

public class ResponseWrapperTests
{
    private static async Task<(HttpResponseMessage Response, string Body)> GetAsync(string path, string? accept = null)
    {
        // Each call starts a new app, so no state carries over between requests.
        HttpClient client = await TestApp.ClientAsync();
        HttpRequestMessage request = new(HttpMethod.Get, path);
        if (accept is not null)
        {
            // Added without header validation, so the value reaches the server exactly as written.
            request.Headers.TryAddWithoutValidation("Accept", accept);
        }
        HttpResponseMessage response = await client.SendAsync(request);
        return (response, await response.Content.ReadAsStringAsync());
    }

    [Theory]
    [InlineData("/api/wrapped", """{"statusCode":200,"data":{"name":"a"}}""")]
    [InlineData("/api/wrapped/raw", """{"name":"a"}""")]
    [InlineData("/api/wrapped/text", """{"statusCode":200,"data":"hello"}""")]
    [InlineData("/api/wrapped/text-raw", "hello")]
    public async Task AttributesDecideWhatIsWrapped(string path, string expected)
    {
        (HttpResponseMessage response, string body) = await GetAsync(path);

        Assert.Equal(expected, body);
        // Checks that Content-Length describes the rewritten body rather than the action's
        // original body; these bodies are ASCII, so their character count equals their byte count.
        Assert.Equal(body.Length, response.Content.Headers.ContentLength);
    }

    [Fact]
    public async Task ErrorIsWrappedAsApiErrorJsonResponse()
    {
        (HttpResponseMessage response, string body) = await GetAsync("/api/wrapped/missing");

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        Assert.Equal("application/json", response.Content.Headers.ContentType?.MediaType);
        // The error's type value is not fixed here; only the envelope's opening and the title that
        // comes next are checked.
        Assert.StartsWith("""{"statusCode":404,"error":{"type":""", body);
        Assert.Contains("\"title\":\"Not here\"", body);
    }

    [Fact]
    public async Task AcceptWrappedJsonWrapsAnUnattributedActionAndOtherRequestsAreUntouched()
    {
        // The application/json+wrapped Accept value puts an action that has no wrapper attribute
        // into the envelope; without it, the same action's plain object comes back.
        Assert.Equal("""{"statusCode":200,"data":{"summary":"Sunny"}}""", (await GetAsync("/api/weather-forecast", "application/json+wrapped")).Body);
        Assert.Equal("""{"summary":"Sunny"}""", (await GetAsync("/api/weather-forecast")).Body);
    }

    [Fact]
    public async Task FileResultPassesByteForByte()
    {
        HttpResponseMessage response = (await GetAsync("/api/wrapped/file")).Response;

        // The bytes are compared directly because 255 on its own is not valid UTF-8; the length of
        // 4 shows that no envelope was added.
        Assert.Equal(new byte[] { 0, 1, 2, 255 }, await response.Content.ReadAsByteArrayAsync());
        Assert.Equal(4, response.Content.Headers.ContentLength);
    }
}
