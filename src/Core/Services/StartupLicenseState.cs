/*
 * Lists the outcomes a StartupCheckResult can report, from first run through trial, licensed,
 * expiry, revocation and fingerprint rotation cases.
 */
namespace Lordabex.Core.Services
{
    public enum StartupLicenseState
    {
        FirstRun,
        TrialActive,
        TrialExpired,
        Licensed,
        RevalidationDueSoon,
        LicenseExpired,
        LicenseRevoked,
        ValidationFailed,
        FingerprintRotated,
        RotationExhausted,
    }
}
