using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lordabex.Core.Models;
using Lordabex.Core.Services;

namespace Lordabex.Core;

// System.Text.Json source generation context.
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

// License-server wire DTOs.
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

// Enums are written as strings.
[JsonSourceGenerationOptions(
    PropertyNameCaseInsensitive = true,
    WriteIndented = true,
    Converters = new[] {
        typeof(System.Text.Json.Serialization.JsonStringEnumConverter<Lordabex.Core.Models.PatchActionType>),
        typeof(System.Text.Json.Serialization.JsonStringEnumConverter<Lordabex.Core.Models.PatchSeverity>),
        typeof(System.Text.Json.Serialization.JsonStringEnumConverter<Lordabex.Core.Models.PatchCategory>),
        typeof(System.Text.Json.Serialization.JsonStringEnumConverter<Lordabex.Core.Models.RegistryValueType>),
        typeof(System.Text.Json.Serialization.JsonStringEnumConverter<Lordabex.Core.Models.LicenseType>),
        typeof(System.Text.Json.Serialization.JsonStringEnumConverter<Lordabex.Core.Models.LicenseStatus>),
        typeof(System.Text.Json.Serialization.JsonStringEnumConverter<Lordabex.Core.Models.BatchActionType>),
    })]
public partial class LordabexJsonContext : JsonSerializerContext;
