namespace ICATCHERWEBSERVERLib {
    using System;
    using System.Runtime.InteropServices;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.InteropServices.ComTypes;
    
    internal sealed partial class _IICWebServerEvents_EventProvider : _IICWebServerEvents_Event, IDisposable
    {
        /// <summary>
        /// Set from the constructor argument; the connection point is looked up from it only when a
        /// handler is first added.
        /// </summary>
        IConnectionPointContainer m_ConnectionPointContainer;
        ArrayList m_aEventSinkHelpers;
        IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// The GUID must equal the Guid on _IICWebServerEvents, or a different connection point is
        /// requested.
        /// </summary>
        private void Init()
        {
            IConnectionPoint tmp = null;
            Guid _IICWebServerEventsGuid = new
                     Guid("91699027-9DD2-4D7A-8DC9-07C8AC23D2A9");
            m_ConnectionPointContainer.
                    FindConnectionPoint(ref _IICWebServerEventsGuid, out tmp);
            m_ConnectionPoint = tmp;
            // A fresh list is made on every Init, which runs only while no connection point is
            // held.
            m_aEventSinkHelpers = new ArrayList();
        }
        /// <summary>
        /// Every added handler gets its own sink and its own Advise, so adding one handler twice
        /// makes it run twice per event.
        /// </summary>
        public void add_Request(_IICWebServerEvents_RequestEventHandler h)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IICWebServerEvents_SinkHelper _sh = new _IICWebServerEvents_SinkHelper();
                int cookie;
                // Advise comes before the delegate is stored, so an event raised in between
                // reaches a null delegate and is dropped.
                m_ConnectionPoint.Advise(_sh, out cookie);
                _sh.m_dwCookie = cookie;
                _sh.m_RequestDelegate = h;
                m_aEventSinkHelpers.Add(_sh);
            }
        }

        public void remove_Request(_IICWebServerEvents_RequestEventHandler h)
        {
            lock (this)
            {
                // Null before the first add and after the last removal; removing a handler then
                // does nothing.
                if (m_aEventSinkHelpers == null)
                    return;

                // Taken before RemoveAt, so cnt == 1 means the list has just become empty; the
                // break stops the loop from using the stale count.
                int cnt = m_aEventSinkHelpers.Count;
                for (int index = 0; index < cnt; index++)
                {
                    _IICWebServerEvents_SinkHelper _sh = (_IICWebServerEvents_SinkHelper)m_aEventSinkHelpers[index];

                    // Delegate equality compares target and method, so a new delegate for the same
                    // method matches, and only the first matching sink is removed.
                    if ((_sh.m_RequestDelegate != null) &&
            (_sh.m_RequestDelegate.Equals(h)))
                    {
                        m_aEventSinkHelpers.RemoveAt(index);
                        m_ConnectionPoint.Unadvise(_sh.m_dwCookie);
                        // With no sinks left, the connection point is released and both fields
                        // cleared, so the next add calls Init again.
                        if (cnt == 1)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Same pattern as add_Request, storing the handler in the Error slot.
        /// </summary>
        public void add_Error(_IICWebServerEvents_ErrorEventHandler h)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IICWebServerEvents_SinkHelper _sh = new _IICWebServerEvents_SinkHelper();
                int cookie;
                m_ConnectionPoint.Advise(_sh, out cookie);
                _sh.m_dwCookie = cookie;
                _sh.m_ErrorDelegate = h;
                m_aEventSinkHelpers.Add(_sh);
            }
        }

        /// <summary>
        /// Same pattern as remove_Request; a sink matches only on its Error delegate.
        /// </summary>
        public void remove_Error(_IICWebServerEvents_ErrorEventHandler h)
        {
            lock (this)
            {
                if (m_aEventSinkHelpers == null)
                    return;

                int cnt = m_aEventSinkHelpers.Count;
                for (int index = 0; index < cnt; index++)
                {
                    _IICWebServerEvents_SinkHelper _sh = (_IICWebServerEvents_SinkHelper)m_aEventSinkHelpers[index];

                    if ((_sh.m_ErrorDelegate != null) &&
            (_sh.m_ErrorDelegate.Equals(h)))
                    {
                        m_aEventSinkHelpers.RemoveAt(index);
                        m_ConnectionPoint.Unadvise(_sh.m_dwCookie);
                        if (cnt == 1)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Same pattern as add_Request, for EndStream.
        /// </summary>
        public void add_EndStream(_IICWebServerEvents_EndStreamEventHandler h)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IICWebServerEvents_SinkHelper _sh = new _IICWebServerEvents_SinkHelper();
                int cookie;
                m_ConnectionPoint.Advise(_sh, out cookie);
                _sh.m_dwCookie = cookie;
                _sh.m_EndStreamDelegate = h;
                m_aEventSinkHelpers.Add(_sh);
            }
        }

        public void remove_EndStream(_IICWebServerEvents_EndStreamEventHandler h)
        {
            lock (this)
            {
                if (m_aEventSinkHelpers == null)
                    return;

                int cnt = m_aEventSinkHelpers.Count;
                for (int index = 0; index < cnt; index++)
                {
                    _IICWebServerEvents_SinkHelper _sh = (_IICWebServerEvents_SinkHelper)m_aEventSinkHelpers[index];

                    if ((_sh.m_EndStreamDelegate != null) &&
            (_sh.m_EndStreamDelegate.Equals(h)))
                    {
                        m_aEventSinkHelpers.RemoveAt(index);
                        m_ConnectionPoint.Unadvise(_sh.m_dwCookie);
                        if (cnt == 1)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Same pattern as add_Request, for RequestIndirect.
        /// </summary>
        public void add_RequestIndirect(_IICWebServerEvents_RequestIndirectEventHandler h)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IICWebServerEvents_SinkHelper _sh = new _IICWebServerEvents_SinkHelper();
                int cookie;
                m_ConnectionPoint.Advise(_sh, out cookie);
                _sh.m_dwCookie = cookie;
                _sh.m_RequestIndirectDelegate = h;
                m_aEventSinkHelpers.Add(_sh);
            }
        }

        public void remove_RequestIndirect(_IICWebServerEvents_RequestIndirectEventHandler h)
        {
            lock (this)
            {
                if (m_aEventSinkHelpers == null)
                    return;

                int cnt = m_aEventSinkHelpers.Count;
                for (int index = 0; index < cnt; index++)
                {
                    _IICWebServerEvents_SinkHelper _sh = (_IICWebServerEvents_SinkHelper)m_aEventSinkHelpers[index];

                    if ((_sh.m_RequestIndirectDelegate != null) &&
            (_sh.m_RequestIndirectDelegate.Equals(h)))
                    {
                        m_aEventSinkHelpers.RemoveAt(index);
                        m_ConnectionPoint.Unadvise(_sh.m_dwCookie);
                        if (cnt == 1)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// The container must implement IConnectionPointContainer, or the cast throws
        /// InvalidCastException.
        /// </summary>
        public _IICWebServerEvents_EventProvider(Object container)
        {
            m_ConnectionPointContainer = (IConnectionPointContainer)container;
        }

        public void Dispose()
        {
            // Runs the finalizer logic now, then suppresses the runtime's later call so it does
            // not run twice.
            GetType().GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
            System.GC.SuppressFinalize(this);
        }

    }
}
