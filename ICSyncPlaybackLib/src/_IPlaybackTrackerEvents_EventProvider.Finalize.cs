/*
 * Detaches the tracker's event sinks when the provider is finalized: each sink's cookie is
 * unadvised, then the connection point is released.
 */
#pragma warning disable 1591

namespace ICSyncPlaybackLib {

    using System;
    using System.Runtime.InteropServices;

    internal sealed partial class _IPlaybackTrackerEvents_EventProvider {

        /// <summary>
        /// Unadvises every sink still attached and releases the connection point; Dispose runs
        /// this through reflection as "Finalize".
        /// </summary>
        ~_IPlaybackTrackerEvents_EventProvider() {
            // Failures while unadvising or releasing are swallowed, so the finalizer does not
            // throw.
            try {
                lock (this) {
                    // Null means there is nothing to release, so a repeat run returns at once.
                    if (m_ConnectionPoint == null) {
                        return;
                    }
                    foreach (_IPlaybackTrackerEvents_SinkHelper sinkHelper in m_aEventSinkHelpers) {
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
            catch (Exception) {
            }
        }
    }
}

#pragma warning restore 1591
