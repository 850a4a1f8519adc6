using System;

namespace dorraNo.Console.Playback
{
    /// <summary>
    /// Thrown when a remote playback has an expired session.
    /// </summary>
    public class RemoteSessionExpiredException : PlaybackException
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="RemoteSessionExpiredException"/> class.
        /// </summary>
        public RemoteSessionExpiredException()
            : base("The remote playback session has expired.")
        {

        }
    }

    /// <summary>
    /// Thrown when a synchronised playback cannot find a master playback.
    /// </summary>
    public class NoMasterPlaybackException : PlaybackException
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="NoMasterPlaybackException"/> class.
        /// </summary>
        public NoMasterPlaybackException()
            : base("No master object has been set.")
        {

        }
    }
}
