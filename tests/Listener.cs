/*
 * Serves as a scripted HTTP endpoint on a loopback port. The constructor starts listening and
 * launches Accept, which hands each connection to Serve on its own task. Serve reads the request
 * head, logs it with its arrival time in Requests, skips any declared body, and writes either a
 * fixed authenticate reply or what Reply returns. Requests and the connection list are shared
 * across those tasks, so both are touched only under a lock. Dispose stops listening, which ends
 * the accept loop, and closes every connection still held.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Elnerex.Wildcat.RestClient.Tests
{
    /// <summary>
    /// A loopback HTTP listener of the tests' own, for what reaches the wire and for replies that
    /// never come. It records each request's head and the time it arrived, answers a connect with a
    /// session, and answers other requests with the body that Reply gives, which may start with
    /// its own status line (null: no reply at all).
    /// </summary>
    internal sealed class Listener : IDisposable
    {
        /// <summary>
        /// Port 0 lets the operating system pick a free port, and Url reads back the port it
        /// picked.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Accepted connections are kept here so Dispose can close those Serve left open, such as
        /// when Reply returns null.
        /// </summary>
        private readonly List<TcpClient> _clients = new List<TcpClient>();

        public Listener(Func<string, string> reply)
        {
            Reply = reply;
            _listener.Start();
            Task.Run(Accept);
        }

        public Func<string, string> Reply { get; }

        public List<Tuple<DateTime, string>> Requests { get; } = new List<Tuple<DateTime, string>>();

        public string Url
        {
            get { return "http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port + "/"; }
        }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    // Once Dispose stops the listener, this await throws and the loop returns.
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                lock (_clients)
                {
                    _clients.Add(client);
                }
                var serving = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            var head = new StringBuilder();
            // Each byte is cast to a char, so the head is read as single-byte text; a connection
            // that closes before the blank line is dropped unrecorded.
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                var next = stream.ReadByte();
                if (next < 0)
                {
                    return;
                }
                head.Append((char)next);
            }
            var text = head.ToString();
            lock (Requests)
            {
                Requests.Add(Tuple.Create(DateTime.Now, text));
            }
            if (text.Contains("Expect: 100-continue"))
            {
                Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
            }
            var length = System.Text.RegularExpressions.Regex.Match(text, @"Content-Length: (\d+)");
            // The body is read and thrown away, so "Content-Length: 5" consumes five more bytes,
            // and a missing header means none.
            for (var left = length.Success ? int.Parse(length.Groups[1].Value) : 0; left > 0 && stream.ReadByte() >= 0; left--)
            {
            }
            var body = text.StartsWith("POST /api/authenticate") ? "{\"userRefId\":\"u-wire\",\"mjSessionId\":\"s-wire\",\"accounts\":[]}" : Reply(text);
            if (body != null)
            {
                var status = "HTTP/1.1 200 OK\r\n";
                if (body.StartsWith("HTTP/"))
                {
                    // A reply such as "HTTP/1.1 500 Internal Server Error\r\n{...}" is split after
                    // its first CRLF: that line becomes the status and the rest the body.
                    status = body.Substring(0, body.IndexOf("\r\n") + 2);
                    body = body.Substring(status.Length);
                }
                Write(stream, status + "Content-Type: application/json\r\nConnection: close\r\nContent-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\n\r\n" + body);
                client.Close();
            }
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_clients)
            {
                _clients.ForEach(c => c.Close());
            }
        }
    }
}
