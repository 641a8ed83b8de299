using System;

namespace Lordabex.Core.Models
{
    public enum PatchActionType
    {
        // Registry
        Registry,

        // Services
        Service,

        // Scheduled Tasks
        ScheduledTask
    }

    /// <summary>
    /// Selects the registry kind written on apply and how values are compared on scan. DWord values
    /// compare as integers, the others as strings.
    /// </summary>
    public enum RegistryValueType
    {
        DWord,
        String,
        ExpandString
    }

    public sealed class PatchAction
    {
        public PatchActionType Type { get; set; }
        public PatchSeverity Severity { get; set; }

        // Common metadata
        public string Description { get; set; }

        // registry fields
        public string? KeyPath { get; set; }
        public string? ValueName { get; set; }
        public RegistryValueType ValueType { get; set; }
        /// <summary>
        /// Typed as object so a value can be either a JsonElement from deserialization or a plain
        /// convertible value; the engine accepts both.
        /// </summary>
        public object PrivateValue { get; set; } = new();
        public object DefaultValue { get; set; } = new();

        // service fields
        public string? ServiceName { get; set; }
        /// <summary>
        /// Matched case-insensitively against "Automatic", "Manual" or "Disabled".
        /// </summary>
        public string PrivateStartup { get; set; }
        public string DefaultStartup { get; set; }

        public PatchAction(string description, PatchActionType type, PatchSeverity severity = PatchSeverity.Recommended)
        {
            Description = description;
            Type = type;
            Severity = severity;
        }
    }
}
