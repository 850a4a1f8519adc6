/*
 * Passes a playback exception to PlayException handlers, which may set StopPlaying to ask playback
 * to stop.
 */
using System;

namespace dorraNo.Console.Playback
{
    public class PlayExceptionEventArgs : EventArgs
    {
        public readonly Exception Exception;
        public bool StopPlaying;

        internal PlayExceptionEventArgs(Exception exception)
        {
            this.Exception = exception;
        }
    }
}
