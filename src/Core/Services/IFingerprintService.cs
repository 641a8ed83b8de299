/*
 * Exposes one method that returns the device fingerprint as a string.
 */
namespace Lordabex.Core.Services
{
    public interface IFingerprintService
    {
        string GetFingerprint();
    }
}
