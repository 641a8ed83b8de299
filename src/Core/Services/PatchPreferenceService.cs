using System;
using System.Security.Principal;
using Microsoft.Win32;
using Lordabex.Core.Models;

namespace Lordabex.Core.Services;

/// <summary>
/// Stores per-patch on/off choices as DWORD 1 or 0. The primary store is per user under HKLM, keyed
/// by SID, with HKCU kept as a fallback.
/// </summary>
public sealed class PatchPreferenceService : IPatchPreferenceService
{
    public bool IsEnabled(string patchId, PatchSeverity severity)
    {
        // Check HKLM for the per-user preference first
        try
        {
            // The HKLM value wins only when it is a DWORD. A value of any other kind, or no value,
            // falls through to HKCU.
            var hklmSubKey = HklmUserSubKey();
            using var hklmKey = Registry.LocalMachine.OpenSubKey(hklmSubKey);
            if (hklmKey != null)
            {
                var hklmVal = hklmKey.GetValue(patchId);
                if (hklmVal is int hklmIntVal)
                {
                    // Any value other than 1 means disabled.
                    return hklmIntVal == 1;
                }
            }
        }
        catch
        {
            // If HKLM check fails, fall through to HKCU (backward compat)
        }

        // Fall back to HKCU for backward compatibility with pre-hardening installs
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(
                @"SOFTWARE\Selsavia\Lordabex\PatchPreferences");

            if (key == null)
            {
                return DefaultForSeverity(severity);
            }

            var val = key.GetValue(patchId);
            if (val == null)
            {
                return DefaultForSeverity(severity);
            }

            // A non-DWORD value makes this cast throw, and the catch below returns the severity
            // default.
            return (int)val == 1;
        }
        catch
        {
            return DefaultForSeverity(severity);
        }
    }

    /// <summary>
    /// Returns true only when the HKLM write succeeds; the outcome of the HKCU write is ignored.
    /// </summary>
    public bool SetEnabled(string patchId, bool enabled)
    {
        // Write to HKCU first (backward compat for pre-hardening installs)
        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(
                @"SOFTWARE\Selsavia\Lordabex\PatchPreferences");
            key.SetValue(patchId, enabled ? 1 : 0, RegistryValueKind.DWord);
        }
        catch
        {
            // HKCU write is best-effort; HKLM is the primary store
        }

        // Then write to HKLM for per-user preference
        try
        {
            var hklmSubKey = HklmUserSubKey();
            using var key = Registry.LocalMachine.CreateSubKey(hklmSubKey);
            if (key == null)
            {
                return false;
            }

            key.SetValue(patchId, enabled ? 1 : 0, RegistryValueKind.DWord);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Migrates pre-hardening HKCU preferences to per-user HKLM.
    /// Reads HKCU\SOFTWARE\Selsavia\Lordabex\PatchPreferences and mirrors each entry to
    /// HKLM\SOFTWARE\Selsavia\Lordabex\Users\{SID}\PatchPreferences. Runs once and
    /// marks completion via HKCU\SOFTWARE\Selsavia\Lordabex\MigratedToHklm=1.
    /// </summary>
    public void MigrateToHklm()
    {
        // Check if already migrated
        try
        {
            using var markerKey = Registry.CurrentUser.OpenSubKey(
                @"SOFTWARE\Selsavia\Lordabex");
            // The marker lives in HKCU, so migration runs once per user.
            if (markerKey?.GetValue("MigratedToHklm") is int val && val == 1)
            {
                return; // Already migrated
            }
        }
        catch
        {
            // If HKCU read fails, skip migration
            return;
        }

        // Migrate all HKCU preferences to HKLM
        try
        {
            using var hkcuKey = Registry.CurrentUser.OpenSubKey(
                @"SOFTWARE\Selsavia\Lordabex\PatchPreferences");
            if (hkcuKey != null)
            {
                var hklmSubKey = HklmUserSubKey();
                using var targetHklm = Registry.LocalMachine.CreateSubKey(hklmSubKey);
                if (targetHklm != null)
                {
                    // Every value is written as a DWORD. A value that is not an int throws and
                    // stops the remaining copies.
                    foreach (var valueName in hkcuKey.GetValueNames())
                    {
                        var value = hkcuKey.GetValue(valueName);
                        if (value != null)
                        {
                            targetHklm.SetValue(valueName, value, RegistryValueKind.DWord);
                        }
                    }
                }
            }
        }
        catch
        {
            // Migration best-effort; if it fails, fresh HKLM writes will still work
        }

        // Mark migration as complete in HKCU
        try
        {
            // The marker is set even when copying failed or there was nothing to copy, so
            // migration is not retried.
            using var markerKey = Registry.CurrentUser.CreateSubKey(
                @"SOFTWARE\Selsavia\Lordabex");
            markerKey?.SetValue("MigratedToHklm", 1, RegistryValueKind.DWord);
        }
        catch
        {
            // Marker is also best-effort
        }
    }

    private static string HklmUserSubKey()
    {
        // The SID keeps each user's choices separate inside the machine-wide hive.
        var sid = WindowsIdentity.GetCurrent().User?.Value
            ?? throw new InvalidOperationException("Unable to determine current user SID.");
        return $@"SOFTWARE\Selsavia\Lordabex\Users\{sid}\PatchPreferences";
    }

    /// <summary>
    /// With no stored choice, only Recommended patches are on.
    /// </summary>
    private static bool DefaultForSeverity(PatchSeverity severity) => severity switch
    {
        PatchSeverity.Recommended => true,
        PatchSeverity.Optional => false,
        PatchSeverity.Advanced => false,
        _ => false
    };
}
