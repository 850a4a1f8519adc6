using System;
using System.Drawing;
using dorraNo.Console.Playback;

namespace dorraNo.Examples
{
    /// <summary>
    /// Opens a recording folder, loads a day, steps through it printing each frame's time and
    /// saves the day's timeline image.
    /// Usage: PlaybackExample.exe folder yyyy-MM-dd timeline.png
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                System.Console.Error.WriteLine("Usage: PlaybackExample.exe folder yyyy-MM-dd timeline.png");
                return 1;
            }

            using (Playback playback = Playback.GetPlaybackObject(args[0]))
            {
                playback.Load(DateTime.Parse(args[1]));
                if (!playback.HasImages)
                {
                    System.Console.WriteLine("No images on " + args[1]);
                    return 1;
                }

                playback.SeekEnd(PlaybackDirection.Backward);
                System.Console.WriteLine(playback.FullTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                while (!playback.IsAtEnd(PlaybackDirection.Forward))
                {
                    playback.Seek(PlaybackDirection.Forward);
                    System.Console.WriteLine(playback.FullTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                }

                playback.TimelineImage(new Size(720, 40)).Save(args[2], System.Drawing.Imaging.ImageFormat.Png);
                System.Console.WriteLine("Timeline saved to " + args[2]);
            }
            return 0;
        }
    }
}
