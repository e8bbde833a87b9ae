/*
 * Holds credentials in the base class's parameter collection and, for the Digest scheme, signs
 * them by chaining MD5 hex digests of parameter values into a signature stored back in that
 * collection. Building from a ticket copies user name, password and address into Parameters. Only
 * the Digest scheme then calls ApplySignature, which fills in the client nonce, counter and method
 * before BuildSignedValue reads them. Parse rebuilds an instance from three-part '|'-separated
 * text without signing it. ToEncodedString and BuildCookieHeader render the stored parameters, and
 * GetIdentity turns them into an identity object.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;

namespace App
{
    internal class SecureCookie : CookieStateBase
    {
        /// <summary>
        /// ApplySignature pre-increments this counter, so starting from 0 the first signature uses
        /// 1.
        /// </summary>
        private uint requestCounter = 0;

        private SecureCookie(AuthenticationSchemes scheme, NameValueCollection parameters)
            : base(scheme, parameters)
        {
        }

        /// <summary>
        /// Uses Basic with an empty collection and counter 0, so no signature is computed.
        /// </summary>
        internal SecureCookie(TicketData ticket)
            : this(AuthenticationSchemes.Basic, new NameValueCollection(), ticket, 0)
        {
        }

        internal SecureCookie(TicketContext context, TicketData ticket, uint counter)
            : this(context.Scheme, context.Parameters, ticket, counter)
        {
        }

        /// <summary>
        /// The ticket values are written into Parameters after the base constructor runs, so they
        /// replace any entries with the same keys. Signing comes last so that it sees them.
        /// </summary>
        internal SecureCookie(AuthenticationSchemes scheme, NameValueCollection parameters, TicketData ticket, uint counter)
            : base(scheme, parameters)
        {
            Parameters[EmbeddedStrings.ReadString(12058)] = ticket.UserName;
            Parameters[EmbeddedStrings.ReadString(12075)] = ticket.Password;
            Parameters[EmbeddedStrings.ReadString(16968)] = ticket.Address;
            requestCounter = counter;
            if (scheme == AuthenticationSchemes.Digest)
            {
                ApplySignature();
            }
        }

        /// <summary>
        /// Reports the counter capped at byte.MaxValue: a stored 300 reads as 255, while the field
        /// itself keeps counting.
        /// </summary>
        internal uint RequestCounter
        {
            get
            {
                if (requestCounter >= byte.MaxValue) { return byte.MaxValue; }
                return requestCounter;
            }
        }

        /// <summary>
        /// These getters read Parameters directly, so each returns null when its key was never set,
        /// for example the client nonce and counter after a Basic construction.
        /// </summary>
        public string ClientNonce { get { return Parameters[EmbeddedStrings.ReadString(16950)]; } }

        public string CounterText { get { return Parameters[EmbeddedStrings.ReadString(16963)]; } }

        public string Password { get { return Parameters[EmbeddedStrings.ReadString(12075)]; } }

        public string Signature { get { return Parameters[EmbeddedStrings.ReadString(2930)]; } }

        public string Address { get { return Parameters[EmbeddedStrings.ReadString(16968)]; } }

        public string UserName { get { return Parameters[EmbeddedStrings.ReadString(12058)]; } }

        /// <summary>
        /// Fills the format with user name, realm and password in that order, which differs from
        /// the parameter order.
        /// </summary>
        private static string BuildPrimaryPart(string userName, string password, string realm)
        {
            return string.Format(EmbeddedStrings.ReadString(16975), userName, realm, password);
        }

        /// <summary>
        /// Hashes the three-value part first, then formats that digest with the nonce and client
        /// nonce using the same format string.
        /// </summary>
        private static string BuildPrimaryPart(string userName, string password, string realm, string nonce, string clientNonce)
        {
            return string.Format(EmbeddedStrings.ReadString(16975), HashHex(BuildPrimaryPart(userName, password, realm)), nonce, clientNonce);
        }

        private static string BuildSecondaryPart(string method, string address)
        {
            return string.Format(EmbeddedStrings.ReadString(3528), method, address);
        }

        /// <summary>
        /// Hashes the entity text and formats it after the method and address.
        /// </summary>
        private static string BuildSecondaryPart(string method, string address, string entity)
        {
            return string.Format(EmbeddedStrings.ReadString(16975), method, address, HashHex(entity));
        }

        /// <summary>
        /// MD5-hashes the UTF-8 bytes of the text and appends each of the 16 digest bytes,
        /// formatted with an embedded format string.
        /// </summary>
        private static string HashHex(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            byte[] hash = MD5.Create().ComputeHash(bytes);
            StringBuilder hex = new StringBuilder(32);
            foreach (var b in hash)
            {
                hex.Append(b.ToString(EmbeddedStrings.ReadString(16586)));
            }
            return hex.ToString();
        }

        private void ApplySignature()
        {
            // Splits the offered qop on commas and spaces. If any token matches the supported
            // value case-insensitively, qop is narrowed to that single value and a fresh client
            // nonce and incremented counter are stored. Otherwise qop is set to null, so signing
            // and the header skip their qop branches.
            string qop = Parameters[EmbeddedStrings.ReadString(16568)];
            if (qop != null)
            {
                if (qop.Split(new char[] { ',', ' ' }).Any(value => value.Trim().ToLower() == EmbeddedStrings.ReadString(16941)))
                {
                    Parameters[EmbeddedStrings.ReadString(16568)] = EmbeddedStrings.ReadString(16941);
                    Parameters[EmbeddedStrings.ReadString(16950)] = CookieStateBase.CreateClientNonce();
                    Parameters[EmbeddedStrings.ReadString(16963)] = string.Format(EmbeddedStrings.ReadString(16998), ++requestCounter);
                }
                else
                {
                    Parameters[EmbeddedStrings.ReadString(16568)] = null;
                }
            }
            // The method entry and the qop-related entries must already be in Parameters before
            // BuildSignedValue runs, because it reads every input from the collection.
            Parameters[EmbeddedStrings.ReadString(17011)] = EmbeddedStrings.ReadString(1);
            Parameters[EmbeddedStrings.ReadString(2930)] = BuildSignedValue(Parameters);
        }

        /// <summary>
        /// Missing keys arrive as null, and string.Format renders null arguments as empty text.
        /// </summary>
        internal static string BuildSignedValue(NameValueCollection parameters)
        {
            string userName = parameters[EmbeddedStrings.ReadString(12058)];
            string password = parameters[EmbeddedStrings.ReadString(12075)];
            string realm = parameters[EmbeddedStrings.ReadString(16575)];
            string nonce = parameters[EmbeddedStrings.ReadString(16544)];
            string address = parameters[EmbeddedStrings.ReadString(16968)];
            string algorithm = parameters[EmbeddedStrings.ReadString(16525)];
            string qop = parameters[EmbeddedStrings.ReadString(16568)];
            string clientNonce = parameters[EmbeddedStrings.ReadString(16950)];
            string counter = parameters[EmbeddedStrings.ReadString(16963)];
            string method = parameters[EmbeddedStrings.ReadString(17011)];
            // The extended primary part is used only when an algorithm is present and its
            // lowercase form matches an embedded value. Any other algorithm, or none, takes the
            // three-value form.
            string primary = (algorithm == null || algorithm.ToLower() != EmbeddedStrings.ReadString(17024))
                ? BuildPrimaryPart(userName, password, realm)
                : BuildPrimaryPart(userName, password, realm, nonce, clientNonce);
            // The entity-hashing secondary part is chosen only when qop matches a second embedded
            // value; otherwise the two-value form applies.
            string secondary = qop != null && qop.ToLower() == EmbeddedStrings.ReadString(17041)
                ? BuildSecondaryPart(method, address, parameters[EmbeddedStrings.ReadString(17058)])
                : BuildSecondaryPart(method, address);
            string primaryHash = HashHex(primary);
            // Without qop, the remainder covers only the nonce and the hashed secondary part. With
            // qop, it also covers counter, client nonce and qop, in that order, before the
            // secondary hash.
            string rest = qop == null
                ? string.Format(EmbeddedStrings.ReadString(3528), nonce, HashHex(secondary))
                : string.Format(EmbeddedStrings.ReadString(17071), nonce, counter, clientNonce, qop, HashHex(secondary));
            // The result is the hash of the primary digest joined with that remainder.
            return HashHex(string.Format(EmbeddedStrings.ReadString(3528), primaryHash, rest));
        }

        internal static SecureCookie Parse(string text)
        {
            // Any exception from splitting, Base64 decoding or parameter parsing is swallowed and
            // reported as null.
            try
            {
                // Limiting the split to three pieces keeps any further '|' inside the last piece;
                // fewer than three pieces gives null.
                string[] parts = text.Split(new char[] { '|' }, 3);
                if (parts.Length != 3)
                {
                    return null;
                }
                // Basic decodes its credentials from the third piece and Digest parses parameters
                // from the second. Any other scheme name yields null. Neither path calls
                // ApplySignature, so no new nonce, counter or signature is generated.
                string scheme = parts[0].ToLower();
                return scheme == EmbeddedStrings.ReadString(16615)
                    ? new SecureCookie(AuthenticationSchemes.Basic, DecodeTicketPayload(parts[2]))
                    : scheme == EmbeddedStrings.ReadString(16626)
                        ? new SecureCookie(AuthenticationSchemes.Digest, CookieStateBase.ParseParameters(parts[1]))
                        : null;
            }
            catch { }
            return null;
        }

        internal static NameValueCollection DecodeTicketPayload(string payload)
        {
            // Expects Base64 text whose decoded form splits into user and password at the first
            // '|'. A payload with no '|' makes Substring throw, which Parse turns into null.
            string text = Encoding.Default.GetString(Convert.FromBase64String(payload));
            int index = text.IndexOf('|');
            string userName = text.Substring(0, index);
            // A trailing '|' leaves the password empty: "bob|" gives user "bob" and password "".
            string password = index < text.Length - 1 ? text.Substring(index + 1) : string.Empty;
            // When the user part has a space after its first character, only the text after that
            // space is kept, so "x bob" becomes "bob". A leading space is left as is.
            index = userName.IndexOf(' ');
            if (index > 0)
            {
                userName = userName.Substring(index + 1);
            }
            return new NameValueCollection
                {
                    { EmbeddedStrings.ReadString(12058), userName },
                    { EmbeddedStrings.ReadString(12075), password },
                };
        }

        internal override string ToEncodedString()
        {
            // Joins user name and password with an embedded format, encodes the result as UTF-8
            // and then Base64, and prepends an embedded prefix.
            string credentials = string.Format(EmbeddedStrings.ReadString(3528), Parameters[EmbeddedStrings.ReadString(12058)], Parameters[EmbeddedStrings.ReadString(12075)]);
            string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
            return EmbeddedStrings.ReadString(17110) + encoded;
        }

        internal override string BuildCookieHeader()
        {
            // Writes five parameters first, including user name, address and signature. It then
            // appends opaque, algorithm and qop segments only when those values are non-null; the
            // qop segment also carries the client nonce and counter.
            StringBuilder header = new StringBuilder(512);
            header.AppendFormat(EmbeddedStrings.ReadString(17123),
                Parameters[EmbeddedStrings.ReadString(12058)], Parameters[EmbeddedStrings.ReadString(16575)],
                Parameters[EmbeddedStrings.ReadString(16544)], Parameters[EmbeddedStrings.ReadString(16968)],
                Parameters[EmbeddedStrings.ReadString(2930)]);
            string opaque = Parameters[EmbeddedStrings.ReadString(16555)];
            if (opaque != null)
            {
                header.AppendFormat(EmbeddedStrings.ReadString(16828), opaque);
            }
            string algorithm = Parameters[EmbeddedStrings.ReadString(16525)];
            if (algorithm != null)
            {
                header.AppendFormat(EmbeddedStrings.ReadString(16880), algorithm);
            }
            string qop = Parameters[EmbeddedStrings.ReadString(16568)];
            if (qop != null)
            {
                header.AppendFormat(EmbeddedStrings.ReadString(17273), qop, Parameters[EmbeddedStrings.ReadString(16950)], Parameters[EmbeddedStrings.ReadString(16963)]);
            }
            return header.ToString();
        }

        public IIdentity GetIdentity()
        {
            AuthenticationSchemes scheme = Scheme;
            // Basic yields a listener basic identity from user name and password, Digest wraps the
            // whole collection, and any other scheme returns null.
            return scheme == AuthenticationSchemes.Basic
                ? new HttpListenerBasicIdentity(Parameters[EmbeddedStrings.ReadString(12058)], Parameters[EmbeddedStrings.ReadString(12075)])
                : scheme == AuthenticationSchemes.Digest
                    ? new NameValueIdentity(Parameters)
                    : null;
        }
    }
}
