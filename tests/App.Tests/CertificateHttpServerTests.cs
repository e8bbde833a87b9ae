/*
 * Tests CertificateHttpServer end to end over loopback HTTP. The constructor puts the test
 * certificate into the current user's personal store and Dispose removes it; xUnit builds a new
 * instance for each test, so every test sees the certificate. StartServer and StartPeer bind free
 * ports. Send posts forms and returns error responses instead of throwing. The tests check the
 * fixed route texts, the CORS echo, the certificate list, and the relaying of a fetch made with
 * the chosen certificate, directly or through a manual proxy.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// Each test runs a CertificateHttpServer on a free loopback port and talks to it over HTTP,
    /// with the test certificate in CurrentUser\My.
    /// </summary>
    public class CertificateHttpServerTests : IDisposable
    {
        /// <summary>
        /// Loaded from the data folder beside the test binaries; PersistKeySet keeps its private
        /// key persisted, so the store entry can still use it.
        /// </summary>
        private readonly X509Certificate2 certificate = new X509Certificate2(
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "test.pfx"), "test", X509KeyStorageFlags.PersistKeySet);

        public CertificateHttpServerTests()
        {
            using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(certificate);
            }
        }

        public void Dispose()
        {
            using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Remove(certificate);
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port; the listener is stopped so the server under
            // test can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string StartServer(ConnectionSettings settings)
        {
            int port = FreePort();
            // Construction alone starts serving; the instance is not kept.
            new CertificateHttpServer(port, settings);
            return "http://127.0.0.1:" + port;
        }

        /// <summary>
        /// A loopback server that the service fetches from or goes through.
        /// </summary>
        private static string StartPeer(NHttp.HttpRequestEventHandler handler)
        {
            int port = FreePort();
            NHttp.HttpServer peer = new NHttp.HttpServer { EndPoint = new IPEndPoint(IPAddress.Loopback, port) };
            peer.RequestReceived += handler;
            peer.Start();
            return "http://127.0.0.1:" + port;
        }

        private static HttpWebResponse Send(string url, string form = null, string requestedHeaders = null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // No proxy, so loopback requests go straight to the test servers.
            request.Proxy = null;
            if (requestedHeaders != null)
            {
                // Asks the server, as a CORS preflight would, to allow these request headers.
                request.Headers["Access-Control-Request-Headers"] = requestedHeaders;
            }
            if (form != null)
            {
                byte[] data = Encoding.UTF8.GetBytes(form);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                // An error status such as 404 makes GetResponse throw. The response carried by the
                // exception is returned so tests can read its status and body. A failure with no
                // response still throws.
                return (HttpWebResponse)e.Response;
            }
        }

        private static string Body(HttpWebResponse response)
        {
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        private static string FetchForm(string url, string serial)
        {
            // The URL is escaped because it holds ':', '/' and '?'; the serial is sent as it is.
            return "url=" + Uri.EscapeDataString(url) + "&x_cert_serial=" + serial;
        }

        [Fact]
        public void RoutesAnswerTheirTextsUnknownPathsAndCorsHeaders()
        {
            string server = StartServer(new ConnectionSettings());
            Assert.Equal("A.Settings.Session.Active.Ambiente_id_session", Body(Send(server + "/")));
            Assert.Equal("A.Settings.Session.Active.Ambiente", Body(Send(server + "/getImage")));

            // An unknown path answers 404 with its text and echoes a requested content-type header
            // in Access-Control-Allow-Headers; x-other is not echoed.
            HttpWebResponse missing = Send(server + "/nothing", null, "content-type");
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            Assert.Equal("Página não encontrada.", Body(missing));
            Assert.Equal("content-type", missing.Headers["Access-Control-Allow-Headers"]);
            Assert.Null(Send(server + "/", null, "x-other").Headers["Access-Control-Allow-Headers"]);
        }

        [Fact]
        public void ListsTheUsersCertificates()
        {
            JArray list = JArray.Parse(Body(Send(StartServer(new ConnectionSettings()) + "/getCertsInformation")));
            // Other certificates in the user's store may be listed too, so the record is picked by
            // its serial number.
            JToken record = list.Single(r => (string)r["serialNumber"] == certificate.SerialNumber);
            Assert.Equal("FULANO DE TAL", (string)record["nome"]);
            Assert.Equal("SÃO PAULO", (string)record["uf"]);
            Assert.True((bool)record["ICPBrasil"]);
            Assert.False((bool)record["Vencido"]);
            // Validity dates come as day/month/year strings.
            Assert.Equal(certificate.NotBefore.ToString("dd/MM/yyyy"), (string)record["datainicial"]);
            Assert.Equal(certificate.NotAfter.ToString("dd/MM/yyyy"), (string)record["datafinal"]);
        }

        [Fact]
        public void RelaysAFetchMadeWithTheChosenCertificate()
        {
            string upstream = StartPeer(delegate (object sender, NHttp.HttpRequestEventArgs e)
            {
                byte[] data = Encoding.UTF8.GetBytes("upstream body");
                e.Response.OutputStream.Write(data, 0, data.Length);
                e.Response.Headers.Add("X-Upstream", "relayed");
            });
            string server = StartServer(new ConnectionSettings());

            // The server fetches the given URL with the certificate whose serial matches and
            // answers with the upstream body and headers.
            HttpWebResponse relayed = Send(server + "/getCerts", FetchForm(upstream + "/image", certificate.SerialNumber));
            Assert.Equal("upstream body", Body(relayed));
            Assert.Equal("relayed", relayed.Headers["X-Upstream"]);
            // A serial that matches no certificate gives an error text as the body instead.
            Assert.Equal("Falha ao processar imagem: Certificado não encontrado", Body(Send(server + "/getCerts", FetchForm(upstream, "00"))));
        }

        [Fact]
        public void FetchGoesThroughTheManualProxy()
        {
            string requested = null;
            // The proxy peer records the request target it receives, which for a proxied request
            // is the absolute URL, and answers an empty 200.
            string proxy = StartPeer(delegate (object sender, NHttp.HttpRequestEventArgs e) { requested = e.Request.Path; });
            string server = StartServer(new ConnectionSettings { ProxyMode = 2, ProxyHost = "127.0.0.1", ProxyPort = new Uri(proxy).Port });

            // A host name, not a loopback address: Mono's WebProxy goes direct to loopback targets.
            string target = "http://upstream.test/image";
            // The answer is ignored; only what reached the proxy is checked.
            Send(server + "/getCerts", FetchForm(target, certificate.SerialNumber));
            Assert.Equal(target, requested);
        }
    }
}
