/*
 * License state returned by the master-key status call; expiry stays null when the JSON gives no
 * expires_at value.
 */
using System.Text.Json.Serialization;

namespace Lordabex.Core.Services;

public sealed record LicenseStatusResponse(
    [property: JsonPropertyName("license_id")] Guid LicenseId,
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("license_type")] string LicenseType,
    [property: JsonPropertyName("expires_at")] DateTimeOffset? ExpiresAt,
    [property: JsonPropertyName("seat_count")] int SeatCount,
    [property: JsonPropertyName("active_seats")] int ActiveSeats);
