namespace ICATCHERWEBSERVERLib {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Creatable class with no event source; members mirror IStubServer and must keep its DispIds.
    /// </summary>
    [Guid("66C37BFE-E46E-492F-B8CE-A9E13154F0FE")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport()]
    public class StubServerClass : IStubServer, StubServer
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void Initialise();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern int Attach([MarshalAs(UnmanagedType.Struct)] ref object pTransfer);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        public virtual extern void SendByteData(int Socket, int DataType, [MarshalAs(UnmanagedType.Struct)] ref object pByte);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(4)]
        public virtual extern int get_BufferEmpty(int Socket);
    }
}
