using System.Text.Json.Serialization;
using Lordabex.Core.Models;
using Lordabex.Core.Services;

namespace Lordabex.Core;

/// <summary>
/// System.Text.Json source-generated context. Using this rather than
/// reflection-based JsonSerializer calls keeps the app AOT-trimmable and
/// gives us compile-time guarantees that model shape changes are caught.
/// </summary>
[JsonSerializable(typeof(LicenseInfo))]
[JsonSerializable(typeof(PatchCatalog))]
[JsonSerializable(typeof(CounterPatchEnvelope))]
[JsonSerializable(typeof(PatchDefinition))]
[JsonSerializable(typeof(PatchAction))]
[JsonSerializable(typeof(List<PatchDefinition>))]
[JsonSerializable(typeof(Services.TelemetryFailureEntry))]
[JsonSerializable(typeof(Services.TelemetrySentRecord))]
[JsonSerializable(typeof(Services.TelemetryPayload))]
[JsonSerializable(typeof(List<Services.TelemetryFailureEntry>))]
[JsonSerializable(typeof(List<Services.TelemetrySentRecord>))]
[JsonSerializable(typeof(Services.TrialRequest))]
[JsonSerializable(typeof(Services.TrialResponse))]
[JsonSerializable(typeof(Services.ActivateRequest))]
[JsonSerializable(typeof(Services.ActivateResponse))]
[JsonSerializable(typeof(Services.RevalidateRequest))]
[JsonSerializable(typeof(Services.RevalidateResponse))]
[JsonSerializable(typeof(Services.ProductVersionResponse))]
[JsonSerializable(typeof(Services.CounterPatchManifestResponse))]
[JsonSerializable(typeof(Services.ApiErrorBody))]
[JsonSerializable(typeof(Services.ApiErrorEnvelope))]
[JsonSerializable(typeof(Services.RecoverLicenseRequest))]
[JsonSerializable(typeof(Services.RecoverLicenseResponse))]
[JsonSerializable(typeof(Services.LicenseStatusResponse))]
[JsonSerializable(typeof(Services.MasterKeyRequest))]
[JsonSerializable(typeof(ActionBatch))]
[JsonSerializable(typeof(List<ActionBatch>))]
[JsonSerializable(typeof(PatchOutcome))]
[JsonSerializable(typeof(List<PatchOutcome>))]
[JsonSerializable(typeof(PatchDiff))]
[JsonSerializable(typeof(DeviceScanReport))]
[JsonSerializable(typeof(ScannedDevice))]
[JsonSerializable(typeof(ScanFinding))]
[JsonSourceGenerationOptions(
    PropertyNameCaseInsensitive = true,
    WriteIndented = true,
    Converters = new[]
    {
        typeof(JsonStringEnumConverter<PatchActionType>),
        typeof(JsonStringEnumConverter<PatchSeverity>),
        typeof(JsonStringEnumConverter<PatchCategory>),
        typeof(JsonStringEnumConverter<RegistryValueType>),
        typeof(JsonStringEnumConverter<LicenseType>),
        typeof(JsonStringEnumConverter<LicenseStatus>),
        typeof(JsonStringEnumConverter<BatchActionType>),
    })]
public partial class LordabexJsonContext : JsonSerializerContext;
