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

// ---------------------------------------------------------------------------
// Patch Action — a single atomic operation within a patch
// ---------------------------------------------------------------------------

public sealed record PatchAction
{
    /// <summary>
    /// A property marked required must be present in the JSON or deserialization throws. A JSON
    /// null still passes that check.
    /// </summary>
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("type")]
    public required PatchActionType Type { get; init; }

    [JsonPropertyName("target")]
    public required string Target { get; init; }

    [JsonPropertyName("name")]
    public string? Name { get; init; }

    /// <summary>
    /// Every kind of value is kept as text here; ValueType says how to interpret it.
    /// </summary>
    [JsonPropertyName("value")]
    public string? Value { get; init; }

    /// <summary>
    /// Falls back to DWord when value_type is absent from the JSON.
    /// </summary>
    [JsonPropertyName("value_type")]
    public RegistryValueType ValueType { get; init; } = RegistryValueType.DWord;

    [JsonPropertyName("safe_default")]
    public string? SafeDefault { get; init; }

    [JsonPropertyName("requires_reboot")]
    public bool RequiresReboot { get; init; }
}

/// <summary>
/// Stored as member names, so renaming a member changes the wire value and breaks existing
/// catalogs, while reordering members does not.
/// </summary>
public enum PatchActionType
{
    RegistrySet,
    RegistryDelete,
    ServiceDisable,
    ServiceEnable,
    ProcessKill,
    FileDelete,
    ScheduledTaskDisable
}

public enum RegistryValueType
{
    DWord,
    QWord,
    Binary,
    String,
    ExpandString,
    MultiString
}

// ---------------------------------------------------------------------------
// Patch Definition — a complete, named counter-measure
// ---------------------------------------------------------------------------

public sealed record PatchDefinition
{
    /// <summary>
    /// Record equality compares Actions and Tags by list reference, so two definitions with
    /// identical contents in separate lists are not equal.
    /// </summary>
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("description")]
    public required string Description { get; init; }

    [JsonPropertyName("category")]
    public required PatchCategory Category { get; init; }

    [JsonPropertyName("severity")]
    public required PatchSeverity Severity { get; init; }

    [JsonPropertyName("requires_admin")]
    public required bool RequiresAdmin { get; init; }

    /// <summary>
    /// True when a Windows Update feature update is known to revert the patched setting.
    /// </summary>
    [JsonPropertyName("windows_resets_on_update")]
    public bool WindowsResetsOnUpdate { get; init; }

    [JsonPropertyName("actions")]
    public required List<PatchAction> Actions { get; init; }

    [JsonPropertyName("tags")]
    public required List<string> Tags { get; init; }

    [JsonPropertyName("notes")]
    public string? Notes { get; init; }
}

public enum PatchCategory
{
    Telemetry,
    Ads,
    PrivacySettings,
    ServiceTweaks,
    NetworkTweaks,
    FeatureRestorations,
    UserExperience,
    Security
}

public enum PatchSeverity
{
    Cosmetic,
    Performance,
    Privacy,
    Security
}

// ---------------------------------------------------------------------------
// License Model
// ---------------------------------------------------------------------------

public sealed record LicenseInfo
{
    /// <summary>
    /// Both timestamp fields use the Unix-seconds converter below rather than ISO strings.
    /// </summary>
    [JsonPropertyName("key")]
    public string? Key { get; init; }

    [JsonPropertyName("license_type")]
    public required LicenseType Type { get; init; }

    [JsonPropertyName("status")]
    public required LicenseStatus Status { get; init; }

    [JsonPropertyName("expires_at")]
    [JsonConverter(typeof(NullableUnixDateTimeConverter))]
    public DateTimeOffset? ExpiresAt { get; init; }

    [JsonPropertyName("email_hash")]
    public string? EmailHash { get; init; }

    /// <summary>
    /// Server-assigned trial deadline as a Unix timestamp, used for offline fallback.
    /// May be null.
    /// </summary>
    [JsonPropertyName("trial_expires_at")]
    [JsonConverter(typeof(NullableUnixDateTimeConverter))]
    public DateTimeOffset? TrialExpiresAt { get; init; }
}

public enum LicenseType
{
    Trial,
    Active,
    Expired,
    DevMode
}

public enum LicenseStatus
{
    Valid,
    Expired,
    Invalid,
    Offline
}

// ---------------------------------------------------------------------------
// Patch Catalog (JSON container)
// ---------------------------------------------------------------------------

/// <summary>
/// Full API response envelope. Wire shape is
/// { "version": "...", "patches": [...], "signature": "base64" }.
/// Signature is carried as an opaque string.
/// </summary>
public sealed record CounterPatchEnvelope
{
    /// <summary>
    /// Uses the same "version" and "patches" names as PatchCatalog, so an envelope body also
    /// deserializes into PatchCatalog. Under default options its unmapped "signature" is skipped.
    /// </summary>
    [JsonPropertyName("version")]
    public required string Version { get; init; }

    [JsonPropertyName("patches")]
    public required IReadOnlyList<PatchDefinition> Patches { get; init; }

    /// <summary>Base64-encoded signature.</summary>
    [JsonPropertyName("signature")]
    public required string Signature { get; init; }
}

/// <summary>
/// Catalog model without the signature.
/// </summary>
public sealed class PatchCatalog
{
    [JsonPropertyName("version")]
    public required string Version { get; init; }

    [JsonPropertyName("patches")]
    public required IReadOnlyList<PatchDefinition> Patches { get; init; }
}

/// <summary>
/// A single registry-level action within a sequenced group of actions.
/// </summary>
public sealed record ActionBatch
{
    [JsonPropertyName("action")]
    public required BatchActionType Action { get; init; }

    [JsonPropertyName("path")]
    public required string Path { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    /// <summary>
    /// Only integer values fit here. ValueType in this record is free text, not the
    /// RegistryValueType enum.
    /// </summary>
    [JsonPropertyName("value")]
    public int? Value { get; init; }

    [JsonPropertyName("value_type")]
    public string? ValueType { get; init; }
}

public enum BatchActionType
{
    CreateKey,
    SetValue,
    DeleteValue,
    DeleteKey,
    GrantAccess,
    DeleteDescendantKeys,
    DeleteFile,
    RevokeAccess
}

/// <summary>
/// Outcome of applying or reverting a single action. Records whether the
/// key or value existed before it was touched.
/// </summary>
public sealed record PatchOutcome
{
    [JsonPropertyName("action_id")]
    public required string ActionId { get; init; }

    /// <summary>
    /// Free-form action name, e.g. "create_key" / "delete_key" / "set_value" / "delete_value".
    /// </summary>
    [JsonPropertyName("action")]
    public required string Action { get; init; }

    /// <summary>
    /// Success always writes "success". This type places no limit on other outcome strings.
    /// </summary>
    [JsonPropertyName("outcome")]
    public required string Outcome { get; init; }

    [JsonPropertyName("detail")]
    public string? Detail { get; init; }

    /// <summary>
    /// True when this outcome represents a key/value that existed before we touched it.
    /// </summary>
    [JsonPropertyName("pre_existing")]
    public bool PreExisting { get; init; }

    /// <summary>Creates an outcome marked "success".</summary>
    public static PatchOutcome Success(string actionId, string action, string detail, bool preExisting = false) =>
        new() { ActionId = actionId, Action = action, Outcome = "success", Detail = detail, PreExisting = preExisting };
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

/// <summary>
/// Result of a pre-patch device scan.
/// </summary>
public sealed record DeviceScanReport
{
    [JsonPropertyName("is_clean")]
    public required bool IsClean { get; init; }

    [JsonPropertyName("findings")]
    public required List<ScanFinding> Findings { get; init; }

    /// <summary>
    /// The timestamp is kept as text, and no format is enforced here.
    /// </summary>
    [JsonPropertyName("scanned_at")]
    public required string ScannedAt { get; init; }

    [JsonPropertyName("device")]
    public ScannedDevice? Device { get; init; }
}

/// <summary>
/// Device metadata collected during scan.
/// </summary>
public sealed class ScannedDevice
{
    /// <summary>
    /// Without JsonPropertyName these are written under their C# names, such as "OsBuild", unlike
    /// the snake_case fields of DeviceScanReport.
    /// </summary>
    public required string OsBuild { get; init; }
    public required string HardwareClass { get; init; }
}

public sealed record ScanFinding
{
    [JsonPropertyName("path")]
    public required string Path { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("description")]
    public required string Description { get; init; }

    [JsonPropertyName("recommended_value")]
    public string? RecommendedValue { get; init; }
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

// ---------------------------------------------------------------------------
// JSON Serializer Context (source-generated)
// ---------------------------------------------------------------------------

namespace Lordabex.Core
{

// Only the types listed here can go through this context, and serializing an unlisted type through
// it throws. All enums are read and written by member name through the converters below.
[JsonSerializable(typeof(LicenseInfo))]
[JsonSerializable(typeof(PatchCatalog))]
[JsonSerializable(typeof(CounterPatchEnvelope))]
[JsonSerializable(typeof(PatchDefinition))]
[JsonSerializable(typeof(PatchAction))]
[JsonSerializable(typeof(List<PatchDefinition>))]
[JsonSerializable(typeof(Lordabex.Core.Services.TelemetryFailureEntry))]
[JsonSerializable(typeof(Lordabex.Core.Services.TelemetrySentRecord))]
[JsonSerializable(typeof(Lordabex.Core.Services.TelemetryPayload))]
[JsonSerializable(typeof(List<Lordabex.Core.Services.TelemetryFailureEntry>))]
[JsonSerializable(typeof(List<Lordabex.Core.Services.TelemetrySentRecord>))]
[JsonSerializable(typeof(Lordabex.Core.Services.TrialRequest))]
[JsonSerializable(typeof(Lordabex.Core.Services.TrialResponse))]
[JsonSerializable(typeof(Lordabex.Core.Services.ActivateRequest))]
[JsonSerializable(typeof(Lordabex.Core.Services.ActivateResponse))]
[JsonSerializable(typeof(Lordabex.Core.Services.RevalidateRequest))]
[JsonSerializable(typeof(Lordabex.Core.Services.RevalidateResponse))]
[JsonSerializable(typeof(Lordabex.Core.Services.ProductVersionResponse))]
[JsonSerializable(typeof(Lordabex.Core.Services.CounterPatchManifestResponse))]
[JsonSerializable(typeof(Lordabex.Core.Services.ApiErrorBody))]
[JsonSerializable(typeof(Lordabex.Core.Services.ApiErrorEnvelope))]
[JsonSerializable(typeof(Lordabex.Core.Services.RecoverLicenseRequest))]
[JsonSerializable(typeof(Lordabex.Core.Services.RecoverLicenseResponse))]
[JsonSerializable(typeof(Lordabex.Core.Services.LicenseStatusResponse))]
[JsonSerializable(typeof(Lordabex.Core.Services.MasterKeyRequest))]
[JsonSerializable(typeof(ActionBatch))]
[JsonSerializable(typeof(List<ActionBatch>))]
[JsonSerializable(typeof(PatchOutcome))]
[JsonSerializable(typeof(List<PatchOutcome>))]
[JsonSerializable(typeof(PatchDiff))]
[JsonSerializable(typeof(DeviceScanReport))]
[JsonSerializable(typeof(ScannedDevice))]
[JsonSerializable(typeof(ScanFinding))]
[JsonSourceGenerationOptions(
    WriteIndented = true,
    PropertyNameCaseInsensitive = true,
    Converters = [
        typeof(JsonStringEnumConverter<PatchActionType>),
        typeof(JsonStringEnumConverter<PatchSeverity>),
        typeof(JsonStringEnumConverter<PatchCategory>),
        typeof(JsonStringEnumConverter<RegistryValueType>),
        typeof(JsonStringEnumConverter<LicenseType>),
        typeof(JsonStringEnumConverter<LicenseStatus>),
        typeof(JsonStringEnumConverter<BatchActionType>)
    ]
)]
public partial class LordabexJsonContext : JsonSerializerContext;

}
