using System.Text.Json.Serialization;

namespace Lordabex.Core.Services;

/// <summary>
/// Reply shape from POST /api/v1/client/activate. expires_at is null
/// when the license carries no expiry; revalidate_after tells the client
/// when to refresh.
/// </summary>
public sealed record ActivateResponse(
    [property: JsonPropertyName("seat_key")]          string SeatKey,
    [property: JsonPropertyName("license_id")]        string LicenseId,
    [property: JsonPropertyName("license_type")]      string LicenseType,
    [property: JsonPropertyName("status")]            string Status,
    [property: JsonPropertyName("expires_at")]        DateTimeOffset? ExpiresAt,
    [property: JsonPropertyName("revalidate_after")]  DateTimeOffset RevalidateAfter);
