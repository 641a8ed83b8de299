using System.Text.Json.Serialization;

namespace Lordabex.Core.Models
{
    /// <summary>
    /// Local output of the one-time device scan. Written to %ProgramData% by the
    /// performer instance and read by the user-context patcher.
    /// <para/>
    /// Findings carry an optional <see cref="ScanFinding.RemediationId"/> that
    /// resolves to a patch id.
    /// </summary>
    public sealed class DeviceScanReport
    {
        /// <summary>
        /// These property names are camelCase, unlike the snake_case catalog models. The writing
        /// and reading instances must agree on them, so renaming one breaks reading reports already
        /// on disk.
        /// </summary>
        [JsonPropertyName("version")]
        public int Version { get; init; }

        /// <summary>ISO-8601 local timestamp.</summary>
        [JsonPropertyName("scannedAt")]
        public string ScannedAt { get; init; }

        /// <summary>"startup" | "resume" | "manual" | "unknown".</summary>
        [JsonPropertyName("scanType")]
        public string ScanType { get; init; }

        /// <summary>
        /// Milliseconds, held as a long.
        /// </summary>
        [JsonPropertyName("durationMs")]
        public long DurationMs { get; init; }

        [JsonPropertyName("launchSource")]
        public string LaunchSource { get; init; }

        /// <summary>
        /// An array absent from the JSON leaves this list empty. An explicit null in the JSON still
        /// sets it to null.
        /// </summary>
        [JsonPropertyName("connectedDevices")]
        public List<ScannedDevice> ConnectedDevices { get; init; } = new();

        /// <summary>
        /// RemediationId on each finding is matched against PatchDefinition.Id.
        /// </summary>
        [JsonPropertyName("findings")]
        public List<ScanFinding> Findings { get; init; } = new();

        /// <summary>
        /// Inventory areas the scan could not reliably enumerate. Surface in the UI
        /// so we never imply coverage we don't have.
        /// </summary>
        [JsonPropertyName("limitations")]
        public List<string> Limitations { get; init; } = new();

        /// <summary>Non-fatal errors during the scan (each is a one-line message).</summary>
        [JsonPropertyName("errors")]
        public List<string> Errors { get; init; } = new();
    }

    /// <summary>
    /// A single observed device or controller. Vendor + product name are
    /// preferred information; raw IDs sit in <see cref="Evidence"/> as
    /// supporting context.
    /// </summary>
    public sealed class ScannedDevice
    {
        /// <summary>Stable identifier within the run: the device's PnP instance id in lower case.</summary>
        [JsonPropertyName("id")]
        public string Id { get; init; } = string.Empty;

        /// <summary>"display", "usb", or a future kind.</summary>
        [JsonPropertyName("kind")]
        public string Kind { get; init; } = string.Empty;

        /// <summary>
        /// Null when the scan could not determine the manufacturer.
        /// </summary>
        [JsonPropertyName("manufacturer")]
        public string? Manufacturer { get; init; }

        /// <summary>Product model when known; may be null on generic hardware.</summary>
        [JsonPropertyName("model")]
        public string? Model { get; init; }

        /// <summary>Friendly Windows-assigned name, e.g. "Enumerated NVIDIA GPIO Controller".</summary>
        [JsonPropertyName("friendlyName")]
        public string? FriendlyName { get; init; }

        /// <summary>
        /// Free-form key/value pairs with the raw signals used to identify this device.
        /// Common keys: "pnpId", "status", "service".
        /// </summary>
        [JsonPropertyName("evidence")]
        public Dictionary<string, string> Evidence { get; init; } = new();

        /// <summary>True for devices currently visible to the OS; false for phantom nodes of devices connected previously.</summary>
        [JsonPropertyName("present")]
        public bool? Present { get; init; }
    }

    /// <summary>
    /// A user-facing conclusion the scan believes is actionable.
    /// </summary>
    public sealed class ScanFinding
    {
        /// <summary>
        /// Stable id for the finding, e.g. "missing_driver." followed by the device id.
        /// </summary>
        [JsonPropertyName("id")]
        public string Id { get; init; } = string.Empty;

        /// <summary>
        /// Short user-facing heading; Description carries the detail.
        /// </summary>
        [JsonPropertyName("title")]
        public string Title { get; init; } = string.Empty;

        /// <summary>"info", "warning", or "critical".</summary>
        [JsonPropertyName("severity")]
        public string Severity { get; init; } = "info";

        /// <summary>"ok", "missing", "orphaned", "mismatch", or "needs_review".</summary>
        [JsonPropertyName("status")]
        public string Status { get; init; } = "ok";

        /// <summary>Plain-English explanation of what was observed.</summary>
        [JsonPropertyName("description")]
        public string Description { get; init; } = string.Empty;

        /// <summary>True if a remediation path exists today.</summary>
        [JsonPropertyName("remediable")]
        public bool Remediable { get; init; }

        /// <summary>
        /// Id of the <see cref="Models.PatchDefinition"/> that addresses this finding,
        /// or null when <see cref="Remediable"/> is false or no specific patch exists yet.
        /// </summary>
        [JsonPropertyName("remediationId")]
        public string? RemediationId { get; init; }
    }
}
