/*
 * Holds a license's keys, status and timestamps, and works out expiry, trial and revalidation
 * checks from them against the current UTC clock each time a property is read.
 */
namespace Lordabex.Core.Models
{
    public enum LicenseType { Monthly, Annual, Trial, Complimentary, Beta, Press, Reviewer, Free, Perpetual }
    public enum LicenseStatus { Pending, Active, Held, Expired, Revoked }

    public sealed class LicenseInfo
    {
        public string LicenseKey { get; init; } = string.Empty;
        public string SeatKey { get; init; } = string.Empty;
        public string FingerprintHash { get; init; } = string.Empty;
        public LicenseType Type { get; init; }
        public LicenseStatus Status { get; init; }
        public DateTimeOffset? ExpiresAt { get; init; }
        public DateTimeOffset ActivatedAt { get; init; }
        public DateTimeOffset LastValidatedAt { get; init; }
        public DateTimeOffset RevalidateAfter { get; init; }

        /// <summary>
        /// A null ExpiresAt means the license never expires, so IsExpired stays false.
        /// IsTrialExpired needs both the Trial type and a past expiry.
        /// </summary>
        public bool IsExpired => ExpiresAt.HasValue && ExpiresAt.Value < DateTimeOffset.UtcNow;
        public bool IsTrialExpired => Type == LicenseType.Trial && IsExpired;
        public bool IsRevalidationDue => DateTimeOffset.UtcNow >= RevalidateAfter;
        /// <summary>
        /// Turns true 24 hours before RevalidateAfter and stays true after IsRevalidationDue also
        /// becomes true.
        /// </summary>
        public bool IsRevalidationDueSoon => DateTimeOffset.UtcNow >= RevalidateAfter - TimeSpan.FromHours(24);

        /// <summary>
        /// Whole days are truncated and floored at zero: 2.9 days left gives 2, and a past expiry
        /// gives 0. No expiry gives int.MaxValue.
        /// </summary>
        public int DaysRemaining => ExpiresAt.HasValue
            ? Math.Max(0, (int)(ExpiresAt.Value - DateTimeOffset.UtcNow).TotalDays)
            : int.MaxValue;
    }
}
