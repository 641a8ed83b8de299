using System.Text.Json;
using System.Text.Json.Serialization;
using Lordabex.Core.Models;

// ============================================================================
// LORDABEX — CORE MODELS
// ============================================================================
// These models are shared by the ViewModels, services and UI controls.
// ============================================================================

namespace Lordabex.Core.Models
{

/// <summary>
/// Outcome of applying or reverting one patch within a batch, with a before/after diff for each
/// of its actions.
/// </summary>
public sealed record PatchOutcome
{
    [JsonPropertyName("patch_id")]
    public required string PatchId { get; init; }

    [JsonPropertyName("patch_name")]
    public required string PatchName { get; init; }

    [JsonPropertyName("succeeded")]
    public bool Succeeded { get; init; }

    [JsonPropertyName("error")]
    public string? Error { get; init; }

    [JsonPropertyName("diffs")]
    public List<PatchDiff> Diffs { get; init; } = new();
}

/// <summary>
/// Diff result for a single registry modification.
/// </summary>
public sealed class PatchDiff
{
    /// <summary>
    /// Without JsonPropertyName these are written under their C# names, such as
    /// "ActionDescription", and read case-insensitively.
    /// </summary>
    public required string ActionDescription { get; init; }
    public required string Before { get; init; }
    public required string After { get; init; }
}

// Server emits expires_at / trial_expires_at as Unix seconds (int64).
// Model properties are nullable so that validation failures can return null.
public class NullableUnixDateTimeConverter : JsonConverter<DateTimeOffset?>
{
    /// <summary>
    /// A number is read as whole Unix seconds. GetInt64 throws on a fraction or on a value outside
    /// long, and FromUnixTimeSeconds throws outside years 0001–9999, so such input fails the whole
    /// deserialization. For example, 0 reads as the Unix epoch and 86400 as one day later.
    /// </summary>
    public override DateTimeOffset? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Number)
            return DateTimeOffset.FromUnixTimeSeconds(reader.GetInt64());
        if (reader.TokenType == JsonTokenType.Null)
            return null;
        // A string or boolean token reads as null instead of failing, so a malformed timestamp
        // looks the same as an absent one.
        return null;
    }

    /// <summary>
    /// Only whole seconds are written and any fraction is dropped, so a value 100.9 s after the
    /// epoch writes 100 and reads back as 100.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, DateTimeOffset? value, JsonSerializerOptions options)
    {
        // A missing value is written as an explicit JSON null, not by leaving the property out.
        if (value.HasValue)
            writer.WriteNumberValue(value.Value.ToUnixTimeSeconds());
        else
            writer.WriteNullValue();
    }
}


}
