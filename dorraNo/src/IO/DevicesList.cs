using System.Collections;
using System.Collections.Generic;

namespace dorraNo.IO
{
    /// <summary>
    /// A list of devices, found by ID through the string indexer.
    /// </summary>
    public class DevicesList : IDevices
    {
        private readonly List<IDevice> devices = new List<IDevice>();

        protected void Add(IDevice device)
        {
            devices.Add(device);
        }

        public int Count
        {
            get { return devices.Count; }
        }

        /// <summary>
        /// An unknown ID throws IOItemNotFoundException.
        /// </summary>
        public IDevice this[string id]
        {
            get
            {
                foreach (IDevice device in devices)
                {
                    if (device.ID == id)
                    {
                        return device;
                    }
                }
                throw new IOItemNotFoundException("Device " + id);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return devices.GetEnumerator();
        }
    }
}
