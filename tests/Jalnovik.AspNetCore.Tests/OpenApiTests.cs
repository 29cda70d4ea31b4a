/*
 * Checks the generated API documents: both generators must list the controller and OData paths
 * with OData query parameters. The Swashbuckle document must also carry header parameters,
 * declared responses and schema exclusions, and ContentTypeOperationFilter must leave OData routes
 * alone.
 */
using System.Text.Json;
using Jalnovik.AspNetCore.OpenApi;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.AspNetCore.OData;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.OData.Edm;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Jalnovik.AspNetCore.Tests;

public class OpenApiTests
{
    /// <summary>
    /// JsonElement.GetProperty throws KeyNotFoundException when an operation has no parameters
    /// property, so such an operation fails the test rather than yielding an empty array.
    /// </summary>
    private static string[] ParameterNames(JsonElement operation)
        => operation.GetProperty("parameters").EnumerateArray().Select(parameter => parameter.GetProperty("name").GetString()!).ToArray();

    /// <summary>
    /// Runs once per document, the Microsoft.AspNetCore.OpenApi one and the Swashbuckle one, with
    /// the same expectations.
    /// </summary>
    [Theory]
    [InlineData("/openapi/v1.json")]
    [InlineData("/swagger/v1/swagger.json")]
    public async Task DocumentsListOperationsWithODataQueryParameters(string path)
    {
        HttpClient client = await TestApp.ClientAsync();

        JsonElement paths = JsonDocument.Parse(await client.GetStringAsync(path)).RootElement.GetProperty("paths");

        // Paths are lower-case and slugified: the WeatherForecast controller at api/[controller]
        // splits into Weather and Forecast and appears as /api/weather-forecast.
        Assert.True(paths.TryGetProperty("/api/weather-forecast", out _));
        Assert.True(paths.TryGetProperty("/odata/widgets/{key}", out _));
        string[] query = ParameterNames(paths.GetProperty("/api/weather-forecast/query").GetProperty("get"));
        Assert.Contains("$filter", query);
        Assert.Contains("$top", query);
        Assert.DoesNotContain("$filter", ParameterNames(paths.GetProperty("/api/weather-forecast/claim").GetProperty("get")));
        Assert.Equal("Teapot", paths.GetProperty("/api/documented").GetProperty("get").GetProperty("responses").GetProperty("418").GetProperty("description").GetString());
    }

    [Fact]
    public async Task SwaggerDocumentCarriesTheFiltersAndAutoAddedResponses()
    {
        HttpClient client = await TestApp.ClientAsync();

        JsonElement document = JsonDocument.Parse(await client.GetStringAsync("/swagger/v1/swagger.json")).RootElement;

        string[] headers = ParameterNames(document.GetProperty("paths").GetProperty("/api/weather-forecast").GetProperty("get"));
        Assert.Contains("Accept-Encoding", headers);
        Assert.Contains("Accept", headers);
        Assert.Contains("x-tenant-id", headers);
        JsonElement responses = document.GetProperty("paths").GetProperty("/api/documented").GetProperty("get").GetProperty("responses");
        Assert.True(responses.TryGetProperty("418", out _));
        Assert.True(responses.TryGetProperty("200", out _));
        // Schema property names are camelCase; code must stay in the Widget schema while secret
        // must be absent.
        JsonElement widget = document.GetProperty("components").GetProperty("schemas").GetProperty("Widget").GetProperty("properties");
        Assert.True(widget.TryGetProperty("code", out _));
        Assert.False(widget.TryGetProperty("secret", out _));
        // MapApiExplorerEndpoints adds one Swagger UI entry per version group as
        // {groupName}/swagger.json, so group v1 gives url v1/swagger.json with the name v1.
        Assert.Contains("""{"url":"v1/swagger.json","name":"v1"}""", await client.GetStringAsync("/swagger/index.js"));
    }

    [Fact]
    public void ContentTypeFilterLeavesTheRoutesOfEveryODataComponentAlone()
    {
        // There are two route components, odata and v2, and the operation below lies under v2, so
        // the filter has to recognise any component prefix, not just the first.
        ODataOptions odata = new ODataOptions().AddRouteComponents("odata", new EdmModel()).AddRouteComponents("v2", new EdmModel());
        ContentTypeOperationFilter filter = new(new ServiceCollection().AddSingleton(Options.Create(odata)).BuildServiceProvider());
        OpenApiOperation operation = new() { Responses = new() { ["200"] = new OpenApiResponse { Content = new Dictionary<string, OpenApiMediaType> { ["application/json;odata.metadata=minimal"] = new() } } } };

        // Only the ApiDescription is real and the other context arguments are null, so Apply has
        // to decide from RelativePath alone.
        filter.Apply(operation, new OperationFilterContext(new ApiDescription { RelativePath = "v2/widgets" }, null!, null!, null!, null!));

        // The OData media type is the only key before and after, so the filter neither adds nor
        // removes types on an OData route.
        Assert.Equal(["application/json;odata.metadata=minimal"], ((OpenApiResponse)operation.Responses["200"]).Content!.Keys);
    }
}
