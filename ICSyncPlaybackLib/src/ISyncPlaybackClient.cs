/*
 * Declares the dual COM interface a playback client exposes: it is handed a tracker as master or
 * slave, receives play commands, and reports its capabilities and per-command data.
 */
#pragma warning disable 1591

namespace ICSyncPlaybackLib
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    [Guid("95DA05A1-EAF1-455E-85CF-FF10AEB3D006")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible)]
    [ComImport()]
    public interface ISyncPlaybackClient
    {
        [DispId(1)]
        void SetSyncMaster([In, MarshalAs(UnmanagedType.IUnknown)] object pTracker);

        [DispId(2)]
        void SetSyncSlave([In, MarshalAs(UnmanagedType.IUnknown)] object pTracker);

        [DispId(3)]
        void SendPlayCmd([In] int Cmd, [In] int CmdData);

        [DispId(4)]
        int PlaybackCaps { get; }

        /// <summary>
        /// IndexerName exposes this indexer to COM as PlaybackData, and the getter's return is
        /// marshalled from a VARIANT into object.
        /// </summary>
        [DispId(5)]
        [IndexerName("PlaybackData")]
        object this[int Cmd] { [return: MarshalAs(UnmanagedType.Struct)] get; }
    }
}

#pragma warning restore 1591
