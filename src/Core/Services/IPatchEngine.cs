/*
 * Scans, applies and reverts batches of patch definitions asynchronously. Each scan result carries
 * a status and optional detail, and each apply or revert result carries a success flag and
 * optional error, alongside its PatchDefinition.
 */
using Lordabex.Core.Models;

namespace Lordabex.Core.Services
{
    public interface IPatchEngine
    {
        Task<IReadOnlyList<PatchScanResult>> ScanAsync(IEnumerable<PatchDefinition> patches, CancellationToken ct = default);
        Task<IReadOnlyList<PatchApplyResult>> ApplyAsync(IEnumerable<PatchDefinition> patches, CancellationToken ct = default);
        Task<IReadOnlyList<PatchApplyResult>> RevertAsync(IEnumerable<PatchDefinition> patches, CancellationToken ct = default);
    }

    /// <summary>
    /// Unknown is distinct from NotApplied, so a scan can report a state it could not determine
    /// without claiming the patch is off.
    /// </summary>
    public enum PatchStatus { Applied, NotApplied, Unknown }

    public sealed class PatchScanResult
    {
        /// <summary>
        /// The required keyword forces every result to name its patch when it is constructed.
        /// </summary>
        public required PatchDefinition Patch { get; init; }
        public PatchStatus Status { get; init; }
        public string? Detail { get; init; }
    }

    public sealed class PatchApplyResult
    {
        public required PatchDefinition Patch { get; init; }
        public bool Success { get; init; }
        public string? Error { get; init; }
    }
}
