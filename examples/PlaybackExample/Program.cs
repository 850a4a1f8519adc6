/*
 * Runs a day of recorded playback, either from a local recording folder or from a remote feed, and
 * saves the day's timeline as a PNG. In local mode Main loads the day, seeks to the first frame
 * and steps forward, printing each frame's time, until the end is reached. In remote mode
 * RunRemote starts a WinForms message loop and, from inside it, PlayRemote drives a Remote object
 * through load, play, seeks, a time jump and a speed change. PlayRemote waits on Remote's events
 * with time limits, or on fixed delays. The exit code is 1 for a usage error, for a local day with
 * no images or for a remote exception, and 0 otherwise.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using dorraNo.Console.Playback;

namespace dorraNo.Examples
{
    /// <summary>
    /// Opens a recording folder, loads a day, steps through it printing each frame's time and
    /// saves the day's timeline image; or, in remote mode, plays a day of a console's feed
    /// through its playback/ web interface.
    /// Usage: PlaybackExample.exe folder yyyy-MM-dd timeline.png
    ///        PlaybackExample.exe remote baseURL feed yyyy-MM-dd timeline.png
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // Five arguments starting with "remote" choose remote mode. Any other count than three
            // falls through to the usage text.
            if (args.Length == 5 && args[0] == "remote")
            {
                return RunRemote(args[1], args[2], DateTime.Parse(args[3]), args[4]);
            }
            if (args.Length != 3)
            {
                System.Console.Error.WriteLine("Usage: PlaybackExample.exe folder yyyy-MM-dd timeline.png");
                System.Console.Error.WriteLine("       PlaybackExample.exe remote baseURL feed yyyy-MM-dd timeline.png");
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

                // The first frame's time is printed before the loop, because the loop prints only
                // after each seek.
                playback.SeekEnd(PlaybackDirection.Backward);
                System.Console.WriteLine(playback.FullTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                // The end is checked before each seek, so the last frame is printed once and the
                // loop stops there.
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

        /// <summary>
        /// Remote runs inside a WinForms message loop, as in the console's window. Mono's
        /// Application.Run installs no WindowsFormsSynchronizationContext, so it is set here:
        /// Remote is made under it, and its frames and speed timer run on the loop's thread.
        /// </summary>
        static int RunRemote(string baseURL, string feed, DateTime date, string timelineFile)
        {
            int result = 1;
            System.Threading.SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            // A one-millisecond timer delays the session until Application.Run is pumping
            // messages, so PlayRemote's awaits resume on the loop's thread.
            Timer start = new Timer() { Interval = 1 };
            start.Tick += async (s, e) =>
            {
                // Stopping first makes the async handler run once; otherwise later ticks would
                // start more sessions while the first awaits.
                start.Stop();
                try
                {
                    await PlayRemote(baseURL, feed, date, timelineFile);
                    // A remote day with no images returns normally and still gives 0; only an
                    // exception leaves result at 1.
                    result = 0;
                }
                catch (Exception ex)
                {
                    System.Console.Error.WriteLine("Error: " + ex.Message);
                }
                // Ending the message loop lets Application.Run return, so RunRemote can hand back
                // result.
                Application.ExitThread();
            };
            start.Start();
            Application.Run(new ApplicationContext());
            return result;
        }

        static async Task PlayRemote(string baseURL, string feed, DateTime date, string timelineFile)
        {
            // These tasks turn Remote's events into awaitables. TrySetResult lets the events fire
            // more than once without throwing.
            TaskCompletionSource<bool> loaded = new TaskCompletionSource<bool>();
            TaskCompletionSource<bool> reachedEnd = new TaskCompletionSource<bool>();
            using (Remote remote = new Remote(baseURL, feed, RemotePlaybackStreamType.Jpeg))
            {
                remote.LoadingFinished += (s, e) => loaded.TrySetResult(true);
                remote.NewTime += (s, e) => System.Console.WriteLine("NewTime " + e.Time.ToString("yyyy-MM-dd HH:mm:ss"));
                remote.Stopped += (s, e) =>
                {
                    System.Console.WriteLine(e.ReachedEnd ? "Stopped at the end" : "Stopped");
                    if (e.ReachedEnd) reachedEnd.TrySetResult(true);
                };
                remote.PlayException += (s, e) => System.Console.WriteLine("PlayException: " + e.Exception.Message);

                remote.Load(date);
                // The wait is capped at 30 seconds; after a timeout the code goes on, and
                // HasImages decides whether there is anything to play.
                await Task.WhenAny(loaded.Task, Task.Delay(30000));
                System.Console.WriteLine(remote.HasImages ? "Loaded " + date.ToString("yyyy-MM-dd") : "No images on " + date.ToString("yyyy-MM-dd"));
                if (!remote.HasImages)
                {
                    return;
                }

                remote.Speed = 1;
                // Seeks and speed changes signal no completion, so fixed delays let the loop
                // process Remote's work and events between steps.
                await Task.Delay(500);
                System.Console.WriteLine("Play");
                remote.Play();
                // Playback ends early only when Stopped reports ReachedEnd; otherwise the steps
                // start after 60 seconds.
                await Task.WhenAny(reachedEnd.Task, Task.Delay(60000));

                foreach (string step in new[] { "first", "next", "next", "previous", "last" })
                {
                    System.Console.WriteLine("Seek " + step);
                    switch (step)
                    {
                        case "first": remote.SeekEnd(PlaybackDirection.Backward); break;
                        case "last": remote.SeekEnd(PlaybackDirection.Forward); break;
                        case "next": remote.Seek(PlaybackDirection.Forward); break;
                        case "previous": remote.Seek(PlaybackDirection.Backward); break;
                    }
                    await Task.Delay(500);
                }

                TimeSpan time = new TimeSpan(9, 30, 0);
                System.Console.WriteLine("Time " + time);
                remote.Time = time;
                await Task.Delay(500);
                remote.Speed = -2;
                await Task.Delay(500);

                remote.TimelineImage(new Size(480, 16)).Save(timelineFile, System.Drawing.Imaging.ImageFormat.Png);
                System.Console.WriteLine("Timeline saved to " + timelineFile);
                remote.Stop();
            }
            // Printed after the using block has disposed the Remote object.
            System.Console.WriteLine("Session closed");
        }
    }
}
