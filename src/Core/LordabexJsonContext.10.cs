using Lordabex.Core.Models;
using Lordabex.Core.Services;
using System.Text.Json.Serialization;

namespace Lordabex.Core;

// Serialization metadata is generated at compile time only for the types listed below. A new root
// type, including a List<> of it, must be added here or calls through this context fail at
// runtime. Enums are written as text only through the converters listed. An enum left out is
// written as its number unless its property declares a converter.
[JsonSourceGenerationOptions(
    PropertyNameCaseInsensitive = true,
    WriteIndented = true,
    Converters = [
        typeof(JsonStringEnumConverter<PatchActionType>),
        typeof(JsonStringEnumConverter<PatchSeverity>),
        typeof(JsonStringEnumConverter<PatchCategory>),
        typeof(JsonStringEnumConverter<RegistryValueType>),
        typeof(JsonStringEnumConverter<LicenseType>),
        typeof(JsonStringEnumConverter<LicenseStatus>),
        typeof(JsonStringEnumConverter<BatchActionType>),
    ])]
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
public partial class LordabexJsonContext : JsonSerializerContext;
