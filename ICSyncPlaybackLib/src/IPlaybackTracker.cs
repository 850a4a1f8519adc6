/*
 * Declares the dual COM interface of a tracker that clients and a master register with, and that
 * takes sync times, dates, direct times and play commands. ComImport binds it to an existing COM
 * type, so the member order and DispIds must stay as the type library defines them.
 */
#pragma warning disable 1591

namespace ICSyncPlaybackLib
{
    using System.Runtime.InteropServices;
    
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible)]
    [Guid("0DB512F5-B94B-49E9-BB67-769FC769E039")]
    [ComImport()]
    public interface IPlaybackTracker
    {
        /// <summary>
        /// Late-bound callers invoke members by these DispId numbers, so renumbering one breaks
        /// them.
        /// </summary>
        [DispId(1)]
        void RegisterClient([In, MarshalAs(UnmanagedType.IUnknown)] object pClient);

        [DispId(2)]
        void UnregisterClient([In, MarshalAs(UnmanagedType.IUnknown)] object pClient);

        [DispId(3)]
        void Synchronize([In] ulong SyncTime);

        [DispId(4)]
        void SetDate([In] int NewDate);

        [DispId(5)]
        void SetTimeDirect([In] ulong NewTime);

        [DispId(6)]
        void SendPlayCmdToMaster([In] int Cmd, [In] int CmdData, [In, MarshalAs(UnmanagedType.IUnknown)] object ignoreObj);

        [DispId(7)]
        void RegisterMaster([In, MarshalAs(UnmanagedType.IUnknown)] object pMaster);

        [DispId(8)]
        void SendPlayCmdToClients([In] int Cmd, [In] int CmdData);
    }
}

#pragma warning restore 1591
