/*
 * Drives the OData controllers over HTTP through a test client from TestApp: create, query,
 * replace, patch and delete on Widgets, upsert PUT on Gadgets, and reads and writes on Colors,
 * Measures and the Settings singleton. Responses are read as JsonElement, so the assertions check
 * property names and the value array exactly as sent on the wire.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Jalnovik.AspNetCore.OData;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

namespace Jalnovik.AspNetCore.Tests;

public class ODataTests
{
    [Fact]
    public async Task CrudVerbsWorkWithFilterAndKeepODataNotUpdateProperties()
    {
        HttpClient client = await TestApp.ClientAsync();
        Guid id = Guid.NewGuid();

        // Code starts as A1, and the PUT and PATCH below both send changed for it, so A1 surviving
        // at the end shows the ODataNotUpdateAttribute behaviour for both verbs.
        HttpResponseMessage post = await client.PostAsJsonAsync("/odata/Widgets", new { Id = id, Name = "Anvil", Code = "A1" });
        Assert.Equal(HttpStatusCode.Created, post.StatusCode);
        await client.PostAsJsonAsync("/odata/Widgets", new { Id = Guid.NewGuid(), Name = "Bell", Code = "B1" });

        // With two widgets stored, Name eq 'Bell' must leave exactly one item in the OData value
        // array; $top=5 checks that a paging option combines with the filter.
        JsonElement filtered = await client.GetFromJsonAsync<JsonElement>("/odata/Widgets?$filter=Name eq 'Bell'&$top=5");
        Assert.Equal("Bell", Assert.Single(filtered.GetProperty("value").EnumerateArray()).GetProperty("Name").GetString());

        HttpResponseMessage put = await client.PutAsJsonAsync($"/odata/Widgets/{id}", new { Id = id, Name = "Anvil 2", Code = "changed" });
        Assert.Equal(HttpStatusCode.NoContent, put.StatusCode);
        HttpResponseMessage patch = await client.PatchAsJsonAsync($"/odata/Widgets/{id}", new { Name = "Anvil 3", Code = "changed" });
        Assert.Equal(HttpStatusCode.NoContent, patch.StatusCode);

        JsonElement widget = await client.GetFromJsonAsync<JsonElement>($"/odata/Widgets/{id}");
        // Name follows the last write, the PATCH, while Code keeps the POSTed A1.
        Assert.Equal("Anvil 3", widget.GetProperty("Name").GetString());
        Assert.Equal("A1", widget.GetProperty("Code").GetString());

        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"/odata/Widgets/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/odata/Widgets/{id}")).StatusCode);
        // Once the entity is gone, a plain PUT answers 404 rather than creating it, unlike the
        // upsert controller in the next test.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PutAsJsonAsync($"/odata/Widgets/{id}", new { Id = id })).StatusCode);
    }

    [Fact]
    public async Task UpsertPutCreatesANewKeyAndUpdatesAnExistingOne()
    {
        // StartAsync is used instead of ClientAsync because the test also needs app.Services to
        // inspect the registered actions.
        WebApplication app = await TestApp.StartAsync();
        // Assert.All passes on an empty sequence, so this checks only that any Put action found on
        // Gadgets comes from the upsert base; the requests below show that one answers.
        Assert.All(
            app.Services.GetRequiredService<IActionDescriptorCollectionProvider>().ActionDescriptors.Items
                .OfType<ControllerActionDescriptor>().Where(action => action.ControllerName == "Gadgets" && action.ActionName == "Put"),
            action => Assert.Equal(typeof(ODataCrudWithUpsertControllerBase<Gadget, TestDbContext>), action.MethodInfo.DeclaringType));
        HttpClient client = app.GetTestClient();
        Guid id = Guid.NewGuid();

        // The first PUT to an unknown key expects 201 Created, and the second to the same key
        // expects 204 NoContent.
        HttpResponseMessage created = await client.PutAsJsonAsync($"/odata/Gadgets/{id}", new { Id = id, Name = "New" });
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        HttpResponseMessage updated = await client.PutAsJsonAsync($"/odata/Gadgets/{id}", new { Id = id, Name = "Renamed" });
        Assert.Equal(HttpStatusCode.NoContent, updated.StatusCode);

        JsonElement gadget = await client.GetFromJsonAsync<JsonElement>($"/odata/Gadgets/{id}");
        Assert.Equal("Renamed", gadget.GetProperty("Name").GetString());
    }

    [Fact]
    public async Task ReferenceStaticReferenceAndSingletonControllersAnswer()
    {
        WebApplication app = await TestApp.StartAsync();
        // Seeds two colors in a scope of their own that is disposed before any request, so the
        // reads below see only what SaveChangesAsync stored.
        using (IServiceScope scope = app.Services.CreateScope())
        {
            TestDbContext db = scope.ServiceProvider.GetRequiredService<TestDbContext>();
            db.Colors.AddRange(new Color { Id = Guid.NewGuid(), Name = "Red" }, new Color { Id = Guid.NewGuid(), Name = "Blue" });
            await db.SaveChangesAsync();
        }
        HttpClient client = app.GetTestClient();

        JsonElement colors = await client.GetFromJsonAsync<JsonElement>("/odata/Colors?$filter=Name eq 'Blue'");
        Assert.Equal("Blue", Assert.Single(colors.GetProperty("value").EnumerateArray()).GetProperty("Name").GetString());

        // Nothing in the test seeds Measures; exactly one entry named Meter is expected from the
        // app itself.
        JsonElement measures = await client.GetFromJsonAsync<JsonElement>("/odata/Measures");
        Assert.Equal("Meter", Assert.Single(measures.GetProperty("value").EnumerateArray()).GetProperty("Name").GetString());

        Assert.Equal("light", (await client.GetFromJsonAsync<JsonElement>("/odata/Settings")).GetProperty("Theme").GetString());
        // The Settings instance read from app.Services is expected to change after the PATCH and
        // the PUT, so the controller must write to that same registered object.
        Assert.True((await client.PatchAsJsonAsync("/odata/Settings", new { Theme = "dark" })).IsSuccessStatusCode);
        Assert.Equal("dark", app.Services.GetRequiredService<Settings>().Theme);
        Assert.True((await client.PutAsJsonAsync("/odata/Settings", new { Theme = "blue" })).IsSuccessStatusCode);
        Assert.Equal("blue", app.Services.GetRequiredService<Settings>().Theme);
    }
}
