namespace ICATCHERWEBSERVERLib {
    using System.Runtime.InteropServices;

    /// <summary>
    /// Each sink forwards only the one event whose delegate the event provider set on it; the other
    /// three delegates stay null, so those calls are ignored.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _IICWebServerEvents_SinkHelper : _IICWebServerEvents
    {
        public _IICWebServerEvents_RequestEventHandler m_RequestDelegate;
        public _IICWebServerEvents_ErrorEventHandler m_ErrorDelegate;
        public _IICWebServerEvents_EndStreamEventHandler m_EndStreamDelegate;
        public _IICWebServerEvents_RequestIndirectEventHandler m_RequestIndirectDelegate;
        /// <summary>
        /// Cookie returned by Advise, kept so the provider can pass it to Unadvise when this sink's
        /// handler is removed.
        /// </summary>
        public int m_dwCookie;

        public void Request(string Header, int Socket)
        {
            if (m_RequestDelegate != null)
                m_RequestDelegate(Header, Socket);
        }

        public void Error(int ErrorCode)
        {
            if (m_ErrorDelegate != null)
                m_ErrorDelegate(ErrorCode);
        }

        public void EndStream(int Socket)
        {
            if (m_EndStreamDelegate != null)
                m_EndStreamDelegate(Socket);
        }

        /// <summary>
        /// The ref arguments are passed straight through, so values a handler writes reach the
        /// component.
        /// </summary>
        public void RequestIndirect(int Socket, string Header, ref int pBuffer, ref int BufferLength, ref int Close)
        {
            if (m_RequestIndirectDelegate != null)
                m_RequestIndirectDelegate(Socket, Header, ref pBuffer, ref BufferLength, ref Close);
        }

        internal _IICWebServerEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_RequestDelegate = null;
            m_ErrorDelegate = null;
            m_EndStreamDelegate = null;
            m_RequestIndirectDelegate = null;
        }
    }
}
