/*
 * Starts the WinUI application in one of two modes, chosen from the launch and command-line
 * arguments. OnLaunched first sets up Serilog logging. In verify mode it loads the patch catalog,
 * builds a local engine and preference service, hands them to VerifyModeRunner and exits without
 * opening a window. Otherwise BootstrapServices builds every service, patch preferences are
 * migrated, and the main window opens. Services are exposed as static properties that other code
 * reads through App. One HttpClient is built here and passed to several of them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Serilog;

using Lordabex.Core.Models;
using Lordabex.Core.Services;

namespace Lordabex
{
    public partial class App : Application, IXamlMetadataProvider
    {
        /// <summary>
        /// The main window, also published through MainAppWindow once it has been created.
        /// </summary>
        private Window? _window;

        /// <summary>
        /// The `= null!` only silences nullable warnings: each of these properties stays null until
        /// BootstrapServices assigns it, and in verify mode it is never assigned.
        /// </summary>
        public static IThemeService Theme { get; private set; } = null!;
        public static IFingerprintService Fingerprint { get; private set; } = null!;
        public static IPlatformApiClient PlatformApi { get; private set; } = null!;
        public static ICredentialStoreService CredentialStore { get; private set; } = null!;
        public static ILicenseService License { get; private set; } = null!;
        public static AppSettings Settings { get; private set; } = null!;
        /// <summary>
        /// Assigned in OnLaunched only after the MainWindow constructor returns, so it is still
        /// null while that constructor and anything it starts synchronously run.
        /// </summary>
        public static Window? MainAppWindow { get; private set; }
        public static IPatchCatalogService PatchCatalog { get; private set; } = null!;
        public static IPatchEngine PatchEngine { get; private set; } = null!;
        public static IPatchPreferenceService PatchPreferences { get; private set; } = null!;
        public static ITelemetryService Telemetry { get; private set; } = null!;
        public static ActivityLogService ActivityLog { get; private set; } = null!;
        public static IUpdateService UpdateService { get; private set; } = null!;
        public static CounterPatchService CounterPatches { get; private set; } = null!;

        public App()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The override is async void, so nothing awaits it; an exception after the first await
        /// surfaces on the synchronization context rather than to a caller.
        /// </summary>
        protected override async void OnLaunched(LaunchActivatedEventArgs args)
        {
            // Logging comes first so both modes write to their own log file from the first step;
            // IsVerifyMode is evaluated here and again just below.
            InitializeLogging(IsVerifyMode(args));

            if (IsVerifyMode(args))
            {
                // Verify mode never calls BootstrapServices or creates a window; Exit ends the app
                // once the runner's task completes.
                await RunVerifyModeAsync();
                Exit();
                return;
            }

            BootstrapServices();
            // Needs PatchPreferences, so it must follow BootstrapServices, and it finishes before
            // MainWindow's constructor starts the license check and page setup.
            PatchPreferences.MigrateToHklm();
            _window = new MainWindow();
            MainAppWindow = _window;
            _window.Activate();
        }

        // ============================================================
        // Logging infrastructure
        // Serilog: interactive → logs/lordabex-.log
        //          verify   → logs/lordabex-verify-.log
        //          (rolling daily, 7 files retained, 1GB cap, shared file access)
        // All sinks enrich with Mode={interactive|verify} so a single search disambiguates.
        // ============================================================
        private static void InitializeLogging(bool verifyMode)
        {
            // Any failure here, such as the log directory not being creatable, installs a logger
            // that discards every event, so a logging problem does not stop startup.
            try
            {
                string logDir = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Lordabex", "logs");
                System.IO.Directory.CreateDirectory(logDir);

                // With RollingInterval.Day, Serilog inserts the date between the trailing hyphen
                // and the extension, giving one file per day.
                string fileName = verifyMode ? "lordabex-verify-.log" : "lordabex-.log";
                string path = System.IO.Path.Combine(logDir, fileName);

                // shared: true lets more than one process append to the same file; the Debug sink
                // uses a shorter template without the Mode property or extra properties.
                Serilog.Log.Logger = new Serilog.LoggerConfiguration()
                    .MinimumLevel.Information()
                    .Enrich.WithProperty("Mode", verifyMode ? "verify" : "interactive")
                    .WriteTo.File(
                        path,
                        rollingInterval: Serilog.RollingInterval.Day,
                        retainedFileCountLimit: 7,
                        fileSizeLimitBytes: 1024L * 1024 * 1024,
                        shared: true,
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] [{Mode}] {Message:lj} {Properties:j}{NewLine}{Exception}")
                    .WriteTo.Debug(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                    .CreateLogger();

                Serilog.Log.Information("Lordabex logging initialized. Mode={Mode}", verifyMode ? "verify" : "interactive");
            }
            catch
            {
                Serilog.Log.Logger = Serilog.Core.Logger.None;
            }
        }

        // -------- Verify-mode entry --------
        private static bool IsVerifyMode(LaunchActivatedEventArgs args)
        {
            // The activation string is a substring match, so any argument merely containing
            // "--verify" counts; the fallback needs an exact, case-insensitive match on one
            // command-line argument.
            if (!string.IsNullOrWhiteSpace(args.Arguments) && args.Arguments.Contains("--verify", StringComparison.OrdinalIgnoreCase))
                return true;
            return Environment.GetCommandLineArgs()
                .Any(a => a.Equals("--verify", StringComparison.OrdinalIgnoreCase));
        }

        private static async Task RunVerifyModeAsync()
        {
            // Loads the same catalog file as BootstrapServices; these instances are local and are
            // not stored in App's static properties.
            var catalog = new PatchCatalogService();
            catalog.Load("Assets\\patches-v1.json");
            var engine = new PatchEngine();
            var prefs = new PatchPreferenceService();
            var runner = new VerifyModeRunner(engine, catalog, prefs);
            await runner.RunAsync();
        }

        // ============================================================
        // Service bootstrap
        // ============================================================
        private static void BootstrapServices()
        {
            // Loaded first because MainWindow's constructor reads Settings for the theme and the
            // window bounds.
            Settings = AppSettings.Load();

            Theme = new ThemeService();
            Fingerprint = new FingerprintService();
            CredentialStore = new CredentialStoreService();
            // This one client is shared by PlatformApi, Telemetry, UpdateService and
            // CounterPatches, so its base address, 30-second timeout and User-Agent apply to all
            // their requests. LORDABEX_API_URL, when set, points them at another server, such as the
            // stand-in in stubs/VendorApi.
            var apiUrl = Environment.GetEnvironmentVariable("LORDABEX_API_URL");
            var httpClient = new System.Net.Http.HttpClient
            {
                BaseAddress = new Uri(string.IsNullOrEmpty(apiUrl) ? "https://vendor.example/" : apiUrl),
                Timeout = TimeSpan.FromSeconds(30)
            };
            httpClient.DefaultRequestHeaders.Add("User-Agent", "Lordabex/1.0");
            PlatformApi = new PlatformApiClient(httpClient);

            // License takes CredentialStore, PlatformApi and Fingerprint, so those three must
            // already be assigned at this point.
            License = new LicenseService(CredentialStore, PlatformApi, Fingerprint);

            // The local catalog and PatchCatalog are the same object, so ActivityLog and
            // CounterPatches share the loaded catalog with the rest of the app.
            var catalog = new PatchCatalogService();
            catalog.Load("Assets\\patches-v1.json");

            PatchCatalog = catalog;
            PatchEngine = new PatchEngine();
            PatchPreferences = new PatchPreferenceService();

            Telemetry = new TelemetryService(httpClient);
            ActivityLog = new ActivityLogService(PatchEngine, catalog, Telemetry);
            UpdateService = new UpdateService(PlatformApi, httpClient);
            CounterPatches = new CounterPatchService(PlatformApi, httpClient, PatchCatalog, CredentialStore);
        }


    }
}
