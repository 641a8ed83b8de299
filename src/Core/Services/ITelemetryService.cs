/*
 * Tracks telemetry opt-in and whether the prompt was shown, queues patch failures, and exposes a
 * nullable payload preview and the sent history.
 */
namespace Lordabex.Core.Services
{
    public interface ITelemetryService
    {
        bool IsOptedIn { get; }
        bool HasShownPrompt { get; }
        void SetOptIn(bool optIn);
        void SetOptInAndMarkShown(bool optIn);
        void QueueFailure(string patchId, string patchName, string error);
        string? GetPayloadPreview();
        IReadOnlyList<TelemetrySentRecord> GetHistory();
    }
}
