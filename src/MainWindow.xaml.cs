/*
 * Hosts either a navigation shell or a full-screen frame, chooses between them at startup from the
 * license check, and keeps the window's size and position in App.Settings. The constructor applies
 * the theme and places the window, then starts InitializeAsync without awaiting it.
 * InitializeAsync asks App.License for a startup state and tries recovery once after a first run.
 * It then either shows the shell, starting counter patches and the one-time telemetry prompt, or
 * puts FirstRunPage in the full-screen frame with an explanatory dialog. Every later move or
 * resize writes the bounds back to settings and saves them. App's services must be bootstrapped
 * before construction.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Graphics;

using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using WinRT.Interop;

using Lordabex.Core.Models;
using Lordabex.Core.Services;
using Lordabex.UI.Pages;

namespace Lordabex
{
    public sealed partial class MainWindow : Window
    {
        /// <summary>
        /// ApplyAppearance and SetWindowSize read App.Settings, so BootstrapServices must already
        /// have run. InitializeAsync is started and its task discarded, so the constructor returns
        /// before the license check finishes and nothing here observes its exceptions.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            ApplyAppearance();
            SetWindowSize();
            _ = InitializeAsync();
        }

        /// <summary>
        /// Applies the saved appearance mode to RootGrid through the theme service; it is internal,
        /// so code outside this class can call it again.
        /// </summary>
        internal void ApplyAppearance()
        {
            App.Theme.Apply(RootGrid, App.Settings.AppearanceMode);
        }

        private async Task InitializeAsync()
        {
            var result = await App.License.CheckOnStartupAsync();

            // Attempt recovery if the startup check returned FirstRun
            if (result.State == StartupLicenseState.FirstRun)
            {
                // The recovery result replaces the first one entirely; if it still reports
                // FirstRun, the default case shows FirstRunPage without any dialog.
                result = await App.License.RecoverAsync();
            }

            switch (result.State)
            {
                // These four states all count as usable. Counter patches start in the background
                // without being awaited, then the shell is shown, then the telemetry prompt, which
                // needs the shell's content in place.
                case StartupLicenseState.TrialActive:
                case StartupLicenseState.Licensed:
                case StartupLicenseState.RevalidationDueSoon:
                case StartupLicenseState.FingerprintRotated:
                    _ = App.CounterPatches.CheckAndApplyAsync();
                    ShowNavShell();
                    await ShowTelemetryPromptIfNeededAsync();
                    break;

                // Each blocking state puts FirstRunPage in the full-screen frame and then shows a
                // dialog. NavigateFullScreen does not change visibility, so which frame is visible
                // depends on its state in the markup or on an earlier HideNavShell call.
                case StartupLicenseState.RotationExhausted:
                    NavigateFullScreen(typeof(FirstRunPage));
                    await ShowInfoDialogAsync(
                        "License Limit Reached",
                        "Your license has been temporarily suspended due to too many revalidations this month. " +
                        "Please contact support at vendor.example/support to continue.");
                    break;

                // Revoked and ValidationFailed show the message from the license result when there
                // is one; the other blocking states use fixed text.
                case StartupLicenseState.LicenseRevoked:
                    NavigateFullScreen(typeof(FirstRunPage));
                    await ShowInfoDialogAsync(
                        "License Revoked",
                        result.Message ?? "Your license is no longer active. Please visit vendor.example for assistance.");
                    break;

                case StartupLicenseState.LicenseExpired:
                    NavigateFullScreen(typeof(FirstRunPage));
                    await ShowInfoDialogAsync(
                        "License Expired",
                        "Your license has expired. Please renew at vendor.example/pricing.");
                    break;

                case StartupLicenseState.TrialExpired:
                    NavigateFullScreen(typeof(FirstRunPage));
                    await ShowInfoDialogAsync(
                        "Trial Expired",
                        "Your trial has ended. Activate a license at vendor.example/pricing to continue.");
                    break;

                case StartupLicenseState.ValidationFailed:
                    NavigateFullScreen(typeof(FirstRunPage));
                    await ShowInfoDialogAsync(
                        "License Validation Required",
                        result.Message ?? "Unable to validate your license. Please check your internet connection and try again.");
                    break;

                // Any state not listed, including FirstRun after a recovery that did not succeed,
                // shows FirstRunPage with no dialog.
                default:
                    NavigateFullScreen(typeof(FirstRunPage));
                    break;
            }
        }

        /// <summary>
        /// Maps the selected item's Tag to a page. A selection that is not a NavigationViewItem, a
        /// non-string Tag or an unknown tag does nothing. Navigating only when the page differs
        /// keeps a duplicate entry off the frame's back stack.
        /// </summary>
        private void NavView_SelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
        {
            if (args.SelectedItem is not NavigationViewItem item) return;

            var tag = item.Tag as string;
            Type? pageType = tag switch
            {
                "Patches" => typeof(MainPage),
                "History" => typeof(ActivityLogPage),
                "Settings" => typeof(SettingsPage),
                _ => null
            };

            if (pageType is not null && NavFrame.CurrentSourcePageType != pageType)
                NavFrame.Navigate(pageType);
        }

        internal void ShowNavShell()
        {
            // The reverse of HideNavShell: the full-screen frame is collapsed before the shell
            // becomes visible.
            FullScreenFrame.Visibility = Visibility.Collapsed;
            NavView.Visibility = Visibility.Visible;
            // Setting SelectedItem raises NavView_SelectionChanged, which navigates to MainPage
            // when it is not already showing; MainPage is navigated to here only if it did not.
            NavView.SelectedItem = NavPatches;
            if (NavFrame.CurrentSourcePageType != typeof(MainPage))
                NavFrame.Navigate(typeof(MainPage));
        }

        /// <summary>
        /// Only swaps visibility and navigates nowhere; callers pair it with NavigateFullScreen to
        /// choose the page shown.
        /// </summary>
        internal void HideNavShell()
        {
            NavView.Visibility = Visibility.Collapsed;
            FullScreenFrame.Visibility = Visibility.Visible;
        }

        internal void NavigateFullScreen(Type pageType)
        {
            FullScreenFrame.Navigate(pageType);
        }

        internal void NavigateTo(Type pageType)
        {
            // The highlight is set to Patches whatever page type is passed. Its selection handler
            // may already have navigated to MainPage, which is then not pushed a second time.
            NavView.SelectedItem = NavPatches;
            if (NavFrame.CurrentSourcePageType != pageType)
                NavFrame.Navigate(pageType);
        }

        /// <summary>
        /// Offered at most once: HasShownPrompt gates it and SetOptInAndMarkShown records the
        /// answer. Without a XamlRoot it returns before marking the prompt shown, so it is offered
        /// again on a later launch.
        /// </summary>
        private async Task ShowTelemetryPromptIfNeededAsync()
        {
            if (App.Telemetry.HasShownPrompt) return;
            if (Content?.XamlRoot is null) return;

            var dialog = new ContentDialog
            {
                Title = "Help improve Lordabex",
                Content = new TextBlock
                {
                    Text = "Lordabex can send anonymous reports when a privacy patch fails to re-apply " +
                           "after a Windows update. Reports contain only the patch ID, error message, OS version, " +
                           "and your Lordabex version. No personal information or machine identifier is ever sent.\n\n" +
                           "You can change this anytime in Settings → Privacy.",
                    TextWrapping = TextWrapping.Wrap
                },
                PrimaryButtonText = "Send failure reports",
                CloseButtonText = "Don't send",
                DefaultButton = ContentDialogButton.Primary,
                XamlRoot = Content.XamlRoot
            };
            var result = await dialog.ShowAsync();
            // Anything but the primary button, including closing the dialog, is stored as opting
            // out, and the prompt is marked shown either way.
            App.Telemetry.SetOptInAndMarkShown(result == ContentDialogResult.Primary);
        }

        private async Task ShowInfoDialogAsync(string title, string message)
        {
            // A ContentDialog needs a XamlRoot; without one the dialog is skipped silently and the
            // caller continues as if it had been closed.
            if (Content?.XamlRoot is null) return;
            var dialog = new ContentDialog
            {
                Title = title,
                Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap },
                CloseButtonText = "OK",
                XamlRoot = Content.XamlRoot
            };
            await dialog.ShowAsync();
        }

        private void SetWindowSize()
        {
            var hwnd = WindowNative.GetWindowHandle(this);
            var windowId = Win32Interop.GetWindowIdFromWindow(hwnd);
            var appWindow = AppWindow.GetFromWindowId(windowId);

            const int absoluteMinWidth = 820;
            const int absoluteMinHeight = 950;
            // The minimums apply only when the window uses an OverlappedPresenter; the clamping
            // below still enforces them on the initial size.
            if (appWindow.Presenter is OverlappedPresenter presenter)
            {
                presenter.PreferredMinimumWidth = absoluteMinWidth;
                presenter.PreferredMinimumHeight = absoluteMinHeight;
            }

            // Proportional fallback: ~45% of the primary monitor's work area, clamped
            // between the layout's natural minimum and a screen-relative ceiling.
            var displayArea = DisplayArea.GetFromWindowId(windowId, DisplayAreaFallback.Primary);
            var workAreaWidth = displayArea.WorkArea.Width;
            var workAreaHeight = displayArea.WorkArea.Height;
            // For a 1920×1040 work area: width is min(864, 1536) = 864, above 820, so 864; height
            // is min(468, 936) = 468, raised to the 950 minimum.
            var defaultWidth = Math.Max(absoluteMinWidth, Math.Min((int)(workAreaWidth * 0.45), (int)(workAreaWidth * 0.8)));
            var defaultHeight = Math.Max(absoluteMinHeight, Math.Min((int)(workAreaHeight * 0.45), (int)(workAreaHeight * 0.9)));

            // Restore saved size/position, fall back to adaptive default and center on primary monitor
            var settings = App.Settings;
            // A saved width or height of zero or less means none was stored, so the computed
            // default is used.
            int w = settings.WindowWidth > 0 ? settings.WindowWidth : defaultWidth;
            int h = settings.WindowHeight > 0 ? settings.WindowHeight : defaultHeight;

            // Clamp to current display work area
            w = Math.Min(Math.Max(w, absoluteMinWidth), workAreaWidth);
            h = Math.Min(Math.Max(h, absoluteMinHeight), workAreaHeight);

            int x, y;
            // A saved position is used only when both coordinates are non-negative; otherwise,
            // including a position left of or above the display's origin, the window is centred.
            if (settings.WindowX >= 0 && settings.WindowY >= 0)
            {
                x = settings.WindowX;
                y = settings.WindowY;
            }
            else
            {
                // Centres within the work area offset by its origin. For example, a 1920-wide area
                // and w = 864 give x = 528 plus WorkArea.X.
                x = (workAreaWidth - w) / 2 + displayArea.WorkArea.X;
                y = (workAreaHeight - h) / 2 + displayArea.WorkArea.Y;
            }

            // Ensure window stays within work area origin and does not exceed right/bottom edges
            x = Math.Max(displayArea.WorkArea.X, Math.Min(x, displayArea.WorkArea.X + workAreaWidth - w));
            y = Math.Max(displayArea.WorkArea.Y, Math.Min(y, displayArea.WorkArea.Y + workAreaHeight - h));

            appWindow.MoveAndResize(new RectInt32(x, y, w, h));
            appWindow.SetIcon(Path.Combine(AppContext.BaseDirectory, "Assets", "Lordabex.ico"));

            // Save size/position on change
            appWindow.Changed += OnAppWindowChanged;
        }

        private void OnAppWindowChanged(AppWindow sender, AppWindowChangedEventArgs args)
        {
            // Each change event reporting a size or position change saves settings straight away,
            // with no batching.
            if (args.DidSizeChange || args.DidPositionChange)
                SaveWindowSize(sender);
        }

        private static void SaveWindowSize(AppWindow appWindow)
        {
            // Position and Size are the outer bounds in screen pixels, the same units
            // MoveAndResize takes, so saved values restore directly on the next launch.
            var pos = appWindow.Position;
            var size = appWindow.Size;
            App.Settings.WindowX = pos.X;
            App.Settings.WindowY = pos.Y;
            App.Settings.WindowWidth = size.Width;
            App.Settings.WindowHeight = size.Height;
            App.Settings.Save();
        }
    }
}
