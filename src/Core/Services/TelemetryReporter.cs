using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lordabex.Core.Services;

/// <summary>
/// One entry describing a failed counter patch.
/// </summary>
public sealed class TelemetryFailureEntry
{
    /// <summary>
    /// Unset strings serialize as empty text rather than null.
    /// </summary>
    [JsonPropertyName("timestamp")] public DateTimeOffset Timestamp { get; init; }
    [JsonPropertyName("patch_id")] public string PatchId { get; init; } = string.Empty;
    [JsonPropertyName("patch_name")] public string PatchName { get; init; } = string.Empty;
    [JsonPropertyName("error")] public string Error { get; init; } = string.Empty;
    [JsonPropertyName("lordabex_version")] public string LordabexVersion { get; init; } = string.Empty;
    [JsonPropertyName("os_version")] public string OsVersion { get; init; } = string.Empty;
}

/// <summary>
/// The body of one telemetry post: the queued failures of one batch.
/// </summary>
public sealed class TelemetryPayload
{
    [JsonPropertyName("batch_size")] public int BatchSize { get; init; }
    [JsonPropertyName("lordabex_version")] public string LordabexVersion { get; init; } = string.Empty;
    [JsonPropertyName("os_version")] public string OsVersion { get; init; } = string.Empty;
    [JsonPropertyName("failures")] public List<TelemetryFailureEntry> Failures { get; init; } = [];
}

/// <summary>
/// A record of a telemetry batch that was sent.
/// </summary>
public sealed class TelemetrySentRecord
{
    [JsonPropertyName("sent_at")] public DateTimeOffset SentAt { get; init; }
    /// <summary>
    /// EntryCount is set apart from Entries. Nothing here keeps the two equal.
    /// </summary>
    [JsonPropertyName("entry_count")] public int EntryCount { get; init; }
    [JsonPropertyName("entries")] public List<TelemetryFailureEntry> Entries { get; init; } = [];
}
