namespace Lordabex.Core.Models
{
    /// <summary>
    /// Immutable record of a single Fix All or Revert All action taken by the user.
    /// ActivityLogService keeps these in the activity log on disk.
    /// </summary>
    public sealed class ActionBatch
    {
        /// <summary>Unique identifier for this batch.</summary>
        public Guid BatchId { get; init; } = Guid.NewGuid();

        /// <summary>When the batch was executed (local time).</summary>
        public DateTime Timestamp { get; init; } = DateTime.Now;

        /// <summary>Whether this was a fix or a revert.</summary>
        public BatchActionType ActionType { get; init; }

        /// <summary>Per-patch outcomes for every patch in the batch.</summary>
        public List<PatchOutcome> Outcomes { get; init; } = new();

        /// <summary>
        /// Computed overall result based on individual outcomes.
        /// Success = all patches succeeded. PartialSuccess = some failed. Failure = all failed.
        /// </summary>
        public BatchResult Result
        {
            get
            {
                // All() is true on an empty list, so a batch with no outcomes reports Success. The
                // All check must stay ahead of the Any check, or an all-succeeded batch would read
                // as PartialSuccess.
                if (Outcomes.All(o => o.Succeeded)) return BatchResult.Success;
                if (Outcomes.Any(o => o.Succeeded)) return BatchResult.PartialSuccess;
                return BatchResult.Failure;
            }
        }

        /// <summary>
        /// Human-readable one-line summary of what changed.
        /// E.g. "14 patches applied", "11 reverted, 3 failed", "1 patch restored automatically".
        /// </summary>
        public string ChangeSummary
        {
            get
            {
                // Every outcome lands in exactly one of these counts, so succeeded + failed ==
                // Outcomes.Count.
                int succeeded = Outcomes.Count(o => o.Succeeded);
                int failed    = Outcomes.Count(o => !o.Succeeded);

                // Within each action type, the guarded arms must precede the unguarded one,
                // because the first matching arm wins. A single-outcome Revert or AutoReapply
                // shows the patch name even when that patch failed.
                return ActionType switch
                {
                    BatchActionType.Fix when failed == 0 =>
                        $"{succeeded} {Plural(succeeded, "patch")} applied",
                    BatchActionType.Fix =>
                        $"{succeeded} applied, {failed} failed",
                    BatchActionType.Revert when Outcomes.Count == 1 =>
                        $"\"{Outcomes[0].PatchName}\" reverted",
                    BatchActionType.Revert when failed == 0 =>
                        $"{succeeded} {Plural(succeeded, "patch")} reverted",
                    BatchActionType.Revert =>
                        $"{succeeded} reverted, {failed} failed",
                    BatchActionType.AutoReapply when Outcomes.Count == 1 =>
                        $"\"{Outcomes[0].PatchName}\" restored automatically",
                    BatchActionType.AutoReapply when failed == 0 =>
                        $"{succeeded} {Plural(succeeded, "patch")} restored automatically",
                    BatchActionType.AutoReapply =>
                        $"{succeeded} restored automatically, {failed} failed",
                    _ => ""
                };
            }
        }

        /// <summary>
        /// Verification line for the change log. Always present so the user knows
        /// the app confirmed the end state rather than assuming success.
        /// </summary>
        public string VerificationLine => Result switch
        {
            BatchResult.Success        => "All changes verified ✓",
            BatchResult.PartialSuccess => FailureLine(),
            BatchResult.Failure        => FailureLine(),
            _ => ""
        };

        /// <summary>Whether a revert option should be shown to the user.</summary>
        public bool CanRevert => ActionType == BatchActionType.Fix &&
                                 Outcomes.Any(o => o.Succeeded);

        /// <summary>
        /// Only reached for PartialSuccess or Failure, so at least one failed outcome exists. With
        /// one failure the line reads like "Failed: X — unknown error"; with 3 it reads "3 patches
        /// failed".
        /// </summary>
        private string FailureLine()
        {
            var failed = Outcomes.Where(o => !o.Succeeded).ToList();
            if (failed.Count == 1)
                return $"Failed: {failed[0].PatchName} — {failed[0].Error ?? "unknown error"}";
            return $"{failed.Count} patches failed";
        }

        /// <summary>
        /// Zero takes the plural form: 0 → "patches", 1 → "patch", 2 → "patches".
        /// </summary>
        private static string Plural(int n, string word) => n == 1 ? word : word + (word.EndsWith("ch") ? "es" : "s");
    }

    /// <summary>The type of action this batch represents.</summary>
    public enum BatchActionType { Fix, Revert, AutoReapply }

    /// <summary>Overall result of a batch operation.</summary>
    public enum BatchResult { Success, PartialSuccess, Failure }
}
