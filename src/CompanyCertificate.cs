using System.Collections.Generic;

namespace App
{
    /// <summary>
    /// A company's certificate and its PIN, kept encrypted in the settings.
    /// </summary>
    public class CompanyCertificate
    {
        public string Serial;

        public bool InProgress;

        public bool HasHardwareDevice;

        public byte[] PasswordBytes = new byte[0];

        public void SetPassword(string value)
        {
            PasswordBytes = AesCrypto.Encrypt(value, SyncService.EncryptionKey);
        }

        /// <summary>
        /// An empty array means nothing was stored, so an empty string is returned.
        /// </summary>
        public string GetPassword()
        {
            if (PasswordBytes.Length == 0)
            {
                return "";
            }
            return AesCrypto.DecryptToString(PasswordBytes, SyncService.EncryptionKey);
        }
    }

    public class CertificateCollection : List<CompanyCertificate>
    {
    }
}
