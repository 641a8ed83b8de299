namespace Lordabex.Core
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Text.Encodings.Web;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;

    /// <summary>
    /// Source-generated JSON context.
    /// </summary>
    public partial class LordabexJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        private static JsonPropertyInfo[] CounterPatchEnvelopePropInit(JsonSerializerOptions options)
        {
            return 
            [
                JsonMetadataServices.CreatePropertyInfo<string>(options, new() { IsProperty = true, IsPublic = true, IsVirtual = false, DeclaringType = typeof(global::Lordabex.Core.Models.CounterPatchEnvelope), Converter = null, Getter = static obj => ((global::Lordabex.Core.Models.CounterPatchEnvelope)obj).Alg, Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."), IgnoreCondition = default, HasJsonInclude = false, IsExtensionData = false, NumberHandling = default, PropertyName = "Alg", JsonPropertyName = "alg", AttributeProviderFactory = static () => typeof(global::Lordabex.Core.Models.CounterPatchEnvelope).GetProperty("Alg", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null) }),
                JsonMetadataServices.CreatePropertyInfo<string>(options, new() { IsProperty = true, IsPublic = true, IsVirtual = false, DeclaringType = typeof(global::Lordabex.Core.Models.CounterPatchEnvelope), Converter = null, Getter = static obj => ((global::Lordabex.Core.Models.CounterPatchEnvelope)obj).KeyId, Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."), IgnoreCondition = default, HasJsonInclude = false, IsExtensionData = false, NumberHandling = default, PropertyName = "KeyId", JsonPropertyName = "key_id", AttributeProviderFactory = static () => typeof(global::Lordabex.Core.Models.CounterPatchEnvelope).GetProperty("KeyId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null) }),
                JsonMetadataServices.CreatePropertyInfo<string>(options, new() { IsProperty = true, IsPublic = true, IsVirtual = false, DeclaringType = typeof(global::Lordabex.Core.Models.CounterPatchEnvelope), Converter = null, Getter = static obj => ((global::Lordabex.Core.Models.CounterPatchEnvelope)obj).PayloadB64, Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."), IgnoreCondition = default, HasJsonInclude = false, IsExtensionData = false, NumberHandling = default, PropertyName = "PayloadB64", JsonPropertyName = "payload_b64", AttributeProviderFactory = static () => typeof(global::Lordabex.Core.Models.CounterPatchEnvelope).GetProperty("PayloadB64", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null) }),
                JsonMetadataServices.CreatePropertyInfo<string>(options, new() { IsProperty = true, IsPublic = true, IsVirtual = false, DeclaringType = typeof(global::Lordabex.Core.Models.CounterPatchEnvelope), Converter = null, Getter = static obj => ((global::Lordabex.Core.Models.CounterPatchEnvelope)obj).Sig, Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."), IgnoreCondition = default, HasJsonInclude = false, IsExtensionData = false, NumberHandling = default, PropertyName = "Sig", JsonPropertyName = "sig", AttributeProviderFactory = static () => typeof(global::Lordabex.Core.Models.CounterPatchEnvelope).GetProperty("Sig", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null) }),
            ];
        }


        private void CounterPatchEnvelopeSerializeHandler(Utf8JsonWriter writer, global::Lordabex.Core.Models.CounterPatchEnvelope value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_alg, value.Alg);
            writer.WriteString(PropName_key_id, value.KeyId);
            writer.WriteString(PropName_payload_b64, value.PayloadB64);
            writer.WriteString(PropName_sig, value.Sig);
            writer.WriteEndObject();
        }


        private static JsonParameterInfoValues[] CounterPatchEnvelopeCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Alg",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "KeyId",
                ParameterType = typeof(string),
                Position = 1,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "PayloadB64",
                ParameterType = typeof(string),
                Position = 2,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Sig",
                ParameterType = typeof(string),
                Position = 3,
                IsNullable = true,
                IsMemberInitializer = true,
            },
        };

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
#pragma warning disable CS0618 // Type or member is obsolete
        public JsonTypeInfo<global::Lordabex.Core.Models.DeviceScanReport> DeviceScanReport
        { 
            get => _DeviceScanReport ?? (_DeviceScanReport = (JsonTypeInfo<global::Lordabex.Core.Models.DeviceScanReport>)Options.GetTypeInfo(typeof(global::Lordabex.Core.Models.DeviceScanReport))!); 
        }
#pragma warning restore CS0618 // Type or member is obsolete
        private JsonTypeInfo<global::Lordabex.Core.Models.DeviceScanReport> Create_DeviceScanReport(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Lordabex.Core.Models.DeviceScanReport>(options, out JsonTypeInfo<global::Lordabex.Core.Models.DeviceScanReport> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::Lordabex.Core.Models.DeviceScanReport> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Lordabex.Core.Models.DeviceScanReport { Version = (int)args[0], ScannedAt = (string)args[1], ScanType = (string)args[2], DurationMs = (long)args[3], LaunchSource = (string)args[4], ConnectedDevices = (global::System.Collections.Generic.List<global::Lordabex.Core.Models.ScannedDevice>)args[5], Findings = (global::System.Collections.Generic.List<global::Lordabex.Core.Models.ScanFinding>)args[6], Limitations = (global::System.Collections.Generic.List<string>)args[7], Errors = (global::System.Collections.Generic.List<string>)args[8] },
                    PropertyMetadataInitializer = _ => DeviceScanReportPropInit(options),
                    ConstructorParameterMetadataInitializer = DeviceScanReportCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Lordabex.Core.Models.DeviceScanReport).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = DeviceScanReportSerializeHandler,
                };
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Lordabex.Core.Models.DeviceScanReport>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
