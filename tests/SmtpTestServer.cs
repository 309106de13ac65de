/*
 * Runs a one-connection SMTP responder on the loopback interface for mail tests. The constructor
 * binds a port chosen by the OS and starts Serve on a worker task, the test points its mail
 * settings at Port, and Received waits for the session to end and returns what the client sent.
 * Serve greets the client and answers DATA with 354, QUIT with 221 and every other command with
 * 250. It appends each client line to Transcript, including the message body.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace MultiTests
{
    /// <summary>
    /// A small SMTP server on 127.0.0.1 that accepts one message and keeps its envelope and data.
    /// </summary>
    public sealed class SmtpTestServer
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port, so each instance gets its own; Port reads the
        /// chosen number after Start.
        /// </summary>
        private readonly TcpListener mListener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Task mSession;

        public readonly StringBuilder Transcript = new StringBuilder();

        public SmtpTestServer()
        {
            mListener.Start();
            mSession = Task.Run(() => Serve());
        }

        public int Port { get { return ((IPEndPoint)mListener.LocalEndpoint).Port; } }

        public string Received()
        {
            // Waits at most ten seconds for the session, then stops the listener either way; an
            // accept still pending ends with an exception on the worker task.
            mSession.Wait(10000);
            mListener.Stop();
            return Transcript.ToString();
        }

        private void Serve()
        {
            using (TcpClient client = mListener.AcceptTcpClient())
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                writer.WriteLine("220 localhost SMTP test server");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Transcript.AppendLine(line);
                    string command = line.ToUpperInvariant();
                    if (command.StartsWith("DATA"))
                    {
                        writer.WriteLine("354 end data with <CRLF>.<CRLF>");
                        // Body lines are recorded until the lone dot that ends DATA; the dot
                        // itself is not recorded.
                        while ((line = reader.ReadLine()) != null && line != ".")
                            Transcript.AppendLine(line);
                        writer.WriteLine("250 queued");
                    }
                    else if (command.StartsWith("QUIT"))
                    {
                        writer.WriteLine("221 bye");
                        return;
                    }
                    else
                        writer.WriteLine("250 ok");
                }
            }
        }
    }
}
