/*
 * Code-behind for a settings page that fills its controls from the app's settings, telemetry and
 * credential objects when loaded, then writes user changes back. Four tabs share one page. Tab
 * buttons hide three panels and show one, and the History and License panels are rebuilt each time
 * they are opened. Every handler that reacts to a control changing checks _suppressToggle, so
 * values set during load are not saved again. History cards, license details and device scan
 * results are built as controls in code, and their theme brushes are looked up each time a control
 * is built.
 */
using System;
using System.Linq;
using System.Text.Json;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Lordabex.Core;
using Lordabex.Core.Models;
using Lordabex.Core.Services;

namespace Lordabex.UI.Pages;

public sealed partial class SettingsPage : Page
{
    /// <summary>
    /// While true, the Toggled and SelectionChanged handlers return at once. OnLoaded sets it
    /// around its own control updates, because those events also fire on changes made from code and
    /// would otherwise save settings or apply the appearance again.
    /// </summary>
    private bool _suppressToggle;

    // Theme-aware resource helpers, resolved at render time
    private static SolidColorBrush ResourceBrush(string key)
        => (SolidColorBrush)Application.Current.Resources[key];

    /// <summary>
    /// Each access looks the key up again, so a card built after a theme change gets the brush that
    /// is current then. The cast throws if the resource is not a SolidColorBrush.
    /// </summary>
    private static SolidColorBrush BrushMuted => ResourceBrush("SrpTextMuted");
    private static SolidColorBrush BrushSurface => ResourceBrush("SrpSurface");
    private static SolidColorBrush BrushBorder => ResourceBrush("SrpBorder");
    private static SolidColorBrush BrushText => ResourceBrush("SrpText");
    private static SolidColorBrush BrushSuccess => ResourceBrush("SrpSuccess");
    private static SolidColorBrush BrushWarning => ResourceBrush("SrpWarning");

    /// <summary>
    /// One scanner per page instance, reused by every click of the scan button.
    /// </summary>
    private readonly DeviceScanService _deviceScan = new();

    public SettingsPage()
    {
        InitializeComponent();
        // Loaded can fire more than once if the page re-enters the visual tree, and each time all
        // control values are read again from settings.
        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        VersionText.Text = $"Version {version?.Major}.{version?.Minor}.{version?.Build}.{version?.Revision}";

        _suppressToggle = true;
        TelemetryToggle.IsOn = App.Telemetry.IsOptedIn;
        DeviceScanToggle.IsOn = App.Settings.DeviceScanEnabled;
        // Index 0 stands for System and for any unknown mode, 1 for Light and 2 for Dark. This
        // relies on the ComboBox items being in that order, while the change handler reads each
        // item's Tag instead.
        AppearanceComboBox.SelectedIndex = App.Settings.AppearanceMode switch
        {
            AppearanceMode.Light => 1,
            AppearanceMode.Dark => 2,
            _ => 0
        };
        _suppressToggle = false;

        // Set here directly because the toggle handler was suppressed above and did not update the
        // panel.
        DeviceScanPanel.Visibility = App.Settings.DeviceScanEnabled ? Visibility.Visible : Visibility.Collapsed;
    }

    // ── Tab navigation ────────────────────────────────────────

    private void TabGeneral_Click(object sender, RoutedEventArgs e) => ShowTab("General");
    private void TabPrivacy_Click(object sender, RoutedEventArgs e) => ShowTab("Privacy");
    /// <summary>
    /// History and License reload their data on every click, so they show the current telemetry
    /// records and stored license.
    /// </summary>
    private void TabHistory_Click(object sender, RoutedEventArgs e) { ShowTab("History"); LoadHistory(); }
    private void TabLicense_Click(object sender, RoutedEventArgs e) { ShowTab("License"); LoadLicenseInfo(); }

    /// <summary>
    /// Matching is by exact string. An unknown name hides all four panels and marks no button
    /// active.
    /// </summary>
    private void ShowTab(string tab)
    {
        TabGeneral.Visibility = tab == "General" ? Visibility.Visible : Visibility.Collapsed;
        TabPrivacy.Visibility = tab == "Privacy" ? Visibility.Visible : Visibility.Collapsed;
        TabHistory.Visibility = tab == "History" ? Visibility.Visible : Visibility.Collapsed;
        TabLicense.Visibility = tab == "License" ? Visibility.Visible : Visibility.Collapsed;

        SetTabActive(TabGeneralButton, tab == "General");
        SetTabActive(TabPrivacyButton, tab == "Privacy");
        SetTabActive(TabHistoryButton, tab == "History");
        SetTabActive(TabLicenseButton, tab == "License");
    }

    private static void SetTabActive(Button btn, bool active)
    {
        // The active tab gets a 2 px bottom border and the normal text brush. Inactive tabs get no
        // border and the muted brush.
        btn.BorderThickness = active ? new Thickness(0, 0, 0, 2) : new Thickness(0);
        btn.Foreground = active ? BrushText : BrushMuted;
    }

    private void AppearanceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Skips changes made during load and any selection that is not a ComboBoxItem, such as a
        // cleared selection.
        if (_suppressToggle || AppearanceComboBox.SelectedItem is not ComboBoxItem item) return;
        // The item's Tag picks the mode. A missing Tag or any other value falls back to System.
        App.Settings.AppearanceMode = item.Tag?.ToString() switch
        {
            "Light" => AppearanceMode.Light,
            "Dark" => AppearanceMode.Dark,
            _ => AppearanceMode.System
        };
        App.Settings.Save();
        // The setting is saved first, but it is only applied straight away when the main window is
        // a MainWindow.
        if (App.MainAppWindow is MainWindow mw)
            mw.ApplyAppearance();
    }

    // ── General tab ───────────────────────────────────────────

    private void TelemetryToggle_Toggled(object sender, RoutedEventArgs e)
    {
        if (_suppressToggle) return;
        // Runs only for user toggles, passing the new on or off state.
        App.Telemetry.SetOptIn(TelemetryToggle.IsOn);
    }

    // ── Privacy tab ───────────────────────────────────────────

    private async void ViewPayload_Click(object sender, RoutedEventArgs e)
    {
        var json = App.Telemetry.GetPayloadPreview();
        // A null preview is replaced by a sample payload, and the dialog title then says "Example"
        // instead of "Next".
        var isExample = json is null;

        if (isExample)
        {
            // The full version string is used here, or "unknown" when the assembly has no version.
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "unknown";
            var os = Environment.OSVersion.VersionString;
            var sample = new TelemetryPayload
            {
                BatchSize = 1,
                LordabexVersion = version,
                OsVersion = os,
                Failures =
                [
                    new TelemetryFailureEntry
                    {
                        // The sample holds one fixed failure entry, stamped with the current UTC
                        // time and the same version and OS strings as the payload.
                        PatchId = "DiagTrack.TelemetryAllowedOverGroupPolicy",
                        PatchName = "Disable Telemetry Override",
                        Error = "Access denied",
                        LordabexVersion = version,
                        OsVersion = os,
                        Timestamp = DateTimeOffset.UtcNow
                    }
                ]
            };
            // Serialization uses the generated LordabexJsonContext, so TelemetryPayload must be
            // registered there.
            json = JsonSerializer.Serialize(sample, LordabexJsonContext.Default.TelemetryPayload);
        }

        // The JSON is shown in a monospaced, wrapping TextBlock inside a ScrollViewer capped at
        // 400 px. XamlRoot must be set for a ContentDialog in WinUI 3.
        var dialog = new ContentDialog
        {
            Title           = isExample
                              ? "Example Telemetry Payload"
                              : "Next Telemetry Payload",
            Content         = new ScrollViewer
            {
                Content = new TextBlock
                {
                    Text         = json,
                    FontFamily   = new Microsoft.UI.Xaml.Media.FontFamily("Consolas"),
                    FontSize     = 11,
                    TextWrapping = TextWrapping.Wrap
                },
                MaxHeight = 400
            },
            CloseButtonText = "Close",
            XamlRoot        = this.XamlRoot
        };
        await dialog.ShowAsync();
    }

    // ── History tab ───────────────────────────────────────────

    private void LoadHistory()
    {
        // Cleared first so that opening the tab again does not add duplicate cards.
        HistoryList.Children.Clear();
        var history = App.Telemetry.GetHistory();

        // With no records, only the placeholder text is shown. The list was already emptied above.
        if (history.Count == 0)
        {
            HistoryEmptyText.Visibility = Visibility.Visible;
            return;
        }

        HistoryEmptyText.Visibility = Visibility.Collapsed;
        foreach (var record in history)
        {
            var card = new Border
            {
                Background     = BrushSurface,
                BorderBrush    = BrushBorder,
                BorderThickness = new Thickness(1),
                CornerRadius   = new CornerRadius(8),
                Padding        = new Thickness(16),
                Margin         = new Thickness(0, 0, 0, 4)
            };
            var panel = new StackPanel { Spacing = 4 };
            // The header pluralises the count, so 1 gives "1 failure reported" and 3 gives "3
            // failures reported". SentAt is formatted as stored and labelled UTC without
            // conversion.
            panel.Children.Add(new TextBlock
            {
                Text       = $"{record.SentAt:yyyy-MM-dd HH:mm} UTC - {record.EntryCount} failure{(record.EntryCount == 1 ? "" : "s")} reported",
                FontSize   = 12,
                FontWeight = FontWeights.SemiBold,
                Foreground = BrushText
            });
            // Each failure adds a row with the patch name in the warning colour and the error
            // text, muted and wrapped, below it.
            foreach (var entry in record.Entries)
            {
                var row = new StackPanel { Spacing = 2, Margin = new Thickness(0, 4, 0, 0) };
                row.Children.Add(new TextBlock { Text = entry.PatchName, FontSize = 11, Foreground = BrushWarning });
                row.Children.Add(new TextBlock { Text = entry.Error,    FontSize = 11, Foreground = BrushMuted, TextWrapping = TextWrapping.Wrap });
                panel.Children.Add(row);
            }
            card.Child = panel;
            HistoryList.Children.Add(card);
        }
    }

    // ── License tab ───────────────────────────────────────────

    private void LoadLicenseInfo()
    {
        // With no stored license, all three fields show placeholders and no server lookup happens.
        var license = App.CredentialStore.LoadLicense();
        if (license is null)
        {
            LicenseTypeText.Text    = "Not activated";
            LicenseExpiresText.Text = "-";
            LicenseSeatsText.Text   = "-";
            return;
        }

        // Enum values without a label here are shown by their enum name.
        LicenseTypeText.Text = license.Type switch
        {
            LicenseType.Monthly       => "Monthly subscription",
            LicenseType.Annual        => "Annual subscription",
            LicenseType.Trial         => "Trial",
            LicenseType.Complimentary => "Complimentary",
            LicenseType.Beta          => "Beta",
            LicenseType.Press         => "Press",
            LicenseType.Reviewer      => "Reviewer",
            LicenseType.Perpetual     => "Perpetual",
            LicenseType.Free          => "Free",
            _                         => license.Type.ToString()
        };
        // The expiry is converted to local time and shown as the month name, day and four-digit
        // year. No expiry date shows "Never".
        LicenseExpiresText.Text = license.ExpiresAt.HasValue
            ? license.ExpiresAt.Value.ToLocalTime().ToString("MMMM d, yyyy")
            : "Never";
        // The seat count needs a server call, so it stays a prompt until a master key check
        // succeeds.
        LicenseSeatsText.Text = "Enter master key below to check";
    }

    private async void CheckMasterKey_Click(object sender, RoutedEventArgs e)
    {
        // Surrounding whitespace is removed, so input that is only spaces counts as empty and is
        // rejected.
        var masterKey = MasterKeyEntry.Text?.Trim();
        if (string.IsNullOrEmpty(masterKey))
        {
            ShowMasterKeyError("Please enter your master key.");
            return;
        }

        // Disabling the button prevents overlapping checks. The old result and error are hidden
        // until the new outcome is known.
        CheckMasterKeyButton.IsEnabled     = false;
        MasterKeyResultPanel.Visibility    = Visibility.Collapsed;
        MasterKeyErrorText.Visibility      = Visibility.Collapsed;

        try
        {
            // A null result means the key was not found. Any exception thrown by the call is
            // reported as a connection problem in the catch below.
            var result = await App.PlatformApi.GetLicenseStatusAsync(masterKey);
            if (result is null)
            {
                ShowMasterKeyError("Master key not found. Please check and try again.");
                return;
            }

            // The seat line on the License tab is updated too, for example 2 active of 5 shows "2
            // of 5".
            LicenseSeatsText.Text = $"{result.ActiveSeats} of {result.SeatCount}";

            MasterKeyResultText.Text =
                $"License: {result.LicenseType}  |  Status: {result.Status}\n" +
                $"Expires: {(result.ExpiresAt.HasValue ? result.ExpiresAt.Value.ToLocalTime().ToString("MMMM d, yyyy") : "Never")}  |  " +
                $"Active seats: {result.ActiveSeats} of {result.SeatCount}";
            MasterKeyResultPanel.Visibility = Visibility.Visible;
            // The key is cleared only after a successful lookup, so a failed one leaves it in
            // place to correct.
            MasterKeyEntry.Text             = string.Empty;
        }
        catch
        {
            ShowMasterKeyError("Could not reach the license server. Please check your connection.");
        }
        finally
        {
            // Runs on every path, including the early return for a key that was not found, so the
            // button is always enabled again.
            CheckMasterKeyButton.IsEnabled = true;
        }
    }

    private async void DeactivateSeat_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new ContentDialog
        {
            Title           = "Deactivate this seat?",
            Content         = "This will remove your license from this machine. You can reactivate on another machine using your license key.",
            PrimaryButtonText = "Deactivate",
            CloseButtonText   = "Cancel",
            XamlRoot        = this.XamlRoot
        };

        // Cancel or closing the dialog leaves the license untouched.
        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
        {
            // Only the locally stored license is deleted. Navigation to the first-run page then
            // happens only when the main window is a MainWindow.
            App.CredentialStore.DeleteLicense();
            if (App.MainAppWindow is MainWindow mw)
            {
                mw.HideNavShell();
                mw.NavigateFullScreen(typeof(FirstRunPage));
            }
        }
    }

    /// <summary>
    /// Showing an error also hides any earlier successful result, so the two never show at the same
    /// time.
    /// </summary>
    private void ShowMasterKeyError(string message)
    {
        MasterKeyErrorText.Text    = message;
        MasterKeyErrorText.Visibility = Visibility.Visible;
        MasterKeyResultPanel.Visibility = Visibility.Collapsed;
    }

    // ── Device scan ───────────────────────────────────────────

    private void DeviceScanToggle_Toggled(object sender, RoutedEventArgs e)
    {
        if (_suppressToggle) return;
        // The setting is saved at once. Turning it off hides the panel and, below, clears any
        // results.
        App.Settings.DeviceScanEnabled = DeviceScanToggle.IsOn;
        App.Settings.Save();
        DeviceScanPanel.Visibility = DeviceScanToggle.IsOn ? Visibility.Visible : Visibility.Collapsed;

        // Turning the feature off also withdraws any results already on screen.
        if (!DeviceScanToggle.IsOn)
        {
            ClearDeviceScan();
        }
    }

    /// <summary>
    /// Empties both result lists and hides the limitations panel and status line, ready for a new
    /// scan or to hide old results.
    /// </summary>
    private void ClearDeviceScan()
    {
        DeviceScanResults.Children.Clear();
        DeviceScanLimits.Children.Clear();
        DeviceScanLimitsPanel.Visibility = Visibility.Collapsed;
        DeviceScanStatusText.Visibility = Visibility.Collapsed;
    }

    private async void DeviceScan_Click(object sender, RoutedEventArgs e)
    {
        // The button stays disabled while the scan runs, and earlier results are cleared before
        // "Scanning..." is shown.
        DeviceScanButton.IsEnabled = false;
        ClearDeviceScan();
        DeviceScanStatusText.Text = "Scanning...";
        DeviceScanStatusText.Foreground = BrushMuted;
        DeviceScanStatusText.Visibility = Visibility.Visible;

        try
        {
            var outcome = await _deviceScan.RunAsync();

            // A failed outcome or a missing report shows the service's error, or a fallback text,
            // in the warning colour. The finally block still enables the button again.
            if (!outcome.Succeeded || outcome.Report is null)
            {
                DeviceScanStatusText.Text = outcome.Error ?? "The scan did not complete.";
                DeviceScanStatusText.Foreground = BrushWarning;
                return;
            }

            RenderDeviceScan(outcome.Report);
        }
        finally
        {
            DeviceScanButton.IsEnabled = true;
        }
    }

    private void RenderDeviceScan(DeviceScanReport report)
    {
        // Present is a nullable bool, so these three counts split the device list into true, false
        // and null.
        var connectedNow = report.ConnectedDevices.Count(d => d.Present == true);
        var notConnectedNow = report.ConnectedDevices.Count(d => d.Present == false);
        var indeterminate = report.ConnectedDevices.Count(d => d.Present == null);

        // For example, 2 present, 1 absent and 0 unknown give "2 connected now, 1 connected
        // previously". Zero counts other than the first are left out.
        var summary = $"{connectedNow} connected now";
        if (notConnectedNow > 0) summary += $", {notConnectedNow} connected previously";
        if (indeterminate > 0) summary += $", {indeterminate} could not be determined";

        DeviceScanStatusText.Text = summary;
        DeviceScanStatusText.Foreground = BrushMuted;
        DeviceScanStatusText.Visibility = Visibility.Visible;

        // Connected devices first, then grouped by device kind, alphabetical by name.
        var ordered = report.ConnectedDevices
            .OrderByDescending(d => d.Present == true)
            .ThenBy(d => d.Kind, StringComparer.OrdinalIgnoreCase)
            .ThenBy(d => d.FriendlyName, StringComparer.OrdinalIgnoreCase);

        // Each device gets its own card, in the order set above.
        foreach (var device in ordered)
        {
            DeviceScanResults.Children.Add(BuildDeviceRow(device));
        }

        // Limitations in the muted colour and read errors in the warning colour share one list
        // below the device cards.
        foreach (var limitation in report.Limitations)
        {
            DeviceScanLimits.Children.Add(new TextBlock
            {
                Text = "•  " + limitation,
                FontSize = 11,
                Foreground = BrushMuted,
                TextWrapping = TextWrapping.Wrap
            });
        }

        foreach (var error in report.Errors)
        {
            DeviceScanLimits.Children.Add(new TextBlock
            {
                Text = "•  Could not read: " + error,
                FontSize = 11,
                Foreground = BrushWarning,
                TextWrapping = TextWrapping.Wrap
            });
        }

        // The panel appears only if at least one limitation or error was added.
        DeviceScanLimitsPanel.Visibility =
            DeviceScanLimits.Children.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Static because it uses only the device and the static brushes.
    /// </summary>
    private static Border BuildDeviceRow(ScannedDevice device)
    {
        var card = new Border
        {
            Background = BrushSurface,
            BorderBrush = BrushBorder,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12)
        };

        var panel = new StackPanel { Spacing = 2 };
        // Falls back to the device Id when the friendly name is null, empty or whitespace.
        panel.Children.Add(new TextBlock
        {
            Text = string.IsNullOrWhiteSpace(device.FriendlyName) ? device.Id : device.FriendlyName,
            FontSize = 12,
            FontWeight = FontWeights.SemiBold,
            Foreground = BrushText,
            TextWrapping = TextWrapping.Wrap
        });

        // Only the exact lowercase kinds "display" and "usb" get labels. Others are shown as they
        // are, though sorting above ignores case.
        var kind = device.Kind switch
        {
            "display" => "Display",
            "usb" => "USB device",
            _ => device.Kind
        };
        var detail = kind;
        // The manufacturer is appended after a dot separator only when it is present.
        if (!string.IsNullOrWhiteSpace(device.Manufacturer)) detail += "  ·  " + device.Manufacturer;
        panel.Children.Add(new TextBlock
        {
            Text = detail,
            FontSize = 11,
            Foreground = BrushMuted
        });

        // A null Present value is reported as undetermined, not as absent.
        var status = device.Present switch
        {
            true => "Connected now",
            false => "Connected previously",
            _ => "Presence could not be determined"
        };
        // The colour follows the same three states: success when connected, muted when connected
        // before, warning when unknown.
        panel.Children.Add(new TextBlock
        {
            Text = status,
            FontSize = 11,
            Foreground = device.Present == true ? BrushSuccess : (device.Present == false ? BrushMuted : BrushWarning)
        });

        card.Child = panel;
        return card;
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        // Goes back to the main page only when the main window is a MainWindow. Otherwise the
        // click does nothing.
        if (App.MainAppWindow is MainWindow mw)
            mw.NavigateTo(typeof(MainPage));
    }
}
