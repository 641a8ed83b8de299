/*
 * License details the recovery call returns for the posted fingerprint hash when the status is not
 * 404.
 */
using System.Text.Json.Serialization;

namespace Lordabex.Core.Services;

public sealed record RecoverLicenseResponse(
    [property: JsonPropertyName("license_key")] string LicenseKey,
    [property: JsonPropertyName("license_type")] string LicenseType,
    [property: JsonPropertyName("expires_at")] DateTimeOffset? ExpiresAt);
