/*
 * Shows the app-wide activity log as a list of cards, newest first, and keeps that list in step
 * with the log while the page is loaded. Render clears the panel and rebuilds every card from
 * App.ActivityLog each time it runs, whether on load, on each LogChanged event or after a clear.
 * Each card has a header whose badge colour comes from the batch's result and action type, and a
 * collapsed details panel with one row per patch outcome and its before and after values. Copy,
 * Export All and Clear History go back to the log for text or to empty it, then use the clipboard
 * or re-render.
 */
using System;
using System.Linq;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Lordabex.Core.Models;
using Windows.ApplicationModel.DataTransfer;

namespace Lordabex.UI.Pages;

public sealed partial class ActivityLogPage : Page
{
    // ── Theme brush helpers ──

    private static SolidColorBrush ResourceBrush(string key) =>
        (SolidColorBrush)Application.Current.Resources[key];

    /// <summary>
    /// Keeps the RGB of the theme brush and swaps in a new alpha (0 to 255). For example, 20 gives
    /// about 8% opacity and 180 about 71%. Each call allocates a new brush rather than sharing the
    /// resource.
    /// </summary>
    private static SolidColorBrush WithAlpha(string key, byte alpha)
    {
        // The cast in ResourceBrush assumes the key exists and holds a SolidColorBrush, so a
        // missing or differently typed resource fails here.
        var c = ResourceBrush(key).Color;
        return new SolidColorBrush(Windows.UI.Color.FromArgb(alpha, c.R, c.G, c.B));
    }

    // Convenience aliases – all resolve at call-time so they are always theme-correct.
    private static SolidColorBrush BrushSuccess => ResourceBrush("SrpSuccess");
    private static SolidColorBrush BrushWarning => ResourceBrush("SrpWarning");
    private static SolidColorBrush BrushDanger  => ResourceBrush("SrpDanger");
    private static SolidColorBrush BrushMuted   => ResourceBrush("SrpTextMuted");
    private static SolidColorBrush BrushSurface => ResourceBrush("SrpSurface");
    private static SolidColorBrush BrushSurfaceAlt => ResourceBrush("SrpSurfaceInset");

    // Semi-transparent badge fills  (an accent colour at low alpha)
    private static SolidColorBrush BrushSuccessMuted => WithAlpha("SrpSuccess", 20);
    /// <summary>
    /// Badge fills are rebuilt on every access, like the other aliases, so a card built after a
    /// theme switch picks up the new accent.
    /// </summary>
    private static SolidColorBrush BrushWarnMuted    => WithAlpha("SrpWarning", 20);
    private static SolidColorBrush BrushErrorMuted   => WithAlpha("SrpDanger", 20);
    // Auto-fix badge always uses the theme accent regardless of batch result
    private static SolidColorBrush BrushAuto         => ResourceBrush("SrpAccent");

    // ── Lifecycle ──

    public ActivityLogPage()
    {
        InitializeComponent();
        // Subscribing in Loaded rather than here pairs with the Unloaded unsubscribe, so a page
        // that is unloaded and loaded again listens exactly once.
        Loaded += OnLoaded;
        // The app-wide log outlives this page, so the page listens to it only while it is loaded.
        Unloaded += (_, _) => App.ActivityLog.LogChanged -= OnLogChanged;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        App.ActivityLog.LogChanged += OnLogChanged;
        // The first render happens only after subscribing, so a change made between construction
        // and load is still shown.
        Render();
    }

    /// <summary>
    /// TryEnqueue runs Render on the page's own dispatcher queue, so controls are only touched from
    /// their UI thread even if LogChanged is raised elsewhere.
    /// </summary>
    private void OnLogChanged(object? sender, EventArgs e) => DispatcherQueue.TryEnqueue(Render);

    private void Render()
    {
        // The whole list is rebuilt on each change, which also resets every card's Details panel
        // to collapsed.
        BatchListPanel.Children.Clear();

        // Newest first for display
        var batches = App.ActivityLog.Batches.Reverse().ToList();
        var count   = batches.Count;
        // A count of 1 reads "1 action", and 0 or 2 read "0 actions" and "2 actions".
        BatchCountText.Text = $"{count} {(count == 1 ? "action" : "actions")}";

        // Both buttons hide when the log is empty, so there is nothing to export or clear.
        ExportAllButton.Visibility    = count > 0 ? Visibility.Visible : Visibility.Collapsed;
        ClearHistoryButton.Visibility = count > 0 ? Visibility.Visible : Visibility.Collapsed;

        // Reversion badge: succeeded outcomes across all auto-reapply batches,
        // not the count of auto-reapply batches.
        var reversionCount = batches
            .Where(b => b.ActionType == BatchActionType.AutoReapply)
            .SelectMany(b => b.Outcomes)
            .Count(o => o.Succeeded);
        // For example, one auto-reapply batch with 2 succeeded outcomes and another with 1
        // succeeded and 1 failed give 3, shown as "3 reversions caught".
        if (reversionCount > 0)
        {
            ReversionCountText.Text = $"{reversionCount} {(reversionCount == 1 ? "reversion" : "reversions")} caught";
            ReversionCountBadge.Visibility = Visibility.Visible;
        }
        else
        {
            ReversionCountBadge.Visibility = Visibility.Collapsed;
        }

        // The early return skips the card loop; the header text and buttons are already set to
        // match a count of zero.
        if (count == 0)
        {
            BatchListPanel.Children.Add(BuildEmptyState());
            return;
        }

        foreach (var batch in batches)
            BatchListPanel.Children.Add(BuildBatchCard(batch));
    }

    // ── Empty state ──

    private static Border BuildEmptyState()
    {
        // The 48-pixel top padding pushes the placeholder down from the page header.
        var root = new Border { Padding = new Thickness(0, 48, 0, 0) };
        var content = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, Spacing = 8 };
        content.Children.Add(new TextBlock
        {
            Text = "No activity yet",
            FontSize = 16,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            Foreground = BrushMuted,
            HorizontalAlignment = HorizontalAlignment.Center
        });
        content.Children.Add(new TextBlock
        {
            Text = "Actions you take on the Patches screen will appear here.",
            FontSize = 12,
            Foreground = WithAlpha("SrpTextMuted", 180),
            HorizontalAlignment = HorizontalAlignment.Center
        });
        root.Child = content;
        return root;
    }

    // ── Batch card ──

    private Border BuildBatchCard(ActionBatch batch)
    {
        // The result picks the strong colour used for the type badge. Any value outside the three
        // known results falls back to muted text.
        var resultColor = batch.Result switch
        {
            BatchResult.Success        => BrushSuccess,
            BatchResult.PartialSuccess => BrushWarning,
            BatchResult.Failure        => BrushDanger,
            _                          => BrushMuted
        };
        // The pale card background follows the same result mapping. Unknown results get the plain
        // surface brush instead of a tinted one.
        var resultMuted = batch.Result switch
        {
            BatchResult.Success        => BrushSuccessMuted,
            BatchResult.PartialSuccess => BrushWarnMuted,
            BatchResult.Failure        => BrushErrorMuted,
            _                          => BrushSurface
        };
        // Auto-reapply badges always use the accent. Fix and Revert badges take the result colour,
        // so a partially successful Fix gets a warning-coloured badge on a warning-tinted card.
        var typeColor = batch.ActionType == BatchActionType.AutoReapply
            ? BrushAuto
            : resultColor;
        var typeLabel = batch.ActionType switch
        {
            BatchActionType.Fix         => "Fix",
            BatchActionType.Revert      => "Revert",
            BatchActionType.AutoReapply => "Auto-fix",
            _                           => "Action"
        };

        // ── Diff panel ──
        var diffPanel = new StackPanel { Spacing = 6, Margin = new Thickness(0, 12, 0, 0), Visibility = Visibility.Collapsed };
        // Outcome rows are built up front even though the panel starts collapsed, so expanding
        // only flips visibility.
        foreach (var outcome in batch.Outcomes)
            diffPanel.Children.Add(BuildOutcomeRow(outcome));

        // ── Expand button ──
        var expandButton = new Button
        {
            Content = "▸ Details",
            FontSize = 11,
            Padding = new Thickness(8, 3, 8, 3),
            Background = new SolidColorBrush(Colors.Transparent),
            Foreground = BrushMuted,
            BorderBrush = BrushMuted,
            BorderThickness = new Thickness(1),
            CornerRadius = new Microsoft.UI.Xaml.CornerRadius(4)
        };
        // The lambda captures this card's own button and panel, so each card toggles
        // independently.
        expandButton.Click += (_, _) => ToggleDiff(expandButton, diffPanel);

        // ── Copy button ──
        var copyButton = new Button
        {
            Content = "Copy",
            FontSize = 11,
            Padding = new Thickness(8, 3, 8, 3),
            Background = new SolidColorBrush(Colors.Transparent),
            Foreground = BrushMuted,
            BorderBrush = BrushMuted,
            BorderThickness = new Thickness(1),
            CornerRadius = new Microsoft.UI.Xaml.CornerRadius(4)
        };
        // The batch is captured per card, so Copy exports only the batch shown on that card.
        copyButton.Click += (_, _) => CopyBatch(batch);

        // ── Header grid ──
        var headerGrid = new Grid();
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // The star column in the middle takes the spare width, which pushes the right-hand group
        // to the card's right edge.
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // Left: badge + summary + verification
        var left = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10, VerticalAlignment = VerticalAlignment.Center };

        var typeBadge = new Border
        {
            Background = typeColor,
            CornerRadius = new Microsoft.UI.Xaml.CornerRadius(4),
            Padding = new Thickness(6, 2, 6, 2),
            VerticalAlignment = VerticalAlignment.Center,
            Child = new TextBlock
            {
                Text = typeLabel,
                FontSize = 10,
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Colors.White)
            }
        };
        left.Children.Add(typeBadge);

        var summaryStack = new StackPanel { Spacing = 1 };
        summaryStack.Children.Add(new TextBlock
        {
            Text = batch.ChangeSummary,
            FontSize = 13,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            Foreground = ResourceBrush("SrpText")
        });
        summaryStack.Children.Add(new TextBlock
        {
            Text = batch.VerificationLine,
            FontSize = 11,
            Foreground = BrushMuted
        });
        left.Children.Add(summaryStack);
        // Column 0 is also the default; it is set explicitly to mirror column 2 for the right
        // group.
        Grid.SetColumn(left, 0);

        // Right: timestamp + buttons
        var right = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, VerticalAlignment = VerticalAlignment.Center };
        right.Children.Add(new TextBlock
        {
            Text = batch.Timestamp.ToString("yyyy-MM-dd HH:mm:ss"),
            FontSize = 11,
            Foreground = BrushMuted,
            VerticalAlignment = VerticalAlignment.Center
        });
        right.Children.Add(expandButton);
        right.Children.Add(copyButton);
        Grid.SetColumn(right, 2);

        headerGrid.Children.Add(left);
        headerGrid.Children.Add(right);

        // ── Card assembly ──
        var stack = new StackPanel { Spacing = 0 };
        stack.Children.Add(headerGrid);
        stack.Children.Add(diffPanel);

        // The outer border carries the tint, outline and spacing between cards; the inner border
        // only adds padding around the content.
        return new Border
        {
            Background = resultMuted,
            BorderBrush = WithAlpha("SrpBorder", 60),
            BorderThickness = new Thickness(1),
            CornerRadius = new Microsoft.UI.Xaml.CornerRadius(8),
            Margin = new Thickness(0, 0, 0, 4),
            Child = new Border
            {
                Padding = new Thickness(16),
                Child = stack
            }
        };
    }

    // ── Outcome row (diff detail) ──

    private Border BuildOutcomeRow(PatchOutcome outcome)
    {
        // The icon and its colour follow Succeeded alone; the error text is added separately
        // below.
        var icon = outcome.Succeeded ? "✓" : "✗";
        var iconColor = outcome.Succeeded ? BrushSuccess : BrushDanger;

        var container = new StackPanel { Spacing = 4 };

        var headerRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        headerRow.Children.Add(new TextBlock
        {
            Text = icon,
            FontSize = 12,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            Foreground = iconColor,
            VerticalAlignment = VerticalAlignment.Center
        });
        headerRow.Children.Add(new TextBlock
        {
            Text = outcome.PatchName,
            FontSize = 12,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            Foreground = ResourceBrush("SrpText"),
            VerticalAlignment = VerticalAlignment.Center
        });
        // An error message is shown only for a failed outcome that has one. A failure with a null
        // Error shows just the cross and name.
        if (!outcome.Succeeded && outcome.Error is not null)
        {
            headerRow.Children.Add(new TextBlock
            {
                Text = "- " + outcome.Error,
                FontSize = 11,
                Foreground = BrushDanger,
                VerticalAlignment = VerticalAlignment.Center
            });
        }
        container.Children.Add(headerRow);

        foreach (var diff in outcome.Diffs)
        {
            // The 20-pixel left margin indents each diff under its outcome header.
            var diffGrid = new Grid { Margin = new Thickness(20, 0, 0, 0) };
            // The action description gets a fixed 220-pixel column; Before and After split the
            // remaining width equally.
            diffGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(220) });
            diffGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            diffGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var actionText = new TextBlock
            {
                Text = diff.ActionDescription,
                FontSize = 10,
                Foreground = BrushMuted,
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.Wrap
            };

            var beforeStack = new StackPanel { Margin = new Thickness(8, 0, 0, 0) };
            beforeStack.Children.Add(new TextBlock { Text = "Before", FontSize = 9, Foreground = BrushMuted, Opacity = 0.7 });
            beforeStack.Children.Add(new TextBlock
            {
                Text = diff.Before,
                FontSize = 11,
                Foreground = BrushDanger,
                FontFamily = new FontFamily("Consolas"),
                TextWrapping = TextWrapping.Wrap
            });

            var afterStack = new StackPanel { Margin = new Thickness(8, 0, 0, 0) };
            afterStack.Children.Add(new TextBlock { Text = "After", FontSize = 9, Foreground = BrushMuted, Opacity = 0.7 });
            afterStack.Children.Add(new TextBlock
            {
                Text = diff.After,
                FontSize = 11,
                Foreground = BrushSuccess,
                FontFamily = new FontFamily("Consolas"),
                TextWrapping = TextWrapping.Wrap
            });

            Grid.SetColumn(beforeStack, 1);
            Grid.SetColumn(afterStack, 2);
            // actionText sets no column, so it sits in column 0 by default.
            diffGrid.Children.Add(actionText);
            diffGrid.Children.Add(beforeStack);
            diffGrid.Children.Add(afterStack);
            container.Children.Add(diffGrid);
        }

        return new Border
        {
            Background = BrushSurfaceAlt,
            BorderBrush = WithAlpha("SrpBorder", 40),
            BorderThickness = new Thickness(1),
            CornerRadius = new Microsoft.UI.Xaml.CornerRadius(6),
            Padding = new Thickness(12, 8, 12, 8),
            Child = container
        };
    }

    // ── Helpers ──

    private static void ToggleDiff(Button button, StackPanel diffPanel)
    {
        // The current state is read from the panel itself rather than a separate flag, so the
        // arrow and the panel cannot drift apart.
        bool wasVisible = diffPanel.Visibility == Visibility.Visible;
        diffPanel.Visibility = wasVisible ? Visibility.Collapsed : Visibility.Visible;
        button.Content = wasVisible ? "▸ Details" : "▾ Details";
    }

    private void CopyBatch(ActionBatch batch)
    {
        // The text comes from the log's exporter, so the copied format is defined there, not on
        // this page.
        var text = App.ActivityLog.ExportBatchAsText(batch);
        var dp = new DataPackage();
        dp.SetText(text);
        Clipboard.SetContent(dp);
    }

    private void ExportAll_Click(object sender, RoutedEventArgs e)
    {
        var text = App.ActivityLog.ExportAllAsText();
        var dp = new DataPackage();
        dp.SetText(text);
        Clipboard.SetContent(dp);

        // The label change is the only feedback that the copy happened; a one-shot two-second
        // timer restores it.
        ExportAllButton.Content = "Copied!";
        var timer = DispatcherQueue.CreateTimer();
        timer.Interval = System.TimeSpan.FromSeconds(2);
        timer.IsRepeating = false;
        // Stop is called even though IsRepeating is false, so the timer does not tick again.
        timer.Tick += (t, _) =>
        {
            ExportAllButton.Content = "Export All";
            t.Stop();
        };
        timer.Start();
    }

    /// <summary>
    /// async void is needed for an event handler that awaits the dialog.
    /// </summary>
    private async void ClearHistory_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new ContentDialog
        {
            Title = "Clear history?",
            Content = "This will remove all activity from this session. This cannot be undone.",
            PrimaryButtonText = "Clear",
            CloseButtonText = "Cancel",
            XamlRoot = XamlRoot
        };
        var result = await dialog.ShowAsync();
        // Only the Clear button clears the log. Cancel, closing the dialog or pressing Escape
        // leaves the log unchanged.
        if (result == ContentDialogResult.Primary)
        {
            App.ActivityLog.Clear();
            // Render is called directly so the page shows the empty state as soon as Clear
            // returns.
            Render();
        }
    }
}
