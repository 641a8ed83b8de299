/*
 * Turns the stored licence and the licence server's answers into a StartupCheckResult whose State
 * tells the caller which page or message to show. CheckOnStartupAsync settles expiry and
 * revocation from the stored copy without the network. It only calls the server when revalidation
 * is due or the machine fingerprint differs from the stored one. Trial requests, activations and
 * recoveries each save what the server grants through the credential store, and any refusal or
 * network failure on those paths returns to first run. Every licence written here records the
 * fingerprint it was obtained with, which the next startup check compares.
 */
using System.Text.Json;
using Lordabex.Core.Models;

namespace Lordabex.Core.Services;

/// <summary>
/// Checks the stored licence at startup, revalidating it with the licence server when it is due or
/// when this machine's fingerprint has changed, and starts trials, activations and recoveries.
/// </summary>
public sealed class LicenseService : ILicenseService
{
    /// <summary>
    /// Shown for network-type failures in place of the exception text.
    /// </summary>
    private const string NetworkFailureMessage =
        "Could not reach the licence server. Please check your internet connection and try again.";

    private readonly ICredentialStoreService _store;
    private readonly IPlatformApiClient _api;
    private readonly IFingerprintService _fingerprint;

    public LicenseService(ICredentialStoreService store, IPlatformApiClient api, IFingerprintService fingerprint)
    {
        _store = store;
        _api = api;
        _fingerprint = fingerprint;
    }

    public async Task<StartupCheckResult> CheckOnStartupAsync(CancellationToken ct = default)
    {
        // The order of these checks decides the state when several apply: a trial that has run out
        // reads as TrialExpired even if IsExpired is also true, and expiry wins over revocation.
        var license = _store.LoadLicense();
        if (license is null)
            return new StartupCheckResult { State = StartupLicenseState.FirstRun };
        if (license.IsTrialExpired)
            return new StartupCheckResult { State = StartupLicenseState.TrialExpired, License = license };
        if (license.IsExpired)
            return new StartupCheckResult { State = StartupLicenseState.LicenseExpired, License = license };
        if (license.Status == LicenseStatus.Revoked)
            return new StartupCheckResult { State = StartupLicenseState.LicenseRevoked, License = license };

        // A changed fingerprint forces a server call even when revalidation is not yet due.
        var fingerprint = _fingerprint.GetFingerprint();
        if (license.IsRevalidationDue || license.FingerprintHash != fingerprint)
        {
            try
            {
                // The stored licence is rebuilt rather than edited. It keeps key, type, status,
                // expiry and activation time from the old copy and takes seat key, fingerprint,
                // check time and next due time from this exchange.
                var reply = await _api.RevalidateAsync(license.SeatKey, fingerprint, ct);
                license = new LicenseInfo
                {
                    LicenseKey = license.LicenseKey,
                    SeatKey = reply.SeatKey,
                    FingerprintHash = fingerprint,
                    Type = license.Type,
                    Status = license.Status,
                    ExpiresAt = license.ExpiresAt,
                    ActivatedAt = license.ActivatedAt,
                    LastValidatedAt = DateTimeOffset.UtcNow,
                    RevalidateAfter = reply.RevalidateAfter,
                };
                // Saved before the flag is looked at, so a rotated fingerprint is stored even
                // though the caller gets FingerprintRotated instead of a normal state.
                _store.SaveLicense(license);
                if (string.Equals(reply.Flag, "fingerprint_rotated", StringComparison.OrdinalIgnoreCase))
                    return new StartupCheckResult { State = StartupLicenseState.FingerprintRotated, License = license };
            }
            catch (PlatformApiException ex)
            {
                // Refusals return without License and without saving, so the stored copy stays as
                // it was; an unknown error code becomes ValidationFailed.
                Serilog.Log.Warning("license: revalidation refused ({Code}): {Message}", ex.Error.Code, ex.Message);
                var state = ex.Error.Code switch
                {
                    "license_revoked" => StartupLicenseState.LicenseRevoked,
                    "license_expired" => StartupLicenseState.LicenseExpired,
                    "rotation_exhausted" => StartupLicenseState.RotationExhausted,
                    _ => StartupLicenseState.ValidationFailed
                };
                return new StartupCheckResult { State = state, Message = ex.Message, UpgradeUrl = ex.Error.UpgradeUrl };
            }
            catch (Exception ex) when (IsNetworkFailure(ex))
            {
                // Only exceptions that IsNetworkFailure accepts are caught here, and anything else
                // leaves this method; the stored licence is left untouched.
                Serilog.Log.Warning(ex, "license: revalidation failed");
                return new StartupCheckResult { State = StartupLicenseState.ValidationFailed, Message = NetworkFailureMessage };
            }
        }

        // Reached with either the old or the just-revalidated licence; a trial never reports
        // RevalidationDueSoon.
        if (license.Type == LicenseType.Trial)
            return new StartupCheckResult { State = StartupLicenseState.TrialActive, License = license };
        return new StartupCheckResult
        {
            State = license.IsRevalidationDueSoon ? StartupLicenseState.RevalidationDueSoon : StartupLicenseState.Licensed,
            License = license
        };
    }

    public async Task<StartupCheckResult> RequestTrialAsync(CancellationToken ct = default)
    {
        // The same fingerprint is sent and stored, so the next startup check sees no change.
        var fingerprint = _fingerprint.GetFingerprint();
        try
        {
            var trial = await _api.RequestTrialAsync(fingerprint, ct);
            var now = DateTimeOffset.UtcNow;
            // A trial has no seat to revalidate before it ends.
            var license = new LicenseInfo
            {
                LicenseKey = trial.LicenseKey,
                FingerprintHash = fingerprint,
                Type = LicenseType.Trial,
                Status = LicenseStatus.Active,
                ExpiresAt = trial.ExpiresAt,
                ActivatedAt = now,
                LastValidatedAt = now,
                RevalidateAfter = trial.ExpiresAt,
            };
            _store.SaveLicense(license);
            return new StartupCheckResult { State = StartupLicenseState.TrialActive, License = license };
        }
        catch (Exception ex) when (ex is PlatformApiException || IsNetworkFailure(ex))
        {
            return Refused("trial", ex);
        }
    }

    public async Task<StartupCheckResult> ActivateAsync(string licenseKey, CancellationToken ct = default)
    {
        var fingerprint = _fingerprint.GetFingerprint();
        try
        {
            var reply = await _api.ActivateAsync(licenseKey, fingerprint, ct);
            var now = DateTimeOffset.UtcNow;
            // Type and status strings are parsed ignoring case, so "trial" or "TRIAL" give
            // LicenseType.Trial; a value the enum does not know falls back to the enum's default
            // value rather than failing the activation.
            var license = new LicenseInfo
            {
                LicenseKey = licenseKey,
                SeatKey = reply.SeatKey,
                FingerprintHash = fingerprint,
                Type = Enum.TryParse<LicenseType>(reply.LicenseType, ignoreCase: true, out var type) ? type : default,
                Status = Enum.TryParse<LicenseStatus>(reply.Status, ignoreCase: true, out var status) ? status : default,
                ExpiresAt = reply.ExpiresAt,
                ActivatedAt = now,
                LastValidatedAt = now,
                RevalidateAfter = reply.RevalidateAfter,
            };
            _store.SaveLicense(license);
            // The state follows the parsed type, so a key that the server reports as a trial
            // starts as TrialActive.
            return new StartupCheckResult
            {
                State = license.Type == LicenseType.Trial ? StartupLicenseState.TrialActive : StartupLicenseState.Licensed,
                License = license
            };
        }
        catch (Exception ex) when (ex is PlatformApiException || IsNetworkFailure(ex))
        {
            return Refused("activation", ex);
        }
    }

    public async Task<StartupCheckResult> RecoverAsync(CancellationToken ct = default)
    {
        try
        {
            // A null reply means the server knows no licence for this fingerprint, and the user
            // stays on first run with no message. Otherwise the found key goes through a full
            // activation, a second server call whose own failures come back logged as activation,
            // not recovery.
            var found = await _api.RecoverLicenseAsync(_fingerprint.GetFingerprint(), ct);
            if (found is null)
                return new StartupCheckResult { State = StartupLicenseState.FirstRun };
            return await ActivateAsync(found.LicenseKey, ct);
        }
        catch (Exception ex) when (ex is PlatformApiException || IsNetworkFailure(ex))
        {
            return Refused("recovery", ex);
        }
    }

    /// <summary>
    /// A refused or failed first-run request leaves the user on the first-run page, with the
    /// server's message and upgrade link when it sent them.
    /// </summary>
    private static StartupCheckResult Refused(string operation, Exception ex)
    {
        Serilog.Log.Warning(ex, "license: {Operation} failed", operation);
        // Every failure lands on FirstRun; only server refusals carry their own message and
        // upgrade link.
        return ex is PlatformApiException refusal
            ? new StartupCheckResult { State = StartupLicenseState.FirstRun, Message = refusal.Message, UpgradeUrl = refusal.Error.UpgradeUrl }
            : new StartupCheckResult { State = StartupLicenseState.FirstRun, Message = NetworkFailureMessage };
    }

    /// <summary>
    /// TaskCanceledException covers both a cancelled token and an HttpClient timeout, and
    /// JsonException a reply that could not be read, so these are all treated like an unreachable
    /// server.
    /// </summary>
    private static bool IsNetworkFailure(Exception ex) =>
        ex is HttpRequestException or TaskCanceledException or JsonException or InvalidOperationException;
}
