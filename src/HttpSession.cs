/*
 * Sends HTTP requests that share one cookie container, proxy choice and timeout, and keeps the
 * last response's headers. Download copies a response, fetched with a client certificate, into the
 * caller's stream. Post sends the text gathered by AppendBody, as plain text or, after
 * SetMultipart, as multipart form parts, and discards the response body. An error status surfaces
 * as an exception from GetResponse.
 */
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace App
{
    /// <summary>
    /// One HTTP exchange at a time, with the session's cookies, proxy settings and timeout.
    /// </summary>
    public class HttpSession
    {
        /// <summary>
        /// Shared by every request, so cookies that one response sets go out with later requests.
        /// </summary>
        public CookieContainer Cookies = new CookieContainer();

        public ConnectionSettings Settings = new ConnectionSettings();

        /// <summary>
        /// Milliseconds, as HttpWebRequest.Timeout takes them.
        /// </summary>
        public int Timeout = 100000;

        /// <summary>
        /// The headers of the last response.
        /// </summary>
        public WebHeaderCollection ResponseHeaders;

        private string boundary;

        private readonly StringBuilder body = new StringBuilder();

        /// <summary>
        /// Sends the request and copies the response body into output. An error status or a
        /// failed connection throws.
        /// </summary>
        public void Download(string url, Stream output, string method, X509Certificate2 certificate)
        {
            HttpWebRequest request = CreateRequest(url, method);
            request.ClientCertificates.Add(certificate);
            Receive(request, output);
        }

        /// <summary>
        /// Makes the body multipart/form-data; each AppendBody then adds one part.
        /// </summary>
        public void SetMultipart()
        {
            // Ten dashes and 32 hex digits. Text appended before this call carries no part
            // delimiters, so call it before the first AppendBody.
            boundary = "----------" + System.Guid.NewGuid().ToString("N");
        }

        public void AppendBody(string text)
        {
            if (boundary == null)
            {
                body.Append(text);
                return;
            }
            // Each part is named data; with boundary B and text x it adds --B, the header, a blank
            // line and x, each line ending in CRLF.
            body.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"data\"\r\n\r\n{1}\r\n", boundary, text);
        }

        public void Post(string url)
        {
            HttpWebRequest request = CreateRequest(url, "POST");
            string text = body.ToString();
            if (boundary != null)
            {
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                // The closing delimiter ends the multipart body after the last part.
                text += "--" + boundary + "--\r\n";
            }
            byte[] data = Encoding.UTF8.GetBytes(text);
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            // The body is discarded, but ResponseHeaders still gets set.
            Receive(request, Stream.Null);
        }

        private HttpWebRequest CreateRequest(string url, string method)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = Timeout;
            request.CookieContainer = Cookies;
            // Mode 0, or any value other than 1 and 2, leaves the request's default proxy in
            // place.
            if (Settings.ProxyMode == 1)
            {
                request.Proxy = null;
            }
            else if (Settings.ProxyMode == 2)
            {
                WebProxy proxy = new WebProxy(Settings.ProxyHost, Settings.ProxyPort);
                // Without a user name the proxy is used with no credentials.
                if (!string.IsNullOrEmpty(Settings.ProxyUser))
                {
                    proxy.Credentials = new NetworkCredential(Settings.ProxyUser, Settings.ProxyPassword);
                }
                request.Proxy = proxy;
            }
            return request;
        }

        private void Receive(HttpWebRequest request, Stream output)
        {
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                ResponseHeaders = response.Headers;
                stream.CopyTo(output);
            }
        }
    }
}
