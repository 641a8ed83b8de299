using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Text.Json;
using Lordabex.Core.Models;

namespace Lordabex.Core.Services;

/// <summary>
/// Activity log. Records every patch action taken in Patch Control,
/// including per-patch before/after state diffs for each action within a patch.
///
/// Diff capture: CaptureState() reads the actual registry or service value before and
/// after each apply/revert call. The action description for service actions shows the
/// startup string the engine targets (private or default depending on the operation).
/// </summary>
public sealed class ActivityLogService
{
    private readonly IPatchEngine _engine;
    private readonly PatchCatalogService _catalog;
    private readonly ITelemetryService _telemetry;
    private readonly List<ActionBatch> _batches;
    /// <summary>
    /// Not readonly because the watcher callback replaces the whole list when verify-history.json
    /// changes. It is never modified in place.
    /// </summary>
    private List<ActionBatch> _autoReapplyBatches;
    private FileSystemWatcher? _verifyWatcher;
    public event EventHandler<ActivityLogPersistenceFailedEventArgs>? PersistenceFailed;

    /// <summary>
    /// Batches recorded here are stored per user. The shared machine-wide Logs folder is only read
    /// by this class.
    /// </summary>
    private static readonly string DataDir =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Selsavia", "Lordabex");
    private static readonly string LogPath = Path.Combine(DataDir, "activity-log.json");
    internal static readonly string SharedLogDir =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Selsavia", "Lordabex", "Logs");
    internal static readonly string VerifyHistoryPath = Path.Combine(SharedLogDir, "verify-history.json");

    /// <summary>
    /// All recorded batches plus the auto-reapply batches read from the shared
    /// verify-history.json, ordered by timestamp.
    /// </summary>
    public ReadOnlyCollection<ActionBatch> Batches =>
        _batches.Concat(_autoReapplyBatches).OrderBy(b => b.Timestamp).ToList().AsReadOnly();
    /// <summary>
    /// Rebuilds and sorts the combined list on every call. The latest batch may therefore be an
    /// auto-reapply batch rather than one recorded by this instance.
    /// </summary>
    public ActionBatch? Latest => Batches.Count > 0 ? Batches[^1] : null;

    public event EventHandler? LogChanged;

    public ActivityLogService(IPatchEngine engine, PatchCatalogService catalog, ITelemetryService telemetry)
    {
        _engine   = engine;
        _catalog  = catalog;
        _telemetry = telemetry;
        // Both lists are loaded before the watcher starts, so a change event always replaces an
        // already loaded list.
        _batches  = LoadBatches();
        _autoReapplyBatches = LoadAutoReapplyBatches();
        InitVerifyWatcher();
    }

    /// <summary>Captures before/after state per action, applies, and logs the batch.</summary>
    public async Task<ActionBatch> ApplyAsync(IEnumerable<PatchDefinition> patches)
    {
        var patchList  = patches.ToList();
        // State is read immediately before and after the engine call. Reading "before" any later
        // would record the already changed value.
        var beforeMap  = CaptureState(patchList);
        var results    = await _engine.ApplyAsync(patchList);
        var afterMap   = CaptureState(patchList);
        // true makes service descriptions show PrivateStartup as the target; revert passes false
        // to show DefaultStartup.
        var outcomes   = BuildOutcomes(patchList, results, beforeMap, afterMap, applyingPrivate: true);

        var batch = new ActionBatch
        {
            ActionType = BatchActionType.Fix,
            Outcomes   = outcomes
        };

        // The batch is logged even when some or all patches failed; each outcome carries its own
        // success flag.
        Append(batch);
        return batch;
    }

    /// <summary>Captures before/after state per action, reverts, and logs the batch.</summary>
    public async Task<ActionBatch> RevertAsync(IEnumerable<PatchDefinition> patches)
    {
        var patchList  = patches.ToList();
        var beforeMap  = CaptureState(patchList);
        var results    = await _engine.RevertAsync(patchList);
        var afterMap   = CaptureState(patchList);
        var outcomes   = BuildOutcomes(patchList, results, beforeMap, afterMap, applyingPrivate: false);

        var batch = new ActionBatch
        {
            ActionType = BatchActionType.Revert,
            Outcomes   = outcomes
        };

        Append(batch);
        return batch;
    }

    /// <summary>
    /// Undoes a prior batch by applying its inverse (a Revert batch is re-applied, any other is
    /// reverted), then logs that inverse batch.
    /// </summary>
    public async Task<ActionBatch> UndoBatchAsync(ActionBatch prior)
    {
        // Re-resolve patch definitions by ID from the catalog
        var patches = prior.Outcomes
            .Where(o => o.Succeeded)
            .Select(o => _catalog.GetById(o.PatchId))
            .Where(p => p is not null)
            .Cast<PatchDefinition>()
            .ToList();

        // Only outcomes that succeeded and whose ID still resolves in the catalog are undone;
        // others are dropped without notice. The result is logged as an ordinary Fix or Revert
        // batch. If nothing resolves, the logged batch has no outcomes.
        return prior.ActionType == BatchActionType.Revert
            ? await ApplyAsync(patches)
            : await RevertAsync(patches);
    }

    /// <summary>
    /// Formats a batch as plain text suitable for the empty-state diagnostic handoff
    /// and any "Export log" operation.
    /// </summary>
    public string ExportBatchAsText(ActionBatch batch)
    {
        var sb = new StringBuilder();
        sb.AppendLine($"Lordabex Activity Export");
        sb.AppendLine($"Batch:     {batch.BatchId}");
        sb.AppendLine($"Action:    {batch.ActionType}");
        sb.AppendLine($"Time:      {batch.Timestamp:yyyy-MM-dd HH:mm:ss}");
        sb.AppendLine($"Result:    {batch.Result}");
        sb.AppendLine($"Summary:   {batch.ChangeSummary}");
        sb.AppendLine();

        foreach (var outcome in batch.Outcomes)
        {
            sb.AppendLine($"  [{(outcome.Succeeded ? "OK" : "FAIL")}] {outcome.PatchName}");
            // An error line is written only for failures that carry error text.
            if (!outcome.Succeeded && outcome.Error is not null)
                sb.AppendLine($"         Error: {outcome.Error}");
            foreach (var diff in outcome.Diffs)
            {
                sb.AppendLine($"         {diff.ActionDescription}");
                sb.AppendLine($"           Before: {diff.Before}");
                sb.AppendLine($"           After:  {diff.After}");
            }
        }

        return sb.ToString();
    }

    /// <summary>Exports all batches as plain text for diagnostic handoff.</summary>
    public string ExportAllAsText()
    {
        var sb = new StringBuilder();
        // Includes auto-reapply batches. Each batch is followed by a 60-dash separator line.
        foreach (var batch in Batches)
        {
            sb.AppendLine(ExportBatchAsText(batch));
            sb.AppendLine(new string('-', 60));
        }
        return sb.ToString();
    }

    /// <summary>Clears the recorded batches and persists the empty log.</summary>
    public void Clear()
    {
        // Only this instance's batches are cleared. Auto-reapply batches from the shared file
        // remain in Batches.
        _batches.Clear();
        SaveBatches();
        LogChanged?.Invoke(this, EventArgs.Empty);
    }

    // ── Internal helpers ──────────────────────────────────────────────────────

    private void Append(ActionBatch batch)
    {
        _batches.Add(batch);
        SaveBatches();
        LogChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Builds a dictionary of "StateKey" → "human-readable state string" for the current
    /// system state of every action in the given patches. Called before and after each
    /// apply/revert to produce before/after diffs for the activity log.
    /// Falls back to "(read error)" silently if a state read fails.
    /// </summary>
    internal static Dictionary<string, string> CaptureState(IEnumerable<PatchDefinition> patches)
    {
        var state = new Dictionary<string, string>();
        foreach (var patch in patches)
        {
            foreach (var action in patch.Actions)
            {
                // Key example: patch "p1", key path HKLM\SOFTWARE\X, value "Y" gives
                // "p1|reg|HKLM\SOFTWARE\X|Y". Actions in one patch that share a key overwrite each
                // other, and the last read wins.
                var key = StateKey(patch.Id, action);
                // Each action is tried separately, so one failed read records "(read error)" for
                // that key only.
                try
                {
                    state[key] = action.Type switch
                    {
                        PatchActionType.Registry    => ReadRegistryValue(action),
                        PatchActionType.Service     => ReadServiceStartType(action),
                        PatchActionType.ScheduledTask => "(task - not read)",
                        _                           => "(unknown)"
                    };
                }
                catch
                {
                    state[key] = "(read error)";
                }
            }
        }
        return state;
    }

    /// <summary>
    /// results must match patches in count and order, because results[i] is paired with patches[i].
    /// A key missing from either map shows as "(unknown)".
    /// </summary>
    internal static List<PatchOutcome> BuildOutcomes(
        List<PatchDefinition> patches,
        IReadOnlyList<PatchApplyResult> results,
        Dictionary<string, string> before,
        Dictionary<string, string> after,
        bool applyingPrivate)
    {
        var outcomes = new List<PatchOutcome>();
        for (var i = 0; i < patches.Count; i++)
        {
            var patch  = patches[i];
            var result = results[i];

            var diffs = patch.Actions.Select(action =>
            {
                var key     = StateKey(patch.Id, action);
                return new PatchDiff
                {
                    ActionDescription = ActionDescription(action, applyingPrivate),
                    Before = before.GetValueOrDefault(key, "(unknown)"),
                    After  = after.GetValueOrDefault(key, "(unknown)")
                };
            }).ToList();

            outcomes.Add(new PatchOutcome
            {
                PatchId     = patch.Id,
                PatchName   = patch.Name,
                Succeeded   = result.Success,
                Error       = result.Error,
                Diffs       = diffs
            });
        }
        return outcomes;
    }

    /// <summary>Generates a stable key for a patch action used in before/after dictionaries.</summary>
    private static string StateKey(string patchId, PatchAction action) =>
        action.Type switch
        {
            PatchActionType.Registry => $"{patchId}|reg|{action.KeyPath}|{action.ValueName}",
            PatchActionType.Service  => $"{patchId}|svc|{action.ServiceName}",
            _                        => $"{patchId}|other"
        };

    /// <summary>
    /// Reads a registry DWORD/string value as a display string.
    /// Returns "(key not found)" or "(value not found)" if the key or value does not exist.
    /// </summary>
    private static string ReadRegistryValue(PatchAction action)
    {
        if (action.KeyPath is null || action.ValueName is null)
            return "(no path)";

        // KeyPath must start with a hive name and a backslash, for example "hklm\SOFTWARE\X". That
        // gives hive "HKLM" and subPath "SOFTWARE\X". Without a backslash, IndexOf returns -1 and
        // the slice throws; CaptureState records this as "(read error)".
        var firstSep  = action.KeyPath.IndexOf('\\');
        var hive      = action.KeyPath[..firstSep].ToUpperInvariant();
        var subPath   = action.KeyPath[(firstSep + 1)..];

        // Hive names are matched after upper-casing, so both abbreviated and full names work in
        // any case. Any other hive throws.
        var root = hive switch
        {
            "HKLM" or "HKEY_LOCAL_MACHINE"   => Microsoft.Win32.Registry.LocalMachine,
            "HKCU" or "HKEY_CURRENT_USER"    => Microsoft.Win32.Registry.CurrentUser,
            "HKCR" or "HKEY_CLASSES_ROOT"    => Microsoft.Win32.Registry.ClassesRoot,
            "HKU"  or "HKEY_USERS"           => Microsoft.Win32.Registry.Users,
            _                                => throw new ArgumentException(hive)
        };

        using var key   = root.OpenSubKey(subPath);
        if (key is null) return "(key not found)";

        var raw = key.GetValue(action.ValueName);
        // Values are shown through ToString, so a DWORD appears as its decimal number.
        return raw is not null ? raw.ToString() ?? "(null)" : "(value not found)";
    }

    /// <summary>Reads a service Start value and returns a human-readable startup string.</summary>
    private static string ReadServiceStartType(PatchAction action)
    {
        if (action.ServiceName is null) return "(no service name)";
        // The Start value is read straight from the service's registry key. A missing Start value
        // is shown as Manual.
        var regPath = $@"SYSTEM\CurrentControlSet\Services\{action.ServiceName}";
        using var key   = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath);
        if (key is null) return "(service not found)";

        // DWORD: 2=Auto, 3=Manual, 4=Disabled
        var startVal = (int)(key.GetValue("Start") ?? 3);
        // Any other value, such as 0 or 1, is shown as "Unknown (n)".
        return startVal switch
        {
            2 => "Automatic",
            3 => "Manual",
            4 => "Disabled",
            _ => $"Unknown ({startVal})"
        };
    }

    /// <summary>
    /// The service text shows the startup type the engine targets, not the observed result; the
    /// observed value is in the After field.
    /// </summary>
    private static string ActionDescription(PatchAction action, bool applyingPrivate)
    {
        return action.Type switch
        {
            PatchActionType.Registry =>
                $"{action.KeyPath}\\{action.ValueName}",
            PatchActionType.Service =>
                $"Service: {action.ServiceName} -> {(applyingPrivate ? action.PrivateStartup : action.DefaultStartup)}",
            _ => "(other action)"
        };
    }

    /// <summary>
    /// Any read or parse error yields an empty list. A partly written shared file therefore hides
    /// auto-reapply batches until the next change event reloads it.
    /// </summary>
    private static List<ActionBatch> LoadAutoReapplyBatches()
    {
        try
        {
            if (!File.Exists(VerifyHistoryPath))
                return new List<ActionBatch>();
            var json = File.ReadAllText(VerifyHistoryPath);
            return JsonSerializer.Deserialize(json, LordabexJsonContext.Default.ListActionBatch) ?? new List<ActionBatch>();
        }
        catch
        {
            return new List<ActionBatch>();
        }
    }

    /// <summary>
    /// If the watcher cannot be created, the error is swallowed and the auto-reapply list stays as
    /// loaded at construction.
    /// </summary>
    private void InitVerifyWatcher()
    {
        try
        {
            Directory.CreateDirectory(SharedLogDir);
            _verifyWatcher = new FileSystemWatcher(SharedLogDir, "verify-history.json")
            {
                NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size,
                EnableRaisingEvents = true
            };
            _verifyWatcher.Changed += OnVerifyHistoryChanged;
            _verifyWatcher.Created += OnVerifyHistoryChanged;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// FileSystemWatcher raises this on a thread-pool thread, so LogChanged subscribers must
    /// marshal to the UI themselves. One write can raise several events, and each one reloads the
    /// file.
    /// </summary>
    private void OnVerifyHistoryChanged(object? sender, FileSystemEventArgs e)
    {
        try
        {
            _autoReapplyBatches = LoadAutoReapplyBatches();
            LogChanged?.Invoke(this, EventArgs.Empty);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Rewrites the full list each time. On failure the batch stays in memory, and the error is
    /// reported through PersistenceFailed and queued to telemetry.
    /// </summary>
    private void SaveBatches()
    {
        try
        {
            Directory.CreateDirectory(DataDir);
            var json = JsonSerializer.Serialize(_batches, LordabexJsonContext.Default.ListActionBatch);
            File.WriteAllText(LogPath, json);
        }
        catch (Exception ex)
        {
            PersistenceFailed?.Invoke(this, new ActivityLogPersistenceFailedEventArgs(ex.Message, LogPath));
            try { _telemetry?.QueueFailure("activity_log_persist", "Activity log persistence", ex.Message); }
            catch { /* best-effort only */ }
        }
    }

    private static List<ActionBatch> LoadBatches()
    {
        try
        {
            // A missing or unreadable log starts empty, and the next save overwrites the file.
            if (!File.Exists(LogPath)) return new List<ActionBatch>();
            var json = File.ReadAllText(LogPath);
            return JsonSerializer.Deserialize(json, LordabexJsonContext.Default.ListActionBatch)
                   ?? new List<ActionBatch>();
        }
        catch
        {
            return new List<ActionBatch>();
        }
    }
}

public sealed class ActivityLogPersistenceFailedEventArgs : EventArgs
{
    private readonly string _message;
    private readonly string _filePath;
    private readonly DateTimeOffset _timestamp;

    public ActivityLogPersistenceFailedEventArgs(string message, string filePath)
    {
        _message = message;
        _filePath = filePath;
        // The time is captured in UTC when the failure is reported.
        _timestamp = DateTimeOffset.UtcNow;
    }
}
