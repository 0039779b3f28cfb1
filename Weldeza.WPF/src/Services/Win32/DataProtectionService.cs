using System;
using System.Security.Cryptography;
using System.Text;
using Weldeza.Core.Services;

namespace Weldeza.WPF.Services.Win32
{
    /// <summary>
    /// Windows DPAPI for the current user: only this Windows account can read what was protected.
    /// </summary>
    public sealed class DataProtectionService : IDataProtectionService
    {
        public string Protect(string data)
            => Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(data), null, DataProtectionScope.CurrentUser));

        public string Unprotect(string data)
            => Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(data), null, DataProtectionScope.CurrentUser));
    }
}
