// Stands in for the NHttp library, which the package registry does not serve: a small HTTP/1.1
// server on a TcpListener, one request per connection, with only the members App calls.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace NHttp
{
    public delegate void HttpRequestEventHandler(object sender, HttpRequestEventArgs e);

    public class HttpServer
    {
        private TcpListener listener;

        public IPEndPoint EndPoint { get; set; }

        public string ServerBanner { get; set; }

        public event HttpRequestEventHandler RequestReceived;

        /// <summary>
        /// Listens on EndPoint only and serves each connection on a background thread.
        /// </summary>
        public void Start()
        {
            listener = new TcpListener(EndPoint);
            listener.Start();
            new Thread(delegate ()
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(delegate ()
                    {
                        try
                        {
                            Serve(client);
                        }
                        catch (Exception)
                        {
                            // A malformed request or a dropped connection ends only that connection.
                        }
                    }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                HttpRequest request = HttpRequest.Read(stream);
                HttpResponse response = new HttpResponse();
                try
                {
                    RequestReceived?.Invoke(this, new HttpRequestEventArgs(request, response));
                }
                catch (Exception)
                {
                    response = new HttpResponse { Status = "500" };
                }
                response.WriteTo(stream, ServerBanner);
            }
        }
    }

    public class HttpRequestEventArgs : EventArgs
    {
        public HttpRequestEventArgs(HttpRequest request, HttpResponse response)
        {
            Request = request;
            Response = response;
        }

        public HttpRequest Request { get; private set; }

        public HttpResponse Response { get; private set; }
    }

    public class HttpRequest
    {
        public NameValueCollection Headers { get; } = new NameValueCollection();

        /// <summary>The request target without its query.</summary>
        public string Path { get; private set; }

        /// <summary>The fields of an application/x-www-form-urlencoded body.</summary>
        public NameValueCollection Form { get; private set; } = new NameValueCollection();

        internal static HttpRequest Read(Stream stream)
        {
            HttpRequest request = new HttpRequest();
            string target = ReadLine(stream).Split(' ')[1];
            request.Path = target.Split('?')[0];
            for (string line = ReadLine(stream); line != ""; line = ReadLine(stream))
            {
                int colon = line.IndexOf(':');
                request.Headers.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
            }
            byte[] body = new byte[Convert.ToInt32(request.Headers["Content-Length"] ?? "0")];
            for (int read = 0; read < body.Length; )
            {
                int count = stream.Read(body, read, body.Length - read);
                if (count == 0)
                {
                    throw new EndOfStreamException();
                }
                read += count;
            }
            // Only a urlencoded body fills Form in this stub; NHttp also parses
            // multipart/form-data bodies.
            if ((request.Headers["Content-Type"] ?? "").StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                request.Form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
            }
            return request;
        }

        private static string ReadLine(Stream stream)
        {
            MemoryStream line = new MemoryStream();
            for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
            {
                if (b < 0)
                {
                    throw new EndOfStreamException();
                }
                line.WriteByte((byte)b);
            }
            return Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
        }
    }

    /// <summary>
    /// Buffered, and sent after the handler returns, so headers may be added after the body and
    /// the body stream may be disposed by the handler.
    /// </summary>
    public class HttpResponse
    {
        private readonly MemoryStream body = new MemoryStream();

        public NameValueCollection Headers { get; } = new NameValueCollection();

        public Stream OutputStream { get { return body; } }

        public string ContentType { get; set; } = "text/html";

        public string Status { get; set; } = "200";

        internal void WriteTo(Stream stream, string banner)
        {
            byte[] content = body.ToArray();
            StringBuilder head = new StringBuilder();
            head.AppendFormat("HTTP/1.1 {0} {1}\r\n", Status, HttpWorkerRequest.GetStatusDescription(Convert.ToInt32(Status)));
            head.AppendFormat("Server: {0}\r\nContent-Type: {1}\r\n", banner, ContentType);
            foreach (string name in Headers.AllKeys)
            {
                if (name != null && Array.IndexOf(new[] { "content-length", "transfer-encoding", "connection" }, name.ToLowerInvariant()) < 0)
                {
                    foreach (string value in Headers.GetValues(name))
                    {
                        head.AppendFormat("{0}: {1}\r\n", name, value);
                    }
                }
            }
            head.AppendFormat("Content-Length: {0}\r\nConnection: close\r\n\r\n", content.Length);
            byte[] headBytes = Encoding.UTF8.GetBytes(head.ToString());
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(content, 0, content.Length);
        }
    }
}
