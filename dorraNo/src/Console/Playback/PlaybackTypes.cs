using System;
using System.Drawing;
using IPEG_RECEIVERLib;
using ICIMAGESOURCELib;

namespace dorraNo.Console.Playback
{
    /// <summary>
    /// Details the stream type that the remote playback is using.
    /// </summary>
    public enum RemotePlaybackStreamType
    {
        /// <summary>
        /// Indicates that the remote playback is using iPEG.
        /// </summary>
        iPeg,

        /// <summary>
        /// Indicates that the remote playback is using JPEG.
        /// </summary>
        Jpeg,

        /// <summary>
        /// Indicates that the remote playback is using H.264.
        /// </summary>
        H264
    }

    /// <summary>
    /// Details the raw image format that is requested.
    /// </summary>
    public enum ImageFormat
    {
        /// <summary>
        /// The image is being retrieved as an iPEG-like data packed DIB definition.
        /// </summary>
        PackedDIB = 0,
        /// <summary>
        /// The image is being retrieved as a standard .bmp format.
        /// </summary>
        Bitmap = 1,
        /// <summary>
        /// The image is being retrieved as a compressed lossy JPEG Image.
        /// </summary>
        JPEG = 2,
        /// <summary>
        /// The image is being retrieved as a compressed lossy h264 Image from the video stream.
        /// </summary>
        H264 = 3,
        /// <summary>
        /// The image is being retrieved as a compressed raw YUV image (the playback does not decode h264 into raw YUV)
        /// </summary>
        Raw = 4,
    }

    /// <summary>
    /// Details whether a request for frame progress should continue.
    /// </summary>
    /// <param name="progress">A counter indicating the number of consecutive tries.</param>
    /// <returns>The request status.</returns>
    public delegate bool ProgressCallback(int progress);

    /// <summary>
    /// Details whether a request for video images should continue.
    /// </summary>
    /// <param name="image">The current image.</param>
    /// <param name="time">The time when the image was taken.</param>
    /// <param name="progress">The progress indicates the number of images that have been processed.</param>
    /// <returns>Whether the request should continue.</returns>
    public delegate bool VideoCallback(Bitmap image, DateTime time, int progress);

    /// <summary>
    /// Details the direction in which the playback is planning to play.
    /// </summary>
    public enum PlaybackDirection
    {
        /// <summary>
        /// Indicates that the playback is traveling forward in time.
        /// </summary>
        Forward,
        /// <summary>
        /// Indicates that the playback is traveling backward in time.
        /// </summary>
        Backward
    }

    /// <summary>
    /// Lists precautions that should be taken prior to loading further data.
    /// </summary>
    [Flags()]
    public enum PlaybackControls
    {
        /// <summary>
        /// Flags: None is zero, so (value &amp; None) is always zero. Test for no controls with
        /// value == None.
        /// </summary>
        None = 0x0,
        /// <summary>
        /// One bit per control, ordered from seek-to-start on the backward side, through Stop
        /// (0x08), to seek-to-end on the forward side.
        /// </summary>
        SeekEndBackwards = 0x01,
        SeekBackwards = 0x02,
        PlayBackwards = 0x04,
        Stop = 0x08,
        PlayForwards = 0x10,
        SeekForwards = 0x20,
        SeekEndForwards = 0x40,
        /// <summary>
        /// This is the OR of the seven bits above: 0x01 through 0x40 sum to 0x7f. A new control bit
        /// must also be added here; a bit 0x80, for example, would make this 0xff.
        /// </summary>
        AllControls = 0x7f
    }

    /// <summary>
    /// Lists capabilities that the current playback instance has.
    /// </summary>
    [Flags()]
    public enum PlaybackCapabilities
    {
        /// <summary>
        /// Zero means no capability is set, and Synchronised reports exactly this value. As with
        /// any zero flag, check it with == rather than &amp;.
        /// </summary>
        None = 0x0,

        /// <summary>
        /// Indicates that the playback should be painted directly by the image engine.
        /// </summary>
        DirectRender = 0x1,

        /// <summary>
        /// Indicates that the playback controls enhancement levels.
        /// </summary>
        /// <remarks>This is use if for controlling a smoothed image through enhancement levels.</remarks>
        Enhancement = 0x2,

        /// <summary>
        /// Indicates that the playback controls a video loop cache.
        /// </summary>
        Looping = 0x4,

        /// <summary>
        /// Indicates that the playback contains audio.
        /// </summary>
        Audio = 0x8,

        /// <summary>
        /// Indicates that the playback can zoom in and out based on image size.
        /// </summary>
        Zooming = 0x10,

        /// <summary>
        /// Indicates that the playback can export native AVI video from a given timeline.
        /// </summary>
        VideoSequencing = 0x20,

        /// <summary>
        /// Indicates that the playback can create new AVI files.
        /// </summary>
        VideoGeneration = 0x40,

        /// <summary>
        /// Indicates that the playback only has image timeline data available.
        /// </summary>
        TimelineImageOnly = 0x80,

        /// <summary>
        /// Indicates that the playback supports high-frame rate data.
        /// </summary>
        HighFrameRate = 0x100,

        /// <summary>
        /// Indicates that the playback supports synchronisation with other playback objects.
        /// </summary>
        Synchronised = 0x200,

        /// <summary>
        /// Indicates that the playback can only show motion previews.
        /// </summary>
        MotionOnly = 0x400,

        /// <summary>
        /// Indicates that the playback only has a limited capability for controls (such as no seek).
        /// </summary>
        LimitedControls = 0x800,

        /// <summary>
        /// Indicates that the playback is a non-seekable real-time video stream.
        /// </summary>
        RealTimeH264Stream = 0x1000
    }
}
