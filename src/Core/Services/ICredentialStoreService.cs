/*
 * Saves, loads and deletes the stored license. LoadLicense returns a nullable result, so callers
 * must handle the case where none is stored.
 */
using Lordabex.Core.Models;

namespace Lordabex.Core.Services
{
    public interface ICredentialStoreService
    {
        void SaveLicense(LicenseInfo license);
        LicenseInfo? LoadLicense();
        void DeleteLicense();
    }
}
