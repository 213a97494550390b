// Stand-in for the feedback service (PayloadAirlockFeedbackService's server), for use on this
// machine only. It checks the API key, the size and the required fields like the real service
// is expected to, keeps each accepted message and prints it.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;

namespace Schleifchenturnier.Stubs;

public static class FeedbackStub
{
    public const int MaximumPayloadBytes = 4096;

    /// <summary>
    /// Accepted messages are stored in <paramref name="messages"/> under their new id.
    /// </summary>
    public static WebApplication Create(string url, string apiKey, ConcurrentDictionary<string, string> messages)
    {
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        WebApplication app = builder.Build();
        app.Urls.Add(url);

        app.MapPost("/api/v1/apps/{slug}/messages", async (string slug, HttpRequest request) =>
        {
            if (request.Headers["X-Api-Key"] != apiKey)
            {
                return Results.Json(new { message = "Ungültiger oder fehlender API-Schlüssel." }, statusCode: 401);
            }

            var buffer = new MemoryStream();
            await request.Body.CopyToAsync(buffer);
            if (buffer.Length > MaximumPayloadBytes)
            {
                return Results.Json(new { message = $"Die Nachricht ist größer als {MaximumPayloadBytes} Bytes." }, statusCode: 413);
            }

            string body = Encoding.UTF8.GetString(buffer.ToArray());
            if (!HasText(body, "title") || !HasText(body, "description"))
            {
                return Results.Json(new { message = "Titel und Beschreibung sind erforderlich." }, statusCode: 400);
            }

            string messageId = Guid.NewGuid().ToString("N");
            messages[messageId] = body;
            Console.WriteLine($"Feedback {messageId} für {slug}: {body}");
            return Results.Json(new { messageId }, statusCode: 202);
        });

        return app;
    }

    private static bool HasText(string json, string property)
    {
        try
        {
            using JsonDocument document = JsonDocument.Parse(json);
            return document.RootElement.ValueKind == JsonValueKind.Object
                && document.RootElement.TryGetProperty(property, out JsonElement value)
                && value.ValueKind == JsonValueKind.String
                && !string.IsNullOrWhiteSpace(value.GetString());
        }
        catch (JsonException)
        {
            return false;
        }
    }
}
