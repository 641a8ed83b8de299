/*
 * Runs the first-launch page. Each button disables the inputs, awaits a call on App.License, then
 * re-enables them. A returned license switches the main window to its navigation shell; otherwise
 * the returned message is shown, or fixed text if it is null. A failed trial request may also open
 * an upgrade link through the system launcher.
 */
using Lordabex.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;

namespace Lordabex.UI.Pages;

/// <summary>
/// First launch: user starts a trial or activates with a license key.
/// </summary>
public sealed partial class FirstRunPage : Page
{
    public FirstRunPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Success is judged only by result.License being non-null; Message and UpgradeUrl matter only
    /// on failure.
    /// </summary>
    private async void TrialButton_Click(object sender, RoutedEventArgs e)
    {
        SetLoading(true);
        ClearError();
        var result = await App.License.RequestTrialAsync();
        // Loading is turned off before branching, so the controls are enabled again when the error
        // is shown.
        SetLoading(false);
        if (result.License != null)
        {
            NavigateToMain();
            return;
        }
        ShowError(result.Message ?? "Could not start trial. Please try again.");
        // Open the upgrade page when the backend offers one.
        if (result.UpgradeUrl != null)
            await Windows.System.Launcher.LaunchUriAsync(new Uri(result.UpgradeUrl));
    }

    private async void ActivateButton_Click(object sender, RoutedEventArgs e)
    {
        // Trimming makes a whitespace-only key count as empty, so it is rejected here and never
        // sent to ActivateAsync.
        var key = LicenseKeyBox.Text?.Trim();
        if (string.IsNullOrEmpty(key))
        {
            ShowError("Please enter your license key.");
            return;
        }
        SetLoading(true);
        ClearError();
        var result = await App.License.ActivateAsync(key);
        SetLoading(false);
        if (result.License != null)
        {
            NavigateToMain();
            return;
        }
        ShowError(result.Message ?? "Activation failed. Please check your license key.");
    }

    private void SetLoading(bool loading)
    {
        TrialButton.IsEnabled = !loading;
        ActivateButton.IsEnabled = !loading;
        LicenseKeyBox.IsEnabled = !loading;
        // The trial button's text blocks are found by name inside its StackPanel content. If
        // either is missing, only the enabled state changes.
        if (TrialButton.Content is StackPanel sp)
        {
            if (sp.FindName("TrialButtonMain") is TextBlock mainTb) mainTb.Text = loading ? "Please wait…" : "Start free trial";
            if (sp.FindName("TrialButtonSub") is TextBlock subTb) subTb.Visibility = loading ? Visibility.Collapsed : Visibility.Visible;
        }
        ActivateButton.Content = loading ? "Please wait…" : "Activate";
    }

    private void ShowError(string message)
    {
        ErrorText.Text = message;
        ErrorText.Visibility = Visibility.Visible;
    }

    private void ClearError()
    {
        ErrorText.Text = string.Empty;
        ErrorText.Visibility = Visibility.Collapsed;
    }

    private static void NavigateToMain()
    {
        // If the main window is not a MainWindow, nothing happens and this page stays visible.
        if (App.MainAppWindow is MainWindow mw)
            mw.ShowNavShell();
    }
}
