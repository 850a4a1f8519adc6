namespace ICATCHERWEBSERVERLib {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Pure dispinterface: calls arrive through IDispatch by DispId, so the DispIds must match the
    /// component's.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDispatchable), Guid("91699027-9DD2-4D7A-8DC9-07C8AC23D2A9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport()]
    public interface _IICWebServerEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        void Request([MarshalAs(UnmanagedType.BStr)] string Header, int Socket);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        void Error(int ErrorCode);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        void EndStream(int Socket);
        /// <summary>
        /// A handler's writes to the ref arguments are returned to the component.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        void RequestIndirect(int Socket, [MarshalAs(UnmanagedType.BStr)] string Header, ref int pBuffer, ref int BufferLength, ref int Close);
    }
}
