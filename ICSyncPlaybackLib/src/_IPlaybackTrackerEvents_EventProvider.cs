/*
 * Connects managed code to the tracker's outgoing event interface. The provider is built on a COM
 * object cast to IConnectionPointContainer. Init finds that object's connection point for the
 * event interface and creates the list that holds sink helpers. Dispose runs the finalizer at once
 * through reflection and then stops the garbage collector from running it again.
 */
#pragma warning disable 1591

namespace ICSyncPlaybackLib {
    
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Helper class.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _IPlaybackTrackerEvents_SinkHelper : _IPlaybackTrackerEvents {
        /// <summary>
        /// Public so other code can read and set it, and it starts at 0.
        /// </summary>
        public int m_dwCookie;
        
        /// <summary>
        /// Constructor for sink helper.
        /// </summary>
        internal _IPlaybackTrackerEvents_SinkHelper() {
            m_dwCookie = 0;
        }
    }

    /// <summary>
    /// _IPlaybackTrackerEvents_EventProvider
    /// </summary>
    internal sealed partial class _IPlaybackTrackerEvents_EventProvider : _IPlaybackTrackerEvents_Event, IDisposable {
        
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;

        /// <summary>
        /// Both this list and the connection point below stay null until Init runs.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        
        /// <summary>
        /// Initialize <see cref="ICSyncPlaybackLib._IPlaybackTrackerEvents_EventProvider"/>.
        /// </summary>
        private void Init() { 
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tmpConnectionPoint = null;
            System.Guid _IPlaybackTrackerEventsGuid = new System.Guid(new byte[] {132,38,31,221,154,145,80,73,160,187,183,22,3,40,130,37});
            // The Guid is built from raw bytes and passed by ref, as FindConnectionPoint requires.
            // A failing HRESULT comes back as an exception and leaves both fields unset.
            m_ConnectionPointContainer.FindConnectionPoint(ref _IPlaybackTrackerEventsGuid, out tmpConnectionPoint);
            m_ConnectionPoint = tmpConnectionPoint;
            // Each call makes a new list, so calling Init again would drop any helpers already
            // held.
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        
        /// <summary>
        /// Constructor for <see cref="ICSyncPlaybackLib._IPlaybackTrackerEvents_EventProvider"/>.
        /// </summary>
        public _IPlaybackTrackerEvents_EventProvider(object container) {
            // The cast queries the COM object for the interface and throws InvalidCastException if
            // the object does not support it.
            m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container));
        }
        
        /// <summary>
        /// Dispose this instance of <see cref="ICSyncPlaybackLib._IPlaybackTrackerEvents_EventProvider"/>.
        /// </summary>
        public void Dispose() {
            // Invoking the non-public Finalize does the finalizer's cleanup now, and
            // SuppressFinalize afterwards keeps the collector from repeating it.
            GetType().GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
            System.GC.SuppressFinalize(this);
        }
    }
}

#pragma warning restore 1591
