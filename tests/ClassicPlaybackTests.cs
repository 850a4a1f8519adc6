using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using dorraNo.Console.Playback;
using Xunit;
using static dorraNo.Tests.Recording;

namespace dorraNo.Tests
{
    /// <summary>
    /// The fixture writes two day folders and a folder whose name is not a date; AvailableDates
    /// must skip that folder.
    /// </summary>
    public class ClassicPlaybackTests
    {
        private static readonly DateTime Day = new DateTime(2026, 3, 4);
        private readonly string folder;

        public ClassicPlaybackTests()
        {
            folder = NewFolder();
            AddDay(folder, Day, T(8, 0, 0), T(8, 0, 5, 11), T(8, 1, 0), T(13, 5, 2, 3));
            AddDay(folder, Day.AddDays(2), T(1, 0, 0));
            Directory.CreateDirectory(Path.Combine(folder, "notadate"));
        }

        private Playback Open()
        {
            Playback playback = Playback.GetPlaybackObject(folder);
            playback.Load(Day);
            return playback;
        }

        [Fact]
        public void LoadingADayPositionsOnItsFirstFrame()
        {
            Playback playback = Playback.GetPlaybackObject(folder);
            List<string> events = new List<string>();
            playback.LoadingStarted += (s, e) => events.Add("started");
            playback.LoadingFinished += (s, e) => events.Add("finished");
            // Loading any time of a day positions on that day's first frame, not on the frame
            // nearest 15:00.
            playback.Load(Day.AddHours(15));

            Assert.IsType<Classic>(playback);
            Assert.True(playback.HasImages);
            Assert.Equal(new[] { "started", "finished" }, events);
            Assert.Equal(Day.Add(T(8, 0, 0)), playback.FullTime);
            Assert.Equal(new Size(32, 24), playback.Size);
        }

        [Fact]
        public void AMissingDayHasNoImages()
        {
            Playback playback = Playback.GetPlaybackObject(folder);
            playback.Load(Day.AddDays(1));
            Assert.False(playback.HasImages);
            Assert.Null(playback.GetImage());
        }

        [Fact]
        public void SeekingStepsAndStopsAtTheEnds()
        {
            Playback playback = Open();
            playback.Seek(PlaybackDirection.Backward);
            Assert.Equal(Day.Add(T(8, 0, 0)), playback.FullTime);
            // Seeking backward from the first frame stays put and reports the backward end.
            Assert.True(playback.IsAtEnd(PlaybackDirection.Backward));

            playback.Seek(PlaybackDirection.Forward);
            Assert.Equal(Day.Add(T(8, 0, 5, 11)), playback.FullTime);
            Assert.False(playback.IsAtEnd());

            // A step of 10 past the last of four frames clamps at the last one. Backward 2 from
            // that frame lands on the second frame.
            playback.Seek(PlaybackDirection.Forward, 10);
            Assert.Equal(Day.Add(T(13, 5, 2, 3)), playback.FullTime);
            Assert.True(playback.IsAtEnd(PlaybackDirection.Forward));

            playback.SeekEnd(PlaybackDirection.Backward);
            Assert.Equal(Day.Add(T(8, 0, 0)), playback.FullTime);
            playback.SeekEnd(PlaybackDirection.Forward);
            Assert.Equal(Day.Add(T(13, 5, 2, 3)), playback.FullTime);
            playback.Seek(PlaybackDirection.Backward, 2);
            Assert.Equal(Day.Add(T(8, 0, 5, 11)), playback.FullTime);
        }

        [Fact]
        public void SettingTimeMovesToTheFirstFrameAtOrAfterIt()
        {
            Playback playback = Open();
            List<DateTime> times = new List<DateTime>();
            playback.NewTime += (s, e) => times.Add(e.Time);

            // No frame exists at 08:00:30, so the next one at or after it, 08:01:00, is chosen. A
            // time past the last frame clamps to the last frame. Time is the time of day, while
            // FullTime includes the date.
            playback.Time = T(8, 0, 30);
            Assert.Equal(T(8, 1, 0), playback.Time);
            playback.Time = T(23, 0, 0);
            Assert.Equal(T(13, 5, 2, 3), playback.Time);
            Assert.Contains(Day.Add(T(8, 1, 0)), times);
        }

        [Fact]
        public void TimelineDataCountsFramesPerMinute()
        {
            int[] data = Open().TimelineData;
            // There is one bucket per minute of the day. 8*60=480 holds both 08:00 frames, 481
            // holds 08:01, and 13*60+5=785 holds the last frame.
            Assert.Equal(1440, data.Length);
            Assert.Equal(2, data[480]);
            Assert.Equal(1, data[481]);
            Assert.Equal(1, data[785]);
            Assert.Equal(4, data.Sum());
        }

        [Fact]
        public void ImageDataIsTheJpegFileAndOtherFormatsFail()
        {
            Playback playback = Open();
            playback.Seek(PlaybackDirection.Forward);
            string file = Path.Combine(folder, "20260304", "20260304080005b.jpg");
            // JPEG data must be the file's bytes unchanged.
            Assert.Equal(File.ReadAllBytes(file), playback.GetImageData(dorraNo.Console.Playback.ImageFormat.JPEG));
            Exception error = Assert.Throws<Exception>(() => playback.GetImageData(dorraNo.Console.Playback.ImageFormat.PackedDIB));
            Assert.Equal("The PackedDIB image format is not supported.", error.Message);
        }

        [Fact]
        public void AVideoSequenceCoversTheFramesInItsRange()
        {
            Playback playback = Open();
            List<DateTime> times = new List<DateTime>();
            // The range is inclusive at its end: 08:00:00 is before the start and is left out,
            // while 08:01:00 is kept.
            playback.VideoSequence(T(8, 0, 1), T(8, 1, 0), (image, time, progress) =>
            {
                Assert.Equal(new Size(32, 24), image.Size);
                times.Add(time);
                return false;
            });
            Assert.Equal(new[] { Day.Add(T(8, 0, 5, 11)), Day.Add(T(8, 1, 0)) }, times);
            // A range with no frames yields 0, and asking for a frame afterwards throws.
            Assert.Equal(0, playback.StartVideoSequence(T(14, 0, 0), T(15, 0, 0)));
            Assert.Throws<Exception>(() => playback.GetVideoFrame());
        }

        [Fact]
        public void AvailableDatesListsTheDayFoldersInOrder()
        {
            Assert.Equal(new[] { Day, Day.AddDays(2) }, Open().AvailableDates.ToArray());
        }

        [Fact]
        public void LoopCountJumpsToTheLastFramesAndLoopsThere()
        {
            Playback playback = Open();
            // LoopCount 2 jumps back two frames from the end, to 08:01:00.
            playback.LoopCount = 2;
            Assert.Equal(T(8, 1, 0), playback.Time);
            Assert.Equal(2u, playback.LoopCount);
        }

        [Fact]
        public void PlayingOnItsTimerStopsAtTheEnd()
        {
            Gui.Run(() =>
            {
                Playback playback = Open();
                List<DateTime> times = new List<DateTime>();
                StoppedEventArgs stopped = null;
                playback.NewTime += (s, e) => times.Add(e.Time);
                playback.Stopped += (s, e) => stopped = e;
                playback.Speed = 4;
                playback.Play();

                Assert.True(Gui.Pump(() => stopped != null));
                Assert.True(stopped.ReachedEnd);
                Assert.Equal(Day.Add(T(13, 5, 2, 3)), times.Last());
                // Playing from the first frame raises NewTime for the three later frames, then
                // stops with ReachedEnd.
                Assert.Equal(3, times.Count);
            });
        }

        [Fact]
        public void AVideosFolderPathIsTrimmedToItsRecording()
        {
            // A trailing "\videos\" is trimmed back to the recording folder. A folder whose own
            // name ends in "-videos" is opened as it stands.
            Playback playback = Playback.GetPlaybackObject(folder + "\\videos\\");
            playback.Load(Day);
            Assert.IsType<Classic>(playback);
            Assert.True(playback.HasImages);

            string named = NewFolder() + "-videos";
            AddDay(named, Day, T(9, 0, 0));
            playback = Playback.GetPlaybackObject(named);
            playback.Load(Day);
            Assert.True(playback.HasImages);
        }

        [Fact]
        public void TheTimelineImageDrawsActivityAndMarkers()
        {
            int[] data = new int[1440];
            data[720] = 10;
            // A width of 1440 gives one pixel per minute. Activity at minute 720 is drawn at the
            // bottom row, x=720. The 06:00 marker is drawn at the top row, x=360.
            Bitmap image = (Bitmap)Timeline.TimelineImage(data, new Size(1440, 20), new[] { new TimelineMarker(6, 0, 0, Color.Blue) });
            Assert.Equal(Color.Red.ToArgb(), image.GetPixel(720, 19).ToArgb());
            Assert.Equal(Color.White.ToArgb(), image.GetPixel(721, 19).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(360, 0).ToArgb());
            Assert.Equal(Color.White.ToArgb(), image.GetPixel(720, 0).ToArgb());
        }
    }
}
