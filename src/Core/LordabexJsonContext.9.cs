using System.Collections.Generic;
using System.Text.Json.Serialization;
using Lordabex.Core.Models;
using Lordabex.Core.Services;

namespace Lordabex.Core;

// The source generator builds serialization metadata only for the types named here and the types
// they reach, so a new DTO passed directly to the serializer needs its own attribute. Top-level
// lists are listed separately for the same reason. Incoming property names match regardless of
// case, and the seven enums below are read and written by name, so renaming a member changes the
// JSON.
[JsonSerializable(typeof(LicenseInfo))]
[JsonSerializable(typeof(PatchCatalog))]
[JsonSerializable(typeof(CounterPatchEnvelope))]
[JsonSerializable(typeof(PatchDefinition))]
[JsonSerializable(typeof(PatchAction))]
[JsonSerializable(typeof(List<PatchDefinition>))]
// Telemetry DTOs
[JsonSerializable(typeof(TelemetryFailureEntry))]
[JsonSerializable(typeof(TelemetrySentRecord))]
[JsonSerializable(typeof(TelemetryPayload))]
[JsonSerializable(typeof(List<TelemetryFailureEntry>))]
[JsonSerializable(typeof(List<TelemetrySentRecord>))]
// API DTOs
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
[JsonSourceGenerationOptions(PropertyNameCaseInsensitive = true, WriteIndented = true, Converters = new[] {
    typeof(JsonStringEnumConverter<PatchActionType>),
    typeof(JsonStringEnumConverter<PatchSeverity>),
    typeof(JsonStringEnumConverter<PatchCategory>),
    typeof(JsonStringEnumConverter<RegistryValueType>),
    typeof(JsonStringEnumConverter<LicenseType>),
    typeof(JsonStringEnumConverter<LicenseStatus>),
    typeof(JsonStringEnumConverter<BatchActionType>)
})]
public partial class LordabexJsonContext : JsonSerializerContext
{
}
