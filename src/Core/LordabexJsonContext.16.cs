using System.Text.Json.Serialization;
using Lordabex.Core.Models;
using Lordabex.Core.Services;

namespace Lordabex.Core;

// Every type passed to the serializer through this context needs its own JsonSerializable entry,
// and top-level lists need their List<T> form listed too; types reachable only as members of a
// listed type are generated with it. An enum type without a converter here is written as a number,
// and since enums are stored by name, renaming a member changes the JSON already saved or
// exchanged.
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
        typeof(JsonStringEnumConverter<BatchActionType>)
    ])]
// Model JSON types
[JsonSerializable(typeof(LicenseInfo))]
[JsonSerializable(typeof(PatchCatalog))]
[JsonSerializable(typeof(CounterPatchEnvelope))]
[JsonSerializable(typeof(PatchDefinition))]
[JsonSerializable(typeof(PatchAction))]
[JsonSerializable(typeof(List<PatchDefinition>))]
// Telemetry types
[JsonSerializable(typeof(TelemetryFailureEntry))]
[JsonSerializable(typeof(TelemetrySentRecord))]
[JsonSerializable(typeof(TelemetryPayload))]
[JsonSerializable(typeof(List<TelemetryFailureEntry>))]
[JsonSerializable(typeof(List<TelemetrySentRecord>))]
// API service request/response types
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
// Engine batch/diff types
[JsonSerializable(typeof(ActionBatch))]
[JsonSerializable(typeof(List<ActionBatch>))]
[JsonSerializable(typeof(PatchOutcome))]
[JsonSerializable(typeof(List<PatchOutcome>))]
[JsonSerializable(typeof(PatchDiff))]
// Device scan types
[JsonSerializable(typeof(DeviceScanReport))]
[JsonSerializable(typeof(ScannedDevice))]
[JsonSerializable(typeof(ScanFinding))]
public partial class LordabexJsonContext : JsonSerializerContext;
