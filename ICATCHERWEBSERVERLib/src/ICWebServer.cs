namespace ICATCHERWEBSERVERLib {
    using System.Runtime.InteropServices;

    /// <summary>
    /// Coclass interface: "new ICWebServer()" creates ICWebServerClass, which carries both the
    /// methods and the events.
    /// </summary>
    [Guid("9D77BAEB-0035-4959-94DB-49E3AC73BB63")]
    [CoClass(typeof(ICWebServerClass))]
    [ComImport()]
    public interface ICWebServer : IICWebServer, _IICWebServerEvents_Event
    {
    }
}
