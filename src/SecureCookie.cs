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
        private uint requestCounter = 0;

        private SecureCookie(AuthenticationSchemes m, NameValueCollection n)
            : base(m, n)
        {
        }

        internal SecureCookie(TicketData m)
            : this(AuthenticationSchemes.Basic, new NameValueCollection(), m, 0)
        {
        }

        internal SecureCookie(TicketContext m, TicketData n, uint o)
            : this(m.Flags, m.Parameters, n, o)
        {
        }

        internal SecureCookie(AuthenticationSchemes m, NameValueCollection n, TicketData o, uint p)
            : base(m, n)
        {
            Parameters[EmbeddedStrings.ReadString(12058)] = o.UserName;
            Parameters[EmbeddedStrings.ReadString(12075)] = o.Password;
            Parameters[EmbeddedStrings.ReadString(16968)] = o.Address;
            requestCounter = p;
            if (m == AuthenticationSchemes.Digest)
            {
                ApplySignature();
            }
        }

        internal uint RequestCounter
        {
            get
            {
                if (requestCounter >= byte.MaxValue) { return byte.MaxValue; }
                return requestCounter;
            }
        }

        public string ClientNonce { get { return Parameters[EmbeddedStrings.ReadString(16950)]; } }

        public string CounterText { get { return Parameters[EmbeddedStrings.ReadString(16963)]; } }

        public string Password { get { return Parameters[EmbeddedStrings.ReadString(12075)]; } }

        public string Signature { get { return Parameters[EmbeddedStrings.ReadString(2930)]; } }

        public string Address { get { return Parameters[EmbeddedStrings.ReadString(16968)]; } }

        public string UserName { get { return Parameters[EmbeddedStrings.ReadString(12058)]; } }

        private static string BuildPrimaryPart(string m, string n, string o)
        {
            return string.Format(EmbeddedStrings.ReadString(16975), m, o, n);
        }

        private static string BuildPrimaryPart(string m, string n, string o, string p, string q)
        {
            return string.Format(EmbeddedStrings.ReadString(16975), HashHex(BuildPrimaryPart(m, n, o)), p, q);
        }

        private static string BuildSecondaryPart(string m, string n)
        {
            return string.Format(EmbeddedStrings.ReadString(3528), m, n);
        }

        private static string BuildSecondaryPart(string m, string n, string o)
        {
            return string.Format(EmbeddedStrings.ReadString(16975), m, n, HashHex(o));
        }

        private static string HashHex(string m)
        {
            byte[] n = Encoding.UTF8.GetBytes(m);
            byte[] u = MD5.Create().ComputeHash(n);
            StringBuilder o = new StringBuilder(32);
            foreach (var p in u)
            {
                o.Append(p.ToString(EmbeddedStrings.ReadString(16586)));
            }
            return o.ToString();
        }

        private void ApplySignature()
        {
            string m = Parameters[EmbeddedStrings.ReadString(16568)];
            if (m != null)
            {
                if (m.Split(new char[] { ',', ' ' }).Any(n => n.Trim().ToLower() == EmbeddedStrings.ReadString(16941)))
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
            Parameters[EmbeddedStrings.ReadString(17011)] = EmbeddedStrings.ReadString(1);
            Parameters[EmbeddedStrings.ReadString(2930)] = BuildSignedValue(Parameters);
        }

        internal static string BuildSignedValue(NameValueCollection m)
        {
            string n = m[EmbeddedStrings.ReadString(12058)];
            string o = m[EmbeddedStrings.ReadString(12075)];
            string p = m[EmbeddedStrings.ReadString(16575)];
            string q = m[EmbeddedStrings.ReadString(16544)];
            string r = m[EmbeddedStrings.ReadString(16968)];
            string s = m[EmbeddedStrings.ReadString(16525)];
            string t = m[EmbeddedStrings.ReadString(16568)];
            string u = m[EmbeddedStrings.ReadString(16950)];
            string v = m[EmbeddedStrings.ReadString(16963)];
            string w = m[EmbeddedStrings.ReadString(17011)];
            string bc = (s == null || s.ToLower() != EmbeddedStrings.ReadString(17024))
                ? BuildPrimaryPart(n, o, p)
                : BuildPrimaryPart(n, o, p, q, u);
            string bl = t != null && t.ToLower() == EmbeddedStrings.ReadString(17041)
                ? BuildSecondaryPart(w, r, m[EmbeddedStrings.ReadString(17058)])
                : BuildSecondaryPart(w, r);
            string x = bl;
            string y = HashHex(bc);
            string bu = t == null
                ? string.Format(EmbeddedStrings.ReadString(3528), q, HashHex(x))
                : string.Format(EmbeddedStrings.ReadString(17071), q, v, u, t, HashHex(x));
            string z = bu;
            return HashHex(string.Format(EmbeddedStrings.ReadString(3528), y, z));
        }

        internal static SecureCookie Parse(string m)
        {
            try
            {
                string[] n = m.Split(new char[] { '|' }, 3);
                if (n.Length != 3)
                {
                    return null;
                }
                string o = n[0].ToLower();
                return o == EmbeddedStrings.ReadString(16615)
                    ? new SecureCookie(AuthenticationSchemes.Basic, DecodeTicketPayload(n[2]))
                    : o == EmbeddedStrings.ReadString(16626)
                        ? new SecureCookie(AuthenticationSchemes.Digest, CookieStateBase.ParseParameters(n[1]))
                        : null;
            }
            catch { }
            return null;
        }

        internal static NameValueCollection DecodeTicketPayload(string m)
        {
            string n = Encoding.Default.GetString(Convert.FromBase64String(m));
            int o = n.IndexOf('|');
            string p = n.Substring(0, o);
            string q = o < n.Length - 1 ? n.Substring(o + 1) : string.Empty;
            o = p.IndexOf(' ');
            if (o > 0)
            {
                p = p.Substring(o + 1);
            }
            return new NameValueCollection
                {
                    { EmbeddedStrings.ReadString(12058), p },
                    { EmbeddedStrings.ReadString(12075), q },
                };
        }

        internal override string ToEncodedString()
        {
            string m = string.Format(EmbeddedStrings.ReadString(3528), Parameters[EmbeddedStrings.ReadString(12058)], Parameters[EmbeddedStrings.ReadString(12075)]);
            string n = Convert.ToBase64String(Encoding.UTF8.GetBytes(m));
            return EmbeddedStrings.ReadString(17110) + n;
        }

        internal override string BuildCookieHeader()
        {
            StringBuilder m = new StringBuilder(512);
            m.AppendFormat(EmbeddedStrings.ReadString(17123),
                Parameters[EmbeddedStrings.ReadString(12058)], Parameters[EmbeddedStrings.ReadString(16575)],
                Parameters[EmbeddedStrings.ReadString(16544)], Parameters[EmbeddedStrings.ReadString(16968)],
                Parameters[EmbeddedStrings.ReadString(2930)]);
            string n = Parameters[EmbeddedStrings.ReadString(16555)];
            if (n != null)
            {
                m.AppendFormat(EmbeddedStrings.ReadString(16828), n);
            }
            string o = Parameters[EmbeddedStrings.ReadString(16525)];
            if (o != null)
            {
                m.AppendFormat(EmbeddedStrings.ReadString(16880), o);
            }
            string p = Parameters[EmbeddedStrings.ReadString(16568)];
            if (p != null)
            {
                m.AppendFormat(EmbeddedStrings.ReadString(17273), p, Parameters[EmbeddedStrings.ReadString(16950)], Parameters[EmbeddedStrings.ReadString(16963)]);
            }
            return m.ToString();
        }

        public IIdentity GetIdentity()
        {
            AuthenticationSchemes m = Flags;
            return m == AuthenticationSchemes.Basic
                ? new HttpListenerBasicIdentity(Parameters[EmbeddedStrings.ReadString(12058)], Parameters[EmbeddedStrings.ReadString(12075)])
                : m == AuthenticationSchemes.Digest
                    ? new NameValueIdentity(Parameters)
                    : null;
        }
    }
}
