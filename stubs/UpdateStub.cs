// Stand-in for the update server, for use on this machine only. It serves the update manifest
// that UpdateService reads, with the SHA-256 of the given file, and the file itself.
using System.Security.Cryptography;

namespace Schleifchenturnier.Stubs;

public static class UpdateStub
{
    /// <summary>
    /// The manifest is served at /update.json, the file at /files/{its name}.
    /// </summary>
    public static WebApplication Create(string url, string version, string releaseNotes, string filePath)
    {
        string fileName = Path.GetFileName(filePath);
        string sha256;
        using (FileStream file = File.OpenRead(filePath))
        {
            sha256 = Convert.ToHexString(SHA256.HashData(file));
        }

        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        WebApplication app = builder.Build();
        app.Urls.Add(url);

        app.MapGet("/update.json", (HttpRequest request) => Results.Json(new
        {
            version,
            releaseNotes,
            downloadUrl = $"{request.Scheme}://{request.Host}/files/{Uri.EscapeDataString(fileName)}",
            sha256
        }));

        app.MapGet("/files/{name}", (string name) => name == fileName
            ? Results.File(Path.GetFullPath(filePath), "application/octet-stream", fileName)
            : Results.NotFound());

        return app;
    }
}
