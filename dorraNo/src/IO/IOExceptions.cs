using System;

namespace dorraNo.IO
{
    /// <summary>
    /// The I/O system could not be reached or reported an error.
    /// </summary>
    public class IOSystemConnectionException : Exception
    {
        public IOSystemConnectionException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// A value was set on a device that can only be read.
    /// </summary>
    public class IODeviceReadOnlyException : Exception
    {
        public IODeviceReadOnlyException()
            : base("The device is read only.")
        {
        }
    }

    /// <summary>
    /// A named item (a device, a channel) does not exist.
    /// </summary>
    public class IOItemNotFoundException : Exception
    {
        public IOItemNotFoundException(string item)
            : base(item + " was not found.")
        {
        }
    }
}
