using System.Collections.Generic;
using System.Text.Json.Serialization;
using Lordabex.Core.Models;
using Lordabex.Core.Services;

namespace Lordabex.Core;

// Source-generated JSON metadata: a type can go through this context only if it is listed here or
// reachable from a listed type, so a new root type, including a List of it, needs its own
// attribute. Enums without a converter entry are written as numbers, not names. Reading matches
// property names in any case, and writing produces indented output.
[JsonSourceGenerationOptions(
    PropertyNameCaseInsensitive = true,
    WriteIndented = true,
    Converters = new[]
    {
        typeof(JsonStringEnumConverter<PatchActionType>),
        typeof(JsonStringEnumConverter<PatchSeverity>),
        typeof(JsonStringEnumConverter<PatchCategory>),
        typeof(JsonStringEnumConverter<Lordabex.Core.Models.RegistryValueType>),
        typeof(JsonStringEnumConverter<LicenseType>),
        typeof(JsonStringEnumConverter<LicenseStatus>),
        typeof(JsonStringEnumConverter<BatchActionType>),
    })]
[JsonSerializable(typeof(LicenseInfo))]
[JsonSerializable(typeof(PatchCatalog))]
[JsonSerializable(typeof(CounterPatchEnvelope))]
[JsonSerializable(typeof(PatchDefinition))]
[JsonSerializable(typeof(PatchAction))]
[JsonSerializable(typeof(List<PatchDefinition>))]
[JsonSerializable(typeof(TelemetryFailureEntry))]
[JsonSerializable(typeof(TelemetrySentRecord))]
[JsonSerializable(typeof(TelemetryPayload))]
[JsonSerializable(typeof(List<TelemetryFailureEntry>))]
[JsonSerializable(typeof(List<TelemetrySentRecord>))]
[JsonSerializable(typeof(TrialRequest))]
[JsonSerializable(typeof(TrialResponse))]
[JsonSerializable(typeof(ActivateRequest))]
[JsonSerializable(typeof(ActivateResponse))]
[JsonSerializable(typeof(RevalidateRequest))]
[JsonSerializable(typeof(RevalidateResponse))]
[JsonSerializable(typeof(ProductVersionResponse))]
[JsonSerializable(typeof(CounterPatchManifestResponse))]
[JsonSerializable(typeof(ApiErrorBody))]
[JsonSerializable(typeof(ApiErrorEnvelope))]
[JsonSerializable(typeof(RecoverLicenseRequest))]
[JsonSerializable(typeof(RecoverLicenseResponse))]
[JsonSerializable(typeof(LicenseStatusResponse))]
[JsonSerializable(typeof(MasterKeyRequest))]
[JsonSerializable(typeof(ActionBatch))]
[JsonSerializable(typeof(List<ActionBatch>))]
[JsonSerializable(typeof(PatchOutcome))]
[JsonSerializable(typeof(List<PatchOutcome>))]
[JsonSerializable(typeof(PatchDiff))]
[JsonSerializable(typeof(DeviceScanReport))]
[JsonSerializable(typeof(ScannedDevice))]
[JsonSerializable(typeof(ScanFinding))]
public partial class LordabexJsonContext : JsonSerializerContext
{
}
