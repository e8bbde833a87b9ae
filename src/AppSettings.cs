/*
 * Holds the application's persisted configuration, with JSON keys fixed by the JsonProperty
 * attributes. Load reads the text in AppHost.ConfigStore and deserializes it, or returns a default
 * instance when that text is null or empty. Save serializes the whole object back into the same
 * store. The password and certificate are kept as encrypted byte arrays and read or written
 * through the paired PasswordText and CertificateText methods, which use AesCrypto with
 * SyncService.EncryptionKey, so stored values decrypt only while that key stays the same.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace App
{
    public class AppSettings
    {
        [JsonProperty(PropertyName = "numeroBytes")]
        public byte[] CertificateData;

        [JsonProperty(PropertyName = "senhaBytes")]
        public byte[] PasswordData;

        [JsonProperty(PropertyName = "Proxy")]
        public ConnectionSettings Proxy;

        [JsonProperty(PropertyName = "Empresas")]
        public CertificateCollection Companies;

        [JsonProperty(PropertyName = "CertificadosUltimaLista")]
        public string LastCertificateList;

        [JsonProperty(PropertyName = "NavegadorPadrao")]
        public bool DefaultBrowser;

        [JsonProperty(PropertyName = "IniciarRenmeTraComWindows")]
        public bool StartWithWindows;

        [JsonProperty(PropertyName = "ModoOnline")]
        public bool OnlineMode;

        [JsonProperty(PropertyName = "ModoLocalPorta")]
        public int LocalPort;

        [JsonProperty(PropertyName = "TLS12")]
        public bool Tls12;

        [JsonProperty(PropertyName = "DesativarTLS12")]
        public bool DisableTls12;

        /// <summary>
        /// These defaults apply when Load finds no stored text, and to any field absent from stored
        /// JSON, since Json.NET runs this constructor before filling the fields that are present.
        /// </summary>
        public AppSettings()
        {
            CertificateData = new byte[Numbers.GetConstant(10811)];
            PasswordData = new byte[Numbers.GetConstant(10815)];
            Proxy = new ConnectionSettings();
            Companies = new CertificateCollection();
            LastCertificateList = "";
            StartWithWindows = Numbers.GetConstant(10819) != 0;
            OnlineMode = Numbers.GetConstant(10823) != 0;
            LocalPort = Numbers.GetConstant(10827);
            Tls12 = Numbers.GetConstant(10831) != 0;
            DisableTls12 = Numbers.GetConstant(10835) != 0;
        }

        /// <summary>
        /// The no-argument overload reads and the string overload writes. An empty array returns ""
        /// without calling AesCrypto, so a value that was never set reads as empty.
        /// </summary>
        public string PasswordText()
        {
            if (PasswordData.Length == 0)
            {
                return "";
            }
            return AesCrypto.DecryptToString(PasswordData, SyncService.EncryptionKey);
        }

        /// <summary>
        /// Only the in-memory bytes change; nothing is persisted until Save is called.
        /// </summary>
        public void PasswordText(string value)
        {
            PasswordData = AesCrypto.Encrypt(value, SyncService.EncryptionKey);
        }

        public string CertificateText()
        {
            if (CertificateData.Length == 0)
            {
                return "";
            }
            return AesCrypto.DecryptToString(CertificateData, SyncService.EncryptionKey);
        }

        public void CertificateText(string value)
        {
            CertificateData = AesCrypto.Encrypt(value, SyncService.EncryptionKey);
        }

        public void Save()
        {
            // Concurrent Save calls take a monitor on this string, so one call's text assignment
            // and store write are not interleaved with another's. The finally block releases it
            // even if serialization or the store write throws.
            string lockName = EmbeddedStrings.ReadString(29308);
            System.Threading.Monitor.Enter(lockName);
            try
            {
                // The encrypted byte arrays are written as base64 strings along with every other
                // field.
                string json = JsonConvert.SerializeObject(this);
                AppHost.ConfigStore.Text = json;
                AppHost.ConfigStore.Save();
            }
            finally
            {
                System.Threading.Monitor.Exit(lockName);
            }
        }

        public static AppSettings Load()
        {
            string json = AppHost.ConfigStore.Text;
            // Null and empty text both fall through to a default instance.
            if (json != null)
            {
                if (json != "")
                {
                    AppSettings settings = JsonConvert.DeserializeObject<AppSettings>(json);
                    // Every company's InProgress flag is overwritten with the same constant, so no
                    // flag value saved in the stored text survives a load.
                    using (List<CompanyCertificate>.Enumerator enumerator = settings.Companies.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            enumerator.Current.InProgress = Numbers.GetConstant(10807) != 0;
                        }
                    }
                    return settings;
                }
            }
            return new AppSettings();
        }

    }
}
