using Lordabex.Core.Models;

namespace Lordabex.Core.Services
{
    /// <summary>
    /// Every flow returns StartupCheckResult, so one handler can cover startup, trial, activation
    /// and recovery.
    /// </summary>
    public interface ILicenseService
    {
        Task<StartupCheckResult> CheckOnStartupAsync(CancellationToken ct = default);
        Task<StartupCheckResult> RequestTrialAsync(CancellationToken ct = default);
        Task<StartupCheckResult> ActivateAsync(string licenseKey, CancellationToken ct = default);
        Task<StartupCheckResult> RecoverAsync(CancellationToken ct = default);
    }
}
