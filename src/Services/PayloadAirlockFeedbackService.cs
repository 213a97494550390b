/*
 * Builds a JSON feedback message from a FeedbackRequest and posts it to a remote feedback
 * endpoint, turning timeouts, unreachable hosts and error replies into FeedbackSendException.
 * CreatePayloadBytes is the only place the payload is shaped, so GetPayloadSize and SendAsync
 * measure the same bytes. SendAsync checks the size limit first, then adds headers and posts. It
 * accepts only HTTP 202 and reads an optional message id from the reply. The HttpClient and
 * serializer options are static and shared by every call.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Schleifchenturnier.Wpf.Services
{
    internal static class PayloadAirlockFeedbackService
    {
        /// <summary>
        /// The limit is in UTF-8 bytes of the serialized JSON, not characters, so multibyte text
        /// and the optional technical details count against it.
        /// </summary>
        public const int MaximumPayloadBytes = 4096;

        private const string BaseUrl = "https://payloadairlock.example";
        private const string ApplicationSlug = "schleifchenturnier";

        private const string ApiKeyForVersion_1_3_0 = "YOUR_PAYLOAD_AIRLOCK_API_KEY";

        /// <summary>
        /// When the environment variable is set, it replaces the default address and must be an
        /// absolute URI, or type initialization fails. The 15 second timeout surfaces as the
        /// cancellation handled in SendAsync.
        /// </summary>
        private static readonly HttpClient HttpClient = new()
        {
            BaseAddress = new Uri(Environment.GetEnvironmentVariable("SCHLEIFCHENTURNIER_FEEDBACK_URL") ?? BaseUrl, UriKind.Absolute),
            Timeout = TimeSpan.FromSeconds(15)
        };

        /// <summary>
        /// Null omission means the environment object is left out of the JSON when technical
        /// information is not requested.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };

        /// <summary>
        /// Lets a caller check a draft against MaximumPayloadBytes before sending; the count
        /// includes the version and any requested runtime details.
        /// </summary>
        public static int GetPayloadSize(FeedbackRequest request)
        {
            return CreatePayloadBytes(request).Length;
        }

        public static async Task<FeedbackSendResult> SendAsync(FeedbackRequest request, CancellationToken cancellationToken = default)
        {
            var payloadBytes = CreatePayloadBytes(request);
            // The size is checked before any network work, so an oversized request never reaches
            // the server.
            if (payloadBytes.Length > MaximumPayloadBytes)
            {
                throw new FeedbackSendException($"Payload exceeds {MaximumPayloadBytes} bytes.");
            }

            using var httpRequest = new HttpRequestMessage(HttpMethod.Post, $"/api/v1/apps/{ApplicationSlug}/messages");
            httpRequest.Headers.TryAddWithoutValidation("X-Api-Key", ApiKeyForVersion_1_3_0);
            // A fresh GUID is used per call, so two SendAsync calls for the same feedback reach
            // the server as distinct messages.
            httpRequest.Headers.TryAddWithoutValidation("Idempotency-Key", $"schleifchenturnier-{GetVersion()}-{Guid.NewGuid():N}");
            httpRequest.Headers.UserAgent.Add(new ProductInfoHeaderValue("Schleifchenturnier", GetVersion()));

            var content = new ByteArrayContent(payloadBytes);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json")
            {
                CharSet = "utf-8"
            };
            httpRequest.Content = content;

            HttpResponseMessage response;
            try
            {
                // The send only waits for headers; the body is read inside the using block below,
                // so the response is disposed on every path.
                response = await HttpClient.SendAsync(
                    httpRequest,
                    HttpCompletionOption.ResponseHeadersRead,
                    cancellationToken);
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                // The filter separates the client's own timeout from caller cancellation: if the
                // caller's token fired, the exception propagates unchanged instead of being
                // reported as a timeout.
                throw new FeedbackSendException("Die Anfrage an PayloadAirlock hat das Zeitlimit überschritten.");
            }
            catch (HttpRequestException exception)
            {
                throw new FeedbackSendException("PayloadAirlock ist nicht erreichbar.", innerException: exception);
            }

            using (response)
            {
                var responseText = await response.Content.ReadAsStringAsync(cancellationToken);
                // Any status other than 202 is a failure, including 200. For example, a 400 reply
                // whose body is {"error":"bad"} throws with the message bad.
                if (response.StatusCode != HttpStatusCode.Accepted)
                {
                    var serverMessage = TryGetServerMessage(responseText);
                    throw new FeedbackSendException(
                        serverMessage ?? $"HTTP {(int)response.StatusCode} {response.ReasonPhrase}",
                        response.StatusCode);
                }

                // A missing, blank or unparsable messageId still counts as success; the result
                // then carries an empty id and the byte count that was sent.
                try
                {
                    using var responseDocument = JsonDocument.Parse(responseText);
                    if (responseDocument.RootElement.TryGetProperty("messageId", out var messageIdElement))
                    {
                        var messageId = messageIdElement.GetString();
                        if (!string.IsNullOrWhiteSpace(messageId))
                        {
                            return new FeedbackSendResult(messageId, payloadBytes.Length);
                        }
                    }
                }
                catch (JsonException)
                {
                }

                return new FeedbackSendResult(string.Empty, payloadBytes.Length);
            }
        }

        private static byte[] CreatePayloadBytes(FeedbackRequest request)
        {
            // Kinds other than bug report and feature request map to the generic type. Subject and
            // description are trimmed, so surrounding whitespace does not count toward the limit.
            var payload = new FeedbackPayload
            {
                Type = request.Kind switch
                {
                    FeedbackKind.BugReport => "bug-report",
                    FeedbackKind.FeatureRequest => "feature-request",
                    _ => "feedback"
                },
                Source = "Schleifchenturnier",
                Version = GetVersion(),
                Title = request.Subject.Trim(),
                Description = request.Description.Trim(),
                Environment = request.IncludeTechnicalInformation
                    ? new FeedbackEnvironment
                    {
                        OperatingSystem = RuntimeInformation.OSDescription.Trim(),
                        OsArchitecture = RuntimeInformation.OSArchitecture.ToString(),
                        ProcessArchitecture = RuntimeInformation.ProcessArchitecture.ToString(),
                        DotNet = RuntimeInformation.FrameworkDescription.Trim(),
                        Culture = CultureInfo.CurrentUICulture.Name
                    }
                    : null
            };

            return JsonSerializer.SerializeToUtf8Bytes(payload, JsonOptions);
        }

        private static string GetVersion()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            return version is null
                ? "0.0.0"
                : $"{version.Major}.{version.Minor}.{version.Build}";
        }

        private static string? TryGetServerMessage(string responseText)
        {
            if (string.IsNullOrWhiteSpace(responseText))
            {
                return null;
            }

            try
            {
                using var document = JsonDocument.Parse(responseText);
                // The first non-blank string wins in this order, so {"message":"","error":"x"}
                // yields x.
                foreach (var propertyName in new[] { "message", "error", "detail" })
                {
                    if (document.RootElement.TryGetProperty(propertyName, out var property)
                        && property.ValueKind == JsonValueKind.String
                        && !string.IsNullOrWhiteSpace(property.GetString()))
                    {
                        return property.GetString();
                    }
                }
            }
            catch (JsonException)
            {
            }

            return null;
        }

        /// <summary>
        /// Explicit property names fix the JSON body's field names regardless of the serializer's
        /// naming policy.
        /// </summary>
        private sealed class FeedbackPayload
        {
            [JsonPropertyName("type")]
            public required string Type { get; init; }

            [JsonPropertyName("source")]
            public required string Source { get; init; }

            [JsonPropertyName("version")]
            public required string Version { get; init; }

            [JsonPropertyName("title")]
            public required string Title { get; init; }

            [JsonPropertyName("description")]
            public required string Description { get; init; }

            [JsonPropertyName("environment")]
            public FeedbackEnvironment? Environment { get; init; }
        }

        private sealed class FeedbackEnvironment
        {
            [JsonPropertyName("os")]
            public required string OperatingSystem { get; init; }

            [JsonPropertyName("osArchitecture")]
            public required string OsArchitecture { get; init; }

            [JsonPropertyName("processArchitecture")]
            public required string ProcessArchitecture { get; init; }

            [JsonPropertyName("dotnet")]
            public required string DotNet { get; init; }

            [JsonPropertyName("culture")]
            public required string Culture { get; init; }
        }
    }
}
