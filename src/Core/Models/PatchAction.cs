/*
 * Describes one step of a patch as read from JSON, with one nullable field set covering registry
 * values, service startup modes and scheduled task states, each held as a private and a default
 * setting.
 */
using System.Text.Json.Serialization;

namespace Lordabex.Core.Models
{
    public enum PatchActionType { Registry, Service, ScheduledTask }
    public enum RegistryValueType { DWord, String, ExpandString, Binary }

    /// <summary>
    /// A single shape serves every PatchActionType, so the fields irrelevant to a given Type are
    /// nullable.
    /// </summary>
    public sealed class PatchAction
    {
        [JsonPropertyName("type")]
        public PatchActionType Type { get; init; }

        [JsonPropertyName("key_path")]
        public string? KeyPath { get; init; }

        [JsonPropertyName("value_name")]
        public string? ValueName { get; init; }

        /// <summary>
        /// Non-nullable enum, so a missing value_type deserializes as DWord. In the same way, a
        /// missing type deserializes as Registry.
        /// </summary>
        [JsonPropertyName("value_type")]
        public RegistryValueType ValueType { get; init; }

        /// <summary>
        /// Declared as object, so System.Text.Json fills it with a JsonElement rather than a typed
        /// value, and the reader must convert it.
        /// </summary>
        [JsonPropertyName("private_value")]
        public object? PrivateValue { get; init; }

        [JsonPropertyName("default_value")]
        public object? DefaultValue { get; init; }

        [JsonPropertyName("service_name")]
        public string? ServiceName { get; init; }

        [JsonPropertyName("private_startup")]
        public string? PrivateStartup { get; init; }

        [JsonPropertyName("default_startup")]
        public string? DefaultStartup { get; init; }

        [JsonPropertyName("task_path")]
        public string? TaskPath { get; init; }

        [JsonPropertyName("private_enabled")]
        public bool? PrivateEnabled { get; init; }

        [JsonPropertyName("default_enabled")]
        public bool? DefaultEnabled { get; init; }
    }
}
