/*
 * Exception type for playback failures, with the standard empty, message and
 * message-with-inner-exception constructors, each passed straight to Exception.
 */
using System;

namespace dorraNo.Console.Playback
{
    public class PlaybackException : Exception
    {
        public PlaybackException()
            : base()
        {
        }

        public PlaybackException(string message)
            : base(message)
        {
        }

        public PlaybackException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
