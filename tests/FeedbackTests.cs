/*
 * Sends feedback through the program's feedback service to a FeedbackStub on loopback and inspects
 * what the stub received. The service reads its address once, so the static constructor sets the
 * environment variable before any test runs. Each test then starts its own stub on that same port
 * with the key it needs, sharing that instance's _messages dictionary, and DisposeAsync stops it.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Schleifchenturnier.Stubs;
using Schleifchenturnier.Wpf.Services;

namespace Schleifchenturnier.Tests;

/// <summary>
/// The feedback service reads its address once, so every test starts its stand-in on the same
/// free port.
/// </summary>
public sealed class FeedbackTests : IAsyncLifetime
{
    /// <summary>
    /// The stub accepts only requests whose X-Api-Key header equals the key it was started with;
    /// tests expecting acceptance start it with this one.
    /// </summary>
    private const string ProgramApiKey = "YOUR_PAYLOAD_AIRLOCK_API_KEY";
    /// <summary>
    /// Static field initializers run before the static constructor body, so the port is chosen
    /// before the address is written into the environment.
    /// </summary>
    private static readonly int Port = FreePort();
    private readonly ConcurrentDictionary<string, string> _messages = new();
    private WebApplication? _stub;

    static FeedbackTests()
    {
        Environment.SetEnvironmentVariable("SCHLEIFCHENTURNIER_FEEDBACK_URL", $"http://127.0.0.1:{Port}");
    }

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync()
    {
        if (_stub != null)
        {
            await _stub.DisposeAsync();
        }
    }

    private async Task StartStub(string apiKey)
    {
        _stub = FeedbackStub.Create($"http://127.0.0.1:{Port}", apiKey, _messages);
        await _stub.StartAsync();
    }

    /// <summary>
    /// Port 0 lets the system pick a free port. The listener is stopped at once so the stub can
    /// bind it.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public async Task SendAsync_DeliversTheMessageAndReturnsItsId()
    {
        await StartStub(ProgramApiKey);

        // The title is passed with surrounding spaces and must arrive trimmed. The kind is
        // expected in the body as "feature-request".
        FeedbackSendResult result = await PayloadAirlockFeedbackService.SendAsync(
            new FeedbackRequest(FeedbackKind.FeatureRequest, " Export als PDF ", "Bitte die Rangliste als PDF.", true));

        string body = Assert.Single(_messages, pair => pair.Key == result.MessageId).Value;
        Assert.Contains("\"title\":\"Export als PDF\"", body);
        Assert.Contains("\"type\":\"feature-request\"", body);
        Assert.Contains("\"environment\":", body);
        // The reported payload size is compared with the length of the body the stub stored.
        Assert.Equal(body.Length, result.PayloadBytes);
    }

    [Fact]
    public async Task SendAsync_WithAWrongKeyThrowsTheServersMessage()
    {
        await StartStub("ein-anderer-schluessel");

        var exception = await Assert.ThrowsAsync<FeedbackSendException>(() =>
            PayloadAirlockFeedbackService.SendAsync(new FeedbackRequest(FeedbackKind.BugReport, "Absturz", "Beim Drucken.", false)));

        Assert.Equal(HttpStatusCode.Unauthorized, exception.StatusCode);
        // The server's 401 JSON message becomes the exception's message, and nothing is stored.
        Assert.Equal("Ungültiger oder fehlender API-Schlüssel.", exception.Message);
        Assert.Empty(_messages);
    }

    [Fact]
    public async Task SendAsync_RefusesAnOversizedPayloadBeforeSending()
    {
        await StartStub(ProgramApiKey);
        // The 4100-character description alone exceeds the 4096-byte limit. A null status code
        // shows the service refused it without a server reply.
        var request = new FeedbackRequest(FeedbackKind.GeneralFeedback, "Lang", new string('x', 4100), false);

        var exception = await Assert.ThrowsAsync<FeedbackSendException>(() => PayloadAirlockFeedbackService.SendAsync(request));

        Assert.Null(exception.StatusCode);
        Assert.True(PayloadAirlockFeedbackService.GetPayloadSize(request) > PayloadAirlockFeedbackService.MaximumPayloadBytes);
        Assert.Empty(_messages);
    }
}
