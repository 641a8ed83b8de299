/*
 * Custom entry point. With --uninstall-cleanup it deletes the stored license and the app's
 * registry key under each loaded user hive, then exits without starting any UI. Otherwise it
 * starts the XAML application on a dispatcher-queue synchronization context.
 */
using System;
using System.Threading;
using Microsoft.Win32;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Lordabex.Core.Services;

namespace Lordabex
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // Matches an exact argument, case-insensitively; the cleanup path returns 0 whether or
            // not its steps succeed.
            if (Array.Exists(args, a => a.Equals("--uninstall-cleanup", StringComparison.OrdinalIgnoreCase)))
            {
                RunUninstallCleanup();
                return 0;
            }

            Application.Start((p) =>
            {
                // Installing this context makes awaits in App and MainWindow resume on the UI
                // thread.
                var context = new DispatcherQueueSynchronizationContext(DispatcherQueue.GetForCurrentThread());
                SynchronizationContext.SetSynchronizationContext(context);
                new App();
            });
            return 0;
        }

        private static void RunUninstallCleanup()
        {
            // Delete stored license credentials
            try
            {
                // Each step has its own empty catch, so a failure here does not stop the registry
                // cleanup.
                var store = new CredentialStoreService();
                store.DeleteLicense();
            }
            catch { }

            // Delete all per-user registry state (HKU\{SID}\SOFTWARE\Selsavia\Lordabex)
            try
            {
                using var users = Microsoft.Win32.Registry.Users;
                // Covers only hives currently loaded under HKEY_USERS and skips their _Classes
                // companions; each hive is opened writable so the subtree can be deleted.
                foreach (var sid in users.GetSubKeyNames())
                {
                    if (sid.EndsWith("_Classes", StringComparison.OrdinalIgnoreCase)) continue;

                    try
                    {
                        using var userRoot = users.OpenSubKey(sid, true);
                        if (userRoot is null) continue;

                        using var appKey = userRoot.OpenSubKey(@"SOFTWARE\Selsavia\Lordabex");
                        if (appKey is null) continue;

                        // The key was opened only to test that it exists, and it is closed before
                        // its tree is deleted.
                        appKey.Close();
                        userRoot.DeleteSubKeyTree(@"SOFTWARE\Selsavia\Lordabex", throwOnMissingSubKey: false);
                    }
                    catch { }
                }
            }
            catch { }
        }
    }
}
