/*
 * Returns the app's licenses as a string-to-string dictionary.
 */
using System.Collections.Generic;

namespace Weldeza.Core.Services
{
    public interface ILicenseProvider
    {
        Dictionary<string, string> GetAppLicenses();
    }
}
