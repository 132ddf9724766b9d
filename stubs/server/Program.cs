// Stand-in server for SYNORIO's web API. It loads datos.json into memory (Datos), maps every path
// the client calls under /api/v12/ by calling the static Mapear(RouteGroupBuilder) of each class
// whose name starts with "Rutas", and serves the logo files under /logos/. An unknown path answers
// 404, which the client reads as a failed request.
// Start: dotnet run --project stubs/server -- --urls http://127.0.0.1:5080
using System.Reflection;
using SYNORIO.Servidor;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

Datos.Cargar(Path.Combine(AppContext.BaseDirectory, "datos.json"));

var api = app.MapGroup("/api/v12");
foreach (var tipo in typeof(Datos).Assembly.GetTypes()
             .Where(t => t.IsClass && t.Name.StartsWith("Rutas", StringComparison.Ordinal))
             .OrderBy(t => t.Name, StringComparer.Ordinal))
{
    var mapear = tipo.GetMethod("Mapear", BindingFlags.Public | BindingFlags.Static, new[] { typeof(RouteGroupBuilder) });
    mapear?.Invoke(null, new object[] { api });
}

// Logo files named by the config key "logo", saved by the client beside itself.
app.MapGet("/logos/{nombre}", (string nombre) =>
{
    string archivo = Path.Combine(Datos.Carpeta, "logos", Path.GetFileName(nombre));
    if (!File.Exists(archivo))
    {
        return Results.NotFound();
    }
    string tipo = Path.GetExtension(archivo).ToLowerInvariant() switch
    {
        ".png" => "image/png",
        ".jpg" or ".jpeg" => "image/jpeg",
        ".bmp" => "image/bmp",
        _ => "application/octet-stream"
    };
    return Results.File(File.ReadAllBytes(archivo), tipo);
});

app.Run();
