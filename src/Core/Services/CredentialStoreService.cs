/*
 * Holds at most one licence, in one fixed file, so each save replaces the previous one and every
 * load reads the whole file back.
 */
using System.Text.Json;
using Lordabex.Core.Models;

namespace Lordabex.Core.Services;

/// <summary>
/// Keeps the activated licence as JSON in the per-user data folder.
/// </summary>
public sealed class CredentialStoreService : ICredentialStoreService
{
    private static readonly string DataDir =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Selsavia", "Lordabex");
    private static readonly string LicensePath = Path.Combine(DataDir, "license.json");

    public void SaveLicense(LicenseInfo license)
    {
        // The folder is created first so that the very first save works on a fresh profile; write
        // failures are not caught here and reach the caller.
        Directory.CreateDirectory(DataDir);
        File.WriteAllText(LicensePath, JsonSerializer.Serialize(license, LordabexJsonContext.Default.LicenseInfo));
    }

    /// <summary>
    /// A missing or unreadable file reads as no licence.
    /// </summary>
    public LicenseInfo? LoadLicense()
    {
        try
        {
            // A file holding the JSON literal null also deserializes to null and reads as no
            // licence, while malformed JSON ends in the catch below.
            return File.Exists(LicensePath)
                ? JsonSerializer.Deserialize(File.ReadAllText(LicensePath), LordabexJsonContext.Default.LicenseInfo)
                : null;
        }
        catch (Exception ex)
        {
            Serilog.Log.Warning(ex, "license: stored licence could not be read");
            return null;
        }
    }

    public void DeleteLicense()
    {
        // Deleting when no file exists does nothing.
        if (File.Exists(LicensePath))
            File.Delete(LicensePath);
    }
}
