// Stand-in for the RobotsTxtCore package (namespace RobotsTxt), which NuGet does not serve here.
// Written from this repository's callers: only the members that RobotsTxtDefinitions and the pipelines use.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace RobotsTxt;

/// <summary>Builds the sections of a static robots.txt.</summary>
public class RobotsTxtOptionsBuilder
{
    private readonly List<SectionBuilder> sections = [];

    /// <summary>Adds a section configured by <paramref name="configure" />.</summary>
    public RobotsTxtOptionsBuilder AddSection(Func<SectionBuilder, SectionBuilder> configure)
    {
        sections.Add(configure(new SectionBuilder()));
        return this;
    }

    /// <summary>The robots.txt text: the sections, separated by a blank line.</summary>
    public override string ToString() => string.Join("\n", sections.Select(section => section.ToString()));
}

/// <summary>Builds one section of a robots.txt.</summary>
public class SectionBuilder
{
    private readonly List<string> lines = [];

    /// <summary>Adds a comment line.</summary>
    public SectionBuilder AddComment(string comment) => Add("# " + comment);

    /// <summary>Adds a User-agent line.</summary>
    public SectionBuilder AddUserAgent(string userAgent) => Add("User-agent: " + userAgent);

    /// <summary>Adds a Disallow line.</summary>
    public SectionBuilder Disallow(string path) => Add("Disallow: " + path);

    private SectionBuilder Add(string line)
    {
        lines.Add(line);
        return this;
    }

    /// <inheritdoc />
    public override string ToString() => string.Concat(lines.Select(line => line + "\n"));
}

/// <summary>Registration and middleware of the static robots.txt.</summary>
public static class RobotsTxtExtensions
{
    /// <summary>Registers the robots.txt built by <paramref name="configure" />.</summary>
    public static IServiceCollection AddStaticRobotsTxt(this IServiceCollection services, Func<RobotsTxtOptionsBuilder, RobotsTxtOptionsBuilder> configure)
        => services.AddSingleton(configure(new RobotsTxtOptionsBuilder()));

    /// <summary>Answers GET /robots.txt with the registered robots.txt as text/plain.</summary>
    public static IApplicationBuilder UseRobotsTxt(this IApplicationBuilder app)
    {
        string text = app.ApplicationServices.GetRequiredService<RobotsTxtOptionsBuilder>().ToString();
        return app.Use((context, next) =>
            HttpMethods.IsGet(context.Request.Method) && context.Request.Path.Equals("/robots.txt", StringComparison.OrdinalIgnoreCase)
                ? WriteAsync(context, text)
                : next(context));
    }

    private static Task WriteAsync(HttpContext context, string text)
    {
        context.Response.ContentType = "text/plain";
        return context.Response.WriteAsync(text, context.RequestAborted);
    }
}
