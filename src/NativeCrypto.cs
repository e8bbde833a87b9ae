// Windows' CryptoAPI (advapi32, crypt32) is a host this machine lacks: these are its declarations
// only, and a call to them fails here with DllNotFoundException.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace App
{
    internal static class NativeCrypto
    {
        /// <summary>
        /// The flag values come from the hidden constant table, so none is named here.
        /// </summary>
        internal enum AcquireFlags : uint
        {
        }

        internal enum ProviderParam : uint
        {
        }

        internal enum CertPropertyId : uint
        {
        }

        [DllImport("advapi32.dll", EntryPoint = "CryptAcquireContextW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool CryptAcquireContext(ref IntPtr provider, string container, string providerName, int providerType, AcquireFlags flags);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool CryptSetProvParam(IntPtr provider, ProviderParam param, byte[] data, uint flags);

        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern bool CertSetCertificateContextProperty(IntPtr certificateContext, CertPropertyId propertyId, uint flags, IntPtr data);

        internal static void ThrowIfFailed(Func<bool> call)
        {
            if (!call())
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }
    }
}
