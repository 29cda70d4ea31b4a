/*
 * Boots the example app; one options delegate feeds both service registration and the pipeline,
 * next to an in-memory database context.
 */
using Jalnovik.AspNetCore;
using Jalnovik.AspNetCore.Example;
using Microsoft.EntityFrameworkCore;

Action<AspNetCoreOptions> configureOptions = options => options.AppName = "Jalnovik Example";

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.AddAspNetCoreServices(configureOptions);
builder.Services.AddDbContext<ExampleDbContext>(db => db.UseInMemoryDatabase("Example"));

WebApplication app = builder.Build();
app.UseAspNetCorePipeline(configureOptions);
app.Run();
