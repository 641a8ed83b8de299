#pragma warning disable CS9113, CS9264
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Lordabex.Core.Models;
using Lordabex.Core.Services;

namespace Lordabex.Core;

// Only the types listed here get generated metadata, so any new model that is saved or exchanged
// must be added, or this context cannot handle it. The listed enums are written as their member
// names, so renaming a member changes the JSON and stops older files and responses from reading
// back. An enum that is not listed is written as a number. Property names match case-insensitively
// when read.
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
