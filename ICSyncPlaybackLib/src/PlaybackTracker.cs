#pragma warning disable 1591

namespace ICSyncPlaybackLib
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Coclass interface: "new PlaybackTracker()" creates PlaybackTrackerClass.
    /// </summary>
    [ComImport()]
    [Guid("0DB512F5-B94B-49E9-BB67-769FC769E039")]
    [CoClass(typeof(PlaybackTrackerClass))]
    public interface PlaybackTracker : IPlaybackTracker, _IPlaybackTrackerEvents_Event
    {
    }
}

#pragma warning restore 1591
