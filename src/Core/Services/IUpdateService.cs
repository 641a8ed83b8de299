namespace Lordabex.Core.Services
{
    public enum UpdateAvailability { UpToDate, Optional, Required }

    public interface IUpdateService
    {
        Task<UpdateCheckResult> CheckForUpdateAsync(CancellationToken ct = default);
        /// <summary>
        /// The progress reporter is optional and defaults to null.
        /// </summary>
        Task<UpdatePrepareResult> DownloadAndPrepareAsync(UpdateCheckResult update, IProgress<double>? progress = null, CancellationToken ct = default);
        Task LaunchInstallerAndExitAsync(string installerPath);
    }
}
