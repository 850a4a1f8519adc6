#pragma warning disable 1591

namespace ICSyncPlaybackLib
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The tracker's outgoing event dispinterface; it declares no events, so its sinks only hold
    /// their Advise cookie.
    /// </summary>
    [ComImport()]
    [Guid("DD1F2684-919A-4950-A0BB-B71603288225")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface _IPlaybackTrackerEvents
    {
    }

    /// <summary>
    /// The managed face of _IPlaybackTrackerEvents, served by _IPlaybackTrackerEvents_EventProvider.
    /// </summary>
    [ComEventInterface(typeof(_IPlaybackTrackerEvents), typeof(_IPlaybackTrackerEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface _IPlaybackTrackerEvents_Event
    {
    }
}

#pragma warning restore 1591
