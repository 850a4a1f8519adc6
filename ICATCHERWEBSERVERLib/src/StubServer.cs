namespace ICATCHERWEBSERVERLib {
    using System.Runtime.InteropServices;

    /// <summary>
    /// Coclass interface: "new StubServer()" creates StubServerClass.
    /// </summary>
    [Guid("EE362746-3A77-4507-9808-BC1B7C0ADC5C")]
    [CoClass(typeof(StubServerClass))]
    [ComImport()]
    public interface StubServer : IStubServer
    {
    }
}
