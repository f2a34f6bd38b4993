// A stand-in for the sync service, which can't be had here; see the README.
using System.Text;

var app = WebApplication.Create(args);
var expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{app.Configuration["User"]}:{app.Configuration["Password"]}"));
app.Use((context, next) => context.Request.Headers.Authorization == expected ? next() : Results.Unauthorized().ExecuteAsync(context));
app.MapGet("/", () => Results.Ok());
app.MapGet("/sources/{name}", (string name, HttpRequest request) =>
{
    var path = Path.Combine(app.Configuration["Data"], name + ".csv");
    return File.Exists(path)
        ? Results.Text(request.Query.Aggregate(File.ReadAllText(path), (text, p) => text.Replace("{" + p.Key + "}", p.Value)))
        : Results.NotFound();
});
app.Run();
