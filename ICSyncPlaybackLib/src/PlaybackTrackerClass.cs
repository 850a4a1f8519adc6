/*
 * Imports the creatable COM class behind IPlaybackTracker. Creating it with new activates the COM
 * object registered under the Guid below, and each method forwards to that object.
 */
#pragma warning disable 1591

namespace ICSyncPlaybackLib
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport()]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComSourceInterfaces("ICSyncPlaybackLib._IPlaybackTrackerEvents\0\0")]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("0E985044-7ACC-43F7-AC11-7C7077360B2D")]
    public class PlaybackTrackerClass : IPlaybackTracker, PlaybackTracker, _IPlaybackTrackerEvents_Event
    {
        /// <summary>
        /// These extern InternalCall members have no managed body and the runtime dispatches them
        /// to the COM object, so their signatures and DispIds have to match IPlaybackTracker.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void RegisterClient([In, MarshalAs(UnmanagedType.IUnknown)] object pClient);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern void UnregisterClient([In, MarshalAs(UnmanagedType.IUnknown)] object pClient);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        public virtual extern void Synchronize([In] ulong SyncTime);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        public virtual extern void SetDate([In] int NewDate);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        public virtual extern void SetTimeDirect([In] ulong NewTime);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        public virtual extern void SendPlayCmdToMaster([In] int Cmd, [In] int CmdData, [In, MarshalAs(UnmanagedType.IUnknown)] object ignoreObj);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        public virtual extern void RegisterMaster([In, MarshalAs(UnmanagedType.IUnknown)] object pMaster);

        /// <summary>
        /// The same dispatch rule applies here, and DispId 8 pairs with the interface's
        /// SendPlayCmdToClients.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        public virtual extern void SendPlayCmdToClients([In] int Cmd, [In] int CmdData);
    }
}

#pragma warning restore 1591
