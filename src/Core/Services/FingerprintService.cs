using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Lordabex.Core.Services;

/// <summary>
/// Identifies this machine by the SHA-256 of its Windows MachineGuid, or of the machine name when
/// the MachineGuid cannot be read.
/// </summary>
public sealed class FingerprintService : IFingerprintService
{
    public string GetFingerprint()
    {
        string? machineGuid = null;
        try
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            machineGuid = key?.GetValue("MachineGuid") as string;
        }
        catch (Exception ex)
        {
            Serilog.Log.Warning(ex, "fingerprint: MachineGuid could not be read; using the machine name");
        }

        var identity = string.IsNullOrWhiteSpace(machineGuid) ? Environment.MachineName : machineGuid;
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(identity))).ToLowerInvariant();
    }
}
