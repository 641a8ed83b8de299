/*
 * Checks, applies and reverts system configuration patches, each a list of registry-value,
 * service-start-type or scheduled-task actions. Scanning compares every action's current state
 * with its private target and reports Applied, NotApplied or Unknown. Applying writes the private
 * values and reverting writes the default values, both through ApplyPatch. SplitRegistryPath turns
 * a path into a hive root and subkey, and NormalizeValue turns JSON and registry values into
 * strings so they can be compared. Service start types are read and written as the Start DWORD
 * under the service's key in HKLM, and all work runs synchronously before a completed task is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Lordabex.Core.Models;

namespace Lordabex.Core.Services;

/// <summary>
/// Holds no fields; every helper is static and works directly on the registry.
/// </summary>
public sealed class PatchEngine : IPatchEngine
{
    // =========================================================================
    // Scan
    // =========================================================================

    public Task<IReadOnlyList<PatchScanResult>> ScanAsync(
        IEnumerable<PatchDefinition> patches,
        CancellationToken ct = default)
    {
        var results = new List<PatchScanResult>();

        foreach (var patch in patches)
        {
            // Cancellation is checked only before each patch, and the exception is thrown straight
            // from this method rather than through the returned task, so results gathered so far
            // are dropped.
            ct.ThrowIfCancellationRequested();
            results.Add(ScanPatch(patch));
        }

        return Task.FromResult<IReadOnlyList<PatchScanResult>>(results);
    }

    /// <summary>
    /// An empty action list makes All return true, so such a patch reports Applied; an action type
    /// outside the three known ones counts as not in place.
    /// </summary>
    private static PatchScanResult ScanPatch(PatchDefinition patch)
    {
        // Any exception, such as an unknown hive, denied access or an unconvertible value, yields
        // Unknown rather than NotApplied.
        try
        {
            // A patch is Applied only when every action is in its private state
            var allPrivate = patch.Actions.All(action =>
                action.Type switch
                {
                    PatchActionType.Registry => IsRegistryActionApplied(action),
                    PatchActionType.Service => IsServiceActionApplied(action),
                    PatchActionType.ScheduledTask => IsTaskActionApplied(action),
                    _ => false
                });

            return new PatchScanResult
            {
                Patch = patch,
                Status = allPrivate ? PatchStatus.Applied : PatchStatus.NotApplied
            };
        }
        catch (Exception ex)
        {
            // Detail carries the exception message only for Unknown; the other results leave it
            // unset.
            return new PatchScanResult
            {
                Patch = patch,
                Status = PatchStatus.Unknown,
                Detail = ex.Message
            };
        }
    }

    // =========================================================================
    // Apply
    // =========================================================================

    public Task<IReadOnlyList<PatchApplyResult>> ApplyAsync(
        IEnumerable<PatchDefinition> patches,
        CancellationToken ct = default)
    {
        var results = new List<PatchApplyResult>();

        foreach (var patch in patches)
        {
            // Patches finished before a cancel have already changed the system even though no
            // result list comes back.
            ct.ThrowIfCancellationRequested();
            results.Add(ApplyPatch(patch, usePrivateValue: true));
        }

        return Task.FromResult<IReadOnlyList<PatchApplyResult>>(results);
    }

    // =========================================================================
    // Revert
    // =========================================================================

    public Task<IReadOnlyList<PatchApplyResult>> RevertAsync(
        IEnumerable<PatchDefinition> patches,
        CancellationToken ct = default)
    {
        var results = new List<PatchApplyResult>();

        foreach (var patch in patches)
        {
            ct.ThrowIfCancellationRequested();
            // Revert reuses ApplyPatch with the DefaultValue and DefaultStartup fields as targets.
            results.Add(ApplyPatch(patch, usePrivateValue: false));
        }

        return Task.FromResult<IReadOnlyList<PatchApplyResult>>(results);
    }

    // =========================================================================
    // Registry implementation
    // =========================================================================

    private static bool IsRegistryActionApplied(PatchAction action)
    {
        // A missing key path or value name reports not-applied instead of throwing.
        if (action.KeyPath == null || action.ValueName == null)
            return false;

        // An unknown hive or a path with no backslash throws here, and the whole patch scans as
        // Unknown.
        var (hive, subPath) = SplitRegistryPath(action.KeyPath);

        using var key = hive.OpenSubKey(subPath);
        if (key == null)
            return false;

        // For an ExpandString value GetValue returns the text with environment variables expanded,
        // so the comparison sees the expanded form.
        var current = key.GetValue(action.ValueName);
        if (current == null)
            return false;

        // Normalize both sides for comparison
        var currentStr = NormalizeValue(current, action.ValueType);
        var privateStr = NormalizeValue(action.PrivateValue, action.ValueType);

        // Example: a DWord read back as int 1 and a PrivateValue JsonElement 1 both become "1" and
        // match; string values compare case-sensitively.
        return currentStr == privateStr;
    }

    // =========================================================================
    // Service implementation
    // =========================================================================

    private static bool IsServiceActionApplied(PatchAction action)
    {
        if (action.ServiceName == null)
            return false;

        // Errors here, such as a Start value that is not an int, are swallowed, so the action
        // counts as not applied rather than making the patch Unknown.
        try
        {
            var currentStartType = GetServiceStartType(action.ServiceName);
            // A PrivateStartup of "disabled" matches "Disabled"; a null PrivateStartup never
            // matches because GetServiceStartType never returns null.
            return string.Equals(currentStartType, action.PrivateStartup, StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }

    // =========================================================================
    // Scheduled Task implementation (placeholder)
    // =========================================================================

    private static bool IsTaskActionApplied(PatchAction _action)
    {
        return false;
    }

    /// <summary>
    /// Runs actions in list order and stops at the first exception; actions already written stay
    /// written, and the result reports failure with that message.
    /// </summary>
    private static PatchApplyResult ApplyPatch(PatchDefinition patch, bool usePrivateValue)
    {
        try
        {
            foreach (var action in patch.Actions)
            {
                switch (action.Type)
                {
                    case PatchActionType.Registry:
                        ApplyRegistryAction(action, usePrivateValue);
                        break;

                    case PatchActionType.Service:
                        ApplyServiceAction(action, usePrivateValue);
                        break;

                    case PatchActionType.ScheduledTask:
                        ApplyTaskAction(action, usePrivateValue);
                        break;
                }
            }

            return new PatchApplyResult { Patch = patch, Success = true };
        }
        catch (Exception ex)
        {
            return new PatchApplyResult { Patch = patch, Success = false, Error = ex.Message };
        }
    }

    private static void ApplyRegistryAction(PatchAction action, bool usePrivateValue)
    {
        // A missing path, value name or target value skips the action silently, so ApplyPatch
        // still reports success for it.
        if (action.KeyPath == null || action.ValueName == null)
            return;

        var targetValue = usePrivateValue ? action.PrivateValue : action.DefaultValue;
        if (targetValue == null)
            return;

        var (hive, subPath) = SplitRegistryPath(action.KeyPath);
        // CreateSubKey opens the key or creates any missing part of the path, so applying can add
        // keys the scan treated as absent.
        using var key = hive.CreateSubKey(subPath, writable: true);

        // Only these three value types are written; any other ValueType leaves the registry
        // unchanged without an error.
        switch (action.ValueType)
        {
            case RegistryValueType.DWord:
                // A JsonElement that is not an int32 number throws here and fails the whole patch.
                var intVal = targetValue is JsonElement je ? je.GetInt32() : Convert.ToInt32(targetValue);
                key.SetValue(action.ValueName, intVal, RegistryValueKind.DWord);
                break;
            case RegistryValueType.String:
                var strVal = targetValue is JsonElement je2 ? je2.GetString() ?? string.Empty : targetValue.ToString() ?? string.Empty;
                key.SetValue(action.ValueName, strVal, RegistryValueKind.String);
                break;
            case RegistryValueType.ExpandString:
                var expStr = targetValue is JsonElement je3 ? je3.GetString() ?? string.Empty : targetValue.ToString() ?? string.Empty;
                key.SetValue(action.ValueName, expStr, RegistryValueKind.ExpandString);
                break;
        }
    }

    private static void ApplyServiceAction(PatchAction action, bool usePrivateValue)
    {
        if (action.ServiceName == null)
            return;

        var targetStartType = usePrivateValue ? action.PrivateStartup : action.DefaultStartup;
        if (targetStartType == null)
            return;

        // NOTE: Changing a service start type consistent with Windows requires
        // either ChangeServiceConfig (Win32, via P/Invoke) or running as SYSTEM + sc.exe.
        // As a simpler approach that works for most cases we write to the registry
        // directly — this is what Windows itself does when you set a start type.
        //
        // If the service is currently Running and you change it to Disabled,
        // the change takes effect after the next reboot.

        var servicesPath = $@"SYSTEM\CurrentControlSet\Services\{action.ServiceName}";
        // Opening for writing under HKLM throws without sufficient rights, failing the patch; a
        // service with no key is skipped.
        using var key = Registry.LocalMachine.OpenSubKey(servicesPath, writable: true);
        if (key == null)
            return;

        // Example: "Disabled" becomes "disabled" and writes 4; any name not listed falls back to
        // 3, the same value as "Manual".
        var startValue = targetStartType.ToLowerInvariant() switch
        {
            "automatic" => 2,
            "manual" => 3,
            "disabled" => 4,
            _ => 3
        };

        key.SetValue("Start", startValue, RegistryValueKind.DWord);
    }

    private static void ApplyTaskAction(PatchAction _action, bool _usePrivateValue)
    {
    }

    private static (RegistryKey Hive, string Path) SplitRegistryPath(string path)
    {
        // Example: "HKLM\SOFTWARE\X" gives firstSep 4, hive "HKLM" and subPath "SOFTWARE\X"; with
        // no backslash firstSep is -1 and the range throws.
        var firstSep = path.IndexOf('\\');
        // Upper-casing makes hive names case-insensitive, so "hkcu" works as well as "HKCU".
        var hiveString = path[..firstSep].ToUpperInvariant();
        var subPath = path[(firstSep + 1)..];

        var hive = hiveString switch
        {
            "HKLM" or "HKEY_LOCAL_MACHINE" => Registry.LocalMachine,
            "HKCU" or "HKEY_CURRENT_USER" => Registry.CurrentUser,
            "HKCR" or "HKEY_CLASSES_ROOT" => Registry.ClassesRoot,
            "HKU" or "HKEY_USERS" => Registry.Users,
            _ => throw new ArgumentException($"Unknown registry hive: {hiveString}")
        };

        return (hive, subPath);
    }

    /// <summary>
    /// Null becomes an empty string, so a null PrivateValue matches nothing, since
    /// IsRegistryActionApplied only compares non-null current values.
    /// </summary>
    private static string NormalizeValue(object? value, RegistryValueType type)
    {
        if (value == null)
            return string.Empty;

        if (value is JsonElement je)
        {
            // The accessor must match the element's kind; a string element for a DWord, or a
            // number for a string type, throws and the scan reports Unknown.
            return type == RegistryValueType.DWord
                ? je.GetInt32().ToString()
                : je.GetString() ?? string.Empty;
        }

        return type == RegistryValueType.DWord
            ? Convert.ToInt32(value).ToString()
            : value.ToString() ?? string.Empty;
    }

    private static string GetServiceStartType(string serviceName)
    {
        var servicesPath = $@"SYSTEM\CurrentControlSet\Services\{serviceName}";
        using var key = Registry.LocalMachine.OpenSubKey(servicesPath);
        if (key == null)
            return "Unknown";

        // A missing Start value is treated as 3, giving "Manual"; a value that is not an int
        // throws InvalidCastException, which IsServiceActionApplied catches.
        var start = (int)(key.GetValue("Start") ?? 3);
        // Values other than 2, 3 and 4 map to "Unknown", which matches a PrivateStartup only if
        // that is literally "unknown" in some casing.
        return start switch
        {
            2 => "Automatic",
            3 => "Manual",
            4 => "Disabled",
            _ => "Unknown"
        };
    }
}
