using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lordabex.Core;

[JsonSourceGenerationOptions(
    PropertyNameCaseInsensitive = true,
    WriteIndented = true,
    Converters =
    [
        typeof(JsonStringEnumConverter<Lordabex.Core.Models.PatchActionType>),
        typeof(JsonStringEnumConverter<Lordabex.Core.Models.PatchSeverity>),
        typeof(JsonStringEnumConverter<Lordabex.Core.Models.PatchCategory>),
        typeof(JsonStringEnumConverter<Lordabex.Core.Models.RegistryValueType>),
        typeof(JsonStringEnumConverter<Lordabex.Core.Models.LicenseType>),
        typeof(JsonStringEnumConverter<Lordabex.Core.Models.LicenseStatus>),
        typeof(JsonStringEnumConverter<Lordabex.Core.Models.BatchActionType>)
    ]
)]
[JsonSerializable(typeof(Lordabex.Core.Models.LicenseInfo))]
[JsonSerializable(typeof(Lordabex.Core.Models.PatchCatalog))]
[JsonSerializable(typeof(Lordabex.Core.Models.CounterPatchEnvelope))]
[JsonSerializable(typeof(Lordabex.Core.Models.PatchDefinition))]
[JsonSerializable(typeof(Lordabex.Core.Models.PatchAction))]
[JsonSerializable(typeof(List<Lordabex.Core.Models.PatchDefinition>))]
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
[JsonSerializable(typeof(Lordabex.Core.Models.ActionBatch))]
[JsonSerializable(typeof(List<Lordabex.Core.Models.ActionBatch>))]
[JsonSerializable(typeof(Lordabex.Core.Models.PatchOutcome))]
[JsonSerializable(typeof(List<Lordabex.Core.Models.PatchOutcome>))]
[JsonSerializable(typeof(Lordabex.Core.Models.PatchDiff))]
[JsonSerializable(typeof(Lordabex.Core.Models.DeviceScanReport))]
[JsonSerializable(typeof(Lordabex.Core.Models.ScannedDevice))]
[JsonSerializable(typeof(Lordabex.Core.Models.ScanFinding))]
public partial class LordabexJsonContext : JsonSerializerContext
{
}
