using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using Stubs.Console;

namespace dorraNo.Tests
{
    /// <summary>
    /// A playback session on the console stand-in, driven over its HTTP paths as a browser or
    /// Remote does.
    /// </summary>
    sealed class ConsoleSession : IDisposable
    {
        public readonly ConsoleStandIn Console;
        public readonly string BaseURL;
        public readonly int ID;
        private readonly string key;

        public ConsoleSession(string folder, DateTime date)
        {
            int port = Net.FreePort();
            Console = new ConsoleStandIn(port, folder);
            BaseURL = "http://127.0.0.1:" + port + "/";
            XmlDocument session = new XmlDocument();
            // Every playback request needs the session id and key from the createsession reply for
            // feed 1 on that date.
            session.LoadXml(Encoding.UTF8.GetString(Get("playback/createsession?feed=1&date=" + date.ToString("yyyy-MM-dd"))));
            ID = int.Parse(session.SelectSingleNode("playback/session/@id").Value);
            key = session.SelectSingleNode("playback/session/@key").Value;
        }

        public byte[] Get(string pathAndQuery)
        {
            string contentType;
            return Get(pathAndQuery, out contentType);
        }

        public byte[] Get(string pathAndQuery, out string contentType)
        {
            using (WebClient client = new WebClient())
            {
                byte[] data = client.DownloadData(BaseURL + pathAndQuery);
                contentType = client.ResponseHeaders["Content-Type"];
                return data;
            }
        }

        public byte[] Playback(string file, string query = "")
        {
            string contentType;
            return Playback(file, query, out contentType);
        }

        public byte[] Playback(string file, string query, out string contentType)
        {
            // query is appended after Key, so it must begin with "&".
            return Get("playback/" + file + "?ID=" + ID + "&Key=" + key + query, out contentType);
        }

        public void Action(string query)
        {
            Playback("action.cgi", "&action=" + query);
        }

        public string Info()
        {
            return Encoding.ASCII.GetString(Playback("info.txt"));
        }

        public PartReader Stream(string file = "stream.mjpg", string query = "")
        {
            // A raw socket lets the multipart reply be read part by part while it is still
            // streaming. ReadHeaders consumes the HTTP reply's own header block.
            TcpClient client = new TcpClient("127.0.0.1", new Uri(BaseURL).Port);
            byte[] request = Encoding.ASCII.GetBytes("GET /playback/" + file + "?ID=" + ID + "&Key=" + key + query + " HTTP/1.0\r\n\r\n");
            client.GetStream().Write(request, 0, request.Length);
            PartReader reader = new PartReader(client);
            reader.ReadHeaders();
            return reader;
        }

        public void Dispose()
        {
            Console.Dispose();
        }

        /// <summary>
        /// Reads a multipart reply one part at a time.
        /// </summary>
        public sealed class PartReader : IDisposable
        {
            private readonly TcpClient client;
            private readonly Stream stream;

            public PartReader(TcpClient client)
            {
                this.client = client;
                // The 15-second timeout makes a stalled stream fail the test instead of hanging
                // it.
                client.ReceiveTimeout = 15000;
                stream = client.GetStream();
            }

            public Dictionary<string, string> ReadHeaders()
            {
                Dictionary<string, string> headers = new Dictionary<string, string>();
                string line;
                // Blank lines left between a part's body and the next boundary are skipped.
                while ((line = ReadLine()) == string.Empty) { }
                do
                {
                    int separator = line.IndexOf(": ");
                    // A line without ": ", such as the status line or a boundary, is kept as a key
                    // with an empty value.
                    headers[separator < 0 ? line : line.Substring(0, separator)] = separator < 0 ? string.Empty : line.Substring(separator + 2);
                }
                while ((line = ReadLine()) != string.Empty);
                return headers;
            }

            /// <summary>
            /// The next part's headers; its body is read and kept in Body.
            /// </summary>
            public Dictionary<string, string> Next()
            {
                Dictionary<string, string> headers = ReadHeaders();
                // A part without Content-Length throws here. Read may return fewer bytes than
                // asked, hence the loop.
                Body = new byte[int.Parse(headers["Content-Length"])];
                for (int read = 0; read < Body.Length;)
                {
                    read += stream.Read(Body, read, Body.Length - read);
                }
                return headers;
            }

            public byte[] Body { get; private set; }

            private string ReadLine()
            {
                StringBuilder line = new StringBuilder();
                int b;
                // Each byte becomes one char, so only ASCII reads correctly. Dropping CR makes
                // CRLF and LF endings give the same line, and end of stream before LF throws.
                while ((b = stream.ReadByte()) != '\n')
                {
                    if (b < 0) throw new EndOfStreamException();
                    if (b != '\r') line.Append((char)b);
                }
                return line.ToString();
            }

            public void Dispose()
            {
                client.Close();
            }
        }
    }
}
