/*
 * Defines the flat row that HandleListCertificates fills for each certificate and serializes to
 * JSON. Each property wraps a private backing field and carries the JSON key the client receives.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace App
{
    partial class CertificateHttpServer
    {
        /// <summary>
        /// JSON keys come from the JsonProperty attributes, so renaming a C# member leaves the
        /// output unchanged.
        /// </summary>
        private class CertificateRecord
        {
            private string serialNumberValue;
            private string nameValue;
            private string cnpjCpfValue;
            private string stateCodeValue;
            private string startDateValue;
            private string endDateValue;
            private bool icpBrasilValue;
            private bool expiredValue;

            /// <summary>
            /// Carries the certificate's SerialNumber string as is. This is the form
            /// FindCertificate matches exactly when a client sends it back as x_cert_serial.
            /// </summary>
            [JsonProperty(PropertyName = "serialNumber")]
            public string serialNumber { set { this.serialNumberValue = value; } get { return this.serialNumberValue; } }
            
            [JsonProperty(PropertyName = "nome")]
            public string Name { set { this.nameValue = value; } get { return this.nameValue; } }
            
            [JsonProperty(PropertyName = "cnpjcpf")]
            public string CnpjCpf { set { this.cnpjCpfValue = value; } get { return this.cnpjCpfValue; } }
            
            [JsonProperty(PropertyName = "uf")]
            public string StateCode { set { this.stateCodeValue = value; } get { return this.stateCodeValue; } }
            
            [JsonProperty(PropertyName = "datainicial")]
            public string datainicial { set { this.startDateValue = value; } get { return this.startDateValue; } }
            
            [JsonProperty(PropertyName = "datafinal")]
            public string datafinal { set { this.endDateValue = value; } get { return this.endDateValue; } }
            
            [JsonProperty(PropertyName = "ICPBrasil")]
            public bool ICPBrasil { set { this.icpBrasilValue = value; } get { return this.icpBrasilValue; } }
            
            [JsonProperty(PropertyName = "Vencido")]
            public bool Vencido { set { this.expiredValue = value; } get { return this.expiredValue; } }
        }
    }
}
