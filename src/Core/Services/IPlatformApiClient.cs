/*
 * Declares the async calls to the licensing platform: trial, activation, revalidation, recovery,
 * license status, product version lookup and the counter-patch manifest, each keyed by fingerprint
 * hash, seat key or license key.
 */
namespace Lordabex.Core.Services
{
    public interface IPlatformApiClient
    {
        Task<TrialResponse> RequestTrialAsync(string fingerprintHash, CancellationToken ct = default);
        Task<ActivateResponse> ActivateAsync(string licenseKey, string fingerprintHash, CancellationToken ct = default);
        Task<RevalidateResponse> RevalidateAsync(string seatKey, string fingerprintHash, CancellationToken ct = default);
        /// <summary>
        /// Channel defaults to "stable". This call, the manifest call and the status call return
        /// nullable responses, so callers must allow for null.
        /// </summary>
        Task<ProductVersionResponse?> GetProductVersionAsync(string productId, string channel = "stable", CancellationToken ct = default);
        Task<CounterPatchManifestResponse?> GetCounterPatchManifestAsync(string seatKey, CancellationToken ct = default);
        Task<RecoverLicenseResponse> RecoverLicenseAsync(string fingerprintHash, CancellationToken ct = default);
        Task<LicenseStatusResponse?> GetLicenseStatusAsync(string masterKey, CancellationToken ct = default);
    }
}
