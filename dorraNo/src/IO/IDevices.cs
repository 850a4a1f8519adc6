using System.Collections;

namespace dorraNo.IO
{
    /// <summary>
    /// The devices of a controller, found by their ID.
    /// </summary>
    public interface IDevices : IEnumerable
    {
        int Count { get; }
        IDevice this[string id] { get; }
    }
}
