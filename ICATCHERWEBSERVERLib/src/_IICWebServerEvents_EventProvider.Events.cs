namespace ICATCHERWEBSERVERLib {
    using System;
    using System.Runtime.InteropServices;

    internal sealed partial class _IICWebServerEvents_EventProvider
    {
        event _IICWebServerEvents_RequestEventHandler _IICWebServerEvents_Event.Request
        {
            add { add_Request(value); }
            remove { remove_Request(value); }
        }

        event _IICWebServerEvents_ErrorEventHandler _IICWebServerEvents_Event.Error
        {
            add { add_Error(value); }
            remove { remove_Error(value); }
        }

        event _IICWebServerEvents_EndStreamEventHandler _IICWebServerEvents_Event.EndStream
        {
            add { add_EndStream(value); }
            remove { remove_EndStream(value); }
        }

        event _IICWebServerEvents_RequestIndirectEventHandler _IICWebServerEvents_Event.RequestIndirect
        {
            add { add_RequestIndirect(value); }
            remove { remove_RequestIndirect(value); }
        }

        /// <summary>
        /// Unadvises every sink still attached and releases the connection point; Dispose runs
        /// this through reflection as "Finalize".
        /// </summary>
        ~_IICWebServerEvents_EventProvider()
        {
            // A finalizer must not let an exception escape, so a failing Unadvise or release is
            // swallowed here.
            try
            {
                lock (this)
                {
                    // Dispose and then the finalizer can both reach this; the second run finds the
                    // point released and stops.
                    if (m_ConnectionPoint == null)
                        return;

                    // Each sink is unadvised by its own cookie before the connection point itself
                    // is released.
                    foreach (_IICWebServerEvents_SinkHelper _sh in m_aEventSinkHelpers)
                    {
                        m_ConnectionPoint.Unadvise(_sh.m_dwCookie);
                    }
                    Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
