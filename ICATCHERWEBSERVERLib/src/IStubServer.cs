namespace ICATCHERWEBSERVERLib {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Dual interface: members must keep declaration order and their DispIds.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    [Guid("EE362746-3A77-4507-9808-BC1B7C0ADC5C")]
    [ComImport()]
    public interface IStubServer
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        void Initialise();
        /// <summary>
        /// The ref VARIANT lets the component write back into pTransfer.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        int Attach([MarshalAs(UnmanagedType.Struct)] ref object pTransfer);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        void SendByteData(int Socket, int DataType, [MarshalAs(UnmanagedType.Struct)] ref object pByte);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(4)]
        int get_BufferEmpty(int Socket);
    }
}
