/*
 * Runs a small HTTP/1.1 server on a free loopback port. Accepting runs on the thread pool, and
 * each connection gets one response and is then closed. Each request line is recorded so tests can
 * assert on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace drariZa.Tests
{
    // Serves Files by path on 127.0.0.1, GET and HEAD, 404 for a missing file, with the
    // Library-Orgin header naming itself or LibraryOrigin. RequestLines gives each request line,
    // absolute URLs too, so the server can stand as a proxy.
    sealed class LoopbackServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which Port reads back after Start.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly Dictionary<string, string> Files = new Dictionary<string, string>();
        readonly List<string> Requests = new List<string>();

        public LoopbackServer()
        {
            listener.Start();
            Task.Run(Accept);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;
        public string Origin => "127.0.0.1:" + Port;
        public string LibraryOrigin;

        async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                // Stop in Dispose makes the pending accept throw, which ends this loop.
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(client));
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                string line = reader.ReadLine();
                // Skips the headers up to the blank line; a request body is never read.
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                lock (Requests) Requests.Add(line);

                string[] parts = line.Split(' ');
                string path = new Uri(new Uri("http://" + Origin), parts[1]).AbsolutePath;
                bool found = Files.TryGetValue(path, out string body);
                byte[] content = Encoding.UTF8.GetBytes(found ? body : "");
                // LibraryOrigin, when set, replaces the server's own origin in the origin header.
                // Connection: close matches closing the socket after one response.
                string head = (found ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") + "\r\n" +
                    Data.Var.LibraryOrigin + ": " + (LibraryOrigin ?? Origin) + "\r\n" +
                    "Content-Length: " + content.Length + "\r\nConnection: close\r\n\r\n";
                byte[] headBytes = Encoding.ASCII.GetBytes(head);
                stream.Write(headBytes, 0, headBytes.Length);
                // A HEAD reply keeps the body's Content-Length but sends no body.
                if (parts[0] != "HEAD")
                    stream.Write(content, 0, content.Length);
            }
        }

        public string[] RequestLines()
        {
            lock (Requests) return Requests.ToArray();
        }

        public void Dispose() => listener.Stop();
    }
}
