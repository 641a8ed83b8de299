/*
 * Models the patch catalog read from JSON: a PatchCatalog carries version strings and a list of
 * PatchDefinition, and each definition holds descriptive metadata and its ordered PatchAction
 * steps.
 */
using System.Text.Json.Serialization;

namespace Lordabex.Core.Models
{
    public enum PatchCategory
    {
        Telemetry, Advertising, Location, Camera, Microphone,
        Notifications, Sync, Search, Updates, Cortana,
    }

    public enum PatchSeverity { Recommended, Optional, Advanced }

    public sealed class PatchDefinition
    {
        /// <summary>
        /// Empty when the JSON omits it. ScanFinding.RemediationId refers to patches by this id.
        /// </summary>
        [JsonPropertyName("id")]
        public string Id { get; init; } = string.Empty;

        [JsonPropertyName("name")]
        public string Name { get; init; } = string.Empty;

        [JsonPropertyName("description")]
        public string Description { get; init; } = string.Empty;

        /// <summary>
        /// Category and Severity fall back to their first members, Telemetry and Recommended, when
        /// the JSON omits them.
        /// </summary>
        [JsonPropertyName("category")]
        public PatchCategory Category { get; init; }

        [JsonPropertyName("severity")]
        public PatchSeverity Severity { get; init; }

        [JsonPropertyName("requires_admin")]
        public bool RequiresAdmin { get; init; }

        [JsonPropertyName("windows_resets_on_update")]
        public bool WindowsResetsOnUpdate { get; init; }

        /// <summary>
        /// Actions and Tags start as empty lists, so an absent key still leaves something to
        /// iterate. An explicit JSON null would replace that list.
        /// </summary>
        [JsonPropertyName("actions")]
        public List<PatchAction> Actions { get; init; } = new();

        [JsonPropertyName("notes")]
        public string? Notes { get; init; }

        [JsonPropertyName("tags")]
        public List<string> Tags { get; init; } = new();
    }

    public sealed class PatchCatalog
    {
        /// <summary>
        /// Both versions stay plain strings and default to 1.0.0 when absent. Nothing here parses
        /// or compares them.
        /// </summary>
        [JsonPropertyName("version")]
        public string Version { get; init; } = "1.0.0";

        [JsonPropertyName("min_app_version")]
        public string MinAppVersion { get; init; } = "1.0.0";

        [JsonPropertyName("patches")]
        public List<PatchDefinition> Patches { get; init; } = new();
    }
}
