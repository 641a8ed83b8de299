using System.Text.Json.Serialization;

namespace Lordabex.Core.Models
{
    /// <summary>
    /// Wire format of a per-seat counter-patch push. The payload (`payload_b64`
    /// decoded) has its own schema (PatchCatalog); the envelope carries it with a
    /// signature and key_id so the client can verify the bytes weren't tampered
    /// with in transit.
    /// </summary>
    public sealed class CounterPatchEnvelope
    {
        [JsonPropertyName("alg")]
        public string Alg { get; init; }

        [JsonPropertyName("key_id")]
        public string KeyId { get; init; }

        /// <summary>
        /// The PatchCatalog schema applies to the decoded bytes, not to this base64 string. Sig and
        /// KeyId travel with it for verification.
        /// </summary>
        [JsonPropertyName("payload_b64")]
        public string PayloadB64 { get; init; }

        [JsonPropertyName("sig")]
        public string Sig { get; init; }
    }
}
