/*
 * Checks that a verify run re-applies enabled patches whose registry values were changed back,
 * logs one auto-reapply batch for each run that finds such a change, and leaves disabled patches
 * and the history file untouched. Each test starts from Isolation.Reset, a loaded catalog and the
 * two enabled patches already applied.
 */
using Lordabex.Core.Models;
using Lordabex.Core.Services;
using Microsoft.Win32;
using Xunit;

namespace Lordabex.Tests;

public class VerifyModeTests
{
    private const string PolicyKey = @"SOFTWARE\Policies\Microsoft\Windows\DataCollection";
    private readonly PatchCatalogService _catalog = new();
    private readonly PatchPreferenceService _prefs = new();
    private readonly PatchEngine _engine = new();

    public VerifyModeTests()
    {
        Isolation.Reset();
        _catalog.Load("Assets/patches-v1.json");
        // The user keeps two patches on, turns the rest off, and fixes the enabled ones.
        foreach (var patch in _catalog.GetAll())
            _prefs.SetEnabled(patch.Id, patch.Id is "telemetry.allow-telemetry" or "search.bing-search");
        // Constructors cannot await, so Wait makes the apply finish before any test changes a
        // value.
        _engine.ApplyAsync([_catalog.GetById("telemetry.allow-telemetry")!, _catalog.GetById("search.bing-search")!]).Wait();
    }

    private Task Run() => new VerifyModeRunner(_engine, _catalog, _prefs).RunAsync();

    [Fact]
    public async Task An_undone_enabled_patch_is_reapplied_and_logged_as_an_auto_reapply_batch()
    {
        // Writing 3 undoes the applied value of 0.
        using (var key = Registry.LocalMachine.CreateSubKey(PolicyKey))
            key.SetValue("AllowTelemetry", 3, RegistryValueKind.DWord);

        await Run();

        using (var key = Registry.LocalMachine.OpenSubKey(PolicyKey)!)
            Assert.Equal(0, key.GetValue("AllowTelemetry"));
        // The batch is read through a new ActivityLogService, so it must be visible outside the
        // runner's own objects.
        var batch = Assert.Single(new ActivityLogService(_engine, _catalog, null!).Batches);
        Assert.Equal(BatchActionType.AutoReapply, batch.ActionType);
        var outcome = Assert.Single(batch.Outcomes);
        Assert.Equal(("telemetry.allow-telemetry", true), (outcome.PatchId, outcome.Succeeded));
        // Diffs hold values as strings, here before 3 and after 0.
        Assert.Equal(("3", "0"), (outcome.Diffs[0].Before, outcome.Diffs[0].After));
        Assert.Equal("\"Limit diagnostic data\" restored automatically", batch.ChangeSummary);

        // Undoing the patch again makes the second run log a second batch.
        using (var key = Registry.LocalMachine.CreateSubKey(PolicyKey))
            key.SetValue("AllowTelemetry", 1, RegistryValueKind.DWord);
        await Run();
        Assert.Equal(2, new ActivityLogService(_engine, _catalog, null!).Batches.Count);
    }

    [Fact]
    public async Task Disabled_patches_are_left_alone_and_nothing_undone_writes_nothing()
    {
        await Run();

        // The key is absent because the disabled advertising patch was never written.
        using (var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\AdvertisingInfo"))
            Assert.Null(key);
        // A run that finds nothing undone creates no history file.
        Assert.False(File.Exists(Path.Combine(Isolation.SharedData, "Logs", "verify-history.json")));
    }
}
