using System;

namespace dorraNo.Console.Playback
{
    /// <summary>
    /// Event arguments for Playback's <see cref="Playback.Playing"/> event.
    /// </summary>
    public class PlayingEventArgs : EventArgs
    {
        /// <summary>
        /// Direction that playback was started in.
        /// </summary>
        public readonly PlaybackDirection Direction;

        #region Constructors
        internal PlayingEventArgs(PlaybackDirection direction)
        {
            this.Direction = direction;
        }
        #endregion
    }
}
