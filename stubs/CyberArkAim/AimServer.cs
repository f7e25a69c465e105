// Stand-in for the CyberArk AIM (Central Credential Provider) web service: a small HTTP server on
// 127.0.0.1 that answers GET /AIMWebService/api/Accounts?AppID=..&Safe=..&Folder=..&Object=..
// from a local XML file of accounts:
//
// <accounts>
//   <account appId="App1" safe="Safe1" folder="Root" object="Server1" userName="admin" address="srv01" content="secret" />
// </accounts>
//
// A known account answers 200 with {"Content":..,"UserName":..,"Address":..}; a missing
// parameter answers 400, an application the account does not allow 403 and an unknown account
// 404, each with {"ErrorCode":..,"ErrorMsg":..}. Run as a program it serves the file named by its
// first argument or by CYBERARK_AIM_ACCOUNTS, on the port of its second argument.

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Xml.Linq;

namespace CyberArkAim
{
    public sealed class AimServer : IDisposable
    {
        private readonly string accountsFile;
        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// Starts serving the accounts file on 127.0.0.1, on the port given or a free one.
        /// </summary>
        public AimServer(string accountsFile, int port = 0)
        {
            this.accountsFile = accountsFile;
            Port = port > 0 ? port : FreePort();
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get; }

        /// <summary>
        /// The address to give the client.
        /// </summary>
        public string Address => $"http://127.0.0.1:{Port}";

        public static void Main(string[] args)
        {
            var file = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("CYBERARK_AIM_ACCOUNTS");
            using (var server = new AimServer(file, args.Length > 1 ? int.Parse(args[1]) : 0))
            {
                Console.WriteLine($"Serving {file} at {server.Address}; press Enter to stop.");
                Console.ReadLine();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Write(context.Response, 500, new Error { ErrorCode = "ServerError", ErrorMsg = ex.Message });
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            if (request.HttpMethod != "GET" || !request.Url.AbsolutePath.Equals("/AIMWebService/api/Accounts", StringComparison.OrdinalIgnoreCase))
            {
                Write(context.Response, 404, new Error { ErrorCode = "NotFound", ErrorMsg = "No such resource." });
                return;
            }

            var query = request.QueryString;
            var missing = new[] { "AppID", "Safe", "Object" }.FirstOrDefault(n => string.IsNullOrEmpty(query[n]));
            if (missing != null)
            {
                Write(context.Response, 400, new Error { ErrorCode = "BadRequest", ErrorMsg = $"The parameter {missing} is missing." });
                return;
            }

            var account = XDocument.Load(accountsFile).Root.Elements("account").FirstOrDefault(a =>
                (string)a.Attribute("safe") == query["Safe"] && (string)a.Attribute("object") == query["Object"] && ((string)a.Attribute("folder") ?? "Root") == (string.IsNullOrEmpty(query["Folder"]) ? "Root" : query["Folder"]));
            if (account == null)
            {
                Write(context.Response, 404, new Error { ErrorCode = "NotFound", ErrorMsg = $"No account {query["Object"]} in the safe {query["Safe"]}." });
            }
            else if ((string)account.Attribute("appId") != query["AppID"])
            {
                // In this stub, a caller may read an account whenever AppID equals the account's
                // appId attribute. The real Central Credential Provider also checks the calling
                // application's configured authentication, such as allowed machines or OS users,
                // before it answers.
                Write(context.Response, 403, new Error { ErrorCode = "Forbidden", ErrorMsg = $"The application {query["AppID"]} may not read this account." });
            }
            else
            {
                Write(context.Response, 200, new Account { Content = (string)account.Attribute("content"), UserName = (string)account.Attribute("userName"), Address = (string)account.Attribute("address") });
            }
        }

        private static void Write(HttpListenerResponse response, int status, object body)
        {
            response.StatusCode = status;
            response.ContentType = "application/json";
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(body.GetType()).WriteObject(stream, body);
                response.ContentLength64 = stream.Length;
                response.OutputStream.Write(stream.ToArray(), 0, (int)stream.Length);
            }

            response.Close();
        }

        [DataContract]
        private class Account
        {
            [DataMember]
            public string Content { get; set; }

            [DataMember]
            public string UserName { get; set; }

            [DataMember]
            public string Address { get; set; }
        }

        [DataContract]
        private class Error
        {
            [DataMember]
            public string ErrorCode { get; set; }

            [DataMember]
            public string ErrorMsg { get; set; }
        }
    }
}
