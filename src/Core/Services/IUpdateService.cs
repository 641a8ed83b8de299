/*
 * Defines the update flow. CheckForUpdateAsync reports availability plus download data,
 * DownloadAndPrepareAsync takes that result and yields an installer path, and
 * LaunchInstallerAndExitAsync receives that path, so the three are called in that order.
 */
namespace Lordabex.Core.Services
{
    public enum UpdateAvailability { UpToDate, Optional, Required }

    public interface IUpdateService
    {
        Task<UpdateCheckResult> CheckForUpdateAsync(CancellationToken ct = default);
        /// <summary>
        /// Progress reporting is optional and uses a double. Failure comes back through Success and
        /// ErrorMessage, with InstallerPath nullable.
        /// </summary>
        Task<UpdatePrepareResult> DownloadAndPrepareAsync(UpdateCheckResult update, IProgress<double>? progress = null, CancellationToken ct = default);
        Task LaunchInstallerAndExitAsync(string installerPath);
    }

    public sealed class UpdateCheckResult
    {
        public UpdateAvailability Availability { get; init; }
        public string? AvailableVersion { get; init; }
        public string CurrentVersion { get; init; } = string.Empty;
        public string? DownloadUrl { get; init; }
        /// <summary>
        /// Carried from the check into the prepare step alongside DownloadUrl; both are nullable.
        /// </summary>
        public string? Sha256 { get; init; }
    }

    public sealed class UpdatePrepareResult
    {
        public bool Success { get; init; }
        public string? ErrorMessage { get; init; }
        public string? InstallerPath { get; init; }
    }
}
