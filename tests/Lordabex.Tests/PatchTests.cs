/*
 * Covers the patch pipeline over the bundled catalog. PatchEngine scans, applies and reverts
 * registry actions, and ActivityLogService wraps those calls in logged batches that can be undone
 * and exported. PatchPreferenceService keeps per-user on/off choices, CounterPatchService fetches
 * and merges a catalog update, and AppSettings persists UI settings. The constructor reloads the
 * catalog from the asset file and gives the DiagTrack service a Start value of 2, which scans read
 * as not applied.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Lordabex.Core.Models;
using Lordabex.Core.Services;
using Microsoft.Win32;
using Xunit;

namespace Lordabex.Tests;

public class PatchTests
{
    /// <summary>
    /// A fresh catalog per test matters because the counter-patch test merges new patches into it.
    /// </summary>
    private readonly PatchCatalogService _catalog = new();

    public PatchTests()
    {
        Isolation.Reset();
        _catalog.Load("Assets\\patches-v1.json");
        using var service = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\DiagTrack");
        service.SetValue("Start", 2, RegistryValueKind.DWord);
    }

    /// <summary>
    /// Assumes the id exists in the loaded catalog; an unknown id gives null, which fails at first
    /// use.
    /// </summary>
    private PatchDefinition Patch(string id) => _catalog.GetById(id)!;

    /// <summary>
    /// Gives null both when the key is missing and when the value is.
    /// </summary>
    private static object? Value(RegistryKey hive, string path, string name)
    {
        using var key = hive.OpenSubKey(path);
        return key?.GetValue(name);
    }

    [Fact]
    public async Task Scan_apply_and_revert_set_the_private_then_the_default_values()
    {
        var engine = new PatchEngine();
        var patches = new[] { Patch("telemetry.allow-telemetry"), Patch("location.location-access"), Patch("telemetry.diagtrack-service") };

        var before = await engine.ScanAsync(patches);
        Assert.All(before, r => Assert.Equal(PatchStatus.NotApplied, r.Status));

        // Applying writes the private values (0, "Deny" and Start 4), after which every patch
        // scans as Applied.
        var applied = await engine.ApplyAsync(patches);
        Assert.All(applied, r => Assert.True(r.Success, r.Error));
        Assert.Equal(0, Value(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\DataCollection", "AllowTelemetry"));
        Assert.Equal("Deny", Value(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\location", "Value"));
        Assert.Equal(4, Value(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\DiagTrack", "Start"));
        Assert.All(await engine.ScanAsync(patches), r => Assert.Equal(PatchStatus.Applied, r.Status));

        // Revert writes default values rather than deleting them. AllowTelemetry becomes 3 and
        // location becomes "Allow", even though neither value existed before the apply, and the
        // service goes back to 2.
        await engine.RevertAsync(patches);
        Assert.Equal(3, Value(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\DataCollection", "AllowTelemetry"));
        Assert.Equal("Allow", Value(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\location", "Value"));
        Assert.Equal(2, Value(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\DiagTrack", "Start"));
        Assert.All(await engine.ScanAsync(patches), r => Assert.Equal(PatchStatus.NotApplied, r.Status));
    }

    [Fact]
    public async Task Scan_reports_unknown_for_an_unknown_hive_and_a_partly_applied_patch_as_not_applied()
    {
        var engine = new PatchEngine();
        var activity = Patch("sync.activity-history");
        // Only one value of the activity-history patch is written here, so the partly applied
        // patch must still scan as NotApplied.
        using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Policies\Microsoft\Windows\System"))
            key.SetValue("PublishUserActivities", 0, RegistryValueKind.DWord);
        // A key path with an unrecognised hive prefix scans as Unknown, with the prefix named in
        // the detail, and applying it reports failure.
        var badHive = new PatchDefinition
        {
            Id = "bad",
            Actions = [new PatchAction { Type = PatchActionType.Registry, KeyPath = @"HKXX\Software", ValueName = "X", PrivateValue = 1 }]
        };

        var results = await engine.ScanAsync([activity, badHive]);

        Assert.Equal(PatchStatus.NotApplied, results[0].Status);
        Assert.Equal(PatchStatus.Unknown, results[1].Status);
        Assert.Contains("HKXX", results[1].Detail);
        Assert.False((await engine.ApplyAsync([badHive]))[0].Success);
    }

    [Fact]
    public async Task Activity_log_records_diffs_reverts_undoes_exports_and_clears()
    {
        var log = new ActivityLogService(new PatchEngine(), _catalog, null!);
        var telemetry = Patch("telemetry.allow-telemetry");
        var ads = Patch("advertising.advertising-id");

        // Each call returns a batch whose outcomes carry one before/after diff per registry value.
        // Batches persist, so a new ActivityLogService later sees them.
        var fix = await log.ApplyAsync([telemetry, ads]);
        Assert.Equal(BatchActionType.Fix, fix.ActionType);
        Assert.Equal(BatchResult.Success, fix.Result);
        var diff = Assert.Single(fix.Outcomes[0].Diffs);
        // The telemetry value does not exist before the first apply, which the diff records as
        // "(key not found)".
        Assert.Equal("(key not found)", diff.Before);
        Assert.Equal("0", diff.After);
        Assert.Equal("2 patches applied", fix.ChangeSummary);

        var revert = await log.RevertAsync([ads]);
        // A single-patch batch is summarised by the patch's quoted name rather than by a count;
        // the advertising value goes from 0 to 1.
        Assert.Equal("\"Turn off the advertising ID\" reverted", revert.ChangeSummary);
        Assert.Equal(("0", "1"), (revert.Outcomes[0].Diffs[0].Before, revert.Outcomes[0].Diffs[0].After));

        // Undoing a revert re-applies it as a Fix batch, so the diff runs back from 1 to 0.
        var redo = await log.UndoBatchAsync(revert);
        Assert.Equal(BatchActionType.Fix, redo.ActionType);
        Assert.Equal(("1", "0"), (redo.Outcomes[0].Diffs[0].Before, redo.Outcomes[0].Diffs[0].After));

        // Undoing the original fix reverts both of its patches. Telemetry therefore ends at its
        // default 3, not at the missing state it started in.
        var undo = await log.UndoBatchAsync(fix);
        Assert.Equal(2, undo.Outcomes.Count);
        Assert.Equal("3", undo.Outcomes[0].Diffs[0].After);

        var reopened = new ActivityLogService(new PatchEngine(), _catalog, null!);
        // Fix, revert, redo and undo make four stored batches, all read back by a new instance.
        Assert.Equal(4, reopened.Batches.Count);
        var text = reopened.ExportAllAsText();
        Assert.Contains("[OK] Limit diagnostic data", text);
        Assert.Contains(@"HKLM\SOFTWARE\Policies\Microsoft\Windows\DataCollection\AllowTelemetry", text);

        // Clear also removes the stored batches, since yet another instance then loads none.
        reopened.Clear();
        Assert.Empty(new ActivityLogService(new PatchEngine(), _catalog, null!).Batches);
    }

    [Fact]
    public void Preferences_default_by_severity_are_set_per_user_and_migrate_from_hkcu()
    {
        // With no stored choice, Recommended patches default to on and Advanced ones to off.
        // SetEnabled overrides that default.
        var prefs = new PatchPreferenceService();
        Assert.True(prefs.IsEnabled("p1", PatchSeverity.Recommended));
        Assert.False(prefs.IsEnabled("p1", PatchSeverity.Advanced));

        Assert.True(prefs.SetEnabled("p1", false));
        Assert.False(prefs.IsEnabled("p1", PatchSeverity.Recommended));

        // MigrateToHklm copies this value from the current user's old key into a single per-user
        // subkey under Users in HKLM. It also sets MigratedToHklm to 1 under HKCU. Afterwards p2
        // counts as enabled even though it is Advanced.
        using (var hkcu = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Selsavia\Lordabex\PatchPreferences"))
            hkcu.SetValue("p2", 1, RegistryValueKind.DWord);
        prefs.MigrateToHklm();

        using var users = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Selsavia\Lordabex\Users")!;
        var sid = Assert.Single(users.GetSubKeyNames());
        Assert.Equal(1, Value(Registry.LocalMachine, $@"SOFTWARE\Selsavia\Lordabex\Users\{sid}\PatchPreferences", "p2"));
        Assert.Equal(1, Value(Registry.CurrentUser, @"SOFTWARE\Selsavia\Lordabex", "MigratedToHklm"));
        Assert.True(prefs.IsEnabled("p2", PatchSeverity.Advanced));
    }

    [Fact]
    public async Task Counter_patch_check_downloads_verifies_and_merges_the_offered_catalog_once()
    {
        // The bundled catalog holds ten patches. A successful merge below adds one new id and
        // replaces an existing patch with the same id.
        Assert.Equal(10, _catalog.GetAll().Count);
        Assert.Null(_catalog.GetById("updates.new"));
        var payload = """
            { "version": "1.0.1", "patches": [
              { "id": "telemetry.allow-telemetry", "name": "Limit diagnostic data (v2)", "category": "Telemetry", "severity": "Recommended", "actions": [] },
              { "id": "updates.new", "name": "New patch", "category": "Updates", "severity": "Optional", "actions": [] } ] }
            """;
        // The manifest hash is checked against the envelope's bytes exactly as downloaded, as the
        // sha256 computed below shows.
        var envelope = Encoding.UTF8.GetBytes(
            $$"""{ "alg": "ed25519", "key_id": "k1", "payload_b64": "{{Convert.ToBase64String(Encoding.UTF8.GetBytes(payload))}}", "sig": "" }""");
        var store = new CredentialStoreService();
        // Answers the manifest path with the given hash and every other path with the envelope
        // bytes.
        StubHandler Offering(string sha256) => new(request => request.RequestUri!.AbsolutePath.EndsWith("/counter-patches/manifest")
            ? StubHandler.Json(HttpStatusCode.OK,
                $$"""{ "version": "1.0.1", "min_app_version": "1.0", "download_url": "https://vendor.test/cp/catalog.json", "sha256": "{{sha256}}" }""")
            : new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(envelope) });
        Task Check(StubHandler handler)
        {
            // One HttpClient serves both the platform API calls and the raw catalog download.
            var http = handler.Client();
            return new CounterPatchService(new PlatformApiClient(http), http, _catalog, store).CheckAndApplyAsync();
        }
        var sha256 = Convert.ToHexString(SHA256.HashData(envelope));

        // With no stored licence, the check makes no request at all.
        var unlicensed = Offering(sha256);
        await Check(unlicensed);
        Assert.Empty(unlicensed.Requests);

        store.SaveLicense(new LicenseInfo { LicenseKey = "KEY-1", SeatKey = "seat-1", RevalidateAfter = DateTimeOffset.UtcNow.AddDays(30) });
        // With a mismatched hash, both the manifest and the download are fetched, yet nothing is
        // merged.
        var tampered = Offering(new string('0', 64));
        await Check(tampered);
        Assert.Equal(2, tampered.Requests.Count);
        Assert.Null(_catalog.GetById("updates.new"));

        // With a matching hash, the manifest request carries the seat key and the second request
        // goes to the manifest's download URL. The merge then brings the catalog to 11 patches.
        var handler = Offering(sha256);
        await Check(handler);
        Assert.Equal("seat-1", handler.Requests[0].Request.Headers.GetValues("X-Capability-Key").Single());
        Assert.Equal("https://vendor.test/cp/catalog.json", handler.Requests[1].Request.RequestUri!.AbsoluteUri);
        Assert.Equal(11, _catalog.GetAll().Count);
        Assert.Equal("Limit diagnostic data (v2)", _catalog.GetById("telemetry.allow-telemetry")!.Name);
        Assert.Equal(PatchCategory.Updates, _catalog.GetById("updates.new")!.Category);

        // Once 1.0.1 has been merged, a further check stops after the manifest, so only one
        // request is made.
        var again = Offering(sha256);
        await Check(again);
        Assert.Single(again.Requests);
    }

    [Fact]
    public void App_settings_round_trip_through_the_registry()
    {
        // Fields left unset keep their defaults through the round trip: WindowX reads back as -1
        // and MinimizeToTray as true.
        new AppSettings { ViewMode = ViewMode.Advanced, DeviceScanEnabled = true, AppearanceMode = AppearanceMode.Dark, WindowWidth = 900 }.Save();

        var loaded = AppSettings.Load();

        Assert.Equal((ViewMode.Advanced, true, AppearanceMode.Dark, 900, -1), (loaded.ViewMode, loaded.DeviceScanEnabled, loaded.AppearanceMode, loaded.WindowWidth, loaded.WindowX));
        Assert.True(loaded.MinimizeToTray);
    }
}
