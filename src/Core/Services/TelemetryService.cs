/*
 * Keeps a disk queue of failure entries and, while the user is opted in, posts everything queued
 * as one batch. After a post it trims what was sent and records the batch in a newest-first
 * history. Every read and write of the queue and history files happens under one lock, and sends
 * are chained on one task so that only one post is in flight at a time. Queuing a failure or
 * changing consent starts a send, and a failed send leaves the queue for the next trigger.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace Lordabex.Core.Services;

/// <summary>
/// Opt-in failure reports. Failures are queued on disk; nothing is sent unless the user has opted
/// in. The consent, the queue and the history of sent batches are kept in the per-user data folder.
/// </summary>
public sealed class TelemetryService : ITelemetryService
{
    private static readonly string DataDir =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Selsavia", "Lordabex");
    private static readonly string ConsentPath = Path.Combine(DataDir, "telemetry-consent.txt");
    private static readonly string QueuePath = Path.Combine(DataDir, "telemetry-queue.json");
    private static readonly string HistoryPath = Path.Combine(DataDir, "telemetry-history.json");
    private static readonly string AppVersion =
        System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "1.0.0.0";

    private readonly HttpClient _http;
    private readonly object _lock = new();
    /// <summary>
    /// Tail of the send chain; each new send is appended to it under _lock.
    /// </summary>
    private Task _sending = Task.CompletedTask;

    public TelemetryService(HttpClient http)
    {
        _http = http;
        // The consent file holds one "name=true|false" line per setting.
        if (File.Exists(ConsentPath))
        {
            // Lines are matched whole, exactly and case-sensitively; a missing file or any other
            // spelling leaves both flags false.
            var lines = File.ReadAllLines(ConsentPath);
            IsOptedIn = lines.Contains("opted_in=true");
            HasShownPrompt = lines.Contains("prompt_shown=true");
        }
    }

    public bool IsOptedIn { get; private set; }
    public bool HasShownPrompt { get; private set; }

    public void SetOptIn(bool optIn)
    {
        // Consent is written before the send starts, and opting in flushes whatever was queued
        // while opted out.
        IsOptedIn = optIn;
        SaveConsent();
        SendIfOptedIn();
    }

    public void SetOptInAndMarkShown(bool optIn)
    {
        // Set before SetOptIn so that its single SaveConsent call writes both flags.
        HasShownPrompt = true;
        SetOptIn(optIn);
    }

    public void QueueFailure(string patchId, string patchName, string error)
    {
        lock (_lock)
        {
            // Entries are appended even when the user is not opted in, so they wait for a later
            // opt-in.
            var queue = Load(QueuePath, LordabexJsonContext.Default.ListTelemetryFailureEntry);
            queue.Add(new TelemetryFailureEntry
            {
                Timestamp = DateTimeOffset.UtcNow,
                PatchId = patchId,
                PatchName = patchName,
                Error = error,
                LordabexVersion = AppVersion,
                OsVersion = Environment.OSVersion.VersionString
            });
            Save(QueuePath, queue, LordabexJsonContext.Default.ListTelemetryFailureEntry);
        }
        SendIfOptedIn();
    }

    /// <summary>
    /// The JSON that the next send would post, or null when nothing is queued.
    /// </summary>
    public string? GetPayloadPreview()
    {
        // Built from the queue as it is at this call, so a later QueueFailure can make the actual
        // batch larger.
        var payload = NextPayload();
        return payload is null ? null : JsonSerializer.Serialize(payload, LordabexJsonContext.Default.TelemetryPayload);
    }

    /// <summary>Sent batches, newest first.</summary>
    public IReadOnlyList<TelemetrySentRecord> GetHistory()
    {
        // A fresh list read from disk on every call.
        lock (_lock)
            return Load(HistoryPath, LordabexJsonContext.Default.ListTelemetrySentRecord);
    }

    private TelemetryPayload? NextPayload()
    {
        List<TelemetryFailureEntry> queue;
        lock (_lock)
            queue = Load(QueuePath, LordabexJsonContext.Default.ListTelemetryFailureEntry);
        if (queue.Count == 0)
            return null;
        return new TelemetryPayload
        {
            BatchSize = queue.Count,
            LordabexVersion = AppVersion,
            OsVersion = Environment.OSVersion.VersionString,
            Failures = queue
        };
    }

    /// <summary>
    /// Sends run one after another, each posting everything queued when it starts.
    /// </summary>
    private void SendIfOptedIn()
    {
        // Checking first avoids chaining an empty send; the send checks again, since consent or
        // the queue can change before its turn.
        if (!IsOptedIn || NextPayload() is null)
            return;
        lock (_lock)
            _sending = _sending.ContinueWith(_ => SendQueuedAsync(), TaskScheduler.Default).Unwrap();
    }

    private async Task SendQueuedAsync()
    {
        try
        {
            var payload = NextPayload();
            if (payload is null || !IsOptedIn)
                return;

            // The relative address resolves against the HttpClient's BaseAddress; a non-success
            // status throws in EnsureSuccessStatusCode and lands in the catch with the queue
            // unchanged.
            using var response = await _http.PostAsJsonAsync("api/v1/telemetry/failures", payload, LordabexJsonContext.Default.TelemetryPayload);
            response.EnsureSuccessStatusCode();

            lock (_lock)
            {
                // Entries queued while this batch was on its way stay for the next send.
                var queue = Load(QueuePath, LordabexJsonContext.Default.ListTelemetryFailureEntry);
                // Drops only as many leading entries as were posted: if 3 were sent and 2 arrived
                // meanwhile, the file holds 5 and Skip(3) keeps the 2 newer ones. This holds
                // because entries are only ever appended at the end.
                Save(QueuePath, queue.Skip(payload.Failures.Count).ToList(), LordabexJsonContext.Default.ListTelemetryFailureEntry);
                var history = Load(HistoryPath, LordabexJsonContext.Default.ListTelemetrySentRecord);
                history.Insert(0, new TelemetrySentRecord { SentAt = DateTimeOffset.UtcNow, EntryCount = payload.Failures.Count, Entries = payload.Failures });
                Save(HistoryPath, history, LordabexJsonContext.Default.ListTelemetrySentRecord);
            }
        }
        catch (Exception ex)
        {
            Serilog.Log.Warning(ex, "telemetry: send failed; the queue is kept for the next try");
        }
    }

    private void SaveConsent()
    {
        Directory.CreateDirectory(DataDir);
        File.WriteAllLines(ConsentPath, [$"opted_in={(IsOptedIn ? "true" : "false")}", $"prompt_shown={(HasShownPrompt ? "true" : "false")}"]);
    }

    private static List<T> Load<T>(string path, System.Text.Json.Serialization.Metadata.JsonTypeInfo<List<T>> typeInfo)
    {
        try
        {
            // A missing file, a JSON null or an unreadable file all give an empty list, and after
            // a read failure the next Save replaces the file with that list plus whatever is
            // added.
            return File.Exists(path) ? JsonSerializer.Deserialize(File.ReadAllText(path), typeInfo) ?? new List<T>() : new List<T>();
        }
        catch (Exception ex)
        {
            Serilog.Log.Warning(ex, "telemetry: {Path} could not be read", path);
            return new List<T>();
        }
    }

    private static void Save<T>(string path, List<T> items, System.Text.Json.Serialization.Metadata.JsonTypeInfo<List<T>> typeInfo)
    {
        // Not locked here; the queue and history writers call it inside _lock.
        Directory.CreateDirectory(DataDir);
        File.WriteAllText(path, JsonSerializer.Serialize(items, typeInfo));
    }
}
