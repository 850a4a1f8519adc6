namespace ICATCHERWEBSERVERLib {
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Delegates are hidden from COM; each signature must match its _IICWebServerEvents method for
    /// the sink to forward it.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IICWebServerEvents_RequestEventHandler([MarshalAs(UnmanagedType.BStr)] string Header, int Socket);
    [ComVisible(false)]
    public delegate void _IICWebServerEvents_ErrorEventHandler(int ErrorCode);
    [ComVisible(false)]
    public delegate void _IICWebServerEvents_EndStreamEventHandler(int Socket);
    [ComVisible(false)]
    public delegate void _IICWebServerEvents_RequestIndirectEventHandler(int Socket, [MarshalAs(UnmanagedType.BStr)] string Header, ref int pBuffer, ref int BufferLength, ref int Close);
}
