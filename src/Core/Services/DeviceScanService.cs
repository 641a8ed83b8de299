/*
 * Walks the display and USB branches of the machine's registry device tree on a worker thread,
 * turning every device instance into a ScannedDevice. It adds a finding when a device has no
 * driver service, or when a disconnected node's service key is gone. Problems are collected rather
 * than thrown: an unreadable branch becomes a limitation, and a failing instance or an unsaved
 * report becomes an error line. Only an unexpected exception outside those paths makes the outcome
 * unsuccessful. The finished report is written as JSON to a machine-wide file, replacing the
 * previous one, and is also returned to the caller.
 */
using System.Diagnostics;
using System.Text.Json;
using Lordabex.Core.Models;
using Microsoft.Win32;

namespace Lordabex.Core.Services;

/// <summary>
/// Result of a device scan: the report, or why the scan could not run.
/// </summary>
public sealed class DeviceScanOutcome
{
    /// <summary>
    /// True whenever Run got as far as building the report, even if some instances or the file save
    /// failed; Report is then set and Error left null, and the reverse when it is false.
    /// </summary>
    public bool Succeeded { get; init; }
    public DeviceScanReport? Report { get; init; }
    public string? Error { get; init; }
}

/// <summary>
/// Manual device scan. Reads the displays and USB devices from the Windows device tree in the
/// registry (SYSTEM\CurrentControlSet\Enum\DISPLAY and Enum\USB), tells which are connected now and
/// which were connected previously, reports devices without a driver and previously connected
/// devices whose driver is gone, and writes the report to %ProgramData%\Selsavia\Lordabex.
/// </summary>
public sealed class DeviceScanService
{
    private const string EnumPath = @"SYSTEM\CurrentControlSet\Enum";
    private const string ServicesPath = @"SYSTEM\CurrentControlSet\Services";

    /// <summary>The parts of the device tree that are scanned: enumerator, kind of its devices, area name.</summary>
    private static readonly (string Enumerator, string Kind, string Area)[] Areas =
        [("DISPLAY", "display", "Displays"), ("USB", "usb", "USB devices")];

    /// <summary>
    /// Shared by all users of the machine, unlike the per-user data folder, and overwritten by each
    /// scan.
    /// </summary>
    private static readonly string ReportPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Selsavia", "Lordabex", "device-scan-report.json");

    /// <summary>
    /// Run turns its own exceptions into an unsuccessful outcome, so callers check Succeeded
    /// instead of catching.
    /// </summary>
    public Task<DeviceScanOutcome> RunAsync() => Task.Run(Run);

    private static DeviceScanOutcome Run()
    {
        try
        {
            var stopwatch = Stopwatch.StartNew();
            var devices = new List<ScannedDevice>();
            var findings = new List<ScanFinding>();
            var limitations = new List<string>();
            var errors = new List<string>();

            foreach (var (enumerator, kind, area) in Areas)
            {
                // Device count before this area, compared after the walk to tell whether the area
                // added any device.
                var listed = devices.Count;
                // Null both when the key is absent and when opening it throws; only the throw also
                // adds an error line, but either way the area becomes a limitation and is skipped.
                using var root = OpenOrNull($@"{EnumPath}\{enumerator}", errors);
                if (root is null)
                {
                    limitations.Add($"{area}: the device tree could not be read.");
                    continue;
                }
                // Enum\<enumerator> holds one key per hardware ID and, under it, one key per
                // device instance. Opening a hardware key is outside the per-instance try, so an
                // exception there ends the whole scan through the outer catch.
                foreach (var hardwareId in root.GetSubKeyNames())
                {
                    using var hardwareKey = root.OpenSubKey(hardwareId);
                    // A hardware key that opens as null contributes no instances and no error.
                    foreach (var instanceId in hardwareKey?.GetSubKeyNames() ?? [])
                    {
                        // Any failure on one instance, including an instance key that can no
                        // longer be opened, becomes an error line naming its path, and the walk
                        // goes on with the next.
                        try
                        {
                            using var instance = hardwareKey!.OpenSubKey(instanceId)!;
                            ScanDevice($@"{enumerator}\{hardwareId}\{instanceId}", kind, instance, devices, findings);
                        }
                        catch (Exception ex)
                        {
                            errors.Add($@"{enumerator}\{hardwareId}\{instanceId}: {ex.Message}");
                        }
                    }
                }
                // Counts devices, not keys: if an area has 3 instances and all of them threw, the
                // count is unchanged and the area is also reported as listing none.
                if (devices.Count == listed)
                    limitations.Add($"{area}: the device tree lists none, so none could be checked.");
            }

            // The duration covers only the registry walk, not the save below.
            var report = new DeviceScanReport
            {
                Version = 1,
                ScannedAt = DateTimeOffset.Now.ToString("o"),
                ScanType = "manual",
                DurationMs = stopwatch.ElapsedMilliseconds,
                LaunchSource = "settings",
                ConnectedDevices = devices,
                Findings = findings,
                Limitations = limitations,
                Errors = errors
            };

            // A failed save is recorded as an error, but the scan still succeeds and the report is
            // returned from memory.
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ReportPath)!);
                File.WriteAllText(ReportPath, JsonSerializer.Serialize(report, LordabexJsonContext.Default.DeviceScanReport));
            }
            catch (Exception ex)
            {
                errors.Add("the report could not be saved: " + ex.Message);
            }

            Serilog.Log.Information("device-scan: {Devices} devices, {Findings} findings, {Limitations} limitations, {Errors} errors",
                devices.Count, findings.Count, limitations.Count, errors.Count);
            return new DeviceScanOutcome { Succeeded = true, Report = report };
        }
        catch (Exception ex)
        {
            Serilog.Log.Warning(ex, "device-scan: the scan could not run");
            return new DeviceScanOutcome { Succeeded = false, Error = "The device scan could not run: " + ex.Message };
        }
    }

    /// <summary>
    /// Windows keeps a volatile Control subkey, with the ActiveService that drives it, only under a
    /// device that is present now; a node without one is a phantom of a device seen before.
    /// </summary>
    private static void ScanDevice(string pnpId, string kind, RegistryKey instance,
        List<ScannedDevice> devices, List<ScanFinding> findings)
    {
        // present is true when Control holds a string ActiveService, false when the Control key or
        // that value is missing, and null when reading Control throws; the status evidence spells
        // these as present, phantom and unknown.
        var service = instance.GetValue("Service") as string;
        bool? present;
        try
        {
            using var control = instance.OpenSubKey("Control");
            present = control?.GetValue("ActiveService") is string;
        }
        catch
        {
            present = null;
        }

        // FriendlyName wins over DeviceDesc, and both go through DisplayString; a text ending in
        // ';' yields an empty name rather than falling back to DeviceDesc.
        var name = DisplayString(instance.GetValue("FriendlyName")) ?? DisplayString(instance.GetValue("DeviceDesc"));
        var evidence = new Dictionary<string, string>
        {
            ["pnpId"] = pnpId,
            ["status"] = present switch { true => "present", false => "phantom", _ => "unknown" }
        };
        if (service is not null)
            evidence["service"] = service;

        // The lower-cased PnP path is the device ID and the suffix of finding IDs: USB\Hub\7 gives
        // usb\hub\7 and missing_driver.usb\hub\7.
        var device = new ScannedDevice
        {
            Id = pnpId.ToLowerInvariant(),
            Kind = kind,
            Manufacturer = DisplayString(instance.GetValue("Mfg")),
            FriendlyName = name,
            Evidence = evidence,
            Present = present
        };
        devices.Add(device);
        var label = name ?? pnpId;

        // A missing or empty Service value is reported whether the device is present or not, and
        // the orphan check is then skipped. The orphan check needs present to be exactly false, so
        // a device with unknown status never gets that finding.
        if (string.IsNullOrEmpty(service))
        {
            findings.Add(new ScanFinding
            {
                Id = "missing_driver." + device.Id,
                Title = $"No driver for {label}",
                Severity = "warning",
                Status = "missing",
                Description = $"Windows lists {label} ({pnpId}) but no driver is installed for it."
            });
        }
        else if (present == false && !ServiceExists(service))
        {
            findings.Add(new ScanFinding
            {
                Id = "orphaned_node." + device.Id,
                Title = $"Leftover entry for {label}",
                Severity = "info",
                Status = "orphaned",
                Description = $"{label} ({pnpId}) is no longer connected and its driver service \"{service}\" is gone."
            });
        }
    }

    /// <summary>
    /// An exception while opening the Services key propagates, and the instance is then recorded as
    /// an error by the walk in Run.
    /// </summary>
    private static bool ServiceExists(string service)
    {
        using var key = Registry.LocalMachine.OpenSubKey($@"{ServicesPath}\{service}");
        return key is not null;
    }

    /// <summary>
    /// Only a failure adds an error line, prefixed with HKLM\; a missing key returns null silently.
    /// </summary>
    private static RegistryKey? OpenOrNull(string path, List<string> errors)
    {
        try
        {
            return Registry.LocalMachine.OpenSubKey(path);
        }
        catch (Exception ex)
        {
            errors.Add($@"HKLM\{path}: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Device strings are often stored as "@driver.inf,%token%;Display text": the text after the
    /// last ';' is what Windows shows.
    /// </summary>
    private static string? DisplayString(object? value) =>
        value is string text && text.Length > 0 ? text[(text.LastIndexOf(';') + 1)..] : null;
}
