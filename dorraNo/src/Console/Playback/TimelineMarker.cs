/*
 * Holds a time of day and a colour for one vertical line that Timeline.TimelineImage draws over a
 * timeline; the time is fixed at construction and the colour can be changed. The constructors
 * reduce hour, minute and second values or a DateTime to a TimeSpan.
 */
using System;
using System.Drawing;

namespace dorraNo.Console.Playback
{
    /// <summary>
    /// Represents a marker on the replay timeline.
    /// </summary>
    public class TimelineMarker
    {
        private readonly TimeSpan time;
        private Color colour;

        #region Constructors
        public TimelineMarker(int hours, int minutes, int seconds, Color colour)
            : this(new TimeSpan(hours, minutes, seconds), colour)
        {
        }

        /// <summary>
        /// Only the time of day is kept; the date is dropped.
        /// </summary>
        public TimelineMarker(DateTime time, Color colour)
            : this(time.TimeOfDay, colour)
        {
        }

        public TimelineMarker(TimeSpan time, Color colour)
        {
            this.time = time;
            this.colour = colour;
        }
        #endregion

        #region Properties
        public TimeSpan Time
        {
            get
            {
                return this.time;
            }
        }

        public Color Colour
        {
            get
            {
                return this.colour;
            }
            set
            {
                this.colour = value;
            }
        }
        #endregion
    }
}
