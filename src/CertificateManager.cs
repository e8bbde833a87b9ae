/*
 * Keeps a process-wide list of certificates read from an X509 store, and turns each certificate's
 * subject and alternative-name data into a JSON-serializable profile. StartStoreLoader fills and
 * prunes the static Entries list on a worker thread. IsHardwareCertificate and ResolveEntry look
 * entries up by serial number, reload the store when a serial is missing, and then call
 * LoadKeyInfo to cache the key's provider details on the entry. ResolveEntry also keeps its own
 * cache of ScopedEntry objects tied to a CompanyCertificate, and for hardware-backed keys it hands
 * a PIN to the key container while remembering PINs that failed. ValidateCertificate checks
 * expiry, the private key, a trial XML signature and the chain. Because setting
 * CertificateEntry.Certificate rebuilds its CertificateProfile, every entry the loader adds is
 * parsed as soon as it is created.
 */
using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography.Xml;
using System.Linq;
using System.Xml;

namespace App
{
    /// <summary>
    /// All state here is static and shared by every caller and by the loader thread, so the lists
    /// and flags below act as process-wide caches.
    /// </summary>
    public class CertificateManager
    {
        /// <summary>
        /// Holds one entry per store certificate, matched by serial number compared in upper case;
        /// only StartStoreLoader adds or removes entries.
        /// </summary>
        public static List<CertificateEntry> Entries = new List<CertificateEntry>();

        /// <summary>
        /// Set while a loader thread is active so StartStoreLoader starts no second thread; its
        /// starting value comes from a constant.
        /// </summary>
        static bool loaderRunning = IntConstants.GetConstant(11355) != 0;
        /// <summary>
        /// Reassigned in the loader's finally block, so it changes whether the store pass succeeded
        /// or threw.
        /// </summary>
        public static bool StoreLoaded = IntConstants.GetConstant(11359) != 0;

        /// <summary>
        /// Cache of ScopedEntry objects keyed by the company serial; it is read and written only
        /// inside ResolveEntry while that method holds its lock.
        /// </summary>
        static List<ScopedEntry> scopedEntries = new List<ScopedEntry>();

        /// <summary>
        /// If a loader is already running, this returns at once without starting or joining
        /// anything, even when wait is true; only a call that starts the thread can wait on it.
        /// </summary>
        public static void StartStoreLoader(bool wait)
        {
            if (!loaderRunning)
            {
                // The flag is reassigned on the caller's thread before the worker is created, so a
                // call arriving in the meantime checks the new value instead of racing with the
                // thread.
                loaderRunning = IntConstants.GetConstant(11303) != 0;
                var loaderThread = new System.Threading.Thread(delegate ()
                {
                    try
                    {
                        // Store name, location and open flags all come from embedded values; a
                        // failure to open lands in the outer catch, and the finally block still
                        // resets both flags.
                        X509Store store = new X509Store(EmbeddedStrings.ReadString(40048), (StoreLocation)IntConstants.GetConstant(15371));
                        store.Open((OpenFlags)IntConstants.GetConstant(15375));
                        X509Certificate2Enumerator enumerator = store.Certificates.GetEnumerator();
                        // Collects the upper-cased serial of every certificate seen in this pass
                        // so the RemoveAll after the loop can compare the cache against the store.
                        List<string> serialNumbers = new List<string>();
                        while (enumerator.MoveNext())
                        {
                            X509Certificate2 certificate = enumerator.Current;
                            // Each certificate is handled under a named lock in its own try, so an
                            // error on one certificate is logged and the loop moves on to the
                            // next.
                            string lockName = EmbeddedStrings.ReadString(42058);
                            System.Threading.Monitor.Enter(lockName);
                            try
                            {
                                // The serial is recorded before the entry is built. If the
                                // Certificate setter below throws while parsing the profile, that
                                // certificate is still counted as present in the store even though
                                // no entry was added.
                                serialNumbers.Add(certificate.SerialNumber.ToUpper());
                                // Entries that already exist are not replaced; replacing them
                                // would discard RsaProvider, KeyBound and FailedPins held on
                                // the old object.
                                if (!Entries.Exists(delegate (CertificateEntry entry)
                                {
                                    return entry.Certificate.SerialNumber.ToUpper() == certificate.SerialNumber.ToUpper();
                                }))
                                {
                                    CertificateEntry newEntry = new CertificateEntry();
                                    // Assigning Certificate builds the CertificateProfile right
                                    // away, so malformed subject or alternative-name data throws
                                    // here and reaches the catch below.
                                    newEntry.Certificate = certificate;
                                    Entries.Add(newEntry);
                                }
                            }
                            catch (Exception e)
                            {
                                ErrorReporter.Log(EmbeddedStrings.ReadString(42105), e, "", "", "");
                            }
                            finally
                            {
                                System.Threading.Monitor.Exit(lockName);
                            }
                        }
                        // Runs once after the loop and outside the per-certificate lock. The 1 or
                        // 0 from Contains is compared with a constant, so that constant alone
                        // decides whether entries whose serial was or was not seen in this pass
                        // are removed.
                        Entries.RemoveAll(delegate
                        (CertificateEntry entry)
                        {
                            return (serialNumbers.Contains(entry.Certificate.SerialNumber.ToUpper()) ? 1 : 0) ==
                            IntConstants.GetConstant(15367);
                        });
                    }
                    catch (Exception x)
                    {
                        // Catches failures in opening or enumerating the store; errors on single
                        // certificates were already handled inside the loop.
                        ErrorReporter.Log(EmbeddedStrings.ReadString(42158), x, "", "", "");
                    }
                    finally
                    {
                        // Runs on success and on failure alike, so a later call can start a fresh
                        // loader even after this one threw.
                        loaderRunning = IntConstants.GetConstant(15379) != 0;
                        StoreLoaded = IntConstants.GetConstant(15383) != 0;
                    }
                }) { IsBackground = IntConstants.GetConstant(11307) != 0 };
                loaderThread.Start();
                // Joining makes Entries reflect this pass before the caller continues; without it
                // the caller may look up a serial before the thread has added it.
                if (wait)
                {
                    loaderThread.Join();
                }
            }
        }

        /// <summary>
        /// Does its work only once per entry, guarded by RsaProvider being null; later calls return
        /// at once, even if the key's container state has changed since.
        /// </summary>
        public static void LoadKeyInfo(CertificateEntry entry)
        {
            if (entry.RsaProvider == null)
            {
                // The cast throws InvalidCastException if the certificate's private key is not a
                // CSP-backed RSA key.
                entry.RsaProvider = (RSACryptoServiceProvider)entry.Certificate.PrivateKey;
                entry.KeyContainerInfo = entry.RsaProvider.CspKeyContainerInfo;
                entry.ProviderName = entry.KeyContainerInfo.ProviderName;
                // Fixed-provider entries take HardwareDevice and Removable from constants instead
                // of asking the key container.
                if (entry.IsFixedProvider)
                {
                    entry.HardwareDevice = IntConstants.GetConstant(11311) != 0;
                    entry.Removable = IntConstants.GetConstant(11315) != 0;
                }
                else
                {
                    entry.HardwareDevice = entry.KeyContainerInfo.HardwareDevice;
                    entry.Removable = entry.KeyContainerInfo.Removable;
                }
            }
        }

        /// <summary>
        /// Finds the entry by serial case-insensitively. On a miss it reloads the store once and
        /// searches again, and it throws if the serial is still unknown; otherwise it returns the
        /// HardwareDevice value cached by LoadKeyInfo.
        /// </summary>
        public static bool IsHardwareCertificate(string serial)
        {
            CertificateEntry found = Entries.Where(
            delegate
            (CertificateEntry entry)
            {
                return entry.Certificate.SerialNumber.ToUpper() == serial.ToUpper();
            }).FirstOrDefault();
            if (found == null)
            {
                // The wait flag comes from a constant, so whether the second lookup below sees
                // freshly loaded entries depends on that value.
                StartStoreLoader(IntConstants.GetConstant(11319) != 0);
                found = Entries.Where(
                delegate
                (CertificateEntry entry)
                {
                    // This lookup lower-cases both sides instead of upper-casing them; for serial
                    // strings the two forms match the same entries.
                    return entry.Certificate.SerialNumber.ToLower() == serial.ToLower();
                }).FirstOrDefault();
                // The private-key check applies only on the reload path; an entry found by the
                // first lookup goes straight to LoadKeyInfo without it.
                if (found != null && !found.Certificate.HasPrivateKey)
                {
                    throw new Exception(EmbeddedStrings.ReadString(31182));
                }
            }
            if (found != null)
            {
                LoadKeyInfo(found);
                if (found.RsaProvider == null)
                {
                    throw new Exception(EmbeddedStrings.ReadString(31271));
                }
                return found.HardwareDevice;
            }
            // The requested serial is appended to the message so the caller can tell which
            // certificate was not found.
            throw new Exception(EmbeddedStrings.ReadString(31340) + serial);
        }

        /// <summary>
        /// Returns the ScopedEntry for a company's certificate, creating and caching it on first
        /// use. Then, unless the key is already bound, it passes the company's password to a
        /// hardware key container as a PIN. The whole method runs under one named lock, so two
        /// callers never bind the same entry at once.
        /// </summary>
        public static ScopedEntry ResolveEntry(CompanyCertificate company)
        {
            string lockName = EmbeddedStrings.ReadString(31423);
            System.Threading.Monitor.Enter(lockName);
            try
            {
                // The scoped cache is searched first, so a serial resolved once keeps its bound
                // state and its list of failed PINs across calls.
                ScopedEntry found = scopedEntries.Where(delegate
                (ScopedEntry scoped)
                {
                    return scoped.Source.Serial.ToUpper() == company.Serial.ToUpper();
                }).FirstOrDefault();
                if (found == null)
                {
                    // Reloading happens while this method's lock is held; when the wait flag is
                    // set, the join in StartStoreLoader also happens under that lock.
                    StartStoreLoader(IntConstants.GetConstant(11323) != 0);
                    CertificateEntry storeEntry = Entries.Where(
                    delegate
                    (CertificateEntry entry)
                    {
                        return entry.Certificate.SerialNumber.ToLower() == company.Serial.ToLower();
                    }).FirstOrDefault();
                    if (storeEntry != null)
                    {
                        if (!storeEntry.Certificate.HasPrivateKey)
                        {
                            throw new Exception(EmbeddedStrings.ReadString(31182));
                        }
                        // The new scoped entry shares the store entry's X509Certificate2 but has
                        // its own RsaProvider, KeyBound and FailedPins. Setting Certificate also
                        // parses a fresh Profile for it.
                        ScopedEntry newEntry = new ScopedEntry();
                        newEntry.Certificate = storeEntry.Certificate;
                        newEntry.Source = company;
                        found = newEntry;
                        // Cached only when a store certificate with a private key was found; on a
                        // miss nothing is stored and the method throws below.
                        scopedEntries.Add(newEntry);
                    }
                }
                if (found != null)
                {
                    // Fills the provider fields that the hardware and fixed-provider checks below
                    // depend on.
                    LoadKeyInfo(found);
                    if (!found.KeyBound)
                    {
                        // The password is copied from the incoming company object into the Source
                        // stored with the cached entry, which on later calls may be a different
                        // CompanyCertificate instance, and then read back from that Source.
                        found.Source.SetPassword(company.GetPassword());
                        if (found.KeyContainerInfo != null && !found.IsFixedProvider)
                        {
                            // Binding is attempted only when the container reports a hardware
                            // device and the company has a non-empty password; otherwise KeyBound
                            // is left unchanged and the method goes on to the accessibility check.
                            if (found.KeyContainerInfo.HardwareDevice && company.PasswordBytes.Length != 0)
                            {
                                string password = found.Source.GetPassword();
                                // FailedPins holds every PIN that already failed for this
                                // entry, so the same PIN goes to the card at most once per entry;
                                // a repeat ends in the exception below without touching the
                                // device.
                                if (!found.FailedPins.Contains(password))
                                {
                                    try
                                    {
                                        // Assigned before BindKeyContainer, so it keeps this value
                                        // even when binding throws.
                                        company.HasHardwareDevice = IntConstants.GetConstant(11327) != 0;
                                        found.BindKeyContainer(password);
                                        found.KeyBound = IntConstants.GetConstant(11331) != 0;
                                    }
                                    catch (Exception ex)
                                    {
                                        // The PIN is recorded before rethrowing, so the next call
                                        // with the same password hits the FailedPins check above
                                        // instead of reaching the device again.
                                        found.FailedPins.Add(found.Source.GetPassword());
                                        throw ex;
                                    }
                                }
                                else
                                {
                                    throw new Exception(EmbeddedStrings.ReadString(31446));
                                }
                            }
                        }
                    }
                    // Does nothing at this point, because the call above has already set
                    // RsaProvider.
                    LoadKeyInfo(found);
                    // This check runs on every call, including calls that skipped binding because
                    // KeyBound was already set; KeyBound is reassigned before the exception
                    // leaves.
                    if (company.HasHardwareDevice && found.KeyContainerInfo != null && !found.KeyContainerInfo.Accessible)
                    {
                        found.KeyBound = IntConstants.GetConstant(11335) != 0;
                        throw new Exception(EmbeddedStrings.ReadString(31479));
                    }
                }
                else
                {
                    // Reached when neither the scoped cache nor the reloaded store has the serial;
                    // the serial is appended to the message.
                    throw new Exception(EmbeddedStrings.ReadString(31518) + company.Serial);
                }
                return found;
            }
            finally
            {
                // Releases the lock on every path, including each of the throws above.
                System.Threading.Monitor.Exit(lockName);
            }
        }

        /// <summary>
        /// Builds a chain with a revocation mode from a constant. It returns the first constant's
        /// value only when Build fails and some chain status equals a specific code. Any exception,
        /// a successful build, or other statuses fall through to the final return.
        /// </summary>
        private static bool HasChainError(X509Certificate2 certificate)
        {
            try
            {
                X509Chain chain = new X509Chain();
                chain.ChainPolicy.RevocationMode = (X509RevocationMode)IntConstants.GetConstant(11339);
                if (!chain.Build(certificate))
                {
                    // ChainStatus is an array, so it is copied to a list to use Exists.
                    if (chain.ChainStatus.ToList().Exists(delegate (X509ChainStatus status)
                    {
                        return (int)status.Status == IntConstants.GetConstant(15387);
                    }))
                    {
                        return IntConstants.GetConstant(11343) != 0;
                    }
                }
            }
            catch
            {

            }
            return IntConstants.GetConstant(11347) != 0;
        }

        /// <summary>
        /// Runs four checks in a fixed order (expiry, private key, a trial signature, chain) and
        /// throws on the first one that fails, so a later check never runs after an earlier
        /// failure.
        /// </summary>
        public static void ValidateCertificate(X509Certificate2 certificate)
        {
            // The expiration string is parsed back with Convert.ToDateTime under the current
            // culture and compared with local DateTime.Now.
            if (Convert.ToDateTime(certificate.GetExpirationDateString()) < DateTime.Now)
            {
                // The message is built from three embedded strings, with the middle one used as a
                // format string for the parsed expiration date.
                throw new Exception(EmbeddedStrings.ReadString(31589) + string.Format(EmbeddedStrings.ReadString(31656), Convert.ToDateTime(certificate.GetExpirationDateString())) + EmbeddedStrings.ReadString(31667));
            }
            if (!certificate.HasPrivateKey)
            {
                throw new Exception(EmbeddedStrings.ReadString(31670));
            }
            try
            {
                // Any exception from the trial signature is replaced by one fixed message, and the
                // original exception is discarded.
                TestSigning(certificate);
            }
            catch
            {
                throw new Exception(EmbeddedStrings.ReadString(31822));
            }
            if (HasChainError(certificate))
            {
                throw new Exception(EmbeddedStrings.ReadString(31917));
            }
        }

        /// <summary>
        /// Builds a one-node XML document and computes an enveloped signature over it with the
        /// certificate's private key. The signature is not kept, so all that matters to
        /// ValidateCertificate is whether this throws.
        /// </summary>
        private static void TestSigning(X509Certificate2 certificate)
        {
            XmlDocument document = new XmlDocument();
            // Node type, name and namespace all come from embedded values; the node becomes the
            // document's only root child.
            XmlNode node = document.CreateNode((XmlNodeType)IntConstants.GetConstant(11351), "", EmbeddedStrings.ReadString(31958), EmbeddedStrings.ReadString(31977));
            node.InnerText = EmbeddedStrings.ReadString(31992);
            document.AppendChild(node);
            SignedXml signedXml = new SignedXml(document) { SigningKey = certificate.PrivateKey };
            Reference reference = new Reference();
            // An empty Uri refers to the whole document, and the enveloped transform leaves the
            // signature element out of the digest.
            reference.Uri = "";
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            KeyInfo keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(certificate));
            signedXml.KeyInfo = keyInfo;
            // The private key is first used here, so a key that cannot produce a signature makes
            // this call throw.
            signedXml.ComputeSignature();
        }

        /// <summary>
        /// A certificate entry plus the company record it was resolved for; ResolveEntry reads the
        /// password through Source.
        /// </summary>
        public class ScopedEntry : CertificateEntry
        {
            public CompanyCertificate Source;
        }

        /// <summary>
        /// Parsed view of a certificate's subject, issuer and alternative-name data; the
        /// JsonProperty attributes fix the JSON key of each field.
        /// </summary>
        public class CertificateProfile
        {
            [JsonProperty(PropertyName = "NomeCompleto")]
            public string FullName;

            [JsonProperty(PropertyName = "Nome")]
            public string Name;

            [JsonProperty(PropertyName = "Tipo")]
            public string Type;

            [JsonProperty(PropertyName = "Municipio")]
            public string Municipality;

            [JsonProperty(PropertyName = "UF")]
            public string State;

            [JsonProperty(PropertyName = "Pais")]
            public string Country;

            [JsonProperty(PropertyName = "Emissor")]
            public string Issuer;

            [JsonProperty(PropertyName = "DataNascimento")]
            public string BirthDate;

            [JsonProperty(PropertyName = "CPF")]
            public string Cpf;

            [JsonProperty(PropertyName = "CNPJ")]
            public string Cnpj;

            [JsonProperty(PropertyName = "NumeroDeIdentificacaoSocial")]
            public string SocialIdentificationNumber;

            [JsonProperty(PropertyName = "RG")]
            public string IdentityCard;

            [JsonProperty(PropertyName = "RGOrgaoUF")]
            public string IdentityCardIssuerState;

            [JsonProperty(PropertyName = "CEI")]
            public string Cei;

            [JsonProperty(PropertyName = "TituloEleitor")]
            public string VoterId;

            [JsonProperty(PropertyName = "TituloEleitorZona")]
            public string VoterZone;

            [JsonProperty(PropertyName = "TituloEleitorSessao")]
            public string VoterSession;

            [JsonProperty(PropertyName = "TituloEleitorMunicipioUF")]
            public string VoterMunicipalityState;

            [JsonProperty(PropertyName = "Ric")]
            public string Ric;

            [JsonProperty(PropertyName = "UPN")]
            public string Upn;

            [JsonProperty(PropertyName = "Responsavel")]
            public string Responsible;

            [JsonProperty(PropertyName = "Email")]
            public string Email;

            [JsonProperty(PropertyName = "ICPBrasil")]
            public bool IsIcpBrasil;

            /// <summary>
            /// Starts every string field at "" so that fields with no source data serialize as
            /// empty strings. Type, Municipality, State and Country are later set from
            /// FirstOrDefault().Value, which is null when no pair matches, so they can end up null.
            /// </summary>
            public CertificateProfile(X509Certificate2 certificate)
            {
                FullName = "";
                Name = "";
                Type = "";
                Municipality = "";
                State = "";
                Country = "";
                Issuer = "";
                BirthDate = "";
                Cpf = "";
                Cnpj = "";
                SocialIdentificationNumber = "";
                IdentityCard = "";
                IdentityCardIssuerState = "";
                Cei = "";
                VoterId = "";
                VoterZone = "";
                VoterSession = "";
                VoterMunicipalityState = "";
                Ric = "";
                Upn = "";
                Responsible = "";
                Email = "";
                // Both the name type and the include-issuer flag come from constants.
                FullName = certificate.GetNameInfo((X509NameType)IntConstants.GetConstant(14903), IntConstants.GetConstant(14907) != 0);
                Name = FullName;
                // Substring's second argument is a length, so the marker's last index decides how
                // much of the name is kept; the cut happens only when that index exceeds a
                // constant.
                if (Name.LastIndexOf(EmbeddedStrings.ReadString(28297)) >
IntConstants.GetConstant(14911))
                {
                    Name = Name.Substring(IntConstants.GetConstant(14915), Name.LastIndexOf(EmbeddedStrings.ReadString(28297)));
                }
                // The subject is formatted and split into key and value pairs, optionally
                // reversed. Municipality, State and Country read these unfiltered pairs, while
                // only Type uses the filtered array below.
                KeyValuePair<string, string>[] pairs = ParseDistinguishedName(certificate.SubjectName.Format(IntConstants.GetConstant(14919) != 0), IntConstants.GetConstant(14923) != 0);
                // Pairs with one particular key whose value starts with none of the listed
                // prefixes are kept or dropped by a regex test. Every other pair gets a constant
                // result.
                KeyValuePair<string, string>[] filtered = pairs.Where(delegate (KeyValuePair<string, string> pair)
                {
                    if (pair.Key == EmbeddedStrings.ReadString(42935) &&
                        !pair.Value.StartsWith(EmbeddedStrings.ReadString(42940)) &&
                        !pair.Value.ToUpper().StartsWith(EmbeddedStrings.ReadString(42947)) &&
                        !pair.Value.ToUpper().StartsWith(EmbeddedStrings.ReadString(42970)) &&
                        !pair.Value.ToUpper().StartsWith(EmbeddedStrings.ReadString(42977)) &&
                        !pair.Value.ToUpper().StartsWith(EmbeddedStrings.ReadString(43000)) &&
                        !pair.Value.ToUpper().StartsWith(EmbeddedStrings.ReadString(43023)) &&
                        !pair.Value.ToUpper().StartsWith(EmbeddedStrings.ReadString(43034)))
                    {
                        return (Regex.IsMatch(pair.Value, EmbeddedStrings.ReadString(43059)) ? 1 : 0) ==
IntConstants.GetConstant(16271);
                    }
                    return IntConstants.GetConstant(16275) != 0;
                }).ToArray();
                // Takes the first filtered pair that contains either of the first two markers
                // (returning a constant) or, lacking both, contains the third marker. The exact
                // match rule therefore depends on that constant.
                Type = filtered.Where(delegate (KeyValuePair<string, string> pair)
                {
                    if (!pair.Value.ToUpper().Contains(EmbeddedStrings.ReadString(43070)) &&
                        !pair.Value.ToUpper().Contains(EmbeddedStrings.ReadString(43079)))
                    {
                        return pair.Value.ToUpper().Contains(EmbeddedStrings.ReadString(43084));
                    }
                    return IntConstants.GetConstant(16279) != 0;
                }).FirstOrDefault().Value;
                // Takes the first pair with the matching key; any later pairs with the same key
                // are ignored.
                Municipality = pairs.Where(delegate (KeyValuePair<string, string> pair)
                {
                    return pair.Key == EmbeddedStrings.ReadString(43089);
                }).FirstOrDefault().Value;
                State = pairs.Where(delegate (KeyValuePair<string, string> pair)
                {
                    return pair.Key == EmbeddedStrings.ReadString(43092);
                }).FirstOrDefault().Value;
                // Upper-cases the value and maps known values to replacement strings through a
                // chain of comparisons. A value that matches none of them stays as read, in its
                // original case.
                if (State != null)
                {
                    string upperState = State.ToUpper();
                    if (upperState == EmbeddedStrings.ReadString(41321))
                    {
                        State = EmbeddedStrings.ReadString(29914);
                    }
                    else if (upperState == EmbeddedStrings.ReadString(41338))
                    {
                        State = EmbeddedStrings.ReadString(29924);
                    }
                    else if (upperState == EmbeddedStrings.ReadString(41349))
                    {
                        State = EmbeddedStrings.ReadString(29929);
                    }
                    else if (upperState == EmbeddedStrings.ReadString(41360))
                    {
                        State = EmbeddedStrings.ReadString(29934);
                    }
                    else if (upperState == EmbeddedStrings.ReadString(41393))
                    {
                        State = EmbeddedStrings.ReadString(29939);
                    }
                    else if (upperState == EmbeddedStrings.ReadString(41422))
                    {
                        State = EmbeddedStrings.ReadString(29944);
                    }
                    else if (upperState == EmbeddedStrings.ReadString(41433))
                    {
                        State = EmbeddedStrings.ReadString(29949);
                    }
                    else if (upperState == EmbeddedStrings.ReadString(41450))
                    {
                        State = EmbeddedStrings.ReadString(29964);
                    }
                    else if (upperState == EmbeddedStrings.ReadString(41473))
                    {
                        State = EmbeddedStrings.ReadString(29959);
                    }
                    else if (upperState == EmbeddedStrings.ReadString(41510))
                    {
                        State = EmbeddedStrings.ReadString(29954);
                    }
                    else if (upperState == EmbeddedStrings.ReadString(41535))
                    {
                        State = EmbeddedStrings.ReadString(29969);
                    }
                    else if (upperState == EmbeddedStrings.ReadString(41544))
                    {
                        State = EmbeddedStrings.ReadString(29974);
                    }
                    else if (upperState == EmbeddedStrings.ReadString(41559))
                    {
                        State = EmbeddedStrings.ReadString(29989);
                    }
                    else if (upperState == EmbeddedStrings.ReadString(41572))
                    {
                        State = EmbeddedStrings.ReadString(29979);
                    }
                    else if (upperState == EmbeddedStrings.ReadString(41593))
                    {
                        State = EmbeddedStrings.ReadString(29984);
                    }
                    else if (upperState == EmbeddedStrings.ReadString(41604))
                    {
                        State = EmbeddedStrings.ReadString(29994);
                    }
                    else if (upperState == EmbeddedStrings.ReadString(41633))
                    {
                        State = EmbeddedStrings.ReadString(29999);
                    }
                    else if (upperState == EmbeddedStrings.ReadString(41672))
                    {
                        State = EmbeddedStrings.ReadString(30004);
                    }
                    else if (upperState == EmbeddedStrings.ReadString(41689))
                    {
                        State = EmbeddedStrings.ReadString(30019);
                    }
                    else if (upperState == EmbeddedStrings.ReadString(41718))
                    {
                        State = EmbeddedStrings.ReadString(30029);
                    }
                    else if (upperState == EmbeddedStrings.ReadString(41737))
                    {
                        State = EmbeddedStrings.ReadString(30024);
                    }
                }
                Country = pairs.Where(delegate (KeyValuePair<string, string> pair)
                {
                    return pair.Key == EmbeddedStrings.ReadString(43095);
                }).FirstOrDefault().Value;
                // Issuer uses GetNameInfo with its own name type and issuer flag, read from
                // constants.
                Issuer = certificate.GetNameInfo((X509NameType)IntConstants.GetConstant(15039), IntConstants.GetConstant(15043) != 0);
                IsIcpBrasil = certificate.Subject.ToString().Contains(EmbeddedStrings.ReadString(41752));
                // ReadOtherNames returns null when the certificate lacks the extension; then every
                // field filled below stays "" and no number formatting happens.
                Dictionary<string, string> otherNames = ReadOtherNames(certificate);
                if (otherNames != null)
                {
                    if (otherNames.ContainsKey(EmbeddedStrings.ReadString(41777)))
                    {
                        // The fields are fixed-position slices of the value. A value shorter than
                        // these offsets throws ArgumentOutOfRangeException, which leaves the
                        // constructor and so the Certificate setter.
                        string personData = otherNames[EmbeddedStrings.ReadString(41777)].Substring(IntConstants.GetConstant(15047));
                        BirthDate = personData.Substring(IntConstants.GetConstant(15051), IntConstants.GetConstant(15055));
                        Cpf = personData.Substring(IntConstants.GetConstant(15059), IntConstants.GetConstant(15063));
                        SocialIdentificationNumber = personData.Substring(IntConstants.GetConstant(15067), IntConstants.GetConstant(15071));
                        IdentityCard = personData.Substring(IntConstants.GetConstant(15075), IntConstants.GetConstant(15079));
                        IdentityCardIssuerState = personData.Substring(IntConstants.GetConstant(15083));
                    }
                    // Runs after the block above and writes the same five fields, so when both
                    // keys are present the values from this key win.
                    if (otherNames.ContainsKey(EmbeddedStrings.ReadString(41804)))
                    {
                        string responsibleData = otherNames[EmbeddedStrings.ReadString(41804)].Substring(IntConstants.GetConstant(15087));
                        BirthDate = responsibleData.Substring(IntConstants.GetConstant(15091), IntConstants.GetConstant(15095));
                        Cpf = responsibleData.Substring(IntConstants.GetConstant(15099), IntConstants.GetConstant(15103));
                        SocialIdentificationNumber = responsibleData.Substring(IntConstants.GetConstant(15107), IntConstants.GetConstant(15111));
                        IdentityCard = responsibleData.Substring(IntConstants.GetConstant(15115), IntConstants.GetConstant(15119));
                        IdentityCardIssuerState = responsibleData.Substring(IntConstants.GetConstant(15123));
                    }
                    if (otherNames.ContainsKey(EmbeddedStrings.ReadString(41831)))
                    {
                        Responsible = otherNames[EmbeddedStrings.ReadString(41831)];
                    }
                    if (otherNames.ContainsKey(EmbeddedStrings.ReadString(41858)))
                    {
                        Cnpj = otherNames[EmbeddedStrings.ReadString(41858)];
                    }
                    if (otherNames.ContainsKey(EmbeddedStrings.ReadString(41885)))
                    {
                        Cei = otherNames[EmbeddedStrings.ReadString(41885)];
                    }
                    // A second key also feeds Cei; when both keys exist, this later one overwrites
                    // the first.
                    if (otherNames.ContainsKey(EmbeddedStrings.ReadString(41912)))
                    {
                        Cei = otherNames[EmbeddedStrings.ReadString(41912)];
                    }
                    if (otherNames.ContainsKey(EmbeddedStrings.ReadString(41939)))
                    {
                        // Split into fixed slices, and the last slice takes the rest of the
                        // string; a short value throws as in the blocks above.
                        string voterData = otherNames[EmbeddedStrings.ReadString(41939)];
                        VoterId = voterData.Substring(IntConstants.GetConstant(15127), IntConstants.GetConstant(15131));
                        VoterZone = voterData.Substring(IntConstants.GetConstant(15135), IntConstants.GetConstant(15139));
                        VoterSession = voterData.Substring(IntConstants.GetConstant(15143), IntConstants.GetConstant(15147));
                        VoterMunicipalityState = voterData.Substring(IntConstants.GetConstant(15151));
                    }
                    if (otherNames.ContainsKey(EmbeddedStrings.ReadString(41966)))
                    {
                        Ric = otherNames[EmbeddedStrings.ReadString(41966)];
                    }
                    if (otherNames.ContainsKey(EmbeddedStrings.ReadString(41966)))
                    {
                        Ric = otherNames[EmbeddedStrings.ReadString(41966)];
                    }
                    // This key is the same one ReadOtherNames uses for lines it stores by prefix,
                    // so an email found that way lands here.
                    if (otherNames.ContainsKey(EmbeddedStrings.ReadString(41298)))
                    {
                        Email = otherNames[EmbeddedStrings.ReadString(41298)];
                    }
                    // Punctuation is inserted only when the raw length equals a constant; values
                    // of any other length stay unformatted.
                    if (Cpf.Length ==
IntConstants.GetConstant(15155))
                    {
                        Cpf = Cpf.Substring(IntConstants.GetConstant(15167), IntConstants.GetConstant(15171)) + EmbeddedStrings.ReadString(31667) + Cpf.Substring(IntConstants.GetConstant(15183), IntConstants.GetConstant(15187)) + EmbeddedStrings.ReadString(31667) + Cpf.Substring(IntConstants.GetConstant(15199), IntConstants.GetConstant(15203)) + EmbeddedStrings.ReadString(34547) + Cpf.Substring(IntConstants.GetConstant(15215), IntConstants.GetConstant(15219));
                    }
                    // Formatted the same way as Cpf, with more slices, and only when the raw
                    // length matches a constant.
                    if (Cnpj.Length ==
IntConstants.GetConstant(15223))
                    {
                        Cnpj = Cnpj.Substring(IntConstants.GetConstant(15235), IntConstants.GetConstant(15239)) + EmbeddedStrings.ReadString(31667) + Cnpj.Substring(IntConstants.GetConstant(15251), IntConstants.GetConstant(15255)) + EmbeddedStrings.ReadString(31667) + Cnpj.Substring(IntConstants.GetConstant(15267), IntConstants.GetConstant(15271)) + EmbeddedStrings.ReadString(1024) + Cnpj.Substring(IntConstants.GetConstant(15283), IntConstants.GetConstant(15287)) + EmbeddedStrings.ReadString(34547) + Cnpj.Substring(IntConstants.GetConstant(15299), IntConstants.GetConstant(15303));
                    }
                    // Reassembled from three slices with a separator string between them, again
                    // only for one exact raw length.
                    if (BirthDate.Length ==
IntConstants.GetConstant(15307))
                    {
                        BirthDate = BirthDate.Substring(IntConstants.GetConstant(15319), IntConstants.GetConstant(15323)) + EmbeddedStrings.ReadString(1024) + BirthDate.Substring(IntConstants.GetConstant(15335), IntConstants.GetConstant(15339)) + EmbeddedStrings.ReadString(1024) + BirthDate.Substring(IntConstants.GetConstant(15351), IntConstants.GetConstant(15355));
                    }
                }
            }

            /// <summary>
            /// Returns Cnpj first and Cpf second, each only when its length equals a constant.
            /// These are the values the constructor may already have formatted, so the constants
            /// are checked against those lengths. When neither matches, it returns "".
            /// </summary>
            public string GetDocumentNumber()
            {
                if (Cnpj != null)
                {
                    if (Cnpj.Length ==
IntConstants.GetConstant(14735))
                    {
                        return Cnpj;
                    }
                }
                if (Cpf != null)
                {
                    if (Cpf.Length ==
IntConstants.GetConstant(14739))
                    {
                        return Cpf;
                    }
                }
                return "";
            }

            /// <summary>
            /// Splits the formatted name on two separator characters and cuts each part at the
            /// first occurrence of a marker into key and value. A part without the marker makes
            /// IndexOf return -1, and the key's Substring then throws ArgumentOutOfRangeException.
            /// </summary>
            private static KeyValuePair<string, string>[] ParseDistinguishedName(string distinguishedName, bool reverse = false)
            {
                List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
                string[] parts = distinguishedName.Split(new char[]
                {
                    (char)IntConstants.GetConstant(14751),
                    (char)IntConstants.GetConstant(14759)
                }, (StringSplitOptions)IntConstants.GetConstant(14763)).ToArray();
                // Reversal is applied before pairing, so FirstOrDefault lookups in the constructor
                // see the last matching component first.
                if (reverse)
                {
                    parts = parts.Reverse().ToArray();
                }
                for (int i = IntConstants.GetConstant(14767); i <
parts.Length; i +=
IntConstants.GetConstant(14779))
                {
                    string text = parts[i];
                    string key = text.Substring(IntConstants.GetConstant(14771), text.IndexOf(EmbeddedStrings.ReadString(25777)));
                    string value = text.Substring(text.IndexOf(EmbeddedStrings.ReadString(25777)) +
IntConstants.GetConstant(14775));
                    pairs.Add(new KeyValuePair<string, string>(key, value));
                }
                return pairs.ToArray();
            }

            /// <summary>
            /// Removes a separator string and parses fixed-width slices into bytes in the base
            /// given by a constant. Integer division drops leftover characters that don't fill a
            /// slice, and Convert.ToByte throws FormatException on characters that are invalid in
            /// that base.
            /// </summary>
            private static byte[] HexToBytes(string hex)
            {
                hex = hex.Replace(EmbeddedStrings.ReadString(34547), "");
                byte[] array = new byte[hex.Length /
IntConstants.GetConstant(14783)];
                for (int i = IntConstants.GetConstant(14787); i <
array.Length; i +=
IntConstants.GetConstant(14803))
                {
                    array[i] = Convert.ToByte(hex.Substring(i *
IntConstants.GetConstant(14791), IntConstants.GetConstant(14795)), IntConstants.GetConstant(14799));
                }
                return array;
            }

            /// <summary>
            /// Looks up an extension by OID string and formats it through AsnEncodedData. It splits
            /// the text into non-empty lines and builds a dictionary from them. Lines starting with
            /// a marker character become hex-decoded text keyed by an id cut from the line, and
            /// lines with a prefix are stored under the email key. It returns null if the extension
            /// is absent and an empty dictionary if no line qualifies.
            /// </summary>
            private Dictionary<string, string> ReadOtherNames(X509Certificate2 certificate)
            {
                X509Extension extension = certificate.Extensions[EmbeddedStrings.ReadString(41254)];
                if (extension != null)
                {
                    string formatted = new AsnEncodedData(EmbeddedStrings.ReadString(41254), extension.RawData).Format(IntConstants.GetConstant(14807) != 0);
                    char[] separators = new char[]
                    {
                        (char)IntConstants.GetConstant(14819),
                        (char)IntConstants.GetConstant(14827)
                    };
                    string[] lines = formatted.Split(separators).Where(delegate (string line)
                    {
                        return line != "";
                    }).ToArray();
                    Dictionary<string, string> result = new Dictionary<string, string>();
                    for (int index = IntConstants.GetConstant(14831); index <
lines.Length; index +=
IntConstants.GetConstant(14899))
                    {
                        string line = lines[index];
                        if (line.Length >
IntConstants.GetConstant(14835) &&
line[IntConstants.GetConstant(14839)] ==
IntConstants.GetConstant(14843))
                        {
                            // Encoding.Default is the system's ANSI code page on .NET Framework,
                            // so the decoded text depends on the machine's settings.
                            string decoded = Encoding.Default.GetString(HexToBytes(line.Substring(IntConstants.GetConstant(14847)).Replace(EmbeddedStrings.ReadString(3188), "")));
                            // The id is a fixed-width slice of the line, trimmed; the constructor
                            // looks up its fields by these ids.
                            string id = line.Substring(IntConstants.GetConstant(14851), IntConstants.GetConstant(14855)).Trim();
                            StringBuilder stringBuilder = new StringBuilder();
                            for (int i = IntConstants.GetConstant(14859); i <
decoded.Length; i +=
IntConstants.GetConstant(14879))
                            {
                                char c = decoded[i];
                                // Keeps characters at or above a threshold plus three specific
                                // characters and drops all others from the decoded text.
                                if (c >=
IntConstants.GetConstant(14863) || c ==
IntConstants.GetConstant(14867) || c ==
IntConstants.GetConstant(14871) || c == IntConstants.GetConstant(14875))
                                {
                                    stringBuilder.Append(c);
                                }
                            }
                            // Dictionary.Add throws ArgumentException if two lines yield the same
                            // id, and that exception ends the profile's construction.
                            result.Add(id, stringBuilder.ToString().Replace((char)IntConstants.GetConstant(14883), (char)IntConstants.GetConstant(14887)).Replace((char)IntConstants.GetConstant(14891), (char)IntConstants.GetConstant(14895)));
                        }
                        else if (line.StartsWith(EmbeddedStrings.ReadString(41273)))
                        {
                            // Also uses Add, so a second line with this prefix throws for a
                            // duplicate key.
                            result.Add(EmbeddedStrings.ReadString(41298), line.Substring(EmbeddedStrings.ReadString(41273).Length));
                        }
                    }
                    return result;
                }
                return null;
            }
        }

        /// <summary>
        /// Holds a certificate plus the key and provider details that LoadKeyInfo and ResolveEntry
        /// cache on it.
        /// </summary>
        public class CertificateEntry
        {
            private X509Certificate2 certificate;

            /// <summary>
            /// Set once by LoadKeyInfo, together with RsaProvider, HardwareDevice, Removable and
            /// ProviderName.
            /// </summary>
            public CspKeyContainerInfo KeyContainerInfo;

            public RSACryptoServiceProvider RsaProvider;

            public bool HardwareDevice;

            public bool Removable;

            public CertificateProfile Profile;

            /// <summary>
            /// Set by ResolveEntry after a successful BindKeyContainer; while set, later resolves
            /// skip binding.
            /// </summary>
            public bool KeyBound;

            public string ProviderName = "";

            /// <summary>
            /// PINs that made binding throw for this entry; ResolveEntry refuses to send any of
            /// them again.
            /// </summary>
            public List<string> FailedPins = new List<string>();

            /// <summary>
            /// Last PIN passed to BindKeyContainer, stored on the entry.
            /// </summary>
            private string pin = "";

            /// <summary>
            /// The setter rebuilds Profile each time, so assigning the same certificate again
            /// parses it again and can throw as the profile constructor does.
            /// </summary>
            public X509Certificate2 Certificate
            {
                get
                {
                    return this.certificate;
                }
                set
                {
                    this.certificate = value;
                    Profile = new CertificateProfile(this.certificate);
                }
            }

            /// <summary>
            /// Compares ProviderName with one embedded name. Before LoadKeyInfo runs, ProviderName
            /// is still "", so the comparison uses that value.
            /// </summary>
            public bool IsFixedProvider
            {
                get
                {
                    if (ProviderName == EmbeddedStrings.ReadString(41993))
                    {
                        return IntConstants.GetConstant(15359) != 0;
                    }
                    return IntConstants.GetConstant(15363) != 0;
                }
            }

            /// <summary>
            /// Runs three native steps in order, each wrapped in ThrowIfFailed: acquire a context
            /// for the key's container and provider, set the PIN on that handle, and attach the
            /// handle to the certificate's context. Each step needs the one before it. RsaProvider
            /// must already be set by LoadKeyInfo.
            /// </summary>
            public void BindKeyContainer(string containerPin)
            {
                this.pin = containerPin;
                IntPtr contextHandle = IntPtr.Zero;
                // ASCII encoding turns any non-ASCII character in the PIN into '?'.
                byte[] pinBytes = System.Text.Encoding.ASCII.GetBytes(this.pin);
                NativeCrypto.ThrowIfFailed(delegate ()
                {
                    return NativeCrypto.CryptAcquireContext(ref contextHandle, this.RsaProvider.CspKeyContainerInfo.KeyContainerName, this.RsaProvider.CspKeyContainerInfo.ProviderName,
this.RsaProvider.CspKeyContainerInfo.ProviderType, (NativeCrypto.AcquireFlags)IntConstants.GetConstant(16283));
                });
                NativeCrypto.ThrowIfFailed(delegate ()
                {
                    // The PIN bytes go to the context acquired above; if that step failed,
                    // ThrowIfFailed has already thrown and this is never reached.
                    return NativeCrypto.CryptSetProvParam(contextHandle, (NativeCrypto.ProviderParam)IntConstants.GetConstant(16287), pinBytes, (uint)IntConstants.GetConstant(16291));
                });
                NativeCrypto.ThrowIfFailed(delegate ()
                {
                    // The acquired context handle is handed to the certificate's context here and
                    // is not released in this method.
                    return NativeCrypto.CertSetCertificateContextProperty(this.Certificate.Handle, (NativeCrypto.CertPropertyId)IntConstants.GetConstant(16295), (uint)IntConstants.GetConstant(16299), contextHandle);
                });
            }
        }
    }
}
