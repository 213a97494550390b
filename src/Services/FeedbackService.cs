/*
 * Defines the data used to send user feedback: a request carrying its kind, subject, description
 * and a flag for adding technical details, a result holding a message id and payload size, and an
 * exception that can also carry the HTTP status code of a failed send.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;

namespace Schleifchenturnier.Wpf.Services
{
    internal enum FeedbackKind
    {
        BugReport,
        FeatureRequest,
        GeneralFeedback,
    }

    internal sealed record FeedbackRequest(
        FeedbackKind Kind,
        string Subject,
        string Description,
        bool IncludeTechnicalInformation);

    internal sealed record FeedbackSendResult(
        string MessageId,
        int PayloadBytes);

    internal sealed class FeedbackSendException : Exception
    {
        public FeedbackSendException(
            string message,
            HttpStatusCode? statusCode = null,
            Exception innerException = null)
            : base(message, innerException)
        {
            // StatusCode stays null when no status was passed.
            StatusCode = statusCode;
        }

        public HttpStatusCode? StatusCode { get; }
    }
}
