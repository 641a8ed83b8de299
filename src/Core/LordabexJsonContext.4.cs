using System.Collections.Generic;
using System.Text.Json.Serialization;
using Lordabex.Core.Models;
using Lordabex.Core.Services;

namespace Lordabex.Core;

// Source-generated metadata exists only for the types listed below, and a List of a type needs its
// own entry, so serializing an unlisted type through this context fails at runtime. The listed
// enums are read and written by member name, not by number, so renaming a member breaks JSON
// already stored or exchanged; an enum left out of this list is written as a number. Reading
// ignores property-name casing.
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
        typeof(JsonStringEnumConverter<BatchActionType>)
    }
)]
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
public partial class LordabexJsonContext : JsonSerializerContext { }
