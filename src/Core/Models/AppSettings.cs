using Microsoft.Win32;

namespace Lordabex.Core.Models
{
    /// <summary>
    /// Persistent user settings. Stored in the registry under
    /// HKEY_CURRENT_USER\SOFTWARE\Selsavia\Lordabex
    /// </summary>
    public sealed class AppSettings
    {
        /// <summary>Whether to show active changes only or all patches + advanced controls.</summary>
        public ViewMode ViewMode { get; set; } = ViewMode.Standard;

        /// <summary>Whether Lordabex starts with Windows.</summary>
        public bool RunOnStartup { get; set; } = false;

        /// <summary>Minimize to tray instead of closing when the X is clicked.</summary>
        public bool MinimizeToTray { get; set; } = true;

        /// <summary>Show balloon notifications in the system tray.</summary>
        public bool ShowNotifications { get; set; } = true;

        /// <summary>
        /// Whether the one-time device scan task is registered. Off by default.
        /// </summary>
        public bool DeviceScanEnabled { get; set; } = false;

        /// <summary>
        /// Manual theme override. <see cref="AppearanceMode.System"/> follows the
        /// operating system's light/dark preference.
        /// </summary>
        public AppearanceMode AppearanceMode { get; set; } = AppearanceMode.System;

        /// <summary>
        /// Theme to apply. Defaults to lordabex-default.
        /// </summary>
        public string ThemeName { get; set; } = "lordabex-default";

        // ── Window position (persisted between launches) ──────────────────────

        public int WindowX      { get; set; } = -1;
        /// <summary>
        /// -1 is both the default and the value Load falls back to when nothing is stored, for all
        /// four window values.
        /// </summary>
        public int WindowY      { get; set; } = -1;
        public int WindowWidth  { get; set; } = -1;
        public int WindowHeight { get; set; } = -1;

        // ── Persistence ───────────────────────────────────────────────────────

        private const string RegistryKey = @"SOFTWARE\Selsavia\Lordabex";

        /// <summary>
        /// Bools are written as 1/0 DWORDs and enums as their int values, because Load casts each
        /// stored value to int. Any exception is swallowed, so a failed save leaves the registry
        /// unchanged or partly written.
        /// </summary>
        public void Save()
        {
            try
            {
                // Opens the key if it exists and creates it otherwise.
                using var key = Registry.CurrentUser.CreateSubKey(RegistryKey);
                key.SetValue(nameof(ViewMode),          (int)ViewMode);
                key.SetValue(nameof(RunOnStartup),      RunOnStartup ? 1 : 0);
                key.SetValue(nameof(MinimizeToTray),    MinimizeToTray ? 1 : 0);
                key.SetValue(nameof(ShowNotifications), ShowNotifications ? 1 : 0);
                key.SetValue(nameof(DeviceScanEnabled), DeviceScanEnabled ? 1 : 0);
                key.SetValue(nameof(AppearanceMode),    (int)AppearanceMode);
                key.SetValue(nameof(ThemeName),         ThemeName);
                key.SetValue(nameof(WindowX),           WindowX);
                key.SetValue(nameof(WindowY),           WindowY);
                key.SetValue(nameof(WindowWidth),       WindowWidth);
                key.SetValue(nameof(WindowHeight),      WindowHeight);
            }
            catch { /* non-fatal — settings are a convenience */ }
        }

        /// <summary>
        /// A missing value falls back to the same default as its property. Only a stored 1 counts
        /// as true. An exception anywhere, such as a value of the wrong registry type failing the
        /// int cast, discards every stored setting and returns all defaults. An AppearanceMode
        /// outside the enum becomes System.
        /// </summary>
        public static AppSettings Load()
        {
            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(RegistryKey);
                // Null when the key has never been written, for example before the first Save.
                if (key is null) return new AppSettings();

                return new AppSettings
                {
                    ViewMode          = (ViewMode)(int)(key.GetValue(nameof(ViewMode))          ?? 0),
                    RunOnStartup      = (int)(key.GetValue(nameof(RunOnStartup))      ?? 0) == 1,
                    MinimizeToTray    = (int)(key.GetValue(nameof(MinimizeToTray))    ?? 1) == 1,
                    ShowNotifications = (int)(key.GetValue(nameof(ShowNotifications)) ?? 1) == 1,
                    DeviceScanEnabled = (int)(key.GetValue(nameof(DeviceScanEnabled)) ?? 0) == 1,
                    AppearanceMode    = Enum.IsDefined(typeof(AppearanceMode),
                                            (int)(key.GetValue(nameof(AppearanceMode)) ?? 0))
                                        ? (AppearanceMode)(int)(key.GetValue(nameof(AppearanceMode)) ?? 0)
                                        : AppearanceMode.System,
                    ThemeName         = key.GetValue(nameof(ThemeName))         as string ?? "lordabex-default",
                    WindowX           = (int)(key.GetValue(nameof(WindowX))           ?? -1),
                    WindowY           = (int)(key.GetValue(nameof(WindowY))           ?? -1),
                    WindowWidth       = (int)(key.GetValue(nameof(WindowWidth))       ?? -1),
                    WindowHeight      = (int)(key.GetValue(nameof(WindowHeight))      ?? -1),
                };
            }
            catch { return new AppSettings(); }
        }
    }

    /// <summary>
    /// Persisted as an int, so reordering or inserting members changes what existing stored values
    /// mean.
    /// </summary>
    public enum ViewMode { Standard, Advanced }

    /// <summary>
    /// Persisted as an int; keep member order stable, since out-of-range values load as System.
    /// </summary>
    public enum AppearanceMode { System, Light, Dark }
}
