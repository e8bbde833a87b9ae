using System.Web;
using System.Security.Principal;
using System.Collections.Specialized;
using System.Security.Cryptography;

namespace App
{
    /// <summary>
    /// Identity whose name and extra details are read from a name/value collection; missing keys
    /// come back as null rather than throwing.
    /// </summary>
    public class NameValueIdentity : GenericIdentity
    {
        NameValueCollection own;
        /// <summary>
        /// The collection is kept by reference, so later changes to it show through every property.
        /// </summary>
        internal NameValueIdentity(NameValueCollection m)
            : base(m[EmbeddedStrings.ReadString(12058)], EmbeddedStrings.ReadString(20622))
        {
            own = m;
        }
        
        public string Claim1
        {
            get { return own[EmbeddedStrings.ReadString(16525)]; }
        }
        public string Claim2
        {
            get { return own[EmbeddedStrings.ReadString(16950)]; }
        }
        public string Claim3
        {
            get { return own[EmbeddedStrings.ReadString(16963)]; }
        }
        public string Claim4
        {
            get { return own[EmbeddedStrings.ReadString(16544)]; }
        }
        public string Claim5
        {
            get { return own[EmbeddedStrings.ReadString(16555)]; }
        }
        public string Claim6
        {
            get { return own[EmbeddedStrings.ReadString(16568)]; }
        }
        public string Claim7
        {
            get { return own[EmbeddedStrings.ReadString(16575)]; }
        }
        public string Signature
        {
            get { return own[EmbeddedStrings.ReadString(2930)]; }
        }
        public string Claim8
        {
            get { return own[EmbeddedStrings.ReadString(16968)]; }
        }
        /// <summary>
        /// Recomputes the signature over a copy of the stored values with four entries replaced by
        /// the given ones, and compares it with the stored signature using ordinal string equality.
        /// </summary>
        internal bool MatchesClaims(string m, string n, string o, string p)
        {
            // Copying first keeps the overrides from altering the stored collection.
            string y = SecureCookie.BuildSignedValue(new NameValueCollection(own)
                {
                    [EmbeddedStrings.ReadString(12075)] = m, [EmbeddedStrings.ReadString(16575)] = n, [EmbeddedStrings.ReadString(17011)] = o, [EmbeddedStrings.ReadString(17058)] = p
                });
            string q = y;
            
            // A null stored signature never equals a built value, so the result is then false.
            bool ret = own[EmbeddedStrings.ReadString(2930)] == q;
            
            return ret;
        }
    }
}
