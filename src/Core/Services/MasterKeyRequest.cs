using System.Text.Json.Serialization;

namespace Lordabex.Core.Services;

/// <summary>
/// Request payload for POST /api/v1/license/activate-master-key.
/// Only the plaintext key is sent.
/// </summary>
public sealed record MasterKeyRequest(
    [property: JsonPropertyName("master_key")] string MasterKey);
