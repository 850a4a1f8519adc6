namespace ICATCHERWEBSERVERLib {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// ComSourceInterfaces names the event interface in a list ended by two null characters; its
    /// events reach managed code through _IICWebServerEvents_Event.
    /// </summary>
    [Guid("970BB0E6-F800-4A0C-AB31-3C56818E2D0E")]
    [ComSourceInterfaces("ICATCHERWEBSERVERLib._IICWebServerEvents\0\0")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport()]
    public class ICWebServerClass : IICWebServer, ICWebServer, _IICWebServerEvents_Event
    {
        /// <summary>
        /// Extern InternalCall members have no managed body; the runtime routes each call to the
        /// COM object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void Listen([MarshalAs(UnmanagedType.BStr)] string Address, int Port);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern void SendData(int Socket, [MarshalAs(UnmanagedType.BStr)] string Output);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        public virtual extern void Disconnect();
        /// <summary>
        /// get_Parameter and set_Parameter share DispId 6 because they are the getter and setter of
        /// one indexed property.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(6)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object get_Parameter(int Index);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(6)]
        public virtual extern void set_Parameter(int Index, [MarshalAs(UnmanagedType.Struct), In()] object pVal);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        public virtual extern void Shutdown();
        /// <summary>
        /// An object parameter marshalled as Struct is passed as a VARIANT, so Data can hold an
        /// array or other variant type.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        public virtual extern void SendByteData(int Socket, [MarshalAs(UnmanagedType.Struct)] object Data);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        public virtual extern void SendStreamData(int Socket, [MarshalAs(UnmanagedType.Struct)] object Data);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(11)]
        public virtual extern int get_BufferEmpty(int Socket);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(12)]
        public virtual extern void CloseStream(int Socket);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(13)]
        public virtual extern short get_SocketStatus(int Socket);
        /// <summary>
        /// Slot calls take both a slot number and a socket.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(14)]
        public virtual extern void SendMultiStreamData(int Slot, int Socket, [MarshalAs(UnmanagedType.Struct)] object Data);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(15)]
        public virtual extern int get_SlotBufferEmpty(int Slot, int Socket);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(16)]
        public virtual extern void RemoveSlot(int Slot, int Socket);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(17)]
        public virtual extern void AddResource([MarshalAs(UnmanagedType.BStr)] string CPath, [MarshalAs(UnmanagedType.BStr)] string CType, int RID, int IID, int RType);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(18)]
        public virtual extern void SetStaticModifiedDate([MarshalAs(UnmanagedType.BStr)] string ModifiedDate);
        /// <summary>
        /// pBuffer is a buffer address carried in a 32-bit int, so the address must fit in 32 bits.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(19)]
        public virtual extern void SendByteDataDirect(int Socket, int pBuffer, int BufferLen);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(20)]
        public virtual extern void AddSlot(int Slot, int Socket);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(21)]
        public virtual extern int get_SlotDataSent(int Slot, int Socket);
        /// <summary>
        /// The result comes back as a VARIANT boxed in an object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(22)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object DetachToProcess(int Socket, int pid);

        public virtual extern event _IICWebServerEvents_RequestEventHandler Request;
        public virtual extern event _IICWebServerEvents_ErrorEventHandler Error;
        public virtual extern event _IICWebServerEvents_EndStreamEventHandler EndStream;
        public virtual extern event _IICWebServerEvents_RequestIndirectEventHandler RequestIndirect;
    }
}
