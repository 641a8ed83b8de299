/*
 * Request body for license recovery, sending only the fingerprint hash.
 */
using System.Text.Json.Serialization;

namespace Lordabex.Core.Services;

public sealed record RecoverLicenseRequest(
    [property: JsonPropertyName("fingerprint_hash")] string FingerprintHash);
