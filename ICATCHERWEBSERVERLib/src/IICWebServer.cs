namespace ICATCHERWEBSERVERLib {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// For an imported interface, vtable slots follow declaration order, so members must stay in
    /// this order to match the component.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    [Guid("9D77BAEB-0035-4959-94DB-49E3AC73BB63")]
    [ComImport()]
    public interface IICWebServer
    {
        /// <summary>
        /// DispIds must match the type library and ICWebServerClass.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        void Listen([MarshalAs(UnmanagedType.BStr)] string Address, int Port);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        void SendData(int Socket, [MarshalAs(UnmanagedType.BStr)] string Output);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        void Disconnect();
        /// <summary>
        /// Both accessors use DispId 6: one indexed Parameter property.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(6)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object get_Parameter(int Index);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(6)]
        void set_Parameter(int Index, [MarshalAs(UnmanagedType.Struct), In()] object pVal);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        void Shutdown();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        void SendByteData(int Socket, [MarshalAs(UnmanagedType.Struct)] object Data);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        void SendStreamData(int Socket, [MarshalAs(UnmanagedType.Struct)] object Data);
        /// <summary>
        /// SpecialName get_ methods are property getters taking the socket as an index argument.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(11)]
        int get_BufferEmpty(int Socket);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(12)]
        void CloseStream(int Socket);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(13)]
        short get_SocketStatus(int Socket);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(14)]
        void SendMultiStreamData(int Slot, int Socket, [MarshalAs(UnmanagedType.Struct)] object Data);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(15)]
        int get_SlotBufferEmpty(int Slot, int Socket);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(16)]
        void RemoveSlot(int Slot, int Socket);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(17)]
        void AddResource([MarshalAs(UnmanagedType.BStr)] string CPath, [MarshalAs(UnmanagedType.BStr)] string CType, int RID, int IID, int RType);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(18)]
        void SetStaticModifiedDate([MarshalAs(UnmanagedType.BStr)] string ModifiedDate);
        /// <summary>
        /// The address in pBuffer must fit in a 32-bit int.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(19)]
        void SendByteDataDirect(int Socket, int pBuffer, int BufferLen);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(20)]
        void AddSlot(int Slot, int Socket);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(21)]
        int get_SlotDataSent(int Slot, int Socket);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(22)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object DetachToProcess(int Socket, int pid);
    }
}
