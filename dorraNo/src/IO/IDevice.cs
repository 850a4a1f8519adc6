namespace dorraNo.IO
{
    /// <summary>
    /// One port of a controller.
    /// </summary>
    public interface IDevice
    {
        string ID { get; }
        string Name { get; }
        DeviceType Type { get; }
        bool ReadOnly { get; }
        object Value { get; set; }
        void SetValue(object newValue);
        ValueType ValueType { get; }
        IDeviceValues Values { get; }
    }

    public enum DeviceType
    {
        DeviceTypeInput,
        DeviceTypeOutput
    }

    public enum ValueType
    {
        ValueTypeBoolean
    }

    /// <summary>
    /// The set of values a device takes.
    /// </summary>
    public interface IDeviceValues
    {
    }

    public sealed class DeviceValues : IDeviceValues
    {
        /// <summary>
        /// The values of an on/off device.
        /// </summary>
        public static readonly IDeviceValues Boolean = new DeviceValues();

        private DeviceValues()
        {
        }
    }
}
