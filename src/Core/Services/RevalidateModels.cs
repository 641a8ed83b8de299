using System.Text.Json.Serialization;

namespace Lordabex.Core.Services;

/// <summary>
/// JSON contract for POST /api/v1/client/revalidate.
/// Server returns seat_id, seat_key, revalidate_after and flag.
/// </summary>
public sealed record RevalidateRequest(
    [property: JsonPropertyName("fingerprint_hash")] string FingerprintHash,
    [property: JsonPropertyName("reason")] string Reason = "client_startup");

/// <summary>
/// Unlike the activate reply this carries no expiry; with default serializer options a missing
/// seat_id or revalidate_after becomes Guid.Empty or default(DateTimeOffset).
/// </summary>
public sealed record RevalidateResponse(
    [property: JsonPropertyName("seat_id")] Guid SeatId,
    [property: JsonPropertyName("seat_key")] string SeatKey,
    [property: JsonPropertyName("revalidate_after")] DateTimeOffset RevalidateAfter,
    [property: JsonPropertyName("flag")] string Flag);
