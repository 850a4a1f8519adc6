using System;

namespace dorraNo.Console.Playback
{
    /// <summary>
    /// Event arguments for Playback's <see cref="Playback.NewTime"/> event.
    /// </summary>
    public class NewTimeEventArgs : EventArgs
    {
        /// <summary>
        /// Time of the frame now shown.
        /// </summary>
        public readonly DateTime Time;

        #region Constructors
        internal NewTimeEventArgs(DateTime time)
        {
            this.Time = time;
        }
        #endregion
    }
}
