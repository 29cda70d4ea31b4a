using Jalnovik.AspNetCore.OData;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.OData.ModelBuilder;

namespace Jalnovik.AspNetCore.Example;

/// <summary>An entity served over OData.</summary>
public class Thing
{
    /// <summary>The key.</summary>
    public Guid Id { get; set; }

    /// <summary>The name.</summary>
    public string Name { get; set; } = string.Empty;
}

/// <summary>The in-memory database of the example.</summary>
public class ExampleDbContext(DbContextOptions<ExampleDbContext> options) : DbContext(options)
{
    /// <summary>The things.</summary>
    public DbSet<Thing> Things => Set<Thing>();
}

/// <summary>Adds the entity set Things to the OData model.</summary>
public class ExampleEdmModelConfigurator : IEdmModelConfigurator
{
    /// <inheritdoc />
    public void Configure(ODataConventionModelBuilder builder) => builder.EntitySet<Thing>("Things");
}

/// <summary>The OData CRUD verbs of Things at odata/Things.</summary>
[Route("odata/Things")]
public class ThingsController(ExampleDbContext dbContext) : ODataCrudControllerBase<Thing, ExampleDbContext>(dbContext);

/// <summary>A plain API controller.</summary>
[Route("api/[controller]")]
public class WeatherForecastController : ApiControllerBase
{
    /// <summary>Gets a forecast.</summary>
    [HttpGet]
    public IActionResult Get() => Ok(new { Summary = "Sunny", TemperatureC = 21 });
}
