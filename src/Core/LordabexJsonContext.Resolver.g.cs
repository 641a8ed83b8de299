using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Converters;
using System.Text.Json.Serialization.Metadata;
using Lordabex.Core.Models;
using Lordabex.Core.Services;

namespace Lordabex.Core
{
    [JsonSerializable(typeof(global::Lordabex.Core.Models.LicenseInfo))]
    [JsonSerializable(typeof(global::Lordabex.Core.Models.PatchCatalog))]
    [JsonSerializable(typeof(global::Lordabex.Core.Models.CounterPatchEnvelope))]
    [JsonSerializable(typeof(global::Lordabex.Core.Models.PatchDefinition))]
    [JsonSerializable(typeof(global::Lordabex.Core.Models.PatchAction))]
    [JsonSerializable(typeof(global::System.Collections.Generic.List<global::Lordabex.Core.Models.PatchDefinition>))]
    [JsonSerializable(typeof(global::Lordabex.Core.Services.TelemetryFailureEntry))]
    [JsonSerializable(typeof(global::Lordabex.Core.Services.TelemetrySentRecord))]
    [JsonSerializable(typeof(global::Lordabex.Core.Services.TelemetryPayload))]
    [JsonSerializable(typeof(global::System.Collections.Generic.List<global::Lordabex.Core.Services.TelemetryFailureEntry>))]
    [JsonSerializable(typeof(global::System.Collections.Generic.List<global::Lordabex.Core.Services.TelemetrySentRecord>))]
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
    [JsonSerializable(typeof(global::System.Collections.Generic.List<global::Lordabex.Core.Models.ActionBatch>))]
    [JsonSerializable(typeof(PatchOutcome))]
    [JsonSerializable(typeof(global::System.Collections.Generic.List<global::Lordabex.Core.Models.PatchOutcome>))]
    [JsonSerializable(typeof(PatchDiff))]
    [JsonSerializable(typeof(DeviceScanReport))]
    [JsonSerializable(typeof(ScannedDevice))]
    [JsonSerializable(typeof(ScanFinding))]
    [JsonSourceGenerationOptions(PropertyNameCaseInsensitive = true, WriteIndented = true,
        Converters = new System.Type[] {typeof(global::System.Text.Json.Serialization.JsonStringEnumConverter<global::Lordabex.Core.Models.PatchActionType>), typeof(global::System.Text.Json.Serialization.JsonStringEnumConverter<global::Lordabex.Core.Models.PatchSeverity>), typeof(global::System.Text.Json.Serialization.JsonStringEnumConverter<global::Lordabex.Core.Models.PatchCategory>), typeof(global::System.Text.Json.Serialization.JsonStringEnumConverter<global::Lordabex.Core.Models.RegistryValueType>), typeof(global::System.Text.Json.Serialization.JsonStringEnumConverter<global::Lordabex.Core.Models.LicenseType>), typeof(global::System.Text.Json.Serialization.JsonStringEnumConverter<global::Lordabex.Core.Models.LicenseStatus>), typeof(global::System.Text.Json.Serialization.JsonStringEnumConverter<global::Lordabex.Core.Models.BatchActionType>)})]
    [GeneratedCode("System.Text.Json.SourceGeneration", "9.0.14.26416")]
    public partial class LordabexJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// The default <see cref="JsonSerializerOptions"/> and their associated metadata.
        /// </summary>
        public static LordabexJsonContext Default { get; } = new LordabexJsonContext(new JsonSerializerOptions(s_defaultOptions));

        /// <summary>
        /// The source-generated options associated with this context.
        /// </summary>
        protected override JsonSerializerOptions? GeneratedSerializerOptions { get; } = s_defaultOptions;

        /// <summary>
        /// Initializes a new instance of <see cref="LordabexJsonContext"/> with the provided options.
        /// </summary>
        public LordabexJsonContext(JsonSerializerOptions options) : base(options)
        {
        }

        /// <inheritdoc/>
        public override JsonTypeInfo? GetTypeInfo(Type type)
        {
            Options.TryGetTypeInfo(type, out JsonTypeInfo? typeInfo);
            return typeInfo;
        }

        private static bool TryGetTypeInfoForRuntimeCustomConverter<TJsonMetadataType>(JsonSerializerOptions options, out JsonTypeInfo<TJsonMetadataType>? jsonTypeInfo)
        {
            JsonConverter? runtimeConverter = GetRuntimeConverterForType(typeof(TJsonMetadataType), options);
            if (runtimeConverter != null)
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<TJsonMetadataType>(options, runtimeConverter);
                return true;
            }

            jsonTypeInfo = null;
            return false;
        }

        private static JsonConverter? GetRuntimeConverterForType(Type type, JsonSerializerOptions options)
        {
            for (int i = 0; i < options.Converters.Count; i++)
            {
                JsonConverter? converter = options.Converters[i];
                if (converter != null && converter.CanConvert(type))
                {
                    return ExpandConverter(type, converter, options, validateCanConvert: false);
                }
            }

            return null;
        }

        private static JsonConverter ExpandConverter(Type type, JsonConverter converter, JsonSerializerOptions options, bool validateCanConvert = true)
        {
            if (validateCanConvert && !converter.CanConvert(type))
            {
                throw new InvalidOperationException($"The converter '{converter.GetType()}' is not compatible with the type '{type}'.");
            }

            if (converter is JsonConverterFactory factory)
            {
                converter = factory.CreateConverter(type, options)!;
                if (converter is null or JsonConverterFactory)
                {
                    throw new InvalidOperationException($"The converter '{factory.GetType()}' cannot return null or a JsonConverterFactory instance.");
                }
            }

            return converter;
        }

        JsonTypeInfo? IJsonTypeInfoResolver.GetTypeInfo(Type type, JsonSerializerOptions options)
        {
            if (type == typeof(global::System.Boolean))
            {
                return Create_Boolean(options);
            }

            if (type == typeof(global::System.Boolean?))
            {
                return Create_NullableBoolean(options);
            }

            if (type == typeof(global::Lordabex.Core.Models.ActionBatch))
            {
                return Create_ActionBatch(options);
            }

            if (type == typeof(global::Lordabex.Core.Models.BatchActionType))
            {
                return Create_BatchActionType(options);
            }

            if (type == typeof(global::Lordabex.Core.Models.BatchResult))
            {
                return Create_BatchResult(options);
            }

            if (type == typeof(global::Lordabex.Core.Models.CounterPatchEnvelope))
            {
                return Create_CounterPatchEnvelope(options);
            }

            if (type == typeof(global::Lordabex.Core.Models.DeviceScanReport))
            {
                return Create_DeviceScanReport(options);
            }

            if (type == typeof(global::Lordabex.Core.Models.LicenseInfo))
            {
                return Create_LicenseInfo(options);
            }

            if (type == typeof(global::Lordabex.Core.Models.LicenseStatus))
            {
                return Create_LicenseStatus(options);
            }

            if (type == typeof(global::Lordabex.Core.Models.LicenseType))
            {
                return Create_LicenseType(options);
            }

            if (type == typeof(global::Lordabex.Core.Models.PatchAction))
            {
                return Create_PatchAction(options);
            }

            if (type == typeof(global::Lordabex.Core.Models.PatchActionType))
            {
                return Create_PatchActionType(options);
            }

            if (type == typeof(global::Lordabex.Core.Models.PatchCatalog))
            {
                return Create_PatchCatalog(options);
            }

            if (type == typeof(global::Lordabex.Core.Models.PatchCategory))
            {
                return Create_PatchCategory(options);
            }

            if (type == typeof(global::Lordabex.Core.Models.PatchDefinition))
            {
                return Create_PatchDefinition(options);
            }

            if (type == typeof(global::Lordabex.Core.Models.PatchDiff))
            {
                return Create_PatchDiff(options);
            }

            if (type == typeof(global::Lordabex.Core.Models.PatchOutcome))
            {
                return Create_PatchOutcome(options);
            }

            if (type == typeof(global::Lordabex.Core.Models.PatchSeverity))
            {
                return Create_PatchSeverity(options);
            }

            if (type == typeof(global::Lordabex.Core.Models.RegistryValueType))
            {
                return Create_RegistryValueType(options);
            }

            if (type == typeof(global::Lordabex.Core.Models.ScanFinding))
            {
                return Create_ScanFinding(options);
            }

            if (type == typeof(global::Lordabex.Core.Models.ScannedDevice))
            {
                return Create_ScannedDevice(options);
            }

            if (type == typeof(global::Lordabex.Core.Services.ActivateRequest))
            {
                return Create_ActivateRequest(options);
            }

            if (type == typeof(global::Lordabex.Core.Services.ActivateResponse))
            {
                return Create_ActivateResponse(options);
            }

            if (type == typeof(global::Lordabex.Core.Services.ApiErrorBody))
            {
                return Create_ApiErrorBody(options);
            }

            if (type == typeof(global::Lordabex.Core.Services.ApiErrorEnvelope))
            {
                return Create_ApiErrorEnvelope(options);
            }

            if (type == typeof(global::Lordabex.Core.Services.CounterPatchManifestResponse))
            {
                return Create_CounterPatchManifestResponse(options);
            }

            if (type == typeof(global::Lordabex.Core.Services.LicenseStatusResponse))
            {
                return Create_LicenseStatusResponse(options);
            }

            if (type == typeof(global::Lordabex.Core.Services.MasterKeyRequest))
            {
                return Create_MasterKeyRequest(options);
            }

            if (type == typeof(global::Lordabex.Core.Services.ProductVersionResponse))
            {
                return Create_ProductVersionResponse(options);
            }

            if (type == typeof(global::Lordabex.Core.Services.RecoverLicenseRequest))
            {
                return Create_RecoverLicenseRequest(options);
            }

            if (type == typeof(global::Lordabex.Core.Services.RecoverLicenseResponse))
            {
                return Create_RecoverLicenseResponse(options);
            }

            if (type == typeof(global::Lordabex.Core.Services.RevalidateRequest))
            {
                return Create_RevalidateRequest(options);
            }

            if (type == typeof(global::Lordabex.Core.Services.RevalidateResponse))
            {
                return Create_RevalidateResponse(options);
            }

            if (type == typeof(global::Lordabex.Core.Services.TelemetryFailureEntry))
            {
                return Create_TelemetryFailureEntry(options);
            }

            if (type == typeof(global::Lordabex.Core.Services.TelemetryPayload))
            {
                return Create_TelemetryPayload(options);
            }

            if (type == typeof(global::Lordabex.Core.Services.TelemetrySentRecord))
            {
                return Create_TelemetrySentRecord(options);
            }

            if (type == typeof(global::Lordabex.Core.Services.TrialRequest))
            {
                return Create_TrialRequest(options);
            }

            if (type == typeof(global::Lordabex.Core.Services.TrialResponse))
            {
                return Create_TrialResponse(options);
            }

            if (type == typeof(global::System.Collections.Generic.Dictionary<global::System.String, global::System.String>))
            {
                return Create_DictionaryStringString(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Lordabex.Core.Models.ActionBatch>))
            {
                return Create_ListActionBatch(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Lordabex.Core.Models.PatchAction>))
            {
                return Create_ListPatchAction(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Lordabex.Core.Models.PatchDefinition>))
            {
                return Create_ListPatchDefinition(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Lordabex.Core.Models.PatchDiff>))
            {
                return Create_ListPatchDiff(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Lordabex.Core.Models.PatchOutcome>))
            {
                return Create_ListPatchOutcome(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Lordabex.Core.Models.ScanFinding>))
            {
                return Create_ListScanFinding(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Lordabex.Core.Models.ScannedDevice>))
            {
                return Create_ListScannedDevice(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Lordabex.Core.Services.TelemetryFailureEntry>))
            {
                return Create_ListTelemetryFailureEntry(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Lordabex.Core.Services.TelemetrySentRecord>))
            {
                return Create_ListTelemetrySentRecord(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::System.String>))
            {
                return Create_ListString(options);
            }

            if (type == typeof(global::System.DateTime))
            {
                return Create_DateTime(options);
            }

            if (type == typeof(global::System.DateTimeOffset))
            {
                return Create_DateTimeOffset(options);
            }

            if (type == typeof(global::System.DateTimeOffset?))
            {
                return Create_NullableDateTimeOffset(options);
            }

            if (type == typeof(global::System.Guid))
            {
                return Create_Guid(options);
            }

            if (type == typeof(global::System.Int32))
            {
                return Create_Int32(options);
            }

            if (type == typeof(global::System.Int64))
            {
                return Create_Int64(options);
            }

            if (type == typeof(global::System.Object))
            {
                return Create_Object(options);
            }

            if (type == typeof(global::System.String))
            {
                return Create_String(options);
            }

            return null;
        }

        private JsonTypeInfo<global::System.Collections.Generic.List<global::Lordabex.Core.Services.TelemetrySentRecord>> Create_ListTelemetrySentRecord(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::Lordabex.Core.Services.TelemetrySentRecord>>(options, out JsonTypeInfo<global::System.Collections.Generic.List<global::Lordabex.Core.Services.TelemetrySentRecord>>? jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Lordabex.Core.Services.TelemetrySentRecord>> objectInfo = new JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Lordabex.Core.Services.TelemetrySentRecord>>()
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::Lordabex.Core.Services.TelemetrySentRecord>(),
                    SerializeHandler = ListTelemetrySentRecordSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Lordabex.Core.Services.TelemetrySentRecord>, global::Lordabex.Core.Services.TelemetrySentRecord>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void ListTelemetrySentRecordSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Lordabex.Core.Services.TelemetrySentRecord>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                TelemetrySentRecordSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        private JsonTypeInfo<global::System.Collections.Generic.List<string>> Create_ListString(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<string>>(options, out JsonTypeInfo<global::System.Collections.Generic.List<string>>? jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.List<string>> objectInfo = new JsonCollectionInfoValues<global::System.Collections.Generic.List<string>>()
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<string>(),
                    SerializeHandler = ListStringSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<string>, string>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void ListStringSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.List<string>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                writer.WriteStringValue(value[i]);
            }

            writer.WriteEndArray();
        }

        private JsonTypeInfo<global::System.DateTime> Create_DateTime(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.DateTime>(options, out JsonTypeInfo<global::System.DateTime> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::System.DateTime>(options, JsonMetadataServices.DateTimeConverter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<global::System.DateTimeOffset> Create_DateTimeOffset(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.DateTimeOffset>(options, out JsonTypeInfo<global::System.DateTimeOffset> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::System.DateTimeOffset>(options, JsonMetadataServices.DateTimeOffsetConverter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public JsonTypeInfo<global::System.DateTimeOffset?> NullableDateTimeOffset => _NullableDateTimeOffset ??= (JsonTypeInfo<global::System.DateTimeOffset?>)Options.GetTypeInfo(typeof(global::System.DateTimeOffset?));

        private JsonTypeInfo<global::System.DateTimeOffset?> Create_NullableDateTimeOffset(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.DateTimeOffset?>(options, out JsonTypeInfo<global::System.DateTimeOffset?> jsonTypeInfo))
            {
                JsonConverter<global::System.DateTimeOffset?> converter = JsonMetadataServices.GetNullableConverter<global::System.DateTimeOffset>(options);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::System.DateTimeOffset?>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<global::System.Guid> Create_Guid(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Guid>(options, out JsonTypeInfo<global::System.Guid> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::System.Guid>(options, JsonMetadataServices.GuidConverter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<int> Create_Int32(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<int>(options, out JsonTypeInfo<int> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<int>(options, JsonMetadataServices.Int32Converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<long> Create_Int64(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<long>(options, out JsonTypeInfo<long> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<long>(options, JsonMetadataServices.Int64Converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<object> Create_Object(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<object>(options, out JsonTypeInfo<object> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<object>(options, JsonMetadataServices.ObjectConverter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<string> Create_String(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<string>(options, out JsonTypeInfo<string> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<string>(options, JsonMetadataServices.StringConverter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
