/*
 * Lets a second launch pass its command-line arguments to an instance that is already running.
 * Listen opens a loopback listener, records its port in a file and serves connections on a
 * background thread. Open connects to that port, writes the arguments and waits for the
 * acknowledgement. StopListening closes the listener and deletes the file. Listen must have run in
 * the receiving instance before Open can succeed in another.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client.RPC
{
    /// <summary>
    /// Hands the arguments of a new instance to the running one over a TCP connection on
    /// 127.0.0.1. The port is the one the DALDEVEL_RDM_COMMUNICATOR_PORT environment variable
    /// sets, else the one the listening instance wrote to RDMCommunicator.port in the application
    /// folder. A message is the argument count and the arguments in UTF-8; the listener answers
    /// one byte once it has them.
    /// </summary>
    public static class RDMCommunicator
    {
        public const string PortVariable = "DALDEVEL_RDM_COMMUNICATOR_PORT";

        private static readonly object ListenerLock = new object();
        /// <summary>
        /// Set only while listening and guarded by ListenerLock; the accept thread holds its own
        /// reference.
        /// </summary>
        private static TcpListener listener;

        private static string PortFileName => Path.Combine(FileManager.LocalApplicationDirectory, "RDMCommunicator.port");

        public static bool IsListening => listener != null;

        /// <summary>
        /// Sends the arguments to the listening instance; throws when none listens.
        /// </summary>
        public static void Open(string[] args)
        {
            var port = Environment.GetEnvironmentVariable(PortVariable);
            // The variable wins over the file, so both instances must see the same value; an empty
            // value counts as unset.
            if (string.IsNullOrEmpty(port))
            {
                if (!File.Exists(PortFileName))
                {
                    throw new InvalidOperationException("No running instance listens.");
                }
                // Trim drops a trailing newline; int.Parse below throws FormatException if the
                // file holds anything else.
                port = File.ReadAllText(PortFileName).Trim();
            }

            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, int.Parse(port));
                // Set after connecting, so it bounds only the wait for the acknowledgement: after
                // ten seconds the read throws.
                client.ReceiveTimeout = 10000;
                var stream = client.GetStream();
                var writer = new BinaryWriter(stream, Encoding.UTF8);
                // A null array is sent as zero arguments and a null element as an empty string, so
                // the count always matches the strings that follow.
                writer.Write(args?.Length ?? 0);
                foreach (var arg in args ?? new string[0])
                {
                    writer.Write(arg ?? string.Empty);
                }
                writer.Flush();

                // ReadByte returns -1 when the listener closes without answering, which also ends
                // in the IOException.
                if (stream.ReadByte() != 1)
                {
                    throw new IOException("The running instance did not take the arguments.");
                }
            }
        }

        /// <summary>
        /// Starts taking the arguments of other instances; the handler runs on the listening
        /// thread, once per instance.
        /// </summary>
        public static void Listen(Action<string[]> handler)
        {
            lock (ListenerLock)
            {
                if (listener != null)
                {
                    throw new InvalidOperationException("Already listening.");
                }

                var port = Environment.GetEnvironmentVariable(PortVariable);
                // Port 0 lets the system pick a free port, which is then read back from
                // LocalEndpoint for the file.
                var current = new TcpListener(IPAddress.Loopback, string.IsNullOrEmpty(port) ? 0 : int.Parse(port));
                current.Start();
                File.WriteAllText(PortFileName, ((IPEndPoint)current.LocalEndpoint).Port.ToString());
                listener = current;
                // A background thread does not keep the process alive.
                new Thread(() => Accept(current, handler)) { IsBackground = true, Name = "RDMCommunicator" }.Start();
            }
        }

        public static void StopListening()
        {
            lock (ListenerLock)
            {
                if (listener == null)
                {
                    return;
                }

                // Stopping makes the accept thread's blocked AcceptTcpClient throw, which ends its
                // loop.
                listener.Stop();
                listener = null;
                File.Delete(PortFileName);
            }
        }

        private static void Accept(TcpListener current, Action<string[]> handler)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = current.AcceptTcpClient();
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }

                string[] args;
                try
                {
                    using (client)
                    {
                        client.ReceiveTimeout = 10000;
                        var stream = client.GetStream();
                        var reader = new BinaryReader(stream, Encoding.UTF8);
                        // A negative count throws here, so the connection closes unanswered and
                        // the sender fails.
                        args = new string[reader.ReadInt32()];
                        for (var i = 0; i < args.Length; i++)
                        {
                            args[i] = reader.ReadString();
                        }
                        // The answer goes out before the handler runs, so Open returns without
                        // waiting for the handler.
                        stream.WriteByte(1);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentError(ex);
                    continue;
                }

                try
                {
                    // Because this runs on the accept thread, the next connection waits until the
                    // handler returns.
                    handler(args);
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentError(ex);
                }
            }
        }
    }
}
