/*
 * Turns a string into protected form with Protect and back with Unprotect.
 */
namespace Weldeza.Core.Services
{
    public interface IDataProtectionService
    {
        string Protect(string data);
        string Unprotect(string data);
    }
}
