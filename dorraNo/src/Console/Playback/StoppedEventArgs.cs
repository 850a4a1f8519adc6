/*
 * Tells Stopped handlers whether playback halted by reaching the end of the images or by an
 * explicit stop; the parameterless constructor reports the latter.
 */
using System;

namespace dorraNo.Console.Playback
{
    /// <summary>
    /// Event arguments for Playback's <see cref="Playback.Stopped"/> event.
    /// </summary>
    public class StoppedEventArgs : EventArgs
    {
        public readonly bool ReachedEnd;

        #region Constructors
        internal StoppedEventArgs(bool reachedEnd)
        {
            this.ReachedEnd = reachedEnd;
        }
        internal StoppedEventArgs()
            : this(false)
        {
        }
        #endregion
    }
}
