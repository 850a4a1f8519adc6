/*
 * Defines the common surface for browsing recorded images day by day and chooses an implementation
 * for a folder: GetPlaybackObject prefers ImgSource when a Videos subfolder exists and ImgSource
 * returns an object, and otherwise falls back to Classic. Each event keeps its handlers in a
 * private delegate field through explicit add and remove accessors. A matching On method raises it
 * and does nothing when no handler is attached. Optional features have virtual members that return
 * neutral values or throw Exception unless a subclass overrides them. Video sequencing runs
 * StartVideoSequence, then GetVideoFrame and GetVideoTime with NextVideoFrame until it returns
 * false, then EndVideoSequence, the order VideoSequence drives.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace dorraNo.Console.Playback
{
    /// <summary>
    /// Abstract polymorphic playback object.
    /// </summary>
    public abstract class Playback : IDisposable
    {
        /// <summary>
        /// Returns an instance of the Playback class for browsing the given folder.
        /// </summary>
        public static Playback GetPlaybackObject(string folder)
        {
            // The trailing backslash lets file and folder names be appended directly; a null
            // folder throws NullReferenceException here.
            if (!folder.EndsWith("\\"))
            {
                folder += "\\";
            }
            // A path that points inside the "videos" subfolder is trimmed back to its parent, so
            // either the root or its videos folder can be passed in; a folder whose name merely
            // ends in "videos" is kept.
            if (folder.EndsWith("videos\\", StringComparison.InvariantCultureIgnoreCase) &&
                (folder.Length == 7 || folder[folder.Length - 8] == '\\' || folder[folder.Length - 8] == '/'))
            {
                // D:\cam\videos becomes D:\cam\videos\ and then D:\cam\, while D:\myvideos\ is
                // kept because 'y' comes before the suffix.
                folder = folder.Substring(0, folder.Length - 7);
            }
            // A null result from ImgSource falls through to Classic.
            if (Directory.Exists(Path.Combine(folder, "Videos")))
            {
                ImgSource playback = ImgSource.GetPlaybackObject(folder);
                if (playback != null)
                {
                    return playback;
                }
            }
            return new Classic(folder);
        }

        #region Variables
        /// <summary>
        /// Backing fields for the events below; null means no handler is attached.
        /// </summary>
        private EventHandler loadingStartedHandler;
        private EventHandler loadingFinishedHandler;
        private EventHandler<NewTimeEventArgs> newTimeHandler;
        private EventHandler newImageHandler;
        private EventHandler<PlayingEventArgs> playingHandler;
        private EventHandler<StoppedEventArgs> stoppedHandler;
        private EventHandler<PlayExceptionEventArgs> playExceptionHandler;
        private EventHandler updateTimelineHandler;
        #endregion

        #region Properties
        public abstract PlaybackCapabilities Capabilities { get; }
        /// <summary>
        /// Defaults to every control; an override can narrow it.
        /// </summary>
        public virtual PlaybackControls Controls
        {
            get
            {
                return PlaybackControls.AllControls;
            }
        }
        /// <summary>
        /// Reloads the date of the current frame, as read from FullTime, not a date remembered from
        /// the last Load call.
        /// </summary>
        public virtual void Reload()
        {
            this.Load(this.FullTime.Date);
        }

        public abstract void Load(DateTime date);
        public abstract bool HasImages { get; }

        public abstract TimeSpan Time
        {
            get;
            set;
        }
        public abstract DateTime FullTime { get; }
        public event EventHandler LoadingStarted
        {
            add
            {
                // Delegate.Combine and Remove build a new invocation list each time, so a handler
                // added twice runs twice, and removing it drops one copy.
                this.loadingStartedHandler = (EventHandler)Delegate.Combine(this.loadingStartedHandler, value);
            }
            remove
            {
                this.loadingStartedHandler = (EventHandler)Delegate.Remove(this.loadingStartedHandler, value);
            }
        }
        internal void OnLoadingStarted()
        {
            // Each On method checks for null first, because invoking an empty delegate field would
            // throw NullReferenceException.
            if (this.loadingStartedHandler != null)
            {
                this.loadingStartedHandler(this, EventArgs.Empty);
            }
        }
        public event EventHandler LoadingFinished
        {
            add
            {
                this.loadingFinishedHandler = (EventHandler)Delegate.Combine(this.loadingFinishedHandler, value);
            }
            remove
            {
                this.loadingFinishedHandler = (EventHandler)Delegate.Remove(this.loadingFinishedHandler, value);
            }
        }
        internal void OnLoadingFinished()
        {
            if (this.loadingFinishedHandler != null)
            {
                this.loadingFinishedHandler(this, EventArgs.Empty);
            }
        }
        public event EventHandler<NewTimeEventArgs> NewTime
        {
            add
            {
                this.newTimeHandler = (EventHandler<NewTimeEventArgs>)Delegate.Combine(this.newTimeHandler, value);
            }
            remove
            {
                this.newTimeHandler = (EventHandler<NewTimeEventArgs>)Delegate.Remove(this.newTimeHandler, value);
            }
        }
        /// <summary>
        /// Each call allocates fresh NewTimeEventArgs carrying the full date and time.
        /// </summary>
        protected void OnNewTime(DateTime time)
        {
            if (this.newTimeHandler != null)
            {
                this.newTimeHandler(this, new NewTimeEventArgs(time));
            }
        }

        /// <summary>
        /// Gets or sets the value that should display the live preview.
        /// </summary>
        public virtual IntPtr PreviewWindow
        {
            // Zero means no direct rendering target, and the default setter rejects any value.
            get
            {
                return IntPtr.Zero;
            }
            set
            {
                throw new Exception("Direct rendering is not supported.");
            }
        }

        public virtual void UpdatePreviewWindow()
        {
            // Re-assigns the current handle so an overriding setter can rebind to it; with the
            // default zero handle nothing is assigned, so the throwing base setter is never
            // reached from here.
            IntPtr value = this.PreviewWindow;
            if (value != IntPtr.Zero)
            {
                this.PreviewWindow = value;
            }
        }

        public event EventHandler NewImage
        {
            add
            {
                this.newImageHandler = (EventHandler)Delegate.Combine(this.newImageHandler, value);
            }
            remove
            {
                this.newImageHandler = (EventHandler)Delegate.Remove(this.newImageHandler, value);
            }
        }
        protected void OnNewImage()
        {
            if (this.newImageHandler != null)
            {
                this.newImageHandler(this, EventArgs.Empty);
            }
        }

        public abstract Size Size { get; }
        #endregion

        #region Methods
        public void Play()
        {
            this.Play(PlaybackDirection.Forward);
        }
        public abstract void Play(PlaybackDirection direction);
        public abstract void Stop();
        public void Seek(PlaybackDirection direction)
        {
            // A single step with no key-frame seeking; the overload below takes a step count
            // instead.
            this.Seek(direction, false, 1);
        }
        public void Seek(PlaybackDirection direction, uint count)
        {
            this.Seek(direction, false, count);
        }
        public abstract void Seek(PlaybackDirection direction, bool keyFrame, uint count);

        /// <summary>
        /// The FrameIndex setter routes here, so it throws too unless this is overridden.
        /// </summary>
        public virtual void Seek(int frameIndex)
        {
            throw new Exception("Frame indexes are not supported.");
        }

        public abstract void SeekEnd(PlaybackDirection direction);
        public abstract int Speed
        {
            get;
            set;
        }
        public event EventHandler<PlayingEventArgs> Playing
        {
            add
            {
                this.playingHandler = (EventHandler<PlayingEventArgs>)Delegate.Combine(this.playingHandler, value);
            }
            remove
            {
                this.playingHandler = (EventHandler<PlayingEventArgs>)Delegate.Remove(this.playingHandler, value);
            }
        }
        protected void OnPlaying(PlaybackDirection direction)
        {
            if (this.playingHandler != null)
            {
                this.playingHandler(this, new PlayingEventArgs(direction));
            }
        }
        public event EventHandler<StoppedEventArgs> Stopped
        {
            add
            {
                this.stoppedHandler = (EventHandler<StoppedEventArgs>)Delegate.Combine(this.stoppedHandler, value);
            }
            remove
            {
                this.stoppedHandler = (EventHandler<StoppedEventArgs>)Delegate.Remove(this.stoppedHandler, value);
            }
        }
        protected void OnStopped(bool reachedEnd)
        {
            if (this.stoppedHandler != null)
            {
                this.stoppedHandler(this, new StoppedEventArgs(reachedEnd));
            }
        }
        public virtual bool IsAtEnd()
        {
            // True when either end is reached; since the base IsAtEnd(direction) returns false,
            // this stays false unless a subclass overrides one of them.
            return this.IsAtEnd(PlaybackDirection.Backward) || this.IsAtEnd(PlaybackDirection.Forward);
        }
        public virtual bool IsAtEnd(PlaybackDirection direction)
        {
            return false;
        }

        public virtual bool MotionOnly
        {
            get
            {
                return false;
            }
            set
            {
                // Turning motion-only off is accepted and does nothing; only true throws.
                if (value)
                {
                    throw new Exception("Motion only playback is not supported.");
                }
            }
        }

        public event EventHandler<PlayExceptionEventArgs> PlayException
        {
            add
            {
                this.playExceptionHandler = (EventHandler<PlayExceptionEventArgs>)Delegate.Combine(this.playExceptionHandler, value);
            }
            remove
            {
                this.playExceptionHandler = (EventHandler<PlayExceptionEventArgs>)Delegate.Remove(this.playExceptionHandler, value);
            }
        }
        protected bool OnPlayException(Exception exception)
        {
            // Handlers share one args object and may set StopPlaying; with no handler attached it
            // stays false, so the caller keeps playing.
            PlayExceptionEventArgs e = new PlayExceptionEventArgs(exception);
            if (this.playExceptionHandler != null)
            {
                this.playExceptionHandler(this, e);
            }
            return e.StopPlaying;
        }

        public virtual int MaxSpeed
        {
            get
            {
                // Speeds run from -MaxSpeed to MaxSpeed; Classic's interval table has nine entries
                // to cover -4 to 4.
                return 4;
            }
        }
        public virtual int MinSpeed
        {
            get
            {
                return -this.MaxSpeed;
            }
        }

        public virtual float RealTimeFrameRate
        {
            get
            {
                throw new Exception("Real time playback is not supported.");
            }
        }
        public virtual float Enhancement
        {
            get
            {
                return 1.0f;
            }
            set
            {
                throw new Exception("Image enhancement is not supported.");
            }
        }
        public virtual int Brightness
        {
            get
            {
                return 0;
            }
            set
            {
                throw new Exception("Image enhancement is not supported.");
            }
        }

        public abstract int[] TimelineData { get; }
        public virtual uint LoopCount
        {
            get
            {
                return 0;
            }
            // Every assignment throws here, including 0.
            set
            {
                throw new Exception("Loop playback is not supported.");
            }
        }

        public event EventHandler UpdateTimeline
        {
            add
            {
                this.updateTimelineHandler = (EventHandler)Delegate.Combine(this.updateTimelineHandler, value);
            }
            remove
            {
                this.updateTimelineHandler = (EventHandler)Delegate.Remove(this.updateTimelineHandler, value);
            }
        }
        protected void OnUpdateTimeline()
        {
            if (this.updateTimelineHandler != null)
            {
                this.updateTimelineHandler(this, EventArgs.Empty);
            }
        }

        public virtual Image TimelineImage(Size size)
        {
            // TimelineData must hold at least 1440 per-minute counts, because Timeline indexes it
            // directly by minute.
            return Timeline.TimelineImage(this.TimelineData, size);
        }


        public abstract Image GetImage();
        public abstract byte[] GetImageData(ImageFormat format);

        public virtual int FrameIndex
        {
            get
            {
                throw new Exception("Frame indexes are not supported.");
            }
            set
            {
                // Setting goes through Seek(int), while reading throws unless overridden.
                Seek(value);
            }
        }

        public virtual bool Audio
        {
            get
            {
                return false;
            }
            set
            {
                throw new Exception("Audio is not supported.");
            }
        }
        #endregion

        #region Video Sequencing Methods
        /// <summary>
        /// Returns the number of frames in the sequence.
        /// </summary>
        public int StartVideoSequence(DateTime start, DateTime end)
        {
            // Only the time of day of start and end is passed on, so both are read as times within
            // the loaded day; CreateVideo below does the same.
            return this.StartVideoSequence(start.TimeOfDay, end.TimeOfDay);
        }

        /// <summary>
        /// Returns the number of frames in the sequence.
        /// </summary>
        public virtual int StartVideoSequence(TimeSpan start, TimeSpan end)
        {
            throw new Exception("Video sequencing is not supported.");
        }

        /// <summary>
        /// Gets the current video frame.
        /// </summary>
        public virtual Bitmap GetVideoFrame()
        {
            throw new Exception("Video sequencing is not supported.");
        }

        /// <summary>
        /// Gets the time of the current video frame.
        /// </summary>
        public virtual DateTime GetVideoTime()
        {
            throw new Exception("Video sequencing is not supported.");
        }

        /// <summary>
        /// Progresses one frame. Returns false if the sequence has ended.
        /// </summary>
        public virtual bool NextVideoFrame()
        {
            throw new Exception("Video sequencing is not supported.");
        }

        /// <summary>
        /// Ends the video sequence.
        /// </summary>
        public virtual void EndVideoSequence()
        {
            throw new Exception("Video sequencing is not supported.");
        }

        /// <summary>
        /// Starts a video sequence, providing each frame to the callback until the callback returns true.
        /// </summary>
        public virtual void VideoSequence(TimeSpan start, TimeSpan end, VideoCallback videoCallback)
        {
            // Progress is the current frame's share of numberOfFrames as a percentage; with 4
            // frames the callback gets 25, 50, 75 and 100.
            int numberOfFrames = this.StartVideoSequence(start, end);
            int currentFrame = 0;
            do
            {
                // The loop ends when the callback returns true or NextVideoFrame reports the end;
                // each frame's Bitmap is created fresh and handed to the callback.
                currentFrame++;
            }
            while (!videoCallback(this.GetVideoFrame(), this.GetVideoTime(), (int)((float)currentFrame / numberOfFrames * 100)) && this.NextVideoFrame());
            this.EndVideoSequence();
        }
        #endregion

        #region Video Creation Methods
        /// <summary>
        /// Creates a video outputting the file in the current playback folder.
        /// </summary>
        public void CreateVideo(DateTime start, DateTime end, string filename, ProgressCallback progressCallback)
        {
            this.CreateVideo(start.TimeOfDay, end.TimeOfDay, filename, progressCallback);
        }

        /// <summary>
        /// Creates a video outputting the file in the current playback folder.
        /// </summary>
        public virtual void CreateVideo(TimeSpan start, TimeSpan end, string filename, ProgressCallback progressCallback)
        {
            throw new Exception("Direct video generation is not supported.");
        }
        #endregion

        #region Additional Properties
        public virtual IEnumerable<DateTime> AvailableDates
        {
            get
            {
                // An empty set unless overridden.
                return new DateTime[0];
            }
        }

        public virtual Rectangle Zoom
        {
            get
            {
                return Rectangle.Empty;
            }
            set
            {
                throw new Exception("Zooming is not supported.");
            }
        }

        public virtual void RegisterSynchronised(Synchronised syncPlayback, bool master)
        {
            throw new Exception("Synchronised playback is not supported.");
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Virtual and empty, so an override has no base cleanup to call.
        /// </summary>
        public virtual void Dispose()
        {
        }

        #endregion
    }
}
