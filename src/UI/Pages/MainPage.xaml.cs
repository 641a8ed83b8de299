/*
 * Runs the dashboard page: it scans every catalog patch, summarises the patches the user has
 * enabled, and lists all results as cards grouped by category. The Loaded handler fills in license
 * info, awaits the first scan, then starts an update check without awaiting it; any outcome but
 * UpToDate becomes a banner. The Fix, per-card Revert, checkbox and undo handlers all go through
 * App.ActivityLog or App.PatchPreferences, show the returned batch, and then rescan. A rescan
 * rebuilds the whole list. The handlers share the last scan results, a checkbox map keyed by patch
 * Id, and any pending update.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Lordabex.Core.Models;
using Lordabex.Core.Services;

namespace Lordabex.UI.Pages;

public sealed partial class MainPage : Page
{
    /// <summary>
    /// Set only when the update check returns something other than UpToDate. Cleared when an
    /// optional banner is dismissed. The install handler reads it at click time and returns early
    /// if it is null.
    /// </summary>
    private UpdateCheckResult? _pendingUpdate;

    // ===== Theme-resource accessors =====

    private static SolidColorBrush ResourceBrush(string key)
        => (SolidColorBrush)Application.Current.Resources[key];

    /// <summary>
    /// Builds a new brush from a theme brush's RGB with a new alpha, so the shared resource brush
    /// is never changed. For example, alpha 40 gives about 16% opacity (40/255). The cast in
    /// ResourceBrush throws if the key holds some other brush type.
    /// </summary>
    private static SolidColorBrush WithAlpha(string key, byte alpha)
    {
        var c = ResourceBrush(key).Color;
        return new SolidColorBrush(Windows.UI.Color.FromArgb(alpha, c.R, c.G, c.B));
    }

    // Brushes resolved from the active theme's ThemeResource keys
    private static SolidColorBrush BrushRecommended => ResourceBrush("SrpSuccess");
    /// <summary>
    /// Each access of these properties repeats the resource lookup, so they always return whatever
    /// the application resources currently hold.
    /// </summary>
    private static SolidColorBrush BrushOptional    => ResourceBrush("SrpText");
    private static SolidColorBrush BrushAdvanced    => ResourceBrush("SrpWarning");
    private static SolidColorBrush BrushMuted       => ResourceBrush("SrpTextMuted");
    private static SolidColorBrush BrushDanger      => ResourceBrush("SrpDanger");
    private static SolidColorBrush BrushSuccess     => ResourceBrush("SrpSuccess");
    private static SolidColorBrush BrushWarning     => ResourceBrush("SrpWarning");
    private static SolidColorBrush BrushSurface     => ResourceBrush("SrpSurface");

    /// <summary>
    /// The translucent tints: alpha 40 for the last-action panel backgrounds, and 60 for the
    /// required-update banner so it reads stronger than the optional one.
    /// </summary>
    private static SolidColorBrush BrushSuccessMuted => WithAlpha("SrpSuccess", 40);
    private static SolidColorBrush BrushWarnMuted    => WithAlpha("SrpWarning", 40);
    private static SolidColorBrush BrushErrorMuted   => WithAlpha("SrpDanger", 40);
    private static SolidColorBrush BrushUpdateOptional => WithAlpha("SrpInfo", 40);
    private static SolidColorBrush BrushUpdateRequired => WithAlpha("SrpWarning", 60);

    /// <summary>
    /// Starts empty, so every consumer sees zero results until the first scan completes. Replaced
    /// wholesale on each scan and never modified in place.
    /// </summary>
    private IReadOnlyList<PatchScanResult> _scanResults = Array.Empty<PatchScanResult>();
    /// <summary>
    /// Rebuilt on every render. If two results share a patch Id, the later card's checkbox wins.
    /// </summary>
    private readonly Dictionary<string, CheckBox> _checkboxes = new();

    public MainPage()
    {
        InitializeComponent();
        // Loaded fires each time the page enters the visual tree, so returning to this page
        // rescans and runs the update check again.
        Loaded += OnLoaded;
    }

    /// <summary>
    /// The scan is awaited, so the update check starts only after the patch list has been rendered.
    /// That check is fire-and-forget.
    /// </summary>
    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        SetLicenseInfo();
        await RunScanAsync();

        // Check for updates silently in background
        _ = CheckForUpdateAsync();
    }

    /// <summary>
    /// With no stored license the text is left as it is. A trial shows days with plural handling:
    /// days = 1 gives "Trial - 1 day remaining", days = 5 gives "Trial - 5 days remaining". The
    /// warning brush applies at 2 days or fewer. Any other type shows the enum member's name.
    /// </summary>
    private void SetLicenseInfo()
    {
        var license = App.CredentialStore.LoadLicense();
        if (license == null) return;

        if (license.Type == LicenseType.Trial)
        {
            var days = license.DaysRemaining;
            LicenseInfoText.Text = $"Trial - {days} day{(days == 1 ? "" : "s")} remaining";
            LicenseInfoText.Foreground = days <= 2 ? BrushWarning : BrushMuted;

            // Show upgrade prompt prominently
            UpgradeText.Text = "Upgrade to keep your privacy protected →";
            UpgradeText.Visibility = Visibility.Visible;
        }
        else
        {
            LicenseInfoText.Text = license.Type.ToString();
        }
    }

    /// <summary>
    /// Any outcome other than UpToDate shows the banner. Exceptions are swallowed here, so the
    /// discarded task never faults.
    /// </summary>
    private async Task CheckForUpdateAsync()
    {
        try
        {
            var result = await App.UpdateService.CheckForUpdateAsync();
            // Available and Required both fall through. The result is stored before the banner is
            // built, so the install button has data to act on.
            if (result.Availability == UpdateAvailability.UpToDate) return;

            _pendingUpdate = result;
            ShowUpdateBanner(result);
        }
        catch
        {
            // Silently ignore update check failures — dashboard works fine regardless
        }
    }

    /// <summary>
    /// Rebuilds the banner's entire content on each call. Required updates get a warning tint,
    /// stronger border (alpha 180 vs 120), "Update Now" and no dismiss button. Optional updates get
    /// an info tint, a version comparison and a dismiss button.
    /// </summary>
    private void ShowUpdateBanner(UpdateCheckResult update)
    {
        var isRequired = update.Availability == UpdateAvailability.Required;

        var bannerBackground = isRequired
            ? BrushUpdateRequired
            : BrushUpdateOptional;

        var bannerBorder = isRequired
            ? WithAlpha("SrpWarning", 180)
            : WithAlpha("SrpInfo", 120);

        var title = isRequired ? "⚠ Required Update" : "✨ Update Available";

        var message = isRequired
            ? $"Version {update.AvailableVersion} is required. " +
              $"Please update to continue using Lordabex."
            : $"Version {update.AvailableVersion} is available " +
              $"(current: {update.CurrentVersion}).";

        var titleBlock = new TextBlock
        {
            Text          = title,
            FontSize      = 12,
            FontWeight    = Microsoft.UI.Text.FontWeights.SemiBold,
            Foreground    = isRequired ? BrushWarning : BrushOptional,
            Margin        = new Thickness(0, 0, 0, 2)
        };

        var messageBlock = new TextBlock
        {
            Text         = message,
            FontSize     = 11,
            Foreground   = BrushMuted,
            TextWrapping = TextWrapping.Wrap
        };

        var updateBtn = new Button
        {
            Content    = isRequired ? "Update Now" : "Install Update",
            FontSize   = 11,
            Padding    = new Thickness(12, 5, 12, 5),
            Background = isRequired
                ? WithAlpha("SrpWarning", 200)
                : WithAlpha("SrpInfo", 200),
            Foreground = BrushOptional,
            BorderThickness = new Thickness(0),
            CornerRadius    = new CornerRadius(4),
            Margin          = new Thickness(0, 8, 0, 0)
        };
        // The handler does not capture this update. It reads _pendingUpdate when clicked, so a
        // dismissed banner's button does nothing.
        updateBtn.Click += async (s, e) => await OnInstallUpdateClickAsync();

        var innerPanel = new StackPanel { Spacing = 0 };
        innerPanel.Children.Add(titleBlock);
        innerPanel.Children.Add(messageBlock);
        innerPanel.Children.Add(updateBtn);

        // Dismiss button only for optional updates
        UIElement content;
        // An optional banner is wrapped in a two-column grid. The star column takes the text and
        // button, and the auto column pins the dismiss button to the right.
        if (!isRequired)
        {
            var dismissBtn = new Button
            {
                Content         = "✕",
                FontSize        = 11,
                Padding         = new Thickness(6, 2, 6, 2),
                Background      = new SolidColorBrush(Colors.Transparent),
                Foreground      = BrushMuted,
                BorderThickness = new Thickness(0),
                VerticalAlignment   = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Right
            };

            var outerGrid = new Grid();
            outerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            outerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            Grid.SetColumn(innerPanel, 0);
            Grid.SetColumn(dismissBtn, 1);

            outerGrid.Children.Add(innerPanel);
            outerGrid.Children.Add(dismissBtn);
            content = outerGrid;

            // Clearing _pendingUpdate here also disarms the install button of this banner.
            dismissBtn.Click += (s, e) =>
            {
                UpdateBannerPanel.Visibility = Visibility.Collapsed;
                _pendingUpdate = null;
            };
        }
        else
        {
            content = innerPanel;
        }

        // Assigning Child replaces any earlier banner content, so repeated calls never stack
        // banners.
        UpdateBannerPanel.Background      = bannerBackground;
        UpdateBannerPanel.BorderBrush     = bannerBorder;
        UpdateBannerPanel.BorderThickness = new Thickness(1);
        UpdateBannerPanel.CornerRadius    = new CornerRadius(8);
        UpdateBannerPanel.Padding         = new Thickness(16);
        UpdateBannerPanel.Margin          = new Thickness(0, 0, 0, 8);
        UpdateBannerPanel.Child           = content;
        UpdateBannerPanel.Visibility      = Visibility.Visible;
    }

    /// <summary>
    /// The progress dialog's ShowAsync is not awaited, so the download runs while the dialog is
    /// open. Its Cancel button only signals the token passed to DownloadAndPrepareAsync. The dialog
    /// is hidden once the download returns. On failure an error dialog shows the message, or a
    /// generic one. On success InstallerPath is assumed non-null and handed to the installer
    /// launch.
    /// </summary>
    private async Task OnInstallUpdateClickAsync()
    {
        if (_pendingUpdate is null) return;

        var progress = new Microsoft.UI.Xaml.Controls.ContentDialog
        {
            Title        = "Downloading Update",
            Content      = "Please wait while the update is downloaded and verified...",
            XamlRoot     = this.XamlRoot,
            CloseButtonText = "Cancel"
        };

        var cts = new CancellationTokenSource();
        progress.CloseButtonClick += (s, e) => cts.Cancel();
        _ = progress.ShowAsync();

        var result = await App.UpdateService.DownloadAndPrepareAsync(
            _pendingUpdate,
            ct: cts.Token);

        progress.Hide();

        if (!result.Success)
        {
            var errorDialog = new Microsoft.UI.Xaml.Controls.ContentDialog
            {
                Title           = "Update Failed",
                Content         = result.ErrorMessage ?? "An unknown error occurred.",
                CloseButtonText = "OK",
                XamlRoot        = this.XamlRoot
            };
            await errorDialog.ShowAsync();
            return;
        }

        // Launch installer — this exits the app
        await App.UpdateService.LaunchInstallerAndExitAsync(result.InstallerPath!);
    }

    /// <summary>
    /// Resets the page to a scanning state first. The Fix button is disabled so it cannot act on
    /// stale results while the scan runs. The summary must run before the list is rendered. Both
    /// read the new _scanResults.
    /// </summary>
    private async Task RunScanAsync()
    {
        ScanSummaryText.Text = "Scanning your privacy settings...";
        ScanDetailText.Text = "";
        FixButton.IsEnabled = false;
        PatchListPanel.Children.Clear();
        _checkboxes.Clear();

        var patches = App.PatchCatalog.GetAll();
        _scanResults = await App.PatchEngine.ScanAsync(patches);

        UpdateSummary();
        RenderPatchList();
    }

    /// <summary>
    /// Counts only enabled patches, and Unknown counts as an issue. Example: five enabled with
    /// three Applied, one NotApplied and one Unknown gives "2 privacy issues found", "3 of 5
    /// enabled patches applied", and Fix enabled. With no enabled patches, total is 0, so the else
    /// branch shows "0 privacy issues found" with Fix disabled.
    /// </summary>
    private void UpdateSummary()
    {
        // Only count enabled patches
        var enabledResults = _scanResults
            .Where(r => App.PatchPreferences.IsEnabled(r.Patch.Id, r.Patch.Severity))
            .ToList();

        var notApplied = enabledResults.Count(r => r.Status == PatchStatus.NotApplied || r.Status == PatchStatus.Unknown);
        var applied    = enabledResults.Count(r => r.Status == PatchStatus.Applied);
        var total      = enabledResults.Count;

        if (notApplied == 0 && total > 0)
        {
            ScanSummaryText.Text = "Your privacy is protected";
            ScanDetailText.Text  = $"All {total} enabled patches applied";
            StatusBadge.Background = BrushSuccess;
            StatusBadgeText.Text = "Protected";
            FixButton.IsEnabled = false;
            FixButtonMain.Text  = "All clear";
            // Hides the Fix button's second text line when all is clear. If the button content is
            // not a StackPanel with a TextBlock second child, nothing changes.
            if (FixButton.Content is StackPanel sp && sp.Children.ElementAtOrDefault(1) is TextBlock sub)
                sub.Visibility = Visibility.Collapsed;
        }
        else
        {
            ScanSummaryText.Text = $"{notApplied} privacy issue{(notApplied == 1 ? "" : "s")} found";
            ScanDetailText.Text  = $"{applied} of {total} enabled patches applied";
            StatusBadge.Background = BrushDanger;
            StatusBadgeText.Text = "Issues found";
            FixButton.IsEnabled = notApplied > 0;
            FixButtonMain.Text  = "Fix my privacy";
            if (FixButton.Content is StackPanel sp && sp.Children.ElementAtOrDefault(1) is TextBlock sub)
                sub.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Every result is listed, disabled ones included, under a header per category. Groups sort by
    /// the category's string name, not its numeric value.
    /// </summary>
    private void RenderPatchList()
    {
        PatchListPanel.Children.Clear();
        _checkboxes.Clear();

        var grouped = _scanResults.GroupBy(r => r.Patch.Category).OrderBy(g => g.Key.ToString());

        foreach (var group in grouped)
        {
            PatchListPanel.Children.Add(new TextBlock
            {
                Text       = group.Key.ToString(),
                FontSize   = 11,
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                Foreground = BrushMuted,
                Margin     = new Thickness(0, 12, 0, 4)
            });

            foreach (var result in group)
                PatchListPanel.Children.Add(BuildPatchCard(result));
        }
    }

    /// <summary>
    /// Builds one card as a three-column grid: checkbox, info and status. Recommended patches get a
    /// bold name in the success brush. Advanced patches get the warning brush plus an extra warning
    /// line. All others use the plain text brush.
    /// </summary>
    private Border BuildPatchCard(PatchScanResult result)
    {
        var patch        = result.Patch;
        var isApplied    = result.Status == PatchStatus.Applied;
        var isEnabled    = App.PatchPreferences.IsEnabled(patch.Id, patch.Severity);

        var severityBrush = patch.Severity switch
        {
            PatchSeverity.Recommended => BrushRecommended,
            PatchSeverity.Advanced    => BrushAdvanced,
            _                         => BrushOptional
        };

        var nameWeight      = patch.Severity == PatchSeverity.Recommended
            ? Microsoft.UI.Text.FontWeights.SemiBold
            : Microsoft.UI.Text.FontWeights.Normal;

        // Status badge
        var statusLabel = isApplied ? "✓ Protected" : "⚠ Exposed";
        // Any status other than Applied, including Unknown, is shown as exposed.
        var statusColor = isApplied ? BrushSuccess : BrushDanger;

        // Enable/disable toggle — compact inline checkbox
        var checkbox = new CheckBox
        {
            IsChecked           = isEnabled,
            VerticalAlignment   = VerticalAlignment.Top,
            Margin              = new Thickness(0, 2, 12, 0),
            MinWidth            = 0
        };
        // IsChecked is set in the initializer before the handlers are attached, so building the
        // card does not trigger OnPatchCheckChanged. The map entry is how that handler later finds
        // this checkbox.
        _checkboxes[patch.Id] = checkbox;

        checkbox.Checked   += (s, e) => OnPatchCheckChanged(patch, true);
        checkbox.Unchecked += (s, e) => OnPatchCheckChanged(patch, false);

        // Layout: checkbox + info + status (status pinned to the right)
        var cardGrid = new Grid { Opacity = isEnabled ? 1.0 : 0.45 };
        cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });              // Checkbox
        cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // Info
        cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });              // Status

        var infoPanel = new StackPanel { Spacing = 2 };
        infoPanel.Children.Add(new TextBlock
        {
            Text         = patch.Name,
            FontSize     = 13,
            FontWeight   = nameWeight,
            Foreground   = severityBrush,
            TextWrapping = TextWrapping.Wrap
        });
        infoPanel.Children.Add(new TextBlock
        {
            Text         = patch.Description,
            FontSize     = 11,
            Foreground   = BrushMuted,
            TextWrapping = TextWrapping.Wrap
        });

        // Only Advanced patches carry this extra line, below the description.
        if (patch.Severity == PatchSeverity.Advanced)
        {
            infoPanel.Children.Add(new TextBlock
            {
                Text       = "⚠ Advanced - may affect system functionality",
                FontSize   = 10,
                Foreground = BrushWarning,
                Margin     = new Thickness(0, 2, 0, 0)
            });
        }

        // Notes are optional. A null or empty value adds no line.
        if (!string.IsNullOrEmpty(patch.Notes))
        {
            infoPanel.Children.Add(new TextBlock
            {
                Text         = "ℹ " + patch.Notes,
                FontSize     = 10,
                Foreground   = BrushMuted,
                Margin       = new Thickness(0, 2, 0, 0),
                TextWrapping = TextWrapping.Wrap,
                Opacity      = 0.7
            });
        }

        // Right side: status badge stacked above the Revert action
        var rightPanel = new StackPanel
        {
            Spacing = 4,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 0, 0)
        };

        rightPanel.Children.Add(new TextBlock
        {
            Text = statusLabel,
            FontSize = 11,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            Foreground = statusColor,
            HorizontalAlignment = HorizontalAlignment.Right
        });

        // Revert button — only shown when the patch is currently applied
        if (isApplied)
        {
            // Applied cards get a Revert button under the status label. Other cards show only the
            // label.
            var revertBtn = new Button
            {
                Content         = "Revert",
                FontSize        = 10,
                Padding         = new Thickness(8, 3, 8, 3),
                Background      = new SolidColorBrush(Colors.Transparent),
                Foreground      = BrushMuted,
                BorderBrush     = BrushMuted,
                BorderThickness = new Thickness(1),
                CornerRadius    = new CornerRadius(4),
                HorizontalAlignment = HorizontalAlignment.Right
            };
            // Goes through a confirmation dialog before anything is reverted.
            revertBtn.Click += async (s, e) => await OnRevertClickAsync(patch);
            rightPanel.Children.Add(revertBtn);
        }

        // Assemble with checkbox → info → status
        Grid.SetColumn(checkbox, 0);
        Grid.SetColumn(infoPanel, 1);
        Grid.SetColumn(rightPanel, 2);
        cardGrid.Children.Add(checkbox);
        cardGrid.Children.Add(infoPanel);
        cardGrid.Children.Add(rightPanel);

        // The checkbox must stay a direct child of cardGrid. OnPatchCheckChanged finds the grid
        // through VisualTreeHelper.GetParent to change its opacity.
        return new Border
        {
            Background      = BrushSurface,
            BorderBrush     = ResourceBrush("SrpBorder"),
            BorderThickness = new Thickness(1),
            CornerRadius    = new CornerRadius(8),
            Padding         = new Thickness(16),
            Margin          = new Thickness(0, 0, 0, 4),
            Child           = cardGrid
        };
    }

    /// <summary>
    /// Unchecking an applied patch asks whether to revert it. Confirming reverts it, saves the
    /// preference as disabled, and rescans, which rebuilds the cards. Cancelling sets IsChecked
    /// back to true, which raises Checked and re-enters here with enabled = true, so the preference
    /// stays enabled. Every other case saves the preference, refreshes the summary and dims or
    /// restores the card without a rescan.
    /// </summary>
    private async void OnPatchCheckChanged(PatchDefinition patch, bool enabled)
    {
        if (!enabled)
        {
            // If patch is currently applied, offer to revert
            var result = _scanResults.FirstOrDefault(r => r.Patch.Id == patch.Id);
            if (result?.Status == PatchStatus.Applied)
            {
                var dialog = new ContentDialog
                {
                    Title   = "Revert this patch?",
                    Content = $"'{patch.Name}' is currently applied. " +
                              $"Do you want to revert it to the Windows default?",
                    PrimaryButtonText   = "Yes, revert",
                    CloseButtonText     = "Keep it applied",
                    XamlRoot            = this.XamlRoot
                };

                var dialogResult = await dialog.ShowAsync();
                if (dialogResult == ContentDialogResult.Primary)
                {
                    // This path returns before the generic SetEnabled below, so the preference is
                    // written only once, after the revert.
                    var batch = await App.ActivityLog.RevertAsync([patch]);
                    App.PatchPreferences.SetEnabled(patch.Id, false);  // disable after revert
                    ShowLastAction(batch);
                    await RunScanAsync();
                }
                else
                {
                    // Revert the checkbox since user cancelled
                    if (_checkboxes.TryGetValue(patch.Id, out var cb))
                        cb.IsChecked = true;
                }
                return;
            }
        }

        App.PatchPreferences.SetEnabled(patch.Id, enabled);
        UpdateSummary();

        // Update card opacity
        if (_checkboxes.TryGetValue(patch.Id, out var checkbox) &&
            VisualTreeHelper.GetParent(checkbox) is Grid cardGrid)
        {
            cardGrid.Opacity = enabled ? 1.0 : 0.45;
        }
    }

    /// <summary>
    /// The button stays disabled until the rescan's UpdateSummary decides its state again, so a
    /// second click cannot start another batch mid-run. Any status other than Applied qualifies,
    /// which matches the NotApplied or Unknown issues counted in the summary.
    /// </summary>
    private async void FixButton_Click(object sender, RoutedEventArgs e)
    {
        FixButton.IsEnabled = false;
        FixButtonMain.Text = "Fixing...";
        ScanSummaryText.Text = "Applying privacy patches...";

        // Only apply patches that are enabled
        var actionable = _scanResults
            .Where(r => r.Status != PatchStatus.Applied &&
                        App.PatchPreferences.IsEnabled(r.Patch.Id, r.Patch.Severity))
            .Select(r => r.Patch)
            .ToList();

        var batch = await App.ActivityLog.ApplyAsync(actionable);

        ShowLastAction(batch);
        await RunScanAsync();
    }

    /// <summary>
    /// Reverts a single applied patch after confirmation.
    /// </summary>
    private async Task OnRevertClickAsync(PatchDefinition patch)
    {
        var dialog = new ContentDialog
        {
            Title               = "Revert patch?",
            Content             = $"This will restore the Windows default for '{patch.Name}'. " +
                                  $"Your privacy setting will be exposed until you re-apply it.",
            PrimaryButtonText   = "Revert",
            CloseButtonText     = "Cancel",
            XamlRoot            = this.XamlRoot
        };

        var result = await dialog.ShowAsync();
        if (result != ContentDialogResult.Primary) return;

        var batch = await App.ActivityLog.RevertAsync([patch]);
        // Disabling the patch after reverting keeps the next Fix from reapplying it. It also drops
        // the patch from the summary counts.
        App.PatchPreferences.SetEnabled(patch.Id, false);  // disable after revert
        ShowLastAction(batch);
        await RunScanAsync();
    }

    /// <summary>
    /// The panel tint follows the batch result. Any other result value falls back to the surface
    /// brush. Undo is offered only when the batch reports CanRevert. The history link is always
    /// shown.
    /// </summary>
    private void ShowLastAction(ActionBatch batch)
    {
        ActionChangeSummary.Text = batch.ChangeSummary;
        ActionVerification.Text  = batch.VerificationLine;

        LastActionPanel.Background = batch.Result switch
        {
            BatchResult.Success        => BrushSuccessMuted,
            BatchResult.PartialSuccess => BrushWarnMuted,
            BatchResult.Failure        => BrushErrorMuted,
            _                          => BrushSurface
        };

        RevertLastActionButton.Visibility = batch.CanRevert ? Visibility.Visible : Visibility.Collapsed;
        ViewInHistoryButton.Visibility    = Visibility.Visible;
        LastActionPanel.Visibility        = Visibility.Visible;
    }

    /// <summary>
    /// Acts on the activity log's latest batch, not on what the panel currently shows. Patches
    /// whose outcomes succeeded in the original batch are disabled, so Fix will not reapply them.
    /// The panel then shows the undo batch, whose own CanRevert decides whether the undo button
    /// stays visible.
    /// </summary>
    private async void RevertLastAction_Click(object sender, RoutedEventArgs e)
    {
        var batch = App.ActivityLog.Latest;
        if (batch == null || !batch.CanRevert) return;

        RevertLastActionButton.IsEnabled = false;
        var revert = await App.ActivityLog.UndoBatchAsync(batch);
        // These outcomes come from the batch being undone, not from the undo result.
        foreach (var item in batch.Outcomes.Where(o => o.Succeeded))
            App.PatchPreferences.SetEnabled(item.PatchId, false);
        ShowLastAction(revert);
        await RunScanAsync();
        await Task.Delay(50);  // let WinUI's dialog system fully release ContentDialogs
        RevertLastActionButton.IsEnabled = true;
    }

    /// <summary>
    /// Looks for the NavigationView among the window root grid's direct children and selects the
    /// menu item tagged "History". If the window content is not a Grid, or either element is
    /// missing, nothing happens.
    /// </summary>
    private void ViewInHistory_Click(object sender, RoutedEventArgs e)
    {
        // Navigate to History tab — handled by the NavigationView in MainWindow
        if (App.MainAppWindow?.Content is Grid gridRoot)
        {
            var nav = gridRoot.Children.OfType<NavigationView>().FirstOrDefault();
            if (nav != null)
            {
                var historyItem = nav.MenuItems
                    .OfType<NavigationViewItem>()
                    .FirstOrDefault(i => i.Tag as string == "History");
                if (historyItem != null) nav.SelectedItem = historyItem;
            }
        }
    }

    private void SettingsButton_Click(object sender, RoutedEventArgs e)
    {
        // Navigate to Settings via the footer NavigationViewItem — NavigationView.Navigate()
        // doesn't work for FooterMenuItems, so we select the item instead
        if (App.MainAppWindow?.Content is Grid gridRoot)
        {
            // Same lookup as the history link, but the search runs in the footer items.
            var nav = gridRoot.Children.OfType<NavigationView>().FirstOrDefault();
            if (nav != null)
            {
                var settingsItem = nav.FooterMenuItems
                    .OfType<NavigationViewItem>()
                    .FirstOrDefault(i => i.Tag as string == "Settings");
                if (settingsItem != null) nav.SelectedItem = settingsItem;
            }
        }
    }
}
