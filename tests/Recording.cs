using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace dorraNo.Tests
{
    /// <summary>
    /// Makes a recording folder as the console writes it: yyyyMMdd/index.dat of four-byte records
    /// (hour, minute, second, fraction) and one JPEG per record named as Classic names them.
    /// </summary>
    static class Recording
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "rec-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void AddDay(string folder, DateTime day, params TimeSpan[] times)
        {
            string dayFolder = Path.Combine(folder, day.ToString("yyyyMMdd"));
            Directory.CreateDirectory(dayFolder);
            using (BinaryWriter index = new BinaryWriter(File.Create(Path.Combine(dayFolder, "index.dat"))))
            {
                foreach (TimeSpan time in times)
                {
                    byte fraction = (byte)time.Milliseconds;
                    index.Write((byte)time.Hours);
                    index.Write((byte)time.Minutes);
                    index.Write((byte)time.Seconds);
                    index.Write(fraction);
                    char suffix = (char)(fraction < 10 ? fraction + 48 : (fraction - 10) + 97);
                    using (Bitmap image = new Bitmap(32, 24))
                    {
                        using (Graphics g = Graphics.FromImage(image))
                        {
                            g.Clear(Color.FromArgb(time.Minutes * 4, 80, 120));
                        }
                        image.Save(Path.Combine(dayFolder, day.Add(time).ToString("yyyyMMddHHmmss") + suffix + ".jpg"), ImageFormat.Jpeg);
                    }
                }
            }
        }

        public static TimeSpan T(int h, int m, int s, int fraction = 0)
        {
            return new TimeSpan(0, h, m, s, fraction);
        }
    }
}
