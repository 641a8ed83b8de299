using System.Runtime.CompilerServices;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Lordabex.Tests;

/// <summary>
/// Points the per-user data folder and the registry stand-in at a temp folder before any service
/// reads its paths, and empties them, with the shared machine-wide folder, before each test.
/// </summary>
public static class Isolation
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "lordabex-tests-" + Environment.ProcessId);

    public static string UserData =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Selsavia", "Lordabex");

    public static string SharedData =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Selsavia", "Lordabex");

    [ModuleInitializer]
    internal static void Init()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
        Environment.SetEnvironmentVariable("LORDABEX_REGISTRY_DIR", Path.Combine(Root, "registry"));
    }

    public static void Reset()
    {
        foreach (var dir in new[] { Path.Combine(Root, "data"), Path.Combine(Root, "registry"), SharedData })
            if (Directory.Exists(dir))
                Directory.Delete(dir, recursive: true);
        // GetFolderPath gives "" for a folder that does not exist.
        Directory.CreateDirectory(Path.Combine(Root, "data"));
    }
}
