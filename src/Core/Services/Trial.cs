/*
 * Data shapes for trial and activation calls: requests carry a fingerprint hash, and the trial
 * response returns a license key, type, expiry and days left, each under a snake_case JSON name.
 */
using System;
using System.Text.Json.Serialization;

namespace Lordabex.Core.Services;

public sealed record TrialRequest(
    [property: JsonPropertyName("fingerprint_hash")] string FingerprintHash);

public sealed record TrialResponse(
    [property: JsonPropertyName("license_key")] string LicenseKey,
    [property: JsonPropertyName("license_type")] string LicenseType,
    [property: JsonPropertyName("expires_at")] DateTimeOffset ExpiresAt,
    [property: JsonPropertyName("days_remaining")] int DaysRemaining);

public sealed record ActivateRequest(
    [property: JsonPropertyName("fingerprint_hash")] string FingerprintHash);
