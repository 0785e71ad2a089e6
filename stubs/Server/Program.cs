// Stands in for the app's web service (POST /ws, the JSON body naming its sAction) and for the
// cloud storage of photos and signatures (PUT/GET /storage/{objectName}), on 127.0.0.1.
// Usage: dotnet Server.dll --data sample-data.json [--port 5080 | --urls URL] [--files DIR]
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
var cfg = builder.Configuration;
if (cfg["urls"] == null) builder.WebHost.UseUrls($"http://127.0.0.1:{cfg["port"] ?? "5080"}");
var data = Path.GetFullPath(cfg["data"] ?? "sample-data.json");
var files = Path.GetFullPath(cfg["files"] ?? Path.ChangeExtension(data, ".files"));
var state = new State(data);
var app = builder.Build();

app.MapPost("/ws", async (HttpRequest req) =>
    state.Handle(JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync()).AsObject()));

app.MapPut("/storage/{**name}", async (string name, HttpRequest req) =>
{
    var path = Path.Combine(files, name);
    Directory.CreateDirectory(Path.GetDirectoryName(path));
    using (var file = File.Create(path)) await req.Body.CopyToAsync(file);
    return Results.Ok();
});
app.MapGet("/storage/{**name}", (string name) => File.Exists(Path.Combine(files, name))
    ? Results.File(File.ReadAllBytes(Path.Combine(files, name)), "application/octet-stream")
    : Results.NotFound());

app.Run();
