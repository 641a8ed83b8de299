/*
 * Tests the device scan against registry entries built by hand under the device enumeration tree.
 * Device writes one instance key per device, RunAsync is awaited, and then the outcome, the
 * in-memory report and the saved JSON file are all checked. xUnit builds a new instance of the
 * class for every fact, so the constructor's Isolation.Reset call runs before each test.
 */
using System.Text.Json;
using Lordabex.Core;
using Lordabex.Core.Services;
using Microsoft.Win32;
using Xunit;

namespace Lordabex.Tests;

public class DeviceScanTests
{
    private const string Enum = @"SYSTEM\CurrentControlSet\Enum";

    public DeviceScanTests() => Isolation.Reset();

    /// <summary>
    /// Writes DeviceDesc and Mfg every time. FriendlyName and Service are written only when given.
    /// A Control subkey with ActiveService is written only when present is true. The first test
    /// expects devices with that subkey to come back with Present true and the rest with Present
    /// false.
    /// </summary>
    private static void Device(string instancePath, string desc, string? service, bool present,
        string? friendlyName = null, string mfg = "@usb.inf,%generic.mfg%;(Standard USB devices)")
    {
        using var key = Registry.LocalMachine.CreateSubKey($@"{Enum}\{instancePath}");
        key.SetValue("DeviceDesc", desc);
        key.SetValue("Mfg", mfg);
        if (friendlyName is not null)
            key.SetValue("FriendlyName", friendlyName);
        if (service is not null)
            key.SetValue("Service", service);
        if (present)
        {
            using var control = key.CreateSubKey("Control");
            // With no service, ActiveService is stored as an empty string rather than left out.
            control.SetValue("ActiveService", service ?? "");
        }
    }

    [Fact]
    public async Task Scan_lists_displays_and_usb_devices_connected_now_or_previously_and_reports_missing_and_orphaned_drivers()
    {
        // Only the monitor service key is created. The assertions expect no finding for the
        // present display that uses it. They expect "orphaned" for the absent receiver, whose
        // HidUsb service key does not exist. They expect "missing" for the adapter that has no
        // Service value at all.
        Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\monitor").Dispose();
        Device(@"DISPLAY\DELA0B1\5&1a2b3c&0&UID4352", "@monitor.inf,%pnpmonitor.devicedesc%;Generic PnP Monitor", "monitor", present: true, "Dell U2720Q", "Dell");
        Device(@"USB\VID_046D&PID_C52B\6&2f1e&0&2", "@input.inf,%hid%;Logitech Unifying Receiver", "HidUsb", present: false);
        Device(@"USB\VID_0BDA&PID_8153\000001", "USB 10/100/1000 LAN", null, present: false);
        // This device is neither a display nor a USB device, so it is left out of the count of
        // three below.
        Device(@"ACPI\PNP0C0C\1", "ACPI Power Button", null, present: false);

        var outcome = await new DeviceScanService().RunAsync();

        Assert.True(outcome.Succeeded, outcome.Error);
        var report = outcome.Report!;
        var byId = report.ConnectedDevices.ToDictionary(d => d.Id);
        Assert.Equal(3, byId.Count);
        // Ids are the instance paths in lowercase; only Evidence["pnpId"] keeps the original
        // casing.
        var monitor = byId[@"display\dela0b1\5&1a2b3c&0&uid4352"];
        Assert.Equal((true, "Dell U2720Q", "Dell", "display"), (monitor.Present, monitor.FriendlyName, monitor.Manufacturer, monitor.Kind));
        Assert.Equal(@"DISPLAY\DELA0B1\5&1a2b3c&0&UID4352", monitor.Evidence["pnpId"]);
        var receiver = byId[@"usb\vid_046d&pid_c52b\6&2f1e&0&2"];
        // The receiver has no FriendlyName, so its name is the text after the semicolon in
        // DeviceDesc. Its manufacturer is likewise the text after the semicolon in the default mfg
        // string.
        Assert.Equal((false, "Logitech Unifying Receiver", "(Standard USB devices)", "usb"),
            (receiver.Present, receiver.FriendlyName, receiver.Manufacturer, receiver.Kind));
        Assert.Equal(2, report.Findings.Count);
        Assert.Equal("orphaned", report.Findings.Single(f => f.Id.EndsWith(@"pid_c52b\6&2f1e&0&2")).Status);
        Assert.Equal("missing", report.Findings.Single(f => f.Id.EndsWith(@"pid_8153\000001")).Status);
        Assert.All(report.Findings, f => Assert.Null(f.RemediationId));
        Assert.Empty(report.Limitations);
        Assert.Equal("manual", report.ScanType);

        // The report is also written to device-scan-report.json in the shared data folder, and
        // that copy must deserialize through the source-generated JSON context.
        var saved = File.ReadAllText(Path.Combine(Isolation.SharedData, "device-scan-report.json"));
        Assert.Contains("\"connectedDevices\"", saved);
        Assert.Equal(3, JsonSerializer.Deserialize(saved, LordabexJsonContext.Default.DeviceScanReport)!.ConnectedDevices.Count);
    }

    [Fact]
    public async Task An_unreadable_or_empty_area_is_a_limitation_not_a_failure()
    {
        // Only an empty USB key exists and there is no display key at all. The scan still succeeds
        // and records one limitation per area, worded differently for an unreadable area and an
        // empty one.
        Registry.LocalMachine.CreateSubKey($@"{Enum}\USB").Dispose();

        var outcome = await new DeviceScanService().RunAsync();

        Assert.True(outcome.Succeeded);
        Assert.Empty(outcome.Report!.ConnectedDevices);
        Assert.Equal(["Displays: the device tree could not be read.", "USB devices: the device tree lists none, so none could be checked."],
            outcome.Report.Limitations);
    }
}
