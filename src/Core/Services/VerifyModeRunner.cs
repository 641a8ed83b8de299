using System.Text.Json;
using Lordabex.Core.Models;

namespace Lordabex.Core.Services;

/// <summary>
/// The --verify run: re-applies the patches that the user has enabled but that Windows or another
/// program has since undone, and records them as one AutoReapply batch in the shared verify history
/// that ActivityLogService shows.
/// </summary>
public sealed class VerifyModeRunner
{
    private readonly IPatchEngine _engine;
    private readonly IPatchCatalogService _catalog;
    private readonly IPatchPreferenceService _prefs;

    public VerifyModeRunner(IPatchEngine engine, IPatchCatalogService catalog, IPatchPreferenceService prefs)
    {
        _engine = engine;
        _catalog = catalog;
        _prefs = prefs;
    }

    /// <summary>
    /// Errors are logged, never thrown: the app exits right after this run.
    /// </summary>
    public async Task RunAsync()
    {
        try
        {
            var scan = await _engine.ScanAsync(_catalog.GetAll());
            var undone = scan
                .Where(r => r.Status == PatchStatus.NotApplied && _prefs.IsEnabled(r.Patch.Id, r.Patch.Severity))
                .Select(r => r.Patch)
                .ToList();
            if (undone.Count == 0)
            {
                Serilog.Log.Information("verify: {Count} patches checked, none undone", scan.Count);
                return;
            }

            var before = ActivityLogService.CaptureState(undone);
            var results = await _engine.ApplyAsync(undone);
            var after = ActivityLogService.CaptureState(undone);
            var batch = new ActionBatch
            {
                ActionType = BatchActionType.AutoReapply,
                Outcomes = ActivityLogService.BuildOutcomes(undone, results, before, after, applyingPrivate: true)
            };

            var path = ActivityLogService.VerifyHistoryPath;
            var history = File.Exists(path)
                ? JsonSerializer.Deserialize(File.ReadAllText(path), LordabexJsonContext.Default.ListActionBatch) ?? new List<ActionBatch>()
                : new List<ActionBatch>();
            history.Add(batch);
            Directory.CreateDirectory(ActivityLogService.SharedLogDir);
            File.WriteAllText(path, JsonSerializer.Serialize(history, LordabexJsonContext.Default.ListActionBatch));

            foreach (var outcome in batch.Outcomes)
                Serilog.Log.Information("verify: re-applied {PatchId}: {Result} {Error}", outcome.PatchId, outcome.Succeeded ? "ok" : "failed", outcome.Error);
            Serilog.Log.Information("verify: {Summary}", batch.ChangeSummary);
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "verify: run failed");
        }
    }
}
