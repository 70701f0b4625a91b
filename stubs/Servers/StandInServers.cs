// Stand-in for the licence server, the update server and the public-IP service, which can't be had here.
// The licence server always refuses; the update server answers the latest version it was started with
// (--latest); the public-IP service answers the caller's address as this server sees it.
public static class StandInServers
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.Create(args);
        string latest = app.Configuration["latest"];
        app.MapPost("/license", () => Results.Json(new { result = false, message = "This installation is not licensed." }));
        app.MapGet("/update", () => latest);
        app.MapGet("/ip", (HttpContext context) => context.Connection.RemoteIpAddress.ToString());
        return app;
    }
}
