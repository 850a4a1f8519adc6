// Stand-in for the console (the recorder) as the playback parts meet it: an HTTP server on
// 127.0.0.1 serving the console's web paths over recording folders given as feeds 1, 2, ...
//   playback/createsession?feed=F&date=yyyy-MM-dd   starts a playback server (through the
//                                                    launcher) and loads the day
//   playback/action.cgi?ID&Key&action=...            load, play, bplay, stop, next, previous,
//                                                    first, last, specframe, speed, quality
//   playback/stream.mjpg | stream.ipeg | stream.dat  the frame stream
//   playback/image.jpg, info.txt, info.xml, timeline.bmp | .gif | .jpg, closesession
//   feedlist.xml, image.jpg?feed=N                   the feeds and each one's newest image
// Each playback command goes to the session's server as a packet on pipe ICCWPB<N>; a request it
// answers is handed over as a loopback port the StubServer stand-in connects to, and relayed.
//
//   ConsoleStandIn.exe PORT FOLDER [FOLDER ...]
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using dorraNo.Console.Playback.Server;
using dorraNo.Utils;

namespace Stubs.Console
{
    public class ConsoleStandIn : IDisposable
    {
        private static int lastSessionID = Process.GetCurrentProcess().Id % 20000 * 100;
        private readonly TcpListener listener;
        private readonly string[] feeds;
        private readonly Dictionary<int, Session> sessions = new Dictionary<int, Session>();

        public ConsoleStandIn(int port, params string[] feeds)
        {
            this.feeds = feeds;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The playback server processes of the open sessions.
        /// </summary>
        public Process[] ServerProcesses
        {
            get
            {
                lock (sessions)
                {
                    return sessions.Values.Select(session => session.Process).ToArray();
                }
            }
        }

        private void Listen()
        {
            while (true)
            {
                Socket client;
                try
                {
                    client = listener.AcceptSocket();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(Socket client)
        {
            using (NetworkStream stream = new NetworkStream(client, true))
            {
                try
                {
                    string request = ReadRequest(stream);
                    string target = request.Split(' ')[1];
                    int question = target.IndexOf('?');
                    string path = question < 0 ? target : target.Substring(0, question);
                    string query = question < 0 ? string.Empty : target.Substring(question + 1);
                    Handle(stream, path.TrimStart('/'), query, new HTTPParameters(query));
                }
                catch (Exception ex)
                {
                    try { Reply(stream, 500, "text/plain", Encoding.ASCII.GetBytes(ex.Message)); }
                    catch (Exception) { }
                }
            }
        }

        private void Handle(NetworkStream client, string path, string query, HTTPParameters parameters)
        {
            switch (path)
            {
                case "feedlist.xml":
                    Reply(client, 200, "text/xml", Encoding.UTF8.GetBytes("<feeds>" + string.Concat(feeds.Select((folder, i) =>
                        "<feed id=\"" + (i + 1) + "\" name=\"" + System.Security.SecurityElement.Escape(Path.GetFileName(folder.TrimEnd('/', '\\'))) + "\" />")) + "</feeds>"));
                    return;
                case "image.jpg":
                    string newest = NewestImage(Feed(parameters.Value("feed", "")));
                    if (newest == null) Reply(client, 404, "text/plain", Encoding.ASCII.GetBytes("No image"));
                    else Reply(client, 200, "image/jpeg", File.ReadAllBytes(newest));
                    return;
                case "playback/createsession":
                    CreateSession(client, parameters);
                    return;
            }

            if (!path.StartsWith("playback/"))
            {
                Reply(client, 404, "text/plain", Encoding.ASCII.GetBytes("Not found"));
                return;
            }
            Session session;
            lock (sessions)
            {
                sessions.TryGetValue(int.Parse(parameters.Value("ID", "0")), out session);
            }
            if (session == null || session.Key != parameters.Value("Key"))
            {
                Reply(client, 403, "text/plain", Encoding.ASCII.GetBytes("Unknown session"));
                return;
            }

            switch (path.Substring(9))
            {
                case "action.cgi":
                    Action(session, parameters, query);
                    Reply(client, 200, "text/plain", Encoding.ASCII.GetBytes("OK"));
                    break;
                case "stream.mjpg":
                    Relay(session, client, SessionCommand.StartStream, PlaybackAction.None, (int)StreamTypes.Jpeg, query, true);
                    break;
                case "stream.ipeg":
                    Relay(session, client, SessionCommand.StartStream, PlaybackAction.None, (int)(StreamTypes.iPeg | StreamTypes.Jpeg), query, true);
                    break;
                case "stream.dat":
                    Relay(session, client, SessionCommand.StartStream, PlaybackAction.None, (int)(StreamTypes.H264 | StreamTypes.iPeg | StreamTypes.Jpeg), query, true);
                    break;
                case "image.jpg":
                    Relay(session, client, SessionCommand.Image, parameters.Value("native", "0") != "0" ? PlaybackAction.Native : PlaybackAction.None, 0, query, false);
                    break;
                case "info.txt":
                    Relay(session, client, SessionCommand.Info, PlaybackAction.None, 0, query, false);
                    break;
                case "info.xml":
                    Relay(session, client, SessionCommand.Info, PlaybackAction.None, 1, query, false);
                    break;
                case "timeline.bmp":
                    Relay(session, client, SessionCommand.Timeline, PlaybackAction.None, 0, query, false);
                    break;
                case "timeline.gif":
                    Relay(session, client, SessionCommand.Timeline, PlaybackAction.None, 1, query, false);
                    break;
                case "timeline.jpg":
                    Relay(session, client, SessionCommand.Timeline, PlaybackAction.None, 2, query, false);
                    break;
                case "closesession":
                    session.Dispose();
                    lock (sessions)
                    {
                        sessions.Remove(session.ID);
                    }
                    Reply(client, 200, "text/plain", Encoding.ASCII.GetBytes("OK"));
                    break;
                default:
                    Reply(client, 404, "text/plain", Encoding.ASCII.GetBytes("Not found"));
                    break;
            }
        }

        private void CreateSession(NetworkStream client, HTTPParameters parameters)
        {
            string folder = Feed(parameters.Value("feed", ""));
            if (folder == null)
            {
                Reply(client, 400, "text/plain", Encoding.ASCII.GetBytes("Unknown feed"));
                return;
            }
            DateTime date = DateTime.ParseExact(parameters.Value("date"), "yyyy-MM-dd", CultureInfo.InvariantCulture);
            Session session = new Session(Interlocked.Increment(ref lastSessionID), folder);
            lock (sessions)
            {
                sessions.Add(session.ID, session);
            }
            session.Load(date);
            Reply(client, 200, "text/xml", Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><playback><session id=\"" + session.ID + "\" key=\"" + session.Key +
                "\" /><capabilities type=\"streamformat\">jpeg ipeg</capabilities></playback>"));
        }

        /// <summary>
        /// Maps an action.cgi request to the packets the playback server takes: Remote's speed
        /// (-speed + 2) is the server's 0 to 4; specframe's timecode is in minutes, SeekTime in
        /// seconds.
        /// </summary>
        private static void Action(Session session, HTTPParameters parameters, string query)
        {
            if (parameters.Exists("releasekey"))
            {
                session.Send(SessionCommand.SetRelease, PlaybackAction.None, 0, string.Empty, Encoding.ASCII.GetBytes(parameters.Value("releasekey")));
            }
            int count = int.Parse(parameters.Value("count", "0"));
            switch (parameters.Value("action", ""))
            {
                case "load":
                    session.Load(new DateTime(int.Parse(parameters.Value("year")), int.Parse(parameters.Value("month")), int.Parse(parameters.Value("day"))));
                    break;
                case "play": session.Send(SessionCommand.Action, PlaybackAction.PlayForwards, 0, query, new byte[0]); break;
                case "bplay": session.Send(SessionCommand.Action, PlaybackAction.PlayBackwards, 0, query, new byte[0]); break;
                case "stop": session.Send(SessionCommand.Action, PlaybackAction.Stop, 0, query, new byte[0]); break;
                case "next": session.Send(SessionCommand.Action, PlaybackAction.SeekFrameNext, count, query, new byte[0]); break;
                case "previous": session.Send(SessionCommand.Action, PlaybackAction.SeekFramePrevious, count, query, new byte[0]); break;
                case "first": session.Send(SessionCommand.Action, PlaybackAction.SeekEndFirst, 0, query, new byte[0]); break;
                case "last": session.Send(SessionCommand.Action, PlaybackAction.SeekEndLast, 0, query, new byte[0]); break;
                case "specframe":
                    int seconds = (int)(double.Parse(parameters.Value("timecode"), CultureInfo.InvariantCulture) * 60);
                    session.Send(SessionCommand.Action, PlaybackAction.SeekTime, seconds, query, new byte[0]);
                    break;
                case "speed": session.Send(SessionCommand.SetSpeed, PlaybackAction.None, int.Parse(parameters.Value("speed")), query, new byte[0]); break;
                case "quality": session.Send(SessionCommand.SetQuality, PlaybackAction.None, int.Parse(parameters.Value("quality")), query, new byte[0]); break;
            }
        }

        /// <summary>
        /// Hands the request over: the packet names a loopback port, the server's StubServer
        /// connects to it, and what it sends is relayed to the client. A whole reply gets
        /// "Connection: close", as the console closes every connection after its reply.
        /// </summary>
        private static void Relay(Session session, NetworkStream client, SessionCommand command, PlaybackAction action, int value, string query, bool stream)
        {
            TcpListener handOver = new TcpListener(IPAddress.Loopback, 0);
            handOver.Start();
            session.Send(command, action, value, query, Encoding.ASCII.GetBytes(((IPEndPoint)handOver.LocalEndpoint).Port.ToString()));
            var accepted = handOver.AcceptSocketAsync();
            bool connected = accepted.Wait(15000);
            handOver.Stop();
            if (!connected)
            {
                Reply(client, 504, "text/plain", Encoding.ASCII.GetBytes("The playback server did not answer"));
                return;
            }

            using (NetworkStream server = new NetworkStream(accepted.Result, true))
            {
                if (!stream)
                {
                    MemoryStream reply = new MemoryStream();
                    server.CopyTo(reply);
                    byte[] data = reply.ToArray();
                    int endOfStatus = Array.IndexOf(data, (byte)'\n') + 1;
                    byte[] close = Encoding.ASCII.GetBytes("Connection: close\r\n");
                    client.Write(data, 0, endOfStatus);
                    client.Write(close, 0, close.Length);
                    client.Write(data, endOfStatus, data.Length - endOfStatus);
                    return;
                }

                // The client closing its connection ends the stream.
                new Thread(() =>
                {
                    try { while (client.Read(new byte[256], 0, 256) > 0) { } }
                    catch (Exception) { }
                    server.Close();
                }) { IsBackground = true }.Start();
                try
                {
                    server.CopyTo(client);
                }
                catch (Exception)
                {
                }
            }
            session.Send(SessionCommand.EndStream, PlaybackAction.None, 0, string.Empty, new byte[0]);
        }

        private static string ReadRequest(NetworkStream stream)
        {
            StringBuilder request = new StringBuilder();
            while (!request.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0) break;
                request.Append((char)b);
            }
            return request.ToString();
        }

        private static void Reply(NetworkStream client, int code, string contentType, byte[] body)
        {
            byte[] header = Encoding.ASCII.GetBytes("HTTP/1.1 " + code + " " + Regex.Replace(((HttpStatusCode)code).ToString(), "(?<=[a-z])(?=[A-Z])", " ") + "\r\nContent-Type: " + contentType +
                "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
            client.Write(header, 0, header.Length);
            client.Write(body, 0, body.Length);
        }

        private string Feed(string id)
        {
            int feed;
            return int.TryParse(id, out feed) && feed >= 1 && feed <= feeds.Length ? feeds[feed - 1] : null;
        }

        /// <summary>
        /// The last JPEG of the newest recorded day of the folder.
        /// </summary>
        private static string NewestImage(string folder)
        {
            if (folder == null) return null;
            DateTime date;
            DirectoryInfo newestDay = new DirectoryInfo(folder).GetDirectories()
                .Where(day => DateTime.TryParseExact(day.Name, "yyyyMMdd", null, DateTimeStyles.None, out date))
                .OrderBy(day => day.Name).LastOrDefault();
            return newestDay == null ? null : newestDay.GetFiles("*.jpg").Select(file => file.FullName).OrderBy(name => name).LastOrDefault();
        }

        public void Dispose()
        {
            listener.Stop();
            lock (sessions)
            {
                foreach (Session session in sessions.Values)
                {
                    session.Dispose();
                }
                sessions.Clear();
            }
        }

        /// <summary>
        /// One playback session: its playback server process and the pipe to it.
        /// </summary>
        private class Session : IDisposable
        {
            public readonly int ID;
            public readonly string Key = new Random().Next(100000, 999999).ToString();
            public readonly Process Process;
            private readonly string folder;
            private readonly NamedPipeServerStream pipe;

            public Session(int id, string folder)
            {
                ID = id;
                // Classic appends the day folder's name straight to the recording folder's path.
                this.folder = folder.EndsWith("\\") || folder.EndsWith("/") ? folder : folder + "\\";
                pipe = new NamedPipeServerStream("ICCWPB" + id, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                string launcher = Path.Combine(Path.GetDirectoryName(typeof(ConsoleStandIn).Assembly.Location), "PlaybackServerLauncher.exe");
                ProcessStartInfo start = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, "\"" + launcher + "\" /s " + id);
                start.UseShellExecute = false;
                start.EnvironmentVariables["MONO_IOMAP"] = "all";
                Process = Process.Start(start);
                if (!pipe.BeginWaitForConnection(null, null).AsyncWaitHandle.WaitOne(30000))
                {
                    throw new Exception("The playback server did not connect to its pipe.");
                }
            }

            public void Load(DateTime date)
            {
                Send(SessionCommand.LoadPlayback, PlaybackAction.None, 0, string.Empty,
                    Encoding.ASCII.GetBytes("classic\r\n" + folder + "\r\n" + date.ToString("yyyy-MM-dd")));
            }

            public void Send(SessionCommand command, PlaybackAction action, int value, string parameters, byte[] data)
            {
                byte[] parameterBytes = Encoding.Unicode.GetBytes(parameters);
                CommandPacketHeader header = new CommandPacketHeader();
                header.Command = command;
                header.Action = action;
                header.Value = value;
                header.ParamLength = parameterBytes.Length;
                header.DataLength = data.Length;

                byte[] packet = new byte[Marshal.SizeOf(typeof(CommandPacketHeader)) + parameterBytes.Length + data.Length];
                GCHandle handle = GCHandle.Alloc(packet, GCHandleType.Pinned);
                Marshal.StructureToPtr(header, handle.AddrOfPinnedObject(), false);
                handle.Free();
                parameterBytes.CopyTo(packet, packet.Length - data.Length - parameterBytes.Length);
                data.CopyTo(packet, packet.Length - data.Length);
                lock (pipe)
                {
                    pipe.Write(packet, 0, packet.Length);
                    pipe.Flush();
                }
            }

            public void Dispose()
            {
                try { Send(SessionCommand.CloseSession, PlaybackAction.None, 0, string.Empty, new byte[0]); }
                catch (Exception) { }
                pipe.Dispose();
            }
        }

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                System.Console.Error.WriteLine("ConsoleStandIn.exe PORT FOLDER [FOLDER ...]");
                return 1;
            }
            new ConsoleStandIn(int.Parse(args[0]), args.Skip(1).Select(Path.GetFullPath).ToArray());
            System.Console.WriteLine("Console stand-in on http://127.0.0.1:" + args[0] + "/ with " + (args.Length - 1) + " feed(s)");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
