namespace ICATCHERWEBSERVERLib {
    using System.Runtime.InteropServices;

    /// <summary>
    /// The managed face of _IICWebServerEvents: adding a handler goes through
    /// _IICWebServerEvents_EventProvider, which advises a sink on the component's connection point.
    /// </summary>
    [ComEventInterface(typeof(_IICWebServerEvents), typeof(_IICWebServerEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface _IICWebServerEvents_Event
    {
        event _IICWebServerEvents_RequestEventHandler Request;
        event _IICWebServerEvents_ErrorEventHandler Error;
        event _IICWebServerEvents_EndStreamEventHandler EndStream;
        event _IICWebServerEvents_RequestIndirectEventHandler RequestIndirect;
    }
}
