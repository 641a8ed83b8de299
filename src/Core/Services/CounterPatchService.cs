using System.Net.Http;
using System.Security.Cryptography;

namespace Lordabex.Core.Services;

/// <summary>
/// Checks for counter-patch updates on launch and, if one is available, downloads and stages
/// it to disk so <see cref="PatchCatalogService"/> picks it up at the <c>counter-patch</c>
/// level of its resolution order - never modifying the shipped base <c>catalog.json</c>.
///
/// Best-effort by design: a network failure, an error response, or a missing
/// manifest (server-side manifest not yet published) must never block the app - the
/// base catalog still ships working detection on its own. All errors here are
/// swallowed (logged at most) rather than surfaced.
/// </summary>
public sealed class CounterPatchService
{
    private static readonly string DataDir =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                     "Selsavia", "Lordabex", "counter-patches");
    private static readonly string CatalogPath = Path.Combine(DataDir, "catalog-patch.json");
    private static readonly string VersionPath = Path.Combine(DataDir, "manifest-version.txt");
    private static readonly string AppVersion =
        System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "1.0.0.0";

    private readonly IPlatformApiClient _api;
    private readonly HttpClient _http;
    private readonly IPatchCatalogService _catalog;
    private readonly ICredentialStoreService _store;

    public CounterPatchService(IPlatformApiClient api, HttpClient http, IPatchCatalogService catalog, ICredentialStoreService store)
    {
        _api     = api;
        _http    = http;
        _catalog = catalog;
        _store   = store;
    }

    /// <summary>
    /// Fire-and-forget counter-patch check. Safe to call on every launch; returns quickly
    /// (and does nothing) when there's no seat key, no manifest, or no new version.
    /// </summary>
    public async Task CheckAndApplyAsync(CancellationToken ct = default)
    {
        try
        {
            EnsureDataDir();
            MergeLocalCatalogIfExists(); // re-merge anything staged on a prior run even if the server is unreachable now

            var license = _store.LoadLicense();
            if (license is null || string.IsNullOrWhiteSpace(license.SeatKey))
            {
                Serilog.Log.Information("counter-patch: no license or seat key; skipping");
                return;
            }

            var manifest = await _api.GetCounterPatchManifestAsync(license.SeatKey, ct);
            if (manifest is null)
            {
                Serilog.Log.Information("counter-patch: no manifest returned (not published, or the request failed)");
                return;
            }

            var currentVersion = ReadLocalVersion();
            Serilog.Log.Information("counter-patch: manifest version " + manifest.Version + ", local " + (currentVersion ?? "(none)"));
            // Versions are compared as exact strings. Any difference, higher or lower, triggers a
            // download, and "1.2" and "1.2.0" count as different.
            if (!string.IsNullOrWhiteSpace(currentVersion) &&
                string.Equals(currentVersion, manifest.Version, StringComparison.Ordinal))
            {
                Serilog.Log.Information("counter-patch: already at " + manifest.Version + "; nothing to do");
                return;
            }

            // The minimum-version gate applies only when both versions parse. If either fails to
            // parse, the check continues.
            if (!string.IsNullOrWhiteSpace(manifest.MinAppVersion) &&
                Version.TryParse(manifest.MinAppVersion, out var minRequired) &&
                Version.TryParse(AppVersion, out var current) &&
                current < minRequired)
            {
                Serilog.Log.Information($"counter-patch: {manifest.Version} requires app {minRequired}, running {current}; skipping");
                return;
            }

            if (string.IsNullOrWhiteSpace(manifest.DownloadUrl))
            {
                Serilog.Log.Warning("counter-patch: manifest " + manifest.Version + " has no download_url");
                return;
            }

            var ok = await DownloadAndVerifyAsync(manifest.DownloadUrl, manifest.Sha256, ct);
            if (!ok)
            {
                Serilog.Log.Warning("counter-patch: download or verification failed for " + manifest.Version);
                return;
            }

            // Merges again so the newly promoted file takes effect in this run.
            MergeLocalCatalogIfExists();
            // The version is recorded only after a verified download has been promoted, so a
            // failed download is retried on the next launch.
            WriteLocalVersion(manifest.Version);
            Serilog.Log.Information("counter-patch: applied " + manifest.Version);
        }
        catch (Exception ex)
        {
            // Never let a counter-patch failure propagate - base detection still works standalone.
            Serilog.Log.Warning(ex, "counter-patch: check failed");
        }
    }

    private void MergeLocalCatalogIfExists()
    {
        if (!File.Exists(CatalogPath)) return;
        try
        {
            _catalog.MergeCounterPatches(CatalogPath);
        }
        catch
        {
            // Malformed/incompatible staged catalog - leave the previously-merged state alone.
        }
    }

    /// <summary>
    /// Downloads to a temp file next to the real catalog, verifies its SHA-256 (a manifest
    /// without one is not downloaded) BEFORE promoting it over catalog-patch.json, so a
    /// corrupted or tampered download never reaches the live catalog resolution path.
    /// </summary>
    private async Task<bool> DownloadAndVerifyAsync(string url, string? expectedSha256, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(expectedSha256))
        {
            Serilog.Log.Warning("counter-patch: manifest has no sha256; not downloading");
            return false;
        }

        try
        {
            var tempPath = CatalogPath + ".tmp";
            // FileMode.Create below truncates any .tmp file left by an earlier run.
            using var response = await _http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct);
            response.EnsureSuccessStatusCode();
            // Both streams are closed before hashing, so the hash covers the complete file and the
            // file is not held open.
            await using (var stream = await response.Content.ReadAsStreamAsync(ct))
            await using (var fs = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None, 81920, useAsync: true))
            {
                await stream.CopyToAsync(fs, ct);
                await fs.FlushAsync(ct);
            }

            var actual = await ComputeSha256Async(tempPath, ct);
            // The computed hash is lowercase hex. The expected value is trimmed and compared
            // ignoring case, so uppercase hex in the manifest also matches.
            if (!string.Equals(actual, expectedSha256.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                // On a mismatch, the existing catalog-patch.json is left untouched.
                File.Delete(tempPath);
                return false;
            }

            // Replaces any previously staged catalog in one move.
            File.Move(tempPath, CatalogPath, overwrite: true);
            return true;
        }
        catch (Exception ex)
        {
            Serilog.Log.Warning(ex, "counter-patch: download/verify threw");
            return false;
        }
    }

    private static string? ReadLocalVersion()
    {
        // Returns null when the file is missing or unreadable, which forces a download on the next
        // check.
        try { return File.Exists(VersionPath) ? File.ReadAllText(VersionPath).Trim() : null; }
        catch { return null; }
    }

    private static void WriteLocalVersion(string version)
    {
        try { File.WriteAllText(VersionPath, version); }
        catch { /* best-effort */ }
    }

    private static void EnsureDataDir()
    {
        if (!Directory.Exists(DataDir))
            Directory.CreateDirectory(DataDir);
    }

    internal static async Task<string> ComputeSha256Async(string filePath, CancellationToken ct)
    {
        await using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, useAsync: true);
        using var sha256 = SHA256.Create();
        var hash = await sha256.ComputeHashAsync(stream, ct);
        return Convert.ToHexString(hash).ToLowerInvariant();
    }
}
