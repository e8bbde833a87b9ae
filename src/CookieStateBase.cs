/*
 * Holds the authentication scheme and parameter collection of a credential, with helpers that make
 * a random client nonce and parse a header's name=value list; subclasses supply the encoded string
 * and the header text.
 */
using System.Collections.Specialized;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace App
{
    /// <summary>
    /// The scheme and parameters of a Basic or Digest credential.
    /// </summary>
    internal abstract class CookieStateBase
    {
        protected CookieStateBase(AuthenticationSchemes scheme, NameValueCollection parameters)
        {
            Scheme = scheme;
            Parameters = parameters;
        }

        public AuthenticationSchemes Scheme { get; private set; }

        public NameValueCollection Parameters { get; private set; }

        internal static string CreateClientNonce()
        {
            // 16 random bytes, each written as two lowercase hex digits, give a 32-character
            // nonce.
            byte[] bytes = new byte[16];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            StringBuilder hex = new StringBuilder(32);
            foreach (byte b in bytes)
            {
                hex.Append(b.ToString("x2"));
            }
            return hex.ToString();
        }

        /// <summary>
        /// Reads a comma-separated list of name="value" or name=value; a quoted value may hold
        /// commas.
        /// </summary>
        internal static NameValueCollection ParseParameters(string text)
        {
            NameValueCollection parameters = new NameValueCollection();
            // Group 1 is the name, group 2 a quoted value and group 3 an unquoted value up to the
            // next comma; realm="a, b", qop=auth gives realm "a, b" and qop "auth".
            foreach (Match match in Regex.Matches(text, "([^=,\\s]+)\\s*=\\s*(?:\"([^\"]*)\"|([^,]*))"))
            {
                // Only an unquoted value is trimmed, and a repeated name keeps its last value.
                parameters[match.Groups[1].Value] = match.Groups[2].Success ? match.Groups[2].Value : match.Groups[3].Value.Trim();
            }
            return parameters;
        }

        internal abstract string ToEncodedString();

        internal abstract string BuildCookieHeader();
    }

    internal class TicketData
    {
        public string UserName;

        public string Password;

        public string Address;
    }

    internal class TicketContext
    {
        public AuthenticationSchemes Scheme;

        public NameValueCollection Parameters;
    }
}
