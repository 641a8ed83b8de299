/*
 * Reads and sets per-patch enabled flags. IsEnabled also takes the patch severity, and SetEnabled
 * returns a bool outcome.
 */
using Lordabex.Core.Models;

namespace Lordabex.Core.Services
{
    public interface IPatchPreferenceService
    {
        bool IsEnabled(string patchId, PatchSeverity severity);
        bool SetEnabled(string patchId, bool enabled);
        void MigrateToHklm();
    }
}
