/*
 * Defines the entities, EF Core context, OData model and controllers that the HTTP tests call.
 * TestEdmModelConfigurator registers four entity sets and one singleton, and each name matches the
 * odata/ route of its controller. Measures has no DbSet and is served from a fixed source, while
 * Settings comes from the singleton that TestApp registers. The api controllers exercise value
 * providers, error results, OData querying on a plain IQueryable, documentation attributes and the
 * response wrapper. The wrapper tests depend on these attribute settings at both class and action
 * level.
 */
using Jalnovik.AspNetCore.Middlewares;
using Jalnovik.AspNetCore.ModelBinding;
using Jalnovik.AspNetCore.OData;
using Jalnovik.ComponentModel.Attributes;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.EntityFrameworkCore;
using Microsoft.OData.ModelBuilder;

namespace Jalnovik.AspNetCore.Tests;

public class Widget
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Copy leaves this property unchanged on the target, as the Copy test in UtilityTests shows.
    /// </summary>
    [ODataNotUpdate] public string Code { get; set; } = string.Empty;
    [OpenApiIgnore] public string? Secret { get; set; }
}

public class Gadget
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
}

public class Color
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
}

public class Measure
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
}

public class Settings
{
    public Guid Id { get; set; }
    public string Theme { get; set; } = string.Empty;
}

public class TestDbContext(DbContextOptions<TestDbContext> options) : DbContext(options)
{
    public DbSet<Widget> Widgets => Set<Widget>();
    public DbSet<Gadget> Gadgets => Set<Gadget>();
    public DbSet<Color> Colors => Set<Color>();
}

public class TestEdmModelConfigurator : IEdmModelConfigurator
{
    public void Configure(ODataConventionModelBuilder builder)
    {
        builder.EntitySet<Widget>("Widgets");
        builder.EntitySet<Gadget>("Gadgets");
        builder.EntitySet<Color>("Colors");
        builder.EntitySet<Measure>("Measures");
        builder.Singleton<Settings>("Settings");
    }
}

[Route("odata/Widgets")]
public class WidgetsController(TestDbContext db) : ODataCrudControllerBase<Widget, TestDbContext>(db);

[Route("odata/Gadgets")]
public class GadgetsController(TestDbContext db) : ODataCrudWithUpsertControllerBase<Gadget, TestDbContext>(db);

[Route("odata/Colors")]
public class ColorsController(TestDbContext db) : ODataReferenceControllerBase<Color, TestDbContext>(db);

[Route("odata/Measures")]
public class MeasuresController : ODataStaticReferenceBase<Measure>
{
    /// <summary>
    /// Each call yields a new Measure with a fresh Guid, so the Id is not stable from one call to
    /// the next.
    /// </summary>
    protected override IEnumerable<Measure> Source() => [new Measure { Id = Guid.NewGuid(), Name = "Meter" }];
}

[Route("odata/Settings")]
public class SettingsController(Settings settings) : ODataSingletonController<Settings>(settings);

/// <summary>Stores "tenant" in the action's properties, as a convention does.</summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class TenantPropertyAttribute : Attribute, IActionModelConvention
{
    /// <summary>
    /// Runs when the action model is built and stores "acme" under the "tenant" key.
    /// FromProperty("tenant") in Property then reads that value. "absent" has no entry, so if it
    /// stays unbound the ?? makes the result "acme|none".
    /// </summary>
    public void Apply(ActionModel action) => action.Properties["tenant"] = "acme";
}

[Route("api/[controller]")]
public class WeatherForecastController : ApiControllerBase
{
    [HttpGet]
    public IActionResult Get() => Ok(new { Summary = "Sunny" });

    [HttpGet("claim")]
    public string Claim([FromClaim("sub")] string sub) => sub;

    [HttpGet("property")]
    [TenantProperty]
    public string Property([FromProperty("tenant")] string? tenant, [FromProperty("absent")] string? absent) => $"{tenant}|{absent ?? "none"}";

    [HttpGet("dependency")]
    public IActionResult Dependency() => FailedDependency();

    [HttpGet("throw")]
    public IActionResult Throw() => throw new KeyNotFoundException("missing");

    [HttpGet("query")]
    [EnableQuery]
    public IQueryable<Measure> Query() => new[] { new Measure { Name = "Meter" } }.AsQueryable();
}

[Route("api/[controller]")]
[AutoAddProducesResponseType(typeof(ProblemDetails), 418, Description = "Teapot")]
[AutoAddProduces("application/json", "text/csv", ResponseType = typeof(Measure))]
public class DocumentedController : ApiControllerBase
{
    [HttpGet]
    public IActionResult Get() => Ok();
}

[Route("api/[controller]")]
[EnableJalnovikResponseWrapper(wrapSuccessResponses: true)]
public class WrappedController : ControllerBase
{
    [HttpGet]
    public IActionResult Get() => Ok(new { Name = "a" });

    [HttpGet("raw")]
    [DisableJalnovikResponseWrapper]
    public IActionResult Raw() => Ok(new { Name = "a" });

    [HttpGet("missing")]
    [EnableJalnovikResponseWrapper(wrapErrorResponses: true)]
    public IActionResult Missing() => Problem(statusCode: 404, title: "Not here");

    [HttpGet("text")]
    public IActionResult Text() => Content("hello", "text/plain");

    [HttpGet("text-raw")]
    [EnableJalnovikResponseWrapper(wrapSuccessResponses: true, wrapPlainTextContent: false)]
    public IActionResult TextRaw() => Content("hello", "text/plain");

    [HttpGet("file")]
    public IActionResult Download() => File(new byte[] { 0, 1, 2, 255 }, "application/octet-stream");
}
