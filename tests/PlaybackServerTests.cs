using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using static dorraNo.Tests.Recording;

namespace dorraNo.Tests
{
    public class PlaybackServerTests
    {
        private static readonly DateTime Day = new DateTime(2026, 5, 6);
        private readonly string folder;

        public PlaybackServerTests()
        {
            folder = NewFolder();
            AddDay(folder, Day, T(10, 0, 0), T(10, 0, 10), T(10, 0, 20), T(10, 1, 0), T(10, 2, 0), T(11, 0, 0));
        }

        private static Image Decode(byte[] data)
        {
            return Image.FromStream(new MemoryStream(data));
        }

        [Fact]
        public void ALoadedDayGivesItsFirstImageAndInfo()
        {
            using (ConsoleSession session = new ConsoleSession(folder, Day))
            {
                string contentType;
                Assert.Equal(new Size(32, 24), Decode(session.Playback("image.jpg", "", out contentType)).Size);
                Assert.Equal("image/jpeg", contentType);
                Assert.Equal("2026-05-06T10:00:00", session.Info());
                Assert.Equal("<info><frame valid=\"true\"><time>2026-05-06T10:00:00</time></frame></info>", Encoding.ASCII.GetString(session.Playback("info.xml", "", out contentType)));
                Assert.Equal("text/xml", contentType);
            }
        }

        [Fact]
        public void SeekingMovesTheFrameAndPastAnEndTheInfoIsInvalid()
        {
            using (ConsoleSession session = new ConsoleSession(folder, Day))
            {
                session.Action("next");
                Assert.Equal("2026-05-06T10:00:10", session.Info());
                session.Action("next&count=3");
                Assert.Equal("2026-05-06T10:02:00", session.Info());
                session.Action("previous");
                Assert.Equal("2026-05-06T10:01:00", session.Info());
                session.Action("last");
                Assert.Equal("2026-05-06T11:00:00", session.Info());
                session.Action("specframe&timecode=600.25");
                Assert.Equal("2026-05-06T10:00:20", session.Info());
                session.Action("first");
                session.Action("previous");
                Assert.Equal("<info><frame valid=\"false\" /></info>", Encoding.ASCII.GetString(session.Playback("info.xml")));
                session.Action("next");
                Assert.Equal("2026-05-06T10:00:00", session.Info());
            }
        }

        [Fact]
        public void TheTimelineComesInEachFormatFramedOrNot()
        {
            using (ConsoleSession session = new ConsoleSession(folder, Day))
            {
                string contentType;
                Image plain = Decode(session.Playback("timeline.bmp", "", out contentType));
                Assert.Equal("image/bmp", contentType);
                Assert.Equal(new Size(480, 12), plain.Size);

                Bitmap framed = (Bitmap)Decode(session.Playback("timeline.gif", "&showframe=1", out contentType));
                Assert.Equal("image/gif", contentType);
                Assert.Equal(new Size(484, 16), framed.Size);
                Assert.Equal(Color.Gray.ToArgb(), framed.GetPixel(0, 5).ToArgb());

                Image sized = Decode(session.Playback("timeline.jpg", "&width=200&height=20", out contentType));
                Assert.Equal("image/jpeg", contentType);
                Assert.Equal(new Size(200, 20), sized.Size);
            }
        }

        [Fact]
        public void PlayingStreamsAdvancingFramesUntilAnAtEndPart()
        {
            using (ConsoleSession session = new ConsoleSession(folder, Day))
            using (ConsoleSession.PartReader stream = session.Stream())
            {
                Dictionary<string, string> first = stream.Next();
                Assert.Equal("Image", first["X-FrameType"]);
                Assert.Equal("100000", first["X-FrameTime"]);
                Assert.Equal("image/jpeg", first["Content-Type"]);
                Assert.Equal(new Size(32, 24), Decode(stream.Body).Size);

                session.Action("play&releasekey=5150");
                List<string> times = new List<string>();
                Dictionary<string, string> part;
                while ((part = stream.Next())["X-FrameType"] == "Image")
                {
                    times.Add(part["X-FrameTime"]);
                    Assert.Equal("5150", part["X-FrameControl"]);
                }
                Assert.Equal("AtEnd", part["X-FrameType"]);
                Assert.Equal(new[] { "100010", "100020", "100100", "100200", "110000" }, times.Where(time => time != "100000"));
            }
        }

        [Fact]
        public void AStreamWithANonNumericSizeStillStreams()
        {
            using (ConsoleSession session = new ConsoleSession(folder, Day))
            using (ConsoleSession.PartReader stream = session.Stream("stream.mjpg", "&width=wide"))
            {
                Assert.Equal("Image", stream.Next()["X-FrameType"]);
                Assert.Equal(new Size(32, 24), Decode(stream.Body).Size);
            }
        }

        [Fact]
        public void TheSlowestSpeedSkipsFrames()
        {
            using (ConsoleSession session = new ConsoleSession(folder, Day))
            using (ConsoleSession.PartReader stream = session.Stream())
            {
                stream.Next();
                session.Action("speed&speed=0");
                session.Action("play");
                List<string> times = new List<string>();
                Dictionary<string, string> part;
                while ((part = stream.Next())["X-FrameType"] != "AtEnd")
                {
                    if (part["X-FrameType"] == "Image") times.Add(part["X-FrameTime"]);
                }
                Assert.Equal(new[] { "100020", "100200", "110000" }, times.Where(time => time != "100000"));
            }
        }

        [Fact]
        public void QualityZeroGivesTheRecordedJpeg()
        {
            using (ConsoleSession session = new ConsoleSession(folder, Day))
            {
                byte[] recorded = File.ReadAllBytes(Path.Combine(folder, "20260506", "202605061000000.jpg"));
                Assert.NotEqual(recorded, session.Playback("image.jpg"));
                session.Action("quality&quality=0");
                Assert.Equal(recorded, session.Playback("image.jpg"));
            }
        }

        [Fact]
        public void AnEmptyDayStreamsTheNoImagesPart()
        {
            using (ConsoleSession session = new ConsoleSession(folder, Day.AddDays(1)))
            using (ConsoleSession.PartReader stream = session.Stream())
            {
                Assert.Equal("AtEnd", stream.Next()["X-FrameType"]);
                string contentType;
                session.Playback("image.jpg", "", out contentType);
                Assert.Equal("image/bmp", contentType);
            }
        }

        [Fact]
        public void ClosingTheSessionEndsTheServerProcess()
        {
            using (ConsoleSession session = new ConsoleSession(folder, Day))
            {
                Process server = Assert.Single(session.Console.ServerProcesses);
                Assert.False(server.HasExited);
                session.Playback("closesession");
                Assert.True(server.WaitForExit(10000));
            }
        }

        [Theory]
        [InlineData("/?", "PlaybackServer.exe /s index")]
        [InlineData("", "You need to specify a session index.")]
        [InlineData("/s 0", "You need to specify a session index.")]
        [InlineData("/s", "You need to specify a session index.")]
        [InlineData("/x", "Invalid parameter: /x")]
        [InlineData("/s 7 /v", "Unable to connect to the pipe")]
        public void TheServerExplainsItsSwitches(string arguments, string message)
        {
            // Started as the console stand-in starts it, through the launcher.
            string server = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlaybackServerLauncher.exe");
            ProcessStartInfo start = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, "\"" + server + "\" " + arguments);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                Assert.Equal(message, process.StandardOutput.ReadToEnd().Trim());
                Assert.True(process.WaitForExit(10000));
            }
        }
    }
}
