using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using dorraNo.Console.Playback;
using Stubs.Console;
using Xunit;
using static dorraNo.Tests.Recording;

namespace dorraNo.Tests
{
    public class RemoteTests
    {
        private static readonly DateTime Day = new DateTime(2026, 8, 9);
        private readonly List<DateTime> times = new List<DateTime>();
        private readonly List<StoppedEventArgs> stops = new List<StoppedEventArgs>();
        private readonly List<Exception> playExceptions = new List<Exception>();
        private bool loaded;

        /// <summary>
        /// Made on the tests' WinForms thread, whose context Remote sends its frames to.
        /// </summary>
        private Remote Open(string baseURL, RemotePlaybackStreamType type)
        {
            Remote remote = new Remote(baseURL, "1", type);
            remote.LoadingFinished += (s, e) => loaded = true;
            remote.NewTime += (s, e) => times.Add(e.Time);
            remote.Stopped += (s, e) => stops.Add(e);
            remote.PlayException += (s, e) => playExceptions.Add(e.Exception);
            return remote;
        }

        [Fact]
        public void ARemoteSessionPlaysSeeksAndClosesOnThePlaybackServer()
        {
            Gui.Run(() =>
            {
                string folder = NewFolder();
                TimeSpan[] recorded = { T(10, 0, 0), T(10, 0, 10), T(10, 0, 20), T(10, 1, 0), T(11, 0, 0) };
                AddDay(folder, Day, recorded);
                int port = Net.FreePort();
                using (ConsoleStandIn console = new ConsoleStandIn(port, folder))
                {
                    Remote remote = Open("http://127.0.0.1:" + port + "/", RemotePlaybackStreamType.Jpeg);
                    remote.Load(Day);
                    Assert.True(Gui.Pump(() => loaded));
                    Assert.True(remote.HasImages);
                    Assert.Equal(Day.Add(T(10, 0, 0)), remote.FullTime);

                    // Remote's fastest speed is the server's speed 0, which plays every other frame.
                    remote.Speed = 2;
                    Gui.Pump(() => false, 1);
                    times.Clear();
                    remote.Play();
                    Assert.True(Gui.Pump(() => stops.Any(stop => stop.ReachedEnd)));
                    Assert.Equal(new[] { recorded[2], recorded[4] }.Select(time => Day.Add(time)), times.Distinct());
                    remote.Stop();
                    Assert.False(stops.Last().ReachedEnd);

                    remote.SeekEnd(PlaybackDirection.Backward);
                    Assert.True(Gui.Pump(() => remote.FullTime == Day.Add(T(10, 0, 0))));
                    remote.Seek(PlaybackDirection.Forward);
                    Assert.True(Gui.Pump(() => remote.FullTime == Day.Add(T(10, 0, 10))));
                    remote.SeekEnd(PlaybackDirection.Forward);
                    Assert.True(Gui.Pump(() => remote.FullTime == Day.Add(T(11, 0, 0))));
                    remote.Seek(PlaybackDirection.Backward);
                    Assert.True(Gui.Pump(() => remote.FullTime == Day.Add(T(10, 1, 0))));
                    // The timecode is sent the same whatever the user's number format.
                    CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                    try { remote.Time = T(10, 0, 15); }
                    finally { Thread.CurrentThread.CurrentCulture = culture; }
                    Assert.Equal(Day.Add(T(10, 0, 15)), times.Last());
                    Assert.True(Gui.Pump(() => remote.FullTime == Day.Add(T(10, 0, 20))));

                    Bitmap timeline = (Bitmap)remote.TimelineImage(new Size(1440, 10));
                    Assert.Equal(new Size(1440, 10), timeline.Size);
                    Assert.Equal(Color.Red.ToArgb(), timeline.GetPixel(600, 9).ToArgb());
                    Assert.Equal(Color.White.ToArgb(), timeline.GetPixel(700, 9).ToArgb());

                    Process server = Assert.Single(console.ServerProcesses);
                    remote.Dispose();
                    Assert.True(server.WaitForExit(10000));
                    Assert.Empty(console.ServerProcesses);
                    Gui.Pump(() => false, 1);
                    Assert.Empty(playExceptions);
                }
            });
        }

        [Fact]
        public void AnHtmlSessionPlaysH264WithNoPreviewWindowToItsEndAndReportsStreamFaults()
        {
            Gui.Run(() =>
            {
                BlockingCollection<string> parts = new BlockingCollection<string>();
                List<string> requests = new List<string>();
                using (TestServer server = new TestServer((path, client) =>
                {
                    lock (requests) requests.Add(path);
                    if (path.StartsWith("/playback/createsession")) return "HTTP/1.1 404 Not Found\r\nConnection: close\r\nContent-Length: 0\r\n\r\n";
                    if (path.StartsWith("/playback/index.htm"))
                    {
                        string html = "<html>\r\n  var  ConnectionID   = 77;\r\n  var  ConnectionKey  = \"k3y\";\r\n</html>";
                        return "HTTP/1.1 200 OK\r\nConnection: close\r\nContent-Length: " + html.Length + "\r\n\r\n" + html;
                    }
                    if (!path.StartsWith("/playback/stream.dat")) return "HTTP/1.1 200 OK\r\nConnection: close\r\nContent-Length: 2\r\n\r\nOK";
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace;boundary=\"b\"\r\n\r\n");
                    client.Write(head, 0, head.Length);
                    string part;
                    while ((part = parts.Take()) != null)
                    {
                        byte[] data = Encoding.ASCII.GetBytes("--b\r\nContent-Type: image/h264\r\nContent-Length: 1\r\nX-FrameType: " + part + "\r\nX-FrameTime: 101500\r\nX-FrameControl: 618804\r\n\r\nx\r\n");
                        client.Write(data, 0, data.Length);
                    }
                    return null;
                }))
                {
                    Remote remote = Open(server.URL, RemotePlaybackStreamType.H264);
                    remote.Load(Day);
                    parts.Add("Image");
                    Assert.True(Gui.Pump(() => loaded));
                    Assert.True(remote.HasImages);
                    Assert.Equal(Day.Add(T(10, 15, 0)), remote.FullTime);
                    lock (requests) Assert.Contains(requests, path => path.StartsWith("/playback/stream.dat?ID=77&Key=k3y"));

                    remote.Play();
                    parts.Add("AtEnd");
                    Assert.True(Gui.Pump(() => stops.Any()));
                    Assert.True(stops.Single().ReachedEnd);

                    parts.Add("Bogus");
                    Assert.True(Gui.Pump(() => playExceptions.Any()));
                    Assert.Equal("Unknown frame type: Bogus", Assert.IsType<PlaybackException>(playExceptions.Single()).Message);

                    parts.Add(null);
                    Assert.True(Gui.Pump(() => playExceptions.Count == 2));
                    Assert.IsType<RemoteSessionExpiredException>(playExceptions.Last());

                    remote.Dispose();
                    lock (requests) Assert.DoesNotContain(requests, path => path.Contains("closesession"));
                }
            });
        }

        [Fact]
        public void AnUnauthorisedFeedCannotBePlayedBack()
        {
            Gui.Run(() =>
            {
                using (TestServer server = new TestServer((path, client) => "HTTP/1.1 401 Unauthorized\r\nConnection: close\r\nContent-Length: 0\r\n\r\n"))
                {
                    Remote remote = Open(server.URL, RemotePlaybackStreamType.Jpeg);
                    PlaybackException error = Assert.Throws<PlaybackException>(() => remote.Load(Day));
                    Assert.Equal("You do not have permission to playback this feed.", error.Message);
                }
            });
        }

        /// <summary>
        /// A small HTTP server: the handler gets each request's path and connection, and returns
        /// the whole reply, or null when it wrote the reply itself.
        /// </summary>
        private sealed class TestServer : IDisposable
        {
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

            public TestServer(Func<string, NetworkStream, string> handler)
            {
                listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            TcpClient client = listener.AcceptTcpClient();
                            new Thread(() =>
                            {
                                using (NetworkStream stream = client.GetStream())
                                {
                                    StringBuilder request = new StringBuilder();
                                    while (!request.ToString().EndsWith("\r\n\r\n")) request.Append((char)stream.ReadByte());
                                    string reply = handler(request.ToString().Split(' ')[1], stream);
                                    if (reply != null)
                                    {
                                        byte[] data = Encoding.ASCII.GetBytes(reply);
                                        stream.Write(data, 0, data.Length);
                                    }
                                }
                                client.Close();
                            }) { IsBackground = true }.Start();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }) { IsBackground = true }.Start();
            }

            public string URL
            {
                get { return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/"; }
            }

            public void Dispose()
            {
                listener.Stop();
            }
        }
    }
}
