/*
 * Runs a local HTTP server on the loopback address that lists the current user's personal
 * certificates as JSON and fetches a remote URL with a chosen client certificate, streaming the
 * body back to the caller. OnRequestReceived handles every request: it adds a CORS header and then
 * routes by exact path. The listing route builds a CertificateDetails for each store certificate,
 * which parses subject fields and Subject Alternative Name entries, and flattens it into a
 * CertificateRecord for serialization. The fetch route finds the certificate through
 * FindCertificate, which caches store lookups by serial number in CertificateCache and shares one
 * cookie container across all fetches. On failure it drops that serial's cache entry, so the next
 * call reads the store again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;


namespace App
{
    partial class CertificateHttpServer : NHttp.HttpServer
    {
        /// <summary>
        /// Handed to every HttpSession in HandleFetchRequest, so cookies set by one fetched
        /// response go out with later fetches for as long as this server lives.
        /// </summary>
        private CookieContainer cookies;
        /// <summary>
        /// Maps serial number to certificate. FindCertificate fills it and the failure path of
        /// HandleFetchRequest removes from it, both inside the same lock.
        /// </summary>
        public Dictionary<string, System.Security.Cryptography.X509Certificates.X509Certificate2> CertificateCache;
        public ConnectionSettings Settings;

        /// <summary>
        /// Start is called last, after the handler and endpoint are set, because both must be in
        /// place before the server accepts requests. Binding to IPAddress.Loopback means only
        /// clients on this machine can connect.
        /// </summary>
        public CertificateHttpServer(int port, ConnectionSettings settings)
        {
            this.cookies = new CookieContainer();
            this.CertificateCache = new Dictionary<string, X509Certificate2>();
            this.Settings = new ConnectionSettings();
            this.Settings = settings;
            this.ServerBanner = "HCA.NETCore";
            this.RequestReceived += new NHttp.HttpRequestEventHandler(OnRequestReceived);
            this.EndPoint = new IPEndPoint(IPAddress.Loopback, port);
            this.Start();
        }
        private class CertificateFormatting
        {
            /// <summary>
            /// Keeps only digits, then masks by length: 11 digits as ###.###.###-## and 14 digits
            /// as ##.###.###/####-##. Any other length returns the bare digits. The 0 placeholders
            /// keep leading zeros lost in the Int64 conversion: "01234567890" becomes 1234567890,
            /// which formats as "012.345.678-90".
            /// </summary>
            public static string FormatDocument(string serialnumber)
            {
                string sNum = KeepDigits(serialnumber);
                if (sNum.Length == 11)
                    return string.Format(@"{0:000\.000\.000\-00}", Convert.ToInt64(sNum));
                else if (sNum.Length == 14)
                    return string.Format(@"{0:00\.000\.000\/0000\-00}", Convert.ToInt64(sNum));
                return sNum;
            }

            /// <summary>
            /// Appends each character of text that appears anywhere in allowed and keeps the
            /// original order, so an empty text gives "".
            /// </summary>
            public static string FilterChars(string text, string allowed)
            {
                string s= "";
                for (var i = 0; i <= text.Length - 1; i++)
                {
                    for (int j = 0; j <= allowed.Length - 1; j++)
                    {
                        if (text[i] ==  allowed[j]) 
                        {
                            s = s + text[i].ToString();
                            // Ends the inner scan after the first match, so a character is
                            // appended once even if allowed lists it more than once.
                            j = allowed.Length;
                        }
                    }
                }
                return (s);
            }
            /// <summary>
            /// Example: "12.345-6" becomes "123456".
            /// </summary>
            public static string KeepDigits(string serialNumber)
            {
                return FilterChars(serialNumber, "0123456789");

            }
        }

        /// <summary>
        /// Every string field starts as "". Fields the constructor later takes from
        /// FirstOrDefault(...).Value become null when no subject entry matches, because the default
        /// KeyValuePair has a null Value.
        /// </summary>
        public class CertificateDetails
        {
            
            [Newtonsoft.Json.JsonProperty(PropertyName = "NomeCompleto")]
            public string FullName;

            [Newtonsoft.Json.JsonProperty(PropertyName = "Nome")]
            public string Name;

            [Newtonsoft.Json.JsonProperty(PropertyName = "Tipo")]
            public string Type;

            [Newtonsoft.Json.JsonProperty(PropertyName = "Municipio")]
            public string Municipality;

            [Newtonsoft.Json.JsonProperty(PropertyName = "UF")]
            public string StateCode;

            [Newtonsoft.Json.JsonProperty(PropertyName = "Pais")]
            public string Country;

            [Newtonsoft.Json.JsonProperty(PropertyName = "Emissor")]
            public string Issuer;

            [Newtonsoft.Json.JsonProperty(PropertyName = "DataNascimento")]
            public string BirthDate;

            [Newtonsoft.Json.JsonProperty(PropertyName = "CPF")]
            public string Cpf;

            [Newtonsoft.Json.JsonProperty(PropertyName = "CNPJ")]
            public string Cnpj;

            [Newtonsoft.Json.JsonProperty(PropertyName = "NumeroDeIdentificacaoSocial")]
            public string SocialIdentificationNumber;

            [Newtonsoft.Json.JsonProperty(PropertyName = "RG")]
            public string IdentityCard;

            [Newtonsoft.Json.JsonProperty(PropertyName = "RGOrgaoUF")]
            public string IdentityIssuerState;

            [Newtonsoft.Json.JsonProperty(PropertyName = "CEI")]
            public string SpecificRegistryNumber;

            [Newtonsoft.Json.JsonProperty(PropertyName = "TituloEleitor")]
            public string VoterRegistration;

            [Newtonsoft.Json.JsonProperty(PropertyName = "TituloEleitorZona")]
            public string VoterZone;

            [Newtonsoft.Json.JsonProperty(PropertyName = "TituloEleitorSessao")]
            public string VoterSection;

            [Newtonsoft.Json.JsonProperty(PropertyName = "TituloEleitorMunicipioUF")]
            public string VoterMunicipalityState;
            
            [Newtonsoft.Json.JsonProperty(PropertyName = "Ric")]
            public string CivilIdentityRegistry;
            
            [Newtonsoft.Json.JsonProperty(PropertyName = "UPN")]
            public string UpnName;

            [Newtonsoft.Json.JsonProperty(PropertyName = "Responsavel")]
            public string Responsible;
            
            [Newtonsoft.Json.JsonProperty(PropertyName = "Email")]
            public string Email;

            [Newtonsoft.Json.JsonProperty(PropertyName = "ICPBrasil")]
            public bool IsIcpBrasil;

            /// <summary>
            /// Fills fields in order: names from the CN, location fields from the subject DN, then
            /// identity fields from the SAN extension. Formatting comes last, so the fixed-offset
            /// slices are cut from the raw digit strings.
            /// </summary>
            public CertificateDetails(X509Certificate2 cert)
            {
                this.FullName = "";
                this.Name = "";
                this.Type = "";
                this.Municipality = "";
                this.StateCode = "";
                this.Country = "";
                this.Issuer = "";
                this.BirthDate = "";
                this.Cpf = "";
                this.Cnpj = "";
                this.SocialIdentificationNumber = "";
                this.IdentityCard = "";
                this.IdentityIssuerState = "";
                this.SpecificRegistryNumber = "";
                this.VoterRegistration = "";
                this.VoterZone = "";
                this.VoterSection = "";
                this.VoterMunicipalityState = "";
                this.CivilIdentityRegistry = "";
                this.UpnName = "";
                this.Responsible = "";
                this.Email = "";

                // O nome completo vem do CN; o nome curto descarta o que vem após o último ':'
                this.FullName = cert.GetNameInfo(X509NameType.SimpleName, false);
                this.Name = this.FullName;
                // Cuts only when a ':' sits after the first character. With several colons only
                // the text after the last one is dropped, so "A:B:C" gives "A:B".
                if (this.Name.LastIndexOf(":") > 0)
                {
                    this.Name = this.Name.Substring(0, this.Name.LastIndexOf(":"));
                }

                // Nas extensões do nome estão disponíveis o CPF, CNPJ, EMAIL, INSS, CEI, Título e outros sob o OID 2.16.76.1.3.x.
                KeyValuePair<string, string>[] subject = ParseSubject(cert.SubjectName.Format(true), false);
                // Keeps subject entries whose key is that OID, or whose value starts with the OID
                // or with one of the listed prefixes (compared in upper case), or matches the
                // regex. The result feeds only the Type lookup below.
                KeyValuePair<string, string>[] icpf_brasil = subject.Where(m => m.Key == "OID.2.16.76.1.3.1" || m.Value.StartsWith("OID.2.16.76.1.3.1") || m.Value.ToUpper().StartsWith("O=ICP-BRASIL") || m.Value.ToUpper().StartsWith("CERTISIGN CERTIFICADORA DIGITAL") || m.Value.ToUpper().StartsWith("AC CERTISIGN") || m.Value.ToUpper().StartsWith("AC FENACOR") || m.Value.ToUpper().StartsWith("AC SERASA") || m.Value.ToUpper().StartsWith("VALID") || System.Text.RegularExpressions.Regex.IsMatch(m.Value, @"(^[a]{2}[a]{1}[a|d|e|f|i|j|r|c|v]{1}[a]{1}[\w]{0,}$)")).ToArray();
                // Takes the first kept entry whose value contains "C=" or "OU=", or whose key is
                // the countryName attribute OID. An empty match gives a default pair, so Type
                // becomes null instead of throwing.
                this.Type = icpf_brasil.Where(m => m.Value.ToUpper().Contains("C=") || m.Value.ToUpper().Contains("OU=") || m.Key == "OID.2.5.4.6").FirstOrDefault().Value;
                // "L" and "S" are the locality and state keys as written by the distinguished-name
                // formatter used in ParseSubject.
                this.Municipality = subject.Where(m => m.Key == "L").FirstOrDefault().Value;
                this.StateCode = subject.Where(m => m.Key == "S").FirstOrDefault().Value;
                // Replaces a two-letter state code with the full state name. Any other value,
                // including null, stays as it is.
                switch (this.StateCode)
                {
                    case "AM": this.StateCode = "AMAZONAS"; break;
                    case "PA": this.StateCode = "PARÁ"; break;
                    case "AC": this.StateCode = "ACRE"; break;
                    case "RO": this.StateCode = "RONDONIA"; break;
                    case "RR": this.StateCode = "RORAIMA"; break;
                    case "AP": this.StateCode = "AMAPÁ"; break;
                    case "TO": this.StateCode = "TOCANTINS"; break;
                    case "MA": this.StateCode = "MARANHÃO"; break;
                    case "PI": this.StateCode = "PIAUÍ"; break;
                    case "CE": this.StateCode = "CEARÁ"; break;
                    case "RN": this.StateCode = "RIO GRANDE DO NORTE"; break;
                    case "PB": this.StateCode = "PARAIBA"; break;
                    case "PE": this.StateCode = "PERNAMBUCO"; break;
                    case "AL": this.StateCode = "ALAGOAS"; break;
                    case "SE": this.StateCode = "SERGIPE"; break;
                    case "BA": this.StateCode = "BAHIA"; break;
                    case "MG": this.StateCode = "MINAS GERAIS"; break;
                    case "ES": this.StateCode = "ESPIRITO SANTO"; break;
                    case "RJ": this.StateCode = "RIO DE JANEIRO"; break;
                    case "SP": this.StateCode = "SÃO PAULO"; break;
                    case "PR": this.StateCode = "PARANÁ"; break;
                    case "SC": this.StateCode = "SANTA CATARINA"; break;
                    case "RS": this.StateCode = "RIO GRANDE DO SUL"; break;
                    case "MS": this.StateCode = "MATO GROSSO DO SUL"; break;
                    case "MT": this.StateCode = "MATO GROSSO"; break;
                    case "GO": this.StateCode = "GOIÁS"; break;
                    case "DF": this.StateCode = "DISTRITO FEDERAL"; break;
                }
                this.Country = subject.Where(m => m.Key == "C").FirstOrDefault().Value;
                this.Issuer = cert.GetNameInfo(X509NameType.DnsName, false);
                // A case-sensitive match that needs a space before "O=", so it only matches when
                // that attribute is not the first one in the Subject string.
                this.IsIcpBrasil = cert.Subject.ToString().Contains(" O=ICP-Brasil");
                // Null when the certificate has no SAN extension. In that case every identity
                // field below, and the formatting, is skipped and the fields stay "".
                var arr_sujeito = GetSubjectAlternativeNames(cert);
                if (arr_sujeito != null)
                {
                    if (arr_sujeito.ContainsKey(@"2.16.76.1.3.1"))
                    {
                        // Skips the first 8 characters, then cuts fixed widths: 8 for birth date,
                        // 11 for CPF, 11 for NIS, 15 for RG, and the rest. A value shorter than 53
                        // characters makes Substring throw out of the constructor.
                        var oid = arr_sujeito[@"2.16.76.1.3.1"].Substring(8);
                        this.BirthDate = oid.Substring(0, 8);  // Data de nascimento
                        this.Cpf = oid.Substring(8, 11);  // CPF
                        this.SocialIdentificationNumber = oid.Substring(19, 11); // NIS
                        this.IdentityCard = oid.Substring(30, 15); // RG
                        this.IdentityIssuerState = oid.Substring(45);     // Órgão emissor e UF do RG
                    }
                    // Same layout as the .1 entry. Because it runs afterwards, its values win when
                    // both entries exist.
                    if (arr_sujeito.ContainsKey(@"2.16.76.1.3.4"))
                    {
                        var oid = arr_sujeito[@"2.16.76.1.3.4"].Substring(8);
                        this.BirthDate = oid.Substring(0, 8);  // Data de nascimento
                        this.Cpf = oid.Substring(8, 11);  // CPF
                        this.SocialIdentificationNumber = oid.Substring(19, 11); // NIS
                        this.IdentityCard = oid.Substring(30, 15); // RG
                        this.IdentityIssuerState = oid.Substring(45);     // Órgão emissor e UF do RG
                    }
                    if (arr_sujeito.ContainsKey(@"2.16.76.1.3.2"))
                    {
                        this.Responsible = arr_sujeito[@"2.16.76.1.3.2"];
                    }
                    if (arr_sujeito.ContainsKey(@"2.16.76.1.3.3"))
                    {
                        // Stored raw. The CNPJ formatting below applies only if this is exactly 14
                        // characters.
                        this.Cnpj = arr_sujeito[@"2.16.76.1.3.3"];
                    }
                    if (arr_sujeito.ContainsKey(@"2.16.76.1.3.6"))
                    {
                        this.SpecificRegistryNumber = arr_sujeito[@"2.16.76.1.3.6"];
                    }
                    if (arr_sujeito.ContainsKey(@"2.16.76.1.3.7"))
                    {
                        // Checked after .6, so it overwrites SpecificRegistryNumber when both
                        // entries are present.
                        this.SpecificRegistryNumber = arr_sujeito[@"2.16.76.1.3.7"];
                    }
                    if (arr_sujeito.ContainsKey(@"2.16.76.1.3.5"))
                    {
                        var oid = arr_sujeito[@"2.16.76.1.3.5"];
                        // No prefix is skipped here: 12 characters, then 4, then 4, then the
                        // remainder. The value needs at least 20 characters.
                        this.VoterRegistration = oid.Substring(0, 12);  // Título de eleitor
                        this.VoterZone = oid.Substring(12, 4);   // Zona
                        this.VoterSection = oid.Substring(16, 4);   // Seção
                        this.VoterMunicipalityState = oid.Substring(20);      // Município e UF
                    }
                    if (arr_sujeito.ContainsKey(@"2.16.76.1.3.9"))
                    {
                        this.CivilIdentityRegistry = arr_sujeito[@"2.16.76.1.3.9"];
                    }
                    if (arr_sujeito.ContainsKey(@"2.16.76.1.3.9"))
                    {
                        this.CivilIdentityRegistry = arr_sujeito[@"2.16.76.1.3.9"];
                    }
                    if (arr_sujeito.ContainsKey(@"OID.1.3.6.1.4.1.311.20.2.3"))
                    {
                        // This key is where GetSubjectAlternativeNames stores RFC822Name entries.
                        this.Email = arr_sujeito[@"OID.1.3.6.1.4.1.311.20.2.3"];
                    }
                    // Formata o CPF
                    if (this.Cpf.Length == 11)
                        this.Cpf = string.Concat(this.Cpf.Substring(0, 3), ".", this.Cpf.Substring(3, 3), ".", this.Cpf.Substring(6, 3), "-", this.Cpf.Substring(9, 2));

                    // Formata o CNPJ
                    if (this.Cnpj.Length == 14)
                        this.Cnpj = string.Concat(this.Cnpj.Substring(0, 2), ".", this.Cnpj.Substring(2, 3), ".", this.Cnpj.Substring(5, 3), "/", this.Cnpj.Substring(8, 4), "-", this.Cnpj.Substring(12, 2));

                    // Formata a data de nascimento
                    if (this.BirthDate.Length == 8)
                        this.BirthDate = string.Concat(this.BirthDate.Substring(0, 2), "/", this.BirthDate.Substring(2, 2), "/", this.BirthDate.Substring(4, 4));
                }
            }

            /// <summary>
            /// Relies on the constructor's formatting: a 14-digit CNPJ becomes 18 characters and an
            /// 11-digit CPF becomes 14, so these lengths mean the value was formatted. CNPJ wins
            /// when both are present, and "" is returned when neither was formatted.
            /// </summary>
            public string GetIdentifier()
            {
                if (this.Cnpj != null)
                {
                    if (this.Cnpj.Length == 18)  // CNPJ
                        return this.Cnpj;
                }
                if (this.Cpf != null)
                {
                    if (this.Cpf.Length == 14)  // CPF
                        return this.Cpf;
                }
                return "";
            }


            #region ========================================================================== UTILS
            /// <summary>
            /// Separa o sujeito do certificado em pares chave/valor
            /// </summary>
            /// <param name="subject">Sujeito formatado do certificado</param>
            /// <param name="reverse">Inverte a ordem dos campos</param>
            /// <returns>Pares chave/valor</returns>
            private static KeyValuePair<string, string>[] ParseSubject(string subject, bool reverse = false)
            {
                List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
                char[] separators = { '\r', '\n' };
                // The formatter puts each name attribute on its own line. Splitting on both CR and
                // LF with RemoveEmptyEntries handles CRLF endings without producing empty items.
                string[] parts = subject.Split(separators, StringSplitOptions.RemoveEmptyEntries).ToArray();
                if (reverse)
                {
                    parts = parts.Reverse().ToArray();
                }
                for (int i = 0; i < parts.Length; i++)
                {
                    string part = parts[i];
                    // Splits at the first '=', so "CN=A=B" gives key "CN" and value "A=B". A line
                    // without '=' makes Substring(0, -1) throw. Repeated keys are all kept in
                    // order, and callers take the first.
                    string key = part.Substring(0, part.IndexOf("="));
                    string value = part.Substring(part.IndexOf("=") + 1);
                    pairs.Add(new KeyValuePair<string, string>(key, value));
                }
                return pairs.ToArray();
            }

            /// <summary>
            /// Converte uma sequência hexadecimal no formato 2D 37 41 em bytes
            /// </summary>
            /// <param name="sHexOid">Sequência hexadecimal</param>
            /// <returns>Bytes convertidos</returns>
            private static byte[] HexToBytes(string sHexOid)
            {
                // Spaces are removed first, so "2D 37 41" becomes "2D3741" and yields the bytes
                // 0x2D, 0x37 and 0x41. An odd trailing digit is dropped by the integer division,
                // and a non-hex pair throws FormatException.
                sHexOid = sHexOid.Replace(" ", "");
                byte[] arr = new byte[sHexOid.Length / 2];

                for (int i = 0; i < arr.Length; i += 1)
                {
                    arr[i] = Convert.ToByte(sHexOid.Substring(i * 2, 2), 16);
                }

                return arr;
            }

            /// <summary>
            /// Retorna os sujeitos do certificado com suas respectivas OIDs concatenadas
            /// </summary>
            /// <param name="cert">Certificado</param>
            /// <returns>Dicionário System.Collections.Generic.Dictionary<string, string></returns>
            private Dictionary<string, string> GetSubjectAlternativeNames(X509Certificate2 cert)
            {
                X509Extension extension = cert.Extensions["2.5.29.17"];
                if (extension != null)
                {
                    // Parsing below depends on the multi-line text layout produced by the
                    // platform's Format(true).
                    var formatted = new AsnEncodedData("2.5.29.17", extension.RawData).Format(true);

                    // Split the aray
                    string[] seps = { "\r\n" };
                    var arr = formatted.Split(seps, StringSplitOptions.None).Where(m_str => m_str != "").ToArray();

                    var dict = new Dictionary<string, string>();

                    // Itera no array
                    for (int i = 0; i < arr.Length; i += 3)
                    {
                        // The loop moves three lines at a time, so only every third non-empty line
                        // is inspected.
                        var m_str = arr[i];

                        // A line starting with '0' is read as a labelled entry. The text from
                        // index 5 on, with "0x" markers removed, is parsed as hex bytes.
                        if (m_str.Length > 0 && m_str[0] == '0')
                        {
                            // Converte o OID
                            var hexadecimalOid = HexToBytes(m_str.Substring(5).Replace("0x", ""));
                            // Encoding.Default is used, and its code page depends on the runtime.
                            var stringOid = Encoding.Default.GetString(hexadecimalOid);

                            // Pega o Nome da OID quando existir
                            var oid_text = m_str.Substring(1, m_str.Substring(0, m_str.IndexOf(' ')).Length).Trim();
                            
                            // Retira caracteres especiais
                            StringBuilder onlylettersandnumbers = new StringBuilder();
                            foreach (char caracter in stringOid)
                            {
                                // Every character other than letters, digits, space, '.' and '@'
                                // is dropped from the decoded text.
                                if (Char.IsLetterOrDigit(caracter) || caracter == ' ' || caracter == '.' || caracter == '@')
                                {
                                    onlylettersandnumbers.Append(caracter);
                                }
                            }
                            // Add throws ArgumentException if the same label appears twice.
                            dict.Add(oid_text, onlylettersandnumbers.ToString().Replace("</RFC822Name>", "").Replace("</UPN>", "").Replace(" \r", ""));
                        }
                        else
                        {
                            // Email esta como RF822Name="email@example.com"
                            if (m_str.StartsWith("RFC822Name="))
                            {
                                // Keeps the text after the 11-character "RFC822Name=" prefix. A
                                // second such line would throw on Add under the same key.
                                dict.Add("OID.1.3.6.1.4.1.311.20.2.3", m_str.Substring(11));
                            }
                        }

                    }

                    // May be empty when no line matched. Null is kept for the case of no SAN
                    // extension at all.
                    return dict;
                }
                return null;
            }
            #endregion
        }
        
        
        
        /// <summary>
        /// Echoes Access-Control-Request-Headers back only when the whole value is exactly one of
        /// three strings, compared case-sensitively. A list such as "Authorization, content-type"
        /// gets no header. A missing header is null and fails the is-string test.
        /// </summary>
        public void AddCorsHeader(NHttp.HttpRequest request, NHttp.HttpResponse response)
        {
            string originAccept = request.Headers["Access-Control-Request-Headers"];
            if (originAccept is string)
            {
                if (originAccept == "Authorization" || originAccept == "accept-text/plain" || originAccept == "content-type")
                    response.Headers.Add("Access-Control-Allow-Headers", originAccept);
            }
        }
        /// <summary>
        /// Disposing the writer flushes it and closes the response output stream, so nothing more
        /// can be written to the response body afterwards.
        /// </summary>
        public void WriteText(NHttp.HttpResponse response, string text)
        {
            using (var streamWriter = new StreamWriter(response.OutputStream, Encoding.UTF8))
            {
                streamWriter.Write(text);
            }
        }
        /// <summary>
        /// Copies 4096 bytes at a time until Read returns 0. Neither stream is rewound or closed
        /// here, so the source must already be positioned where copying should start.
        /// </summary>
        public void CopyStream(Stream source, Stream destination)
        {
            byte[] buffer = new byte[4096];
            int count;

            while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                destination.Write(buffer, 0, count);
            }
        }
        /// <summary>
        /// Retorna o certificado digital a partir do seu número de série
        /// </summary>
        /// <param name="serialNumber">Número de série do certificado</param>
        /// <returns></returns>
        public X509Certificate2 FindCertificate(string serialNumber)
        {
            // The catch block in HandleFetchRequest locks on the same string literal. Literals are
            // interned, so both lock the same object.
            lock ("ObjetoDeControle")
            {
                // A cache hit returns without opening the store.
                if (this.CertificateCache.ContainsKey(serialNumber))
                {
                    return this.CertificateCache[serialNumber];
                }
                else
                {
                    // "My" is the current user's personal store, opened read-only.
                    // OpenExistingOnly makes Open fail instead of creating the store.
                    X509Store store = new X509Store("My", StoreLocation.CurrentUser);
                    store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                    var certificados = store.Certificates.GetEnumerator();
                    while (certificados.MoveNext())
                    {
                        var cert = certificados.Current;
                        // Exact, case-sensitive string match, so callers should send the serial as
                        // the listing's serialNumber field gives it. If nothing matches, the loop
                        // ends and the exception below is thrown.
                        if (cert.SerialNumber == serialNumber)
                        {
                            this.CertificateCache.Add(cert.SerialNumber, cert);
                            return this.CertificateCache[serialNumber];
                        }
                    }
                }
                // Certificado não encontrado no repositório
                throw new System.Exception("Certificado não encontrado");
            }
        }

        /// <summary>
        /// Retorna uma lista dos certificados
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void HandleListCertificates(NHttp.HttpRequest request, NHttp.HttpResponse response)
        {
            // Opens the store fresh on every call. The cache in FindCertificate is not used here.
            X509Store store = new X509Store("My", StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);

            List<object> return_object = new List<object>();
            var certificados = store.Certificates.GetEnumerator();
            while (certificados.MoveNext())
            {
                var cert = certificados.Current;

                // Nothing here catches, so an exception from any certificate's CertificateDetails
                // ends the whole listing.
                var details = new CertificateDetails(cert);
                var record = new CertificateRecord();

                record.serialNumber = cert.SerialNumber;
                // CNPJ if formatted, else CPF if formatted, else "".
                record.CnpjCpf = details.GetIdentifier();
                record.Name = details.Name;
                // Holds the full state name when the constructor's mapping matched a code.
                record.StateCode = details.StateCode;

                // Both date strings are in local time. Convert.ToDateTime parses them with the
                // current culture before they are written back as dd/MM/yyyy.
                DateTime start = Convert.ToDateTime(cert.GetEffectiveDateString());
                DateTime end = Convert.ToDateTime(cert.GetExpirationDateString());

                record.datainicial = string.Format("{0:dd/MM/yyyy}", start);
                record.datafinal = string.Format("{0:dd/MM/yyyy}", end);
                // True when the expiration is earlier than the local time at which the list is
                // built.
                record.Vencido = end < DateTime.Now;
                record.ICPBrasil = details.IsIcpBrasil;
                return_object.Add(record);

            }
            // Set before WriteText, because WriteText closes the output stream.
            response.ContentType = "application/json";
            this.WriteText(response, Newtonsoft.Json.JsonConvert.SerializeObject(return_object));
        }

        /// <summary>
        /// The CORS header is added before routing, so every response gets it, including the 404.
        /// Paths are matched exactly.
        /// </summary>
        private void OnRequestReceived(object sender, NHttp.HttpRequestEventArgs e)
        {
            this.AddCorsHeader(e.Request, e.Response);
            // Roteia a requisição
            switch (e.Request.Path)
            {
                case @"/":
                    this.ServeHomePage(e.Request, e.Response);
                    break;

                case @"/getImage":
                    this.ServeIndexPage(e.Request, e.Response);
                    break;

                case @"/getCerts":
                    this.HandleFetchRequest(e.Request, e.Response);
                    break;

                case @"/getCertsInformation":
                    this.HandleListCertificates(e.Request, e.Response);
                    break;

                default:
                    e.Response.Status = "404";
                    this.WriteText(e.Response, "Página não encontrada.");
                    break;
            }
        }


        /// <summary>
        /// Answers with the same fixed text whatever the request contains.
        /// </summary>
        public void ServeIndexPage(NHttp.HttpRequest request, NHttp.HttpResponse response)
        {
            this.WriteText(response, "A.Settings.Session.Active.Ambiente");
        }
        /// <summary>
        /// Answers with the same fixed text whatever the request contains.
        /// </summary>
        public void ServeHomePage(NHttp.HttpRequest request, NHttp.HttpResponse response)
        {
            this.WriteText(response, "A.Settings.Session.Active.Ambiente_id_session");
        }
        /// <summary>
        /// Expects a form with "url" and "x_cert_serial". Fetches the URL with GET using the
        /// certificate for that serial, buffers the body in memory, copies it to the response, and
        /// then forwards the upstream headers.
        /// </summary>
        public void HandleFetchRequest(NHttp.HttpRequest request, NHttp.HttpResponse response)
        {
            // Dados recebidos via POST
            try
            {
                string url = request.Form["url"];
                string serialheader = request.Form["x_cert_serial"];

                HttpSession session = new HttpSession();
                // Shares the server-wide cookie container, so this session sees cookies from
                // earlier fetches.
                session.Cookies = this.cookies;
                session.Settings = this.Settings;
                using (MemoryStream stream = new MemoryStream())
                {
                    // Request para o destino
                    session.Download(url, stream, "GET", this.FindCertificate(serialheader));
                    // Rewinds the buffer so CopyStream reads the downloaded body from its start.
                    stream.Position = 0;

                    // Output
                    this.CopyStream(stream, response.OutputStream);
                }
                foreach (string header in session.ResponseHeaders.Keys)
                {
                    string s_header = header.ToLower();
                    // Both sides are lower-cased, so the upstream Access-Control-Allow-Headers and
                    // Content-Type headers are skipped whatever their casing, and all other
                    // headers are copied.
                    if (s_header != "Access-Control-Allow-Headers".ToLower() && s_header != "Content-Type".ToLower())
                    {
                        response.Headers.Add(header, session.ResponseHeaders[header]);
                    }
                }               
            }
            catch (Exception ex)
            {
                lock ("ObjetoDeControle")
                {
                    try
                    {
                        // Drops the cached certificate so the next request for this serial reads
                        // the store again. Remove with a null serial throws ArgumentNullException,
                        // which the empty catch swallows.
                        this.CertificateCache.Remove(request.Form["x_cert_serial"]);
                    }
                    catch
                    {
                    }
                }
                // Any failure, including an unknown serial from FindCertificate, ends as status
                // 500 with the exception message in the body.
                response.Status = "500";
                this.WriteText(response, "Falha ao processar imagem: " + ex.Message);
            }
        }
    }

}
