/*
 * Renders one day's per-minute image counts as a bar-chart bitmap. The 1440 minute counts are
 * summed into one bucket per pixel column, scaled to the image height and drawn as red bars rising
 * from the bottom on white. Each marker is then painted as a full-height vertical line in its own
 * colour.
 */
using System;
using System.Drawing;

namespace dorraNo.Console.Playback
{
    public static class Timeline
    {
        public static Image TimelineImage(int[] timelineInfo, Size size)
        {
            return TimelineImage(timelineInfo, size, new TimelineMarker[0]);
        }
        public static Image TimelineImage(int[] timelineInfo, Size size, TimelineMarker[] markers)
        {
            Bitmap img = new Bitmap(size.Width, size.Height);

            int count = size.Width;
            int[] buckets = new int[count];
            int maximum = 0;

            for (int i = 0; i < 1440; i++)
            {
                // Each column covers 1440/width minutes; at width 288 that is 5 minutes, so minute
                // 725 goes to column 145.
                int bucket = (int)(i / (1440f / count));
                buckets[bucket] += timelineInfo[i];
                if (buckets[bucket] > maximum)
                {
                    maximum = buckets[bucket];
                }
            }

            // This floor keeps sparse days from filling the full height: at height 40 a peak of 10
            // is treated as 36, giving scale 0.9 and a 12-pixel bar.
            if (maximum < size.Height - 4)
            {
                maximum = size.Height - 4;
            }

            float scale = 0;
            if (maximum != 0)
            {
                scale = (float)maximum / size.Height;
            }
            for (int i = 0; i < size.Width; i++)
            {
                int column;
                if (maximum == 0)
                {
                    column = 0;
                }
                else
                {
                    column = (int)Math.Ceiling(buckets[i] / scale);
                }
                for (int j = 0; j < size.Height; j++)
                {
                    Color colour = Color.White;
                    if (column > size.Height - 1 - j)
                    {
                        colour = Color.Red;
                    }
                    img.SetPixel(i, j, colour);
                }
            }

            foreach (TimelineMarker marker in markers)
            {
                int markerBucket = (int)(marker.Time.TotalMinutes / (1440f / count));
                for (int i = 0; i < size.Height; i++)
                {
                    img.SetPixel(markerBucket, i, marker.Colour);
                }
            }

            return img;
        }
    }
}
