/*
 * Declares the license flows (startup check, trial request, activation by key, recovery). Each
 * returns a StartupCheckResult whose State drives the caller and whose nullable fields optionally
 * carry a message, the license and an upgrade link.
 */
using Lordabex.Core.Models;

namespace Lordabex.Core.Services
{
    public interface ILicenseService
    {
        Task<StartupCheckResult> CheckOnStartupAsync(CancellationToken ct = default);
        Task<StartupCheckResult> RequestTrialAsync(CancellationToken ct = default);
        Task<StartupCheckResult> ActivateAsync(string licenseKey, CancellationToken ct = default);
        Task<StartupCheckResult> RecoverAsync(CancellationToken ct = default);
    }

    public sealed class StartupCheckResult
    {
        public StartupLicenseState State { get; init; }
        public string? Message { get; init; }
        public LicenseInfo? License { get; init; }
        public string? UpgradeUrl { get; init; }
    }
}
