using ICIMAGESOURCELib;
using ICSyncPlaybackLib;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace dorraNo.Console.Playback
{
    #region Namespaces
    using HWND = IntPtr;

    #endregion

    /// <summary>
    /// The ImgSource playback engine.
    /// </summary>
    public class ImgSource : Playback
    {
        /// <summary>
        /// ProgID of the ImgSource responsible for playing back single file storage.
        /// </summary>
        public const string ImgSourceProgIDSingleFileStorage = "ICSFS.ICDataStorage";

        /// <summary>
        /// ProgID of the ImgSource responsible for playing back Axis multi-stream.
        /// </summary>
        public const string ImgSourceProgIDAxisMultistream = "ICImageSource_AxisMultiStream.ICImgSource_AxisMultiStream";

        /// <summary>
        /// ProgID of the ImgSource responsible for playing back RTSP H264.
        /// </summary>
        public const string ImgSourceProgIDRTSP = "ICImgSource_RTSP.ICImageSource_RTSP";

        private IICImgSource2 source;
        private MessageWindow sourceMessages;
        private PlaybackCapabilities capabilities;
        private DateTime loadedDate;
        private bool playingSetup;
        private bool motionOnly;
        private int speed;
        private int brightness;
        private float gamma = 1.0f;
        private uint loopCount;
        private bool audioEnabled;
        private bool videoSequencing;
        private Rectangle zoomRectangle;

        /// <summary>
        /// A local enumeration type of the UUIDs reported by the image source.
        /// </summary>
        ///<remarks>
        /// DON'T ADD MORE STUFF UNLESS ABSOLUTELY NECESSARY.
        /// See also <see cref="IICImgSource2.UUID"/> which defaults to 
        /// <code>UUID_ICIMG_UNDEFINED==0(<see cref="ImgSourceUUID.None"/>)</code>.
        /// </remarks>
        private enum ImgSourceUUID
        {
            None = 0x0000,
            HTTP = 0x0101,
            MJPG = 0x0104,
            MxPEG = 0x010A,
            iPEG = 0x010B,
            Genie = 0x021F,
            AxisMultiStream = 0x0220,

            RTSP = 400,
            RTSPMultiStream = 401,
            EuresysU4 = 0x01A0,
        }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="progID">The ProgID of the image source to handle.</param>
        /// <param name="folder">The top level path (e.g. "c:\\MyVideo\\").</param>
        public ImgSource(string progID, string folder)
        {

            // Passing true to GetTypeFromProgID makes an unknown ProgID throw here instead of
            // returning null and failing later in CreateInstance.
            switch (progID.ToLower())
            {
                case "sfs": progID = ImgSourceProgIDSingleFileStorage; break;
                case "axis": progID = ImgSourceProgIDAxisMultistream; break;
                case "rtsp": progID = ImgSourceProgIDRTSP; break;
            }

            source = (IICImgSource2)Activator.CreateInstance(Type.GetTypeFromProgID(progID, true));
            source.Initialise();

            sourceMessages = new MessageWindow();
            sourceMessages.StreamNotify += this.sourceMessages_StreamNotify;

            sourceMessages.TimeNotify += this.sourceMessages_TimeNotify;
            sourceMessages.State += this.sourceMessages_State;

            // Ensures the folder ends in a backslash so that "Videos\" is appended as a subfolder,
            // e.g. "c:\MyVideo" becomes "c:\MyVideo\Videos\". An empty folder string throws here
            // because Substring gets a negative start.
            if (folder.Substring(folder.Length - 1, 1) != "\\")
                folder = folder + "\\";

            source.DiskStreamPath = folder + @"Videos\";
        }

        /// <summary>
        /// Runs once, on the first assignment of PreviewWindow. The message window handle must be
        /// registered before time, stream-end and state notifications arrive, and the speed is
        /// reset to 0 at the same time.
        /// </summary>
        private void SetupPlaying()
        {
            this.SendCommand(PlaybackCommand.PLAY_SETMSGWND, (int)sourceMessages.Handle);
            this.Speed = 0;
            playingSetup = true;
        }

        /// <summary>
        /// Gets the capabilities of this playback.
        /// </summary>
        /// <value>The capabilities of this playback.</value>
        public override PlaybackCapabilities Capabilities
        {

            get
            {
                // The capability set is built once and cached. Zero means "not computed yet",
                // which works because the result always includes DirectRender and LimitedControls
                // and so is never zero.
                if (capabilities == 0)
                {
                    int caps = source.PlaybackCaps;
                    ImgSourceUUID uuid = ImgSourceUUID.None;

                    // A UUID that cannot be read or cast leaves uuid as None, so
                    // RealTimeH264Stream is simply not reported.
                    try
                    {
                        //redirected because cast fails on some class reference objects even if they are inherited from IImgSource
                        uuid = (ImgSourceUUID)source.UUID;
                    }
                    catch
                    {
                    }


                    // This local hides the field of the same name; the field is only assigned at
                    // the end.
                    PlaybackCapabilities capabilities = PlaybackCapabilities.DirectRender | PlaybackCapabilities.LimitedControls;

                    if (HasCapability(caps, PlaybackCaps.PLAYBACK_ENHANCE))
                        capabilities |= PlaybackCapabilities.Enhancement;

                    if (HasCapability(caps, PlaybackCaps.PLAYBACK_LOOP))
                        capabilities |= PlaybackCapabilities.Looping;

                    if (HasCapability(caps, PlaybackCaps.PLAYBACK_AUDIO_AVAILABLE))
                        capabilities |= PlaybackCapabilities.Audio;

                    if (HasCapability(caps, PlaybackCaps.PLAYBACK_INPLACE_ZOOMING))
                        capabilities |= PlaybackCapabilities.Zooming;

                    if (HasCapability(caps, PlaybackCaps.PLAYBACK_MAKEAVI))
                        capabilities |= PlaybackCapabilities.VideoSequencing;

                    if (HasCapability(caps, PlaybackCaps.PLAYBACK_DUMPAVI))
                        capabilities |= PlaybackCapabilities.VideoGeneration;

                    if (HasCapability(caps, PlaybackCaps.PLAYBACK_HIGH_FRAMERATE))
                        capabilities |= PlaybackCapabilities.HighFrameRate;

                    // Synchronised depends on the COM object implementing ISyncPlaybackClient, not
                    // on a PlaybackCaps bit.
                    if (source is ISyncPlaybackClient)
                        capabilities |= PlaybackCapabilities.Synchronised;

                    if (HasCapability(caps, PlaybackCaps.PLAYBACK_GAP_SKIPPING))
                        capabilities |= PlaybackCapabilities.MotionOnly;

                    if (uuid == ImgSourceUUID.RTSP)
                        capabilities |= PlaybackCapabilities.RealTimeH264Stream;

                    this.capabilities = capabilities;
                }

                return capabilities;
            }
        }

        /// <summary>
        /// Gets the controls that this playback responds to.
        /// </summary>
        /// <value>The controls that this playback responds to.</value>
        public override PlaybackControls Controls
        {
            get
            {
                // Bits 1 to 7 of PlaybackCaps map onto PlaybackControls after a shift right by
                // one. For example, caps 0x0006 gives controls 0x0003. Bit 0 and bits above 7 are
                // dropped.
                return (PlaybackControls)((source.PlaybackCaps & 0x00FE) >> 1);
            }
        }

        /// <summary>
        /// Loads the videos available for a date.
        /// </summary>
        /// <param name="date">The date for which we want to load.</param>
        public override void Load(DateTime date)
        {
            // Stopping first means a date change never leaves the previous day still playing.
            Stop();

            OnLoadingStarted();
            loadedDate = date.Date;
            // PLAY_LOADDATE takes a day count from 31 Dec 1969. For example, 1 Jan 1970 is sent as
            // 1. The time of day in date truncates away because TotalDays is cast to int.
            DateTime basis = new DateTime(1969, 12, 31);
            SendCommand(PlaybackCommand.PLAY_LOADDATE, (int)date.Subtract(basis).TotalDays);
            OnUpdateTimeline();
            OnLoadingFinished();
        }

        /// <summary>
        /// Reloads the current sequence.
        /// </summary>
        public override void Reload()
        {
            Load(loadedDate);
        }

        /// <summary>
        /// Gets a value indicating whether there is any data present for this playback object.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if this object has data, otherwise <see langword="false"/>.
        /// </value>
        public override bool HasImages
        {
            get
            {
                // Any failure to read the image count is reported as "no images" rather than
                // thrown.
                try
                {
                    return ((int)GetData(PlaybackCommand.PLAY_GETIMAGECOUNT)) != 0;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The source reports milliseconds since midnight of the loaded date. If no date has been
        /// loaded yet, the date is taken once from the current frame's timestamp.
        /// </summary>
        private void sourceMessages_TimeNotify(int milliseconds)
        {
            if (loadedDate == DateTime.MinValue)
                loadedDate = this.FullTime.Date;
            DateTime time = loadedDate.AddMilliseconds(milliseconds);
            OnNewTime(time);
        }

        /// <summary>
        /// Gets or sets the time (time of day) associated with the current image.
        /// </summary>
        /// <value>The time of day.</value>
        public override TimeSpan Time
        {
            get
            {
                return this.FullTime.TimeOfDay;
            }

            // Seeks by time of day in milliseconds relative to the loaded date. OnNewTime is
            // raised immediately so listeners do not wait for the next time notification.
            set
            {
                SendCommand(PlaybackCommand.PLAY_SETMILLISECS, (int)value.TotalMilliseconds);
                OnNewTime(this.FullTime);
            }
        }

        /// <summary>
        /// Gets the time/date (date plus time of day) stamp associated with the current image.
        /// </summary>
        /// <value>The date.</value>
        public override DateTime FullTime
        {
            get
            {
                // PLAY_FRAMETIME returns a SYSTEMTIME as raw bytes. The array is pinned so its
                // address stays fixed while it is marshalled.
                try
                {
                    byte[] data = (byte[])GetData(PlaybackCommand.PLAY_FRAMETIME);

                    GCHandle gcHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
                    SYSTEMTIME systime = (SYSTEMTIME)Marshal.PtrToStructure(Marshal.UnsafeAddrOfPinnedArrayElement(data, 0), typeof(SYSTEMTIME));
                    gcHandle.Free();

                    return systime.ToDateTime();
                }
                catch (ArgumentException)
                {
                    return DateTime.Today;
                }
            }
        }

        /// <summary>
        /// Gets or sets the playback window handle.
        /// </summary>
        /// <value>The playback window handle.</value>
        public override HWND PreviewWindow
        {
            get
            {
                return (IntPtr)source.PlaybackWnd;
            }

            set
            {
                source.PlaybackWnd = (int)value;
                if (!playingSetup)
                    this.SetupPlaying();
            }
        }

        /// <summary>
        /// Updates the preview window size.
        /// </summary>
        public override void UpdatePreviewWindow()
        {
            // Assigning the handle to itself makes the source re-read the window, which is how a
            // size change is picked up.
            source.PlaybackWnd = source.PlaybackWnd;
        }

        /// <summary>
        /// Gets the size of the images returned by this playback.
        /// </summary>
        /// <value>The image size.</value>
        public override Size Size
        {
            get
            {
                return new Size(source.XRes, source.YRes);
            }
        }

        /// <summary>
        /// Begins playing the current sequence.
        /// </summary>
        /// <param name="direction">The playback direction.</param>
        public override void Play(PlaybackDirection direction)
        {
            // Each direction is sent only if the source reports the matching capability; otherwise
            // the call silently does nothing.
            switch (direction)
            {
                case PlaybackDirection.Forward: SendCommand(PlaybackCaps.PLAYBACK_PLAYFWD, PlaybackCommand.PLAY_PLAY); break;
                case PlaybackDirection.Backward: SendCommand(PlaybackCaps.PLAYBACK_PLAYBACK, PlaybackCommand.PLAY_BPLAY); break;
            }
        }

        /// <summary>
        /// Stops the current sequence.
        /// </summary>
        public override void Stop()
        {
            SendCommand(PlaybackCommand.PLAY_STOP);
            OnStopped(false);
        }

        /// <summary>
        /// Seeks to the next or previous frame.
        /// </summary>
        /// <param name="direction">The direction of the seek.</param>
        /// <param name="keyFrame">Skip to non-keyframe.</param>
        /// <param name="count">The number of seeks to perform.</param>
        public override void Seek(PlaybackDirection direction, bool keyFrame, uint count)
        {
            // Keyframe stepping uses the NEXTIFRAME/PREVIFRAME commands only on high-frame-rate sources;
            // everywhere else keyFrame is ignored and single frames are stepped.
            PlaybackCommand command;
            if (keyFrame && HasCapability(PlaybackCaps.PLAYBACK_HIGH_FRAMERATE))
                command = direction == PlaybackDirection.Forward ? PlaybackCommand.PLAY_NEXTIFRAME : PlaybackCommand.PLAY_PREVIFRAME;
            else
                command = direction == PlaybackDirection.Forward ? PlaybackCommand.PLAY_NEXTFRAME : PlaybackCommand.PLAY_PREVFRAME;
            // A failing step ends the loop silently, so fewer than count steps may happen, for
            // example at the end of the video.
            try
            {

                for (uint i = 0; i < count; i++)
                {
                    SendCommand(command);
                }
            }
            catch { }
        }

        /// <summary>
        /// Seeks to the specified frame.
        /// </summary>
        /// <param name="frameIndex">The index of the frame to seek to.</param>
        public override void Seek(int frameIndex)
        {
            // If the source rejects frame-index seeking, the base class implementation is used
            // instead.
            try
            {
                SendCommand(PlaybackCommand.PLAY_GOTOFRAME, frameIndex);
            }
            catch
            {
                base.Seek(frameIndex);
            }
        }

        /// <summary>
        /// Moves to the end of the currently loaded videos in the specified direction.
        /// </summary>
        /// <param name="direction">The direction in which to move.</param>
        public override void SeekEnd(PlaybackDirection direction)
        {
            switch (direction)
            {
                case PlaybackDirection.Forward: SendCommand(PlaybackCaps.PLAYBACK_END, PlaybackCommand.PLAY_LAST); break;
                case PlaybackDirection.Backward: SendCommand(PlaybackCaps.PLAYBACK_START, PlaybackCommand.PLAY_FIRST); break;
            }
        }

        /// <summary>
        /// Raised from the message window when the source reaches the end of its stream. The true
        /// argument distinguishes this from a user stop.
        /// </summary>
        private void sourceMessages_StreamNotify()
        {
            // The ImgSource tells us when its at the end of its video stream,
            // which ends up in us issuing the "Stopped" event.
            OnStopped(true);
        }

        /// <summary>
        /// Determines whether the current frame is at the end of the available frames for this playback.
        /// </summary>
        /// <returns><see langword="true"/> if we are at the end, otherwise <see langword="false"/>.</returns>
        public override bool IsAtEnd()
        {
            // The end state is 1 at the forward end, -1 at the backward end, and 0 when the
            // position is not at either end.
            int endState = (int)GetData(PlaybackCommand.PLAY_GETENDSTATE);

            return (endState != 0);
        }

        /// <summary>
        /// Determines whether the current frame is at the end of the available frames for this playback when seeking.
        /// </summary>
        /// <param name="direction">The direction in which we are moving.</param>
        /// <returns><see langword="true"/> if we are at the end, otherwise <see langword="false"/>.</returns>
        public override bool IsAtEnd(PlaybackDirection direction)
        {
            int endState = (int)GetData(PlaybackCommand.PLAY_GETENDSTATE);

            return (direction == PlaybackDirection.Forward && endState == 1) || (direction == PlaybackDirection.Backward && endState == -1);
        }

        /// <summary>
        /// Gets or sets a value indicating whether to play motion only video.
        /// </summary>
        /// <value>
        /// <see langword="true"/> to play motion only video; otherwise, <see langword="false"/> to play all video.
        /// </value>
        public override bool MotionOnly
        {
            get
            {
                // Without gap-skipping support, motion-only handling is left entirely to the base
                // class.
                if (HasCapability(PlaybackCaps.PLAYBACK_GAP_SKIPPING))
                    return motionOnly;
                return base.MotionOnly;
            }

            set
            {
                if (HasCapability(PlaybackCaps.PLAYBACK_GAP_SKIPPING))
                {
                    // The command is only sent when the value actually changes, so repeated sets
                    // cost no COM call.
                    if (value != motionOnly)
                    {
                        motionOnly = value;
                        SendCommand(PlaybackCommand.PLAY_SETSKIPGAPS, value ? 1 : 0);
                    }
                }
                else
                    base.MotionOnly = value;
            }
        }

        /// <summary>
        /// Gets the maximum playback speed.
        /// </summary>
        /// <value>The maximum playback speed.</value>
        public override int MaxSpeed
        {
            get
            {
                // Speed range is -4 to 8. The source expects the opposite sign, so the setter
                // negates the value; for example, Speed = 2 sends -2.
                return 8;
            }
        }

        /// <summary>
        /// Gets the minimum playback speed.
        /// </summary>
        /// <value>The minimum playback speed.</value>
        public override int MinSpeed
        {
            get
            {
                return -4;
            }
        }

        /// <summary>
        /// Gets the playback speed.
        /// </summary>
        /// <value>The playback speed.</value>
        public override int Speed
        {
            get
            {
                return speed;
            }

            set
            {
                speed = value;
                SendCommand(PlaybackCommand.PLAY_SETSPEED, -value);
            }
        }

        /// <summary>
        /// Gets the real-time frame rate of the images in this playback.
        /// </summary>
        /// <value>The real-time frame rate, or <c>0</c> if not known.</value>
        public override float RealTimeFrameRate
        {
            get
            {
                return Convert.ToSingle(GetData(PlaybackCommand.PLAY_GETFRAMERATE));
            }
        }

        /// <summary>
        /// Gets or sets the image enhancement gamma correction value.
        /// </summary>
        /// <value>The gamma correction value.</value>
        public override float Enhancement
        {
            get
            {
                return gamma;
            }

            set
            {
                gamma = value;
                UpdateEnhancement();
            }
        }

        /// <summary>
        /// Gets or sets the image enhancement brightness adjustment value.
        /// </summary>
        /// <value>The brightness adjustment value.</value>
        public override int Brightness
        {
            get
            {
                return brightness;
            }

            set
            {
                brightness = value;
                UpdateEnhancement();
            }
        }

        /// <summary>
        /// Enhancement is turned off before the parameters are sent when both values are neutral
        /// (brightness 0, gamma 1.0). It is turned on after them otherwise, so the source never
        /// applies half-updated values.
        /// </summary>
        private void UpdateEnhancement()
        {
            if (HasCapability(PlaybackCaps.PLAYBACK_ENHANCE))
            {
                if (brightness == 0 && gamma == 1.0f)
                    SendCommand(PlaybackCommand.PLAY_SETENHANCE, 0);

                SendCommand(PlaybackCommand.PLAY_SETEADJUST, brightness);
                // Gamma is sent in hundredths. For example, 1.25 is sent as 125; fractions below
                // 0.01 are truncated.
                SendCommand(PlaybackCommand.PLAY_SETEGAMMA, (int)(gamma * 100.0f));

                if (brightness != 0 || gamma != 1.0f)
                    SendCommand(PlaybackCommand.PLAY_SETENHANCE, 1);
            }
        }

        /// <summary>
        /// Gets or sets the number of still frames to play when looping.
        /// </summary>
        /// <value>The loop count.</value>
        public override uint LoopCount
        {
            get
            {
                return loopCount;
            }

            // A loop count of 0 means looping is off. The looping flag is only toggled on a
            // transition between zero and non-zero, and each toggle raises Stopped. The still
            // count is resent on every non-zero set.
            set
            {
                bool oldLooping = loopCount != 0;
                loopCount = value;

                if (HasCapability(PlaybackCaps.PLAYBACK_LOOP))
                {
                    if (value == 0)
                    {
                        if (oldLooping)
                        {
                            OnStopped(false);
                            SendCommand(PlaybackCommand.PLAY_SETLOOPING, 0);
                        }
                    }
                    else
                    {
                        if (!oldLooping)
                        {
                            OnStopped(false);
                            SendCommand(PlaybackCommand.PLAY_SETLOOPING, 1);
                        }
                        SendCommand(PlaybackCommand.PLAY_SETLOOPSTILLS, (int)loopCount);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the timeline data for currently selected playback date.
        /// </summary>
        /// <value>The timeline data, one count for each minute of the day.</value>
        public override int[] TimelineData
        {
            get
            {
                // The result has one slot per minute of the day (24 × 60 = 1440). It is all zeros
                // when the source returns no timeline.
                int[] timelineCounts = new int[1440];
                object data;

                try
                {
                    data = GetData(PlaybackCommand.PLAY_GETTIMELINE);
                }
                catch (Exception)
                {
                    data = null;
                }

                if (data is byte[])
                {
                    byte[] rawData = (byte[])data;
                    GCHandle gcHandle = GCHandle.Alloc(rawData, GCHandleType.Pinned);

                    // The buffer layout is a 4-byte record count followed by 16-byte SYSTEMTIME
                    // records. Record i therefore starts at 4 + 16 × i; for example, record 2
                    // starts at byte 36.
                    int count = Marshal.ReadInt32(Marshal.UnsafeAddrOfPinnedArrayElement(rawData, 0));

                    for (int i = 0; i < count; i++)
                    {
                        int recordOffset = 4 + i * 16;
                        SYSTEMTIME systemTime = (SYSTEMTIME)Marshal.PtrToStructure(Marshal.UnsafeAddrOfPinnedArrayElement(rawData, recordOffset), typeof(SYSTEMTIME));
                        // Each record adds one to its minute bucket. For example, 13:05 goes into
                        // slot 785. Out-of-range times are ignored.
                        int timeOfDay = systemTime.wHour * 60 + systemTime.wMinute;

                        if (timeOfDay >= 0 && timeOfDay < 1440)
                            timelineCounts[timeOfDay]++;
                    }

                    gcHandle.Free();
                }

                return timelineCounts;
            }
        }

        #region Frame information
        /// <summary>
        /// Gets the index of the current frame (out of all available frames).
        /// </summary>
        /// <value>The frame index.</value>
        public override int FrameIndex
        {
            get
            {
                try
                {
                    return (int)GetData(PlaybackCommand.PLAY_GETFRAMEINDEX);
                }
                catch
                {
                    return base.FrameIndex;
                }
            }
        }

        #endregion

        #region Image functions

        /// <summary>
        /// Gets the image of the current frame.
        /// </summary>
        /// <returns>Bitmap object containing currently viewing image.</returns>
        public override Image GetImage()
        {
            // JPEG is tried first. If that fails, the raw frame is read as a packed DIB.
            try
            {
                byte[] rawData = GetImageData(ImageFormat.JPEG);
                MemoryStream ms = new MemoryStream(rawData);
                return new Bitmap(ms);
            }
            catch
            {
                byte[] rawData = GetImageData(ImageFormat.PackedDIB);

                GCHandle pinnedRawData = GCHandle.Alloc(rawData, GCHandleType.Pinned);

                BitmapData bmData = new BitmapData();

                // The DIB begins with a 40-byte header, whose width and height are read here.
                // Pixels are assumed to be 32 bits per pixel, starting right after the header.
                using (BinaryReader readDIB = new BinaryReader(new MemoryStream(rawData)))
                {
                    readDIB.ReadInt32();    // Skip the header size.
                    bmData.Width = readDIB.ReadInt32();
                    bmData.Height = readDIB.ReadInt32();
                    bmData.PixelFormat = PixelFormat.Format32bppRgb;
                    bmData.Stride = bmData.Width * 4;
                    bmData.Scan0 = Marshal.UnsafeAddrOfPinnedArrayElement(rawData, 40);
                }

                // This Bitmap constructor uses the pinned buffer directly rather than copying it,
                // so it is copied into the returned Bitmap before the buffer is unpinned.
                Bitmap dib = new Bitmap(bmData.Width, bmData.Height, bmData.Stride, bmData.PixelFormat, bmData.Scan0);
                Bitmap bitmap = new Bitmap(dib);
                dib.Dispose();
                pinnedRawData.Free();
                // DIB rows are stored bottom-up; flipping puts row 0 at the top as .NET expects.
                bitmap.RotateFlip(RotateFlipType.Rotate180FlipX); // Remove Bottom up so the bitmap will have its y-axis going down as an expected .NET object.
                return bitmap;
            }
        }

        /// <summary>
        /// Gets the raw image data in the current frame.
        /// </summary>
        /// <param name="format">The required format of the image data.</param>
        /// <returns>The raw image data in the form requested.</returns>
        public override byte[] GetImageData(ImageFormat format)
        {
            switch (format)
            {
                case ImageFormat.H264: return (byte[])GetData(PlaybackCommand.PLAY_GETH264FRAME);
                case ImageFormat.JPEG: return (byte[])GetData(PlaybackCommand.PLAY_GETJPEGFRAME);
                // Raw and PackedDIB return the same frame data.
                case ImageFormat.Raw:
                case ImageFormat.PackedDIB: return (byte[])GetData(PlaybackCommand.PLAY_GETFRAME);
                default: throw new Exception("The " + format + " image format is not supported.");
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether to play the audio track.
        /// </summary>
        /// <value>
        ///     <see langword="true"/> to enable the audio track, otherwise <see langword="false"/> to disable it.
        /// </value>
        public override bool Audio
        {
            get
            {
                return audioEnabled;
            }

            set
            {
                audioEnabled = value;

                if (HasCapability(PlaybackCaps.PLAYBACK_AUDIO_AVAILABLE))
                    source.set_ParamValue(2, audioEnabled);
            }
        }

        #region Video sequencing

        /// <summary>
        /// Starts extracting frames for a video sequence between the given times.
        /// </summary>
        /// <param name="start">The stating time.</param>
        /// <param name="end">The ending time.</param>
        /// <returns>The number of frames between the given times.</returns>
        /// <remarks>
        /// Ends the frame extraction process with the <see cref="EndVideoSequence"/> method
        /// when done.
        /// </remarks>
        public override int StartVideoSequence(TimeSpan start, TimeSpan end)
        {
            if (!HasCapability(PlaybackCaps.PLAYBACK_MAKEAVI))
                return base.StartVideoSequence(start, end);

            // The start and finish marks are set by seeking to each time and marking it there, so
            // the current position ends at the end time.
            SendCommand(PlaybackCommand.PLAY_SETMILLISECS, (int)start.TotalMilliseconds);
            SendCommand(PlaybackCommand.PLAY_SETSMARK, 1);
            SendCommand(PlaybackCommand.PLAY_SETMILLISECS, (int)end.TotalMilliseconds);
            SendCommand(PlaybackCommand.PLAY_SETFMARK, 1);
            SendCommand(PlaybackCommand.PLAY_STARTAVISESSION);
            videoSequencing = true;
            // The returned count is the number of frames in the marked range, i.e. how many
            // NextVideoFrame steps to expect.
            return (int)GetData(PlaybackCommand.PLAY_GETAVICOUNT);
        }

        /// <summary>
        /// Gets the JPEG image of the current video sequence frame.
        /// </summary>
        /// <returns>The JPEG image of the frame.</returns>
        /// <remarks>
        /// This method becomes valid after <see cref="StartVideoSequence"/> has been called, until
        /// the <see cref="EndVideoSequence"/> method is called.
        /// </remarks>
        public override Bitmap GetVideoFrame()
        {
            // The frame-access methods below all require an active session started by
            // StartVideoSequence.
            if (!videoSequencing)
                throw new Exception("Video sequencing has not been started.");

            byte[] rawData = (byte[])GetData(PlaybackCommand.PLAY_GETJPEGAVIFRAME);
            return new Bitmap(new MemoryStream(rawData));
        }

        /// <summary>
        /// Gets the timestamp of the current video frame.
        /// </summary>
        /// <returns>The video frame timestamp.</returns>
        /// <remarks>
        /// This method becomes valid after <see cref="StartVideoSequence"/> has been called, until
        /// the <see cref="EndVideoSequence"/> method is called.
        /// </remarks>
        public override DateTime GetVideoTime()
        {
            if (!videoSequencing)
                throw new Exception("Video sequencing has not been started.");

            byte[] data = (byte[])GetData(PlaybackCommand.PLAY_GETAVITIME);

            GCHandle gcHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
            SYSTEMTIME systime = (SYSTEMTIME)Marshal.PtrToStructure(Marshal.UnsafeAddrOfPinnedArrayElement(data, 0), typeof(SYSTEMTIME));
            gcHandle.Free();

            return systime.ToDateTime();
        }

        /// <summary>
        /// Advances the video frame counter to the next frame.
        /// </summary>
        /// <returns>
        ///     <see langword="true"/> if the movement of the frame is OK and there is still an image, 
        ///     otherwise <see langword="false"/>.
        /// </returns>
        /// <remarks>
        /// This method becomes valid after <see cref="StartVideoSequence"/> has been called, until
        /// the <see cref="EndVideoSequence"/> method is called.
        /// </remarks>
        public override bool NextVideoFrame()
        {
            if (!videoSequencing)
                throw new Exception("Video sequencing has not been started.");

            try
            {
                SendCommand(PlaybackCommand.PLAY_NEXTAVIFRAME);
                return true;
            }
            catch (COMException)
            {
                return false;
            }
        }

        /// <summary>
        /// Ends video sequencing.
        /// </summary>
        /// <remarks>
        /// This method is only valid after <see cref="StartVideoSequence"/> has been called.
        /// </remarks>
        public override void EndVideoSequence()
        {
            if (!videoSequencing)
                throw new Exception("Video sequencing has not been started.");

            SendCommand(PlaybackCommand.PLAY_CLOSEAVISESSION);
            videoSequencing = false;
        }

        /// <summary>
        /// Creates a video file (AVI format) for the given time period.
        /// </summary>
        /// <param name="start">The start time.</param>
        /// <param name="end">The end time.</param>
        /// <param name="filename">The name of the file to generate (including an extension of *.avi).</param>
        /// <param name="progressCallback">The callback to notify with progress.</param>
        public override void CreateVideo(TimeSpan start, TimeSpan end, string filename, ProgressCallback progressCallback)
        {
            if (!HasCapability(PlaybackCaps.PLAYBACK_DUMPAVI))
            {
                base.CreateVideo(start, end, filename, progressCallback);
                return;
            }

            SendCommand(PlaybackCommand.PLAY_SETMILLISECS, (int)start.TotalMilliseconds);
            SendCommand(PlaybackCommand.PLAY_SETSMARK, 1);
            SendCommand(PlaybackCommand.PLAY_SETMILLISECS, (int)end.TotalMilliseconds);
            SendCommand(PlaybackCommand.PLAY_SETFMARK, 1);
            // The file name is passed as a BSTR pointer cast to int. It is freed immediately after
            // the command returns.
            IntPtr ptr = Marshal.StringToBSTR(filename);
            SendCommand(PlaybackCommand.PLAY_DUMPAVI, (int)ptr);
            Marshal.FreeBSTR(ptr);

            int fraction = 0;
            bool cancelled = false;

            // Polls export progress until the state reaches 0 or below. Thread.Sleep(0) yields
            // between polls. Once the callback returns true, PLAY_CANCELAVI is sent on every later
            // iteration until the state ends.
            while (true)
            {
                fraction = (int)GetData(PlaybackCommand.PLAY_AVIDUMPSTATE);
                if (fraction <= 0)
                    break;

                if (progressCallback != null)
                    cancelled = progressCallback(fraction);

                Thread.Sleep(0);

                if (cancelled)
                    SendCommand(PlaybackCommand.PLAY_CANCELAVI);
            }
        }

        #endregion

        /// <summary>
        /// Gets the available dates for playback.
        /// </summary>
        /// <value>A collection of dates for which this playback object has video images.</value>
        public override IEnumerable<DateTime> AvailableDates
        {
            get
            {
                List<DateTime> availableDates = new List<DateTime>();

                // Works backwards month by month from the current month and stops at the first
                // month with no active days. The current month is always scanned even if it is
                // empty.
                DateTime current = DateTime.Now;
                current = new DateTime(current.Year, current.Month, 1);

                bool first = true;
                bool addedEntries;
                object data;

                do
                {
                    addedEntries = false;
                    if (first)
                    {
                        // Always add one month, because the current month is going to be selected by default.
                        addedEntries = true;
                        first = false;
                    }

                    // The month is encoded as year × 100 + month; for example, March 2024 is sent
                    // as 202403.
                    SendCommand(PlaybackCommand.PLAY_ACTIVEMONTH, current.Year * 100 + current.Month);
                    try
                    {
                        data = GetData(PlaybackCommand.PLAY_ACTIVEDAYS);
                    }
                    catch (Exception)
                    {
                        data = null;
                    }

                    if (data is byte[])
                    {
                        byte[] days = (byte[])data;
                        GCHandle gcHandle = GCHandle.Alloc(days, GCHandleType.Pinned);

                        // The buffer has one 4-byte flag per day, with day i at byte offset 4 × i;
                        // offset 0 is skipped. Any non-zero flag marks day i of the month as
                        // having video.
                        for (int i = 1; i <= 32; i++)
                        {
                            int index = i * 4;
                            int value = Marshal.ReadInt32(Marshal.UnsafeAddrOfPinnedArrayElement(days, index));

                            if (value != 0)
                            {
                                availableDates.Add(current.AddDays(i - 1));
                                addedEntries = true;
                            }
                        }

                        gcHandle.Free();
                    }

                    current = current.AddMonths(-1);
                }
                while (addedEntries);

                // Months are collected newest first, so the list is sorted to make it ascending.
                availableDates.Sort();

                return availableDates;
            }
        }

        /// <summary>
        /// Gets or sets the zoom factor for the images this playback produces [ImgSource only].
        /// </summary>
        /// <value>The zoom rectangle.</value>
        public override Rectangle Zoom
        {
            get
            {
                return zoomRectangle;
            }

            set
            {
                zoomRectangle = value;

                // This cast throws if the source does not implement in-place zooming. The
                // rectangle is stored before the cast, so the getter still returns it after a
                // failure.
                IICInPlaceZooming zoom = (IICInPlaceZooming)source;
                zoom.SetZoomArea(value.Left, value.Top, value.Width, value.Height);
            }
        }


        /// <summary>
        /// Registers the master or slave state of the tracker for this playback object.
        /// </summary>
        /// <param name="syncPlayback">The tracker receives master/slave state.</param>
        /// <param name="master">
        ///     <see langword="true"/> to assign the tracker state as master, <see langword="false"/>
        ///     to assign the tracker state as slave.
        /// </param>
        /// <remarks>
        /// The master playback object dictates the playback state.  Other playback objects registered 
        /// as slaves will follow what the master is doing.
        /// </remarks>
        public override void RegisterSynchronised(Synchronised syncPlayback, bool master)
        {

            // Sources with native sync support register directly with the tracker; others fall
            // back to the base implementation.
            if (source is ISyncPlaybackClient)
            {
                ISyncPlaybackClient syncClient = (ISyncPlaybackClient)source;

                if (master)
                    syncClient.SetSyncMaster(syncPlayback.Tracker);
                else
                    syncClient.SetSyncSlave(syncPlayback.Tracker);
            }
            else
                // Let the base do it.
                base.RegisterSynchronised(syncPlayback, master);
        }

        /// <summary>
        /// Indicates whether this playback has the specified capability.
        /// </summary>
        /// <param name="capability">The capability to check.</param>
        /// <returns>
        ///     <lang langword="true"/> if the capability is supported, otherwise 
        ///     <lang langword="false"/>.
        /// </returns>
        private bool HasCapability(ICIMAGESOURCELib.PlaybackCaps capability)
        {
            return HasCapability(source.PlaybackCaps, capability);
        }

        /// <summary>
        /// Indicates whether this playback has the specified capability.
        /// </summary>
        /// <param name="capabilities">The capabilities to check.</param>
        /// <param name="capability">The capability to check.</param>
        /// <returns>
        ///     <lang langword="true"/> if the capability is supported, otherwise 
        ///     <lang langword="false"/>.
        /// </returns>
        private bool HasCapability(int capabilities, ICIMAGESOURCELib.PlaybackCaps capability)
        {
            return ((capabilities & (int)capability) != 0);
        }

        /// <summary>
        /// Sends a command to ImgSource, ensuring it is supported.
        /// </summary>
        /// <param name="capabilities">The capabilities require to send the command.</param>
        /// <param name="command">The command to be send.</param>
        private void SendCommand(ICIMAGESOURCELib.PlaybackCaps capabilities, ICIMAGESOURCELib.PlaybackCommand command)
        {
            if (HasCapability(capabilities))
                SendCommand(command, 0);
        }

        /// <summary>
        /// Sends a command to ImgSource, ensuring it is supported.
        /// </summary>
        /// <param name="capabilities">The capabilities require to send the command.</param>
        /// <param name="command">The command to be send.</param>
        /// <param name="value">The value associated with the command.</param>
        private void SendCommand(ICIMAGESOURCELib.PlaybackCaps capabilities, ICIMAGESOURCELib.PlaybackCommand command, int value)
        {
            if (HasCapability(capabilities))
                SendCommand(command, value);
        }

        /// <summary>
        /// Sends a command to ImgSource.
        /// </summary>
        /// <param name="command">The command to be send.</param>
        private void SendCommand(ICIMAGESOURCELib.PlaybackCommand command)
        {
            SendCommand(command, 0);
        }

        /// <summary>
        /// Sends a command to ImgSource.
        /// </summary>
        /// <param name="command">The command to be send.</param>
        /// <param name="value">The value associated with the command.</param>
        private void SendCommand(ICIMAGESOURCELib.PlaybackCommand command, int value)
        {
            source.SendPlayCmd((int)command, value);
        }

        /// <summary>
        /// Gets data from the from ImgSource.
        /// </summary>
        /// <param name="command">The command to be send.</param>
        /// <returns>The data returned by the ImgSource.</returns>
        private object GetData(ICIMAGESOURCELib.PlaybackCommand command)
        {
            return source.get_PlaybackData((int)command);
        }

        /// <summary>
        /// State changes reported by the source are turned into Playing, Stopped and timeline
        /// events. The sync notifications are deliberately ignored.
        /// </summary>
        private void sourceMessages_State(ICIMAGESOURCELib.PlaybackCommand command, int value)
        {
            switch (command)
            {
                case PlaybackCommand.PLAY_PLAY:
                    OnPlaying(PlaybackDirection.Forward);
                    break;

                case PlaybackCommand.PLAY_BPLAY:
                    OnPlaying(PlaybackDirection.Backward);
                    break;

                case PlaybackCommand.PLAY_STOP:
                    OnStopped(false);
                    break;

                case PlaybackCommand.PLAY_GETTIMELINE:
                    OnUpdateTimeline();
                    break;

                case PlaybackCommand.PLAY_SYNCCAPS:
                case PlaybackCommand.PLAY_SYNCDATE:
                case PlaybackCommand.PLAY_SYNCSPEED:
                    break;
            }
        }

        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>
        public override void Dispose()
        {
            // Clearing each field after releasing it makes Dispose safe to call more than once,
            // including from the finaliser.
            if (source != null)
            {
                source.UnregisterFeed();
                source = null;
            }

            if (sourceMessages != null)
            {
                sourceMessages.Dispose();
                sourceMessages = null;
            }
        }

        /// <summary>
        /// Finalises this object to clean resources.
        /// </summary>
        /// <remarks>
        /// This also calls the <see cref="Dispose"/> method.
        /// </remarks>
        ~ImgSource()
        {
            Dispose();
        }

        /// <summary>
        /// Given a path to a video, returns a playback object which should work.
        /// </summary>
        /// <param name="folder">The path to the search.</param>
        /// <returns>
        ///     An ImgSource object if one can be determined, otherwise <see langword="null"/>.
        /// </returns>
        public static ImgSource GetPlaybackObject(string folder)
        {
            if (!folder.EndsWith("\\"))
                folder += "\\";

            // The first file whose suffix matches decides the source type, in directory listing
            // order. Returns null when no file matches.
            foreach (string file in Directory.GetFiles(Path.Combine(folder, "Videos")))
            {
                if (file.EndsWith(".generic.sfs"))
                    return new ImgSource(ImgSourceProgIDSingleFileStorage, folder);

                if (file.EndsWith(".generic.h264"))
                    return new ImgSource(ImgSourceProgIDRTSP, folder);

                if (file.EndsWith(".axis.h264"))
                    return new ImgSource(ImgSourceProgIDAxisMultistream, folder);
            }

            return null;
        }

        /// <summary>
        /// Hack to get around ImgSource's totally crusty callback messaging. We disguise us
        /// as a RTP window so we receive the relevant notifications.
        /// </summary>
        class MessageWindow : NativeWindow, IDisposable
        {
            /// <summary>
            /// Parenting to HWND_MESSAGE (-3) creates a message-only window: it is never shown but
            /// can receive posted notifications.
            /// </summary>
            static HWND HWND_MESSAGE = new IntPtr(-3);

            public delegate void StreamNotifyDelegate();

            public delegate void TimeNotifyDelegate(int milliseconds);

            public delegate void StateDelegate(PlaybackCommand command, int value);

            private const int WM_APP = 0x8000;

            public event StreamNotifyDelegate StreamNotify;

            public event TimeNotifyDelegate TimeNotify;

            public event StateDelegate State;

            public MessageWindow()
            {
                CreateParams cp = new CreateParams();
                cp.Caption = "Image source playback message window";
                cp.Parent = HWND_MESSAGE;
                CreateHandle(cp);
            }

            protected override void WndProc(ref Message m)
            {
                switch (m.Msg)
                {
                    // Stream end, time and state notifications arrive as WM_APP + 105, +106 and
                    // +107. All other messages go to the default handler.
                    case WM_APP + 105: // WM_RTPSTREAMDONE
                        if (StreamNotify != null)
                            StreamNotify();

                        break;

                    case WM_APP + 106: // WM_RTPTIMENOTIFY
                        if (TimeNotify != null)
                            TimeNotify((int)m.LParam);

                        break;

                    case WM_APP + 107:  // WM_RTPSTATECHANGE
                        if (State != null)
                            State((PlaybackCommand)(int)m.WParam, (int)m.LParam);

                        break;

                    default:
                        base.WndProc(ref m);
                        break;
                }
            }

            public void Dispose()
            {
                DestroyHandle();
            }
        }
    }
}
