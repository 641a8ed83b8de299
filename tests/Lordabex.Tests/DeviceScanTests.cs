using System.Text.Json;
using Lordabex.Core;
using Lordabex.Core.Services;
using Microsoft.Win32;
using Xunit;

namespace Lordabex.Tests;

public class DeviceScanTests
{
    private const string Acpi = @"SYSTEM\CurrentControlSet\Enum\ACPI";

    public DeviceScanTests() => Isolation.Reset();

    private static void Device(string instancePath, string desc, string? service, bool present)
    {
        using var key = Registry.LocalMachine.CreateSubKey($@"{Acpi}\{instancePath}");
        key.SetValue("DeviceDesc", desc);
        key.SetValue("Mfg", "@machine.inf,%mfg%;(Standard system devices)");
        if (service is not null)
            key.SetValue("Service", service);
        if (present)
        {
            using var control = key.CreateSubKey("Control");
            control.SetValue("ActiveService", service ?? "");
        }
    }

    [Fact]
    public async Task Scan_tells_present_and_phantom_devices_and_reports_missing_and_orphaned_drivers()
    {
        Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\button").Dispose();
        Device(@"PNP0C0C\2&daba3ff&1", "@machine.inf,%pnp0c0c.devicedesc%;Power Button", "button", present: true);
        Device(@"NVDA0820\1", "Enumerated NVIDIA GPIO Controller", "nvgpio", present: false);
        Device(@"INT33A1\0", "Intel Power Engine Plug-in", null, present: false);

        var outcome = await new DeviceScanService().RunAsync();

        Assert.True(outcome.Succeeded, outcome.Error);
        var report = outcome.Report!;
        var byId = report.ConnectedDevices.ToDictionary(d => d.Id);
        var button = byId[@"acpi\pnp0c0c\2&daba3ff&1"];
        Assert.Equal((true, "Power Button", "(Standard system devices)", "acpi-device"), (button.Present, button.FriendlyName, button.Manufacturer, button.Kind));
        Assert.Equal((false, "gpio-controller"), (byId[@"acpi\nvda0820\1"].Present, byId[@"acpi\nvda0820\1"].Kind));
        Assert.Equal(2, report.Findings.Count);
        Assert.Equal("orphaned", report.Findings.Single(f => f.Id.EndsWith(@"nvda0820\1")).Status);
        Assert.Equal("missing", report.Findings.Single(f => f.Id.EndsWith(@"int33a1\0")).Status);
        Assert.All(report.Findings, f => Assert.Null(f.RemediationId));
        Assert.Empty(report.Limitations);
        Assert.Equal("manual", report.ScanType);

        var saved = File.ReadAllText(Path.Combine(Isolation.SharedData, "device-scan-report.json"));
        Assert.Contains("\"connectedDevices\"", saved);
        Assert.Equal(3, JsonSerializer.Deserialize(saved, LordabexJsonContext.Default.DeviceScanReport)!.ConnectedDevices.Count);
    }

    [Fact]
    public async Task An_empty_device_tree_is_a_limitation_not_a_failure()
    {
        var outcome = await new DeviceScanService().RunAsync();

        Assert.True(outcome.Succeeded);
        Assert.Empty(outcome.Report!.ConnectedDevices);
        Assert.Single(outcome.Report.Limitations);
    }
}
