namespace dorraNo.IO
{
    /// <summary>
    /// An I/O controller (a device on the network) and the devices (ports) it holds.
    /// </summary>
    public interface IController
    {
        string ID { get; }
        string Name { get; }
        IDevices Devices { get; }
    }
}
