/*
 * Records errors locally and reports them to a remote service without blocking the caller. Log
 * appends a timestamped line with the category to the shared LogEntries list. It then packs its
 * arguments into a LogRequest and starts a new thread that runs SendToServer. That method maps the
 * request onto a CertificateInfo and posts it as JSON to SyncService.BaseUrl plus a fixed path.
 * Any exception while sending is swallowed, so a failed report never reaches the caller.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading;

namespace App
{
    public class ErrorReporter
    {
        public static List<string> LogEntries = new List<string>();

        /// <summary>
        /// Each call starts its own thread, so a burst of errors produces that many posts running
        /// at once.
        /// </summary>
        public static void Log(string category, Exception exception, string detail = "", string context = "", string reference = "")
        {
            LogRequest request = new LogRequest();
            request.Detail = detail;
            request.Context = context;
            request.Reference = reference;
            request.Category = category;
            request.Exception = exception;
            // LogEntries is a plain List shared by every caller, so Add runs under its lock.
            lock (LogEntries)
            {
                LogEntries.Add(String.Format(EmbeddedStrings.ReadString(29277), DateTime.Now, request.Category));
            }
            // A background thread does not keep the process alive at exit, so a report still in
            // flight can be cut off.
            Thread senderThread = new Thread(request.SendToServer)
            {
                IsBackground = Numbers.GetConstant(10803) != 0
            };
            senderThread.Start();
        }

        private sealed class LogRequest
        {
            public string Detail;
            public string Context;
            public string Reference;
            public string Category;
            public Exception Exception;

            internal void SendToServer()
            {
                try
                {
                    CertificateInfo info = new CertificateInfo();
                    // The constant stays as the value unless the digits of
                    // StatusHelper.CountMessage convert to a long. Empty digits or an overflow
                    // throw inside the inner try and leave the default.
                    info.cnpjcpf = Numbers.GetConstant(14719);
                    try
                    {
                        info.cnpjcpf = Convert.ToInt64(Utilities.DigitsOnly(StatusHelper.CountMessage));
                    }
                    catch
                    {
                    }
                    // The same fallback applies to numero, with the digits taken from Detail.
                    info.numero = Numbers.GetConstant(14723);
                    try
                    {
                        info.numero = Convert.ToInt64(Utilities.DigitsOnly(Detail));
                    }
                    catch
                    {
                    }
                    // Context goes to nome, Reference to uf and Category to serial.
                    info.nome = Context;
                    info.uf = Reference;
                    info.serial = Category;
                    // A null Exception throws here, and the outer catch then drops the whole
                    // report without posting.
                    info.erro = Exception.Message;
                    info.versao = Utilities.GetVersion();
                    HttpSession session = new HttpSession
                    {
                        Timeout = Numbers.GetConstant(14727)
                    };
                    session.SetMultipart();
                    session.AppendBody(JsonConvert.SerializeObject(info));
                    session.Post(SyncService.BaseUrl + EmbeddedStrings.ReadString(41108));
                }
                catch
                {
                }
            }
        }
    }
}
