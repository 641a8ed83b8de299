// Stand-in for the Windows user identity, compiled into Lordabex.Core off Windows only, beside the
// registry stand-in (Registry.cs): it gives the current user a fixed SID-style name, under which the
// user's HKEY_USERS key and per-user preferences are kept.
namespace System.Security.Principal;

public sealed class WindowsIdentity
{
    public SecurityIdentifier? User { get; } = new("S-1-5-21-" + Environment.UserName);

    public static WindowsIdentity GetCurrent() => new();
}

public sealed class SecurityIdentifier(string value)
{
    public string Value { get; } = value;
}
