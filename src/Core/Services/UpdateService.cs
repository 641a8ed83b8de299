/*
 * Asks the product-version endpoint for the offered and minimum supported versions and compares
 * them with the running assembly's version. It classifies the result as required, optional or up
 * to date, treating any failure as up to date. For a chosen update it streams the installer into a
 * fixed temp folder with progress, checks its SHA-256 against the published value, and deletes it
 * on mismatch or error. LaunchInstallerAndExitAsync then opens that installer through the shell
 * and ends the process.
 */
using System.Diagnostics;

namespace Lordabex.Core.Services;

/// <summary>
/// Compares the running version with the one the vendor offers, and downloads and verifies the
/// installer of a newer one.
/// </summary>
public sealed class UpdateService : IUpdateService
{
    /// <summary>
    /// Normalized once, so comparisons with offered versions ignore missing build or revision
    /// parts.
    /// </summary>
    private static readonly Version CurrentVersion =
        Normalize(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version ?? new Version(1, 0, 0, 0));

    private readonly IPlatformApiClient _api;
    private readonly HttpClient _http;

    public UpdateService(IPlatformApiClient api, HttpClient http)
    {
        _api = api;
        _http = http;
    }

    /// <summary>
    /// A failed request or a version that does not parse reads as up to date.
    /// </summary>
    public async Task<UpdateCheckResult> CheckForUpdateAsync(CancellationToken ct = default)
    {
        try
        {
            var reply = await _api.GetProductVersionAsync("lordabex", ct: ct);
            var offered = Parse(reply?.Version);
            if (reply is null || offered is null)
            {
                Serilog.Log.Warning("update: no usable version in the reply ({Version})", reply?.Version);
                return new UpdateCheckResult { Availability = UpdateAvailability.UpToDate, CurrentVersion = CurrentVersion.ToString() };
            }

            var minimum = Parse(reply.MinSupportedVersion);
            // The minimum is checked first, so being below it makes the update required whatever
            // is offered. Running 1.4 with minimum 1.5 and offer 1.6 gives Required, and with
            // minimum 1.3 gives Optional; an offer equal to or older than the running version
            // gives UpToDate. A minimum that does not parse is ignored.
            var availability = minimum is not null && CurrentVersion < minimum ? UpdateAvailability.Required
                : offered > CurrentVersion ? UpdateAvailability.Optional
                : UpdateAvailability.UpToDate;
            return new UpdateCheckResult
            {
                Availability = availability,
                AvailableVersion = reply.Version,
                CurrentVersion = CurrentVersion.ToString(),
                DownloadUrl = reply.DownloadUrl,
                Sha256 = reply.Sha256
            };
        }
        catch (Exception ex)
        {
            // Any exception, cancellation included, gives UpToDate with no download address.
            Serilog.Log.Warning(ex, "update: version check failed");
            return new UpdateCheckResult { Availability = UpdateAvailability.UpToDate, CurrentVersion = CurrentVersion.ToString() };
        }
    }

    /// <summary>
    /// Downloads the installer to a temp file and keeps it only when its SHA-256 matches the one
    /// the vendor published.
    /// </summary>
    public async Task<UpdatePrepareResult> DownloadAndPrepareAsync(UpdateCheckResult update, IProgress<double>? progress = null, CancellationToken ct = default)
    {
        // Both checks come before anything touches the disk or the network.
        if (string.IsNullOrWhiteSpace(update.DownloadUrl))
            return Failed("The update has no download address.");
        if (string.IsNullOrWhiteSpace(update.Sha256))
            return Failed("The update has no checksum, so it cannot be verified.");

        // The installer keeps the file name of its address, so that Windows knows how to start it.
        var fileName = Path.GetFileName(update.DownloadUrl.Split('?')[0]);
        var dir = Path.Combine(Path.GetTempPath(), "Lordabex-update");
        // The query string is cut first, so an address ending in /setup-2.1.exe?t=1 names the file
        // setup-2.1.exe, and one ending in '/' falls back to the default name. A file left from an
        // earlier download is overwritten by File.Create.
        var path = Path.Combine(dir, string.IsNullOrWhiteSpace(fileName) ? "Lordabex-setup.exe" : fileName);
        try
        {
            Directory.CreateDirectory(dir);
            // ResponseHeadersRead returns once the headers arrive, so the body is read in pieces
            // below and progress can be reported while it downloads.
            using var response = await _http.GetAsync(update.DownloadUrl, HttpCompletionOption.ResponseHeadersRead, ct);
            if (!response.IsSuccessStatusCode)
                return Failed($"The download failed (HTTP {(int)response.StatusCode}).");

            var total = response.Content.Headers.ContentLength;
            await using (var stream = await response.Content.ReadAsStreamAsync(ct))
            await using (var file = File.Create(path))
            {
                var buffer = new byte[81920];
                long done = 0;
                int read;
                while ((read = await stream.ReadAsync(buffer, ct)) > 0)
                {
                    await file.WriteAsync(buffer.AsMemory(0, read), ct);
                    done += read;
                    // Progress is a fraction from 0 to 1 and is only reported when the server sent
                    // a positive Content-Length: 40,960 of 81,920 bytes reports 0.5.
                    if (total > 0)
                        progress?.Report((double)done / total.Value);
                }
            }

            // Runs after both streams are disposed, so the file is complete and closed before it
            // is hashed or deleted. The published checksum is compared ignoring case and
            // surrounding whitespace.
            var actual = await CounterPatchService.ComputeSha256Async(path, ct);
            if (!string.Equals(actual, update.Sha256.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                File.Delete(path);
                return Failed("The downloaded installer did not match its checksum and was deleted.");
            }

            return new UpdatePrepareResult { Success = true, InstallerPath = path };
        }
        catch (Exception ex)
        {
            Serilog.Log.Warning(ex, "update: download failed");
            // A partial file is removed here too. The message tells a cancelled token apart from
            // other failures, so an HttpClient timeout reads as a failed download.
            if (File.Exists(path))
                File.Delete(path);
            return Failed(ct.IsCancellationRequested ? "The download was cancelled." : "The download failed: " + ex.Message);
        }
    }

    public Task LaunchInstallerAndExitAsync(string installerPath)
    {
        Serilog.Log.Information("update: starting installer {Path} and exiting", installerPath);
        // UseShellExecute lets Windows start the file by its extension, which is why the download
        // keeps its own name; a failure to start throws before the process exits.
        Process.Start(new ProcessStartInfo(installerPath) { UseShellExecute = true });
        // Logs are flushed first because Environment.Exit ends the process at once, so this method
        // does not return to its caller when the start succeeds.
        Serilog.Log.CloseAndFlush();
        Environment.Exit(0);
        return Task.CompletedTask;
    }

    private static UpdatePrepareResult Failed(string message) => new() { Success = false, ErrorMessage = message };

    /// <summary>
    /// Null or unparseable text gives null. Missing parts become 0 in Normalize, because Version
    /// otherwise marks them -1 and 1.2 would compare lower than 1.2.0.0.
    /// </summary>
    private static Version? Parse(string? version) =>
        Version.TryParse(version, out var parsed) ? Normalize(parsed) : null;

    /// <summary>"1.2" and "1.2.0.0" compare equal.</summary>
    private static Version Normalize(Version v) =>
        new(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
}
