// Stand-in for the Windows registry, compiled into Lordabex.Core off Windows only (on Windows the
// real Microsoft.Win32.Registry is used). Each hive is kept as one JSON file in the folder that
// LORDABEX_REGISTRY_DIR names (default: <LocalApplicationData>/windows-registry). HKEY_CURRENT_USER
// is the current user's key under HKEY_USERS, as on Windows.
using System.Security.Principal;

namespace Microsoft.Win32;

public static class Registry
{
    public static RegistryKey LocalMachine => new("HKEY_LOCAL_MACHINE", [], writable: true);
    public static RegistryKey ClassesRoot => new("HKEY_CLASSES_ROOT", [], writable: true);
    public static RegistryKey Users => new("HKEY_USERS", [], writable: true);
    public static RegistryKey CurrentUser =>
        new("HKEY_USERS", [WindowsIdentity.GetCurrent().User!.Value], writable: true);
}

public enum RegistryValueKind
{
    Unknown = 0,
    String = 1,
    ExpandString = 2,
    Binary = 3,
    DWord = 4,
    MultiString = 7,
    QWord = 11,
    None = -1
}
