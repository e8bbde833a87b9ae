/*
 * Wraps a name/value collection as an identity, taking its name from one key of the collection and
 * its authentication type from a fixed string. Other keys are exposed as read-only string
 * properties. MatchesSignature rebuilds a signature from a copy of the collection plus
 * caller-supplied values and compares it with the stored one.
 */
using System.Web;
using System.Security.Principal;
using System.Collections.Specialized;
using System.Security.Cryptography;

namespace App
{
    public class NameValueIdentity : GenericIdentity
    {
        /// <summary>
        /// Kept by reference, not copied, so later changes to the caller's collection show through
        /// every property.
        /// </summary>
        NameValueCollection parameters;
        /// <summary>
        /// A missing name key yields null from the indexer, and GenericIdentity rejects a null name
        /// by throwing.
        /// </summary>
        internal NameValueIdentity(NameValueCollection parameters)
            : base(parameters[EmbeddedStrings.ReadString(12058)], EmbeddedStrings.ReadString(20622))
        {
            this.parameters = parameters;
        }
        
        public string Algorithm
        {
            // Each property returns null when its key is absent; a key holding several values
            // comes back as one comma-joined string.
            get { return parameters[EmbeddedStrings.ReadString(16525)]; }
        }
        public string ClientNonce
        {
            get { return parameters[EmbeddedStrings.ReadString(16950)]; }
        }
        public string CounterText
        {
            get { return parameters[EmbeddedStrings.ReadString(16963)]; }
        }
        public string Nonce
        {
            get { return parameters[EmbeddedStrings.ReadString(16544)]; }
        }
        public string Opaque
        {
            get { return parameters[EmbeddedStrings.ReadString(16555)]; }
        }
        public string Qop
        {
            get { return parameters[EmbeddedStrings.ReadString(16568)]; }
        }
        public string Realm
        {
            get { return parameters[EmbeddedStrings.ReadString(16575)]; }
        }
        public string Signature
        {
            get { return parameters[EmbeddedStrings.ReadString(2930)]; }
        }
        public string Address
        {
            get { return parameters[EmbeddedStrings.ReadString(16968)]; }
        }
        internal bool MatchesSignature(string password, string realm, string method, string entity)
        {
            // The copy keeps the four added entries, including the password, out of the stored
            // parameters; any existing value under one of those keys is replaced in the copy only.
            string signature = SecureCookie.BuildSignedValue(new NameValueCollection(parameters)
                {
                    [EmbeddedStrings.ReadString(12075)] = password, [EmbeddedStrings.ReadString(16575)] = realm, [EmbeddedStrings.ReadString(17011)] = method, [EmbeddedStrings.ReadString(17058)] = entity
                });
            
            // Ordinal string equality; a missing stored signature is null and never matches a
            // non-null result.
            return parameters[EmbeddedStrings.ReadString(2930)] == signature;
        }
    }
}
