using System;

namespace dorraNo.IO.Aviosys
{
	public class Channel : IDevice
	{
		private Aviosys9200Device		device;
		private byte					channel;
		private bool					output;
		private string					name = string.Empty;
		internal bool					setPending = false;
		internal bool					state = false;

		internal Channel(Aviosys9200Device device, byte channel, bool output)
		{
			this.device = device;
			this.channel = channel;
			this.output = output;
		}

		public byte Index
		{
			get {return channel;}
		}

		string IDevice.ID
		{
			get {return (channel + 1).ToString();}
		}

		public string Name
		{
			get
			{
				// GetName never returns an empty string, so the device is asked at most once per
				// channel.
				if (name == string.Empty)
				{
					name = GetName();
				}
				return name;
			}
		}

		private string GetName()
		{
			if (device.Type == AviosysDeviceType.Pdu)
			{
				try
				{
					// PDU ports are named by letter: channel 0 asks for GetPortNameA and channel 1
					// for GetPortNameB.
					string	name = device.GetReply("/Set.cmd?CMD=GetPortName" + (char) ('A' + channel));

					if (name.Substring(0, 8) == "PortName")
					{
						// The name starts at character 13 and the last character is dropped. An
						// empty name or any failure falls back to the default.
						string	nameString = name.Substring(13, name.Length - 14);
						if (nameString != string.Empty)
						{
							return nameString;
						}
					}
				}
				catch (Exception)
				{
					// fall back to the default name
				}
			}

			// create the name for the I/O block or PDU
			return ((device.Type == AviosysDeviceType.Pdu) ? "Port " + (channel + 1) : ((output) ? "Output " + (channel - 8 + 1) : "Input " + (channel + 1)));
		}

		public DeviceType Type
		{
			get {return ((output) ? DeviceType.DeviceTypeOutput : DeviceType.DeviceTypeInput);}
		}

		public bool ReadOnly
		{
			get {return (!output);}
		}

		void IDevice.SetValue(object newValue)
		{
			if (!(newValue is bool)) {throw new ArgumentException();}

			State = (bool) newValue;
		}

		object IDevice.Value
		{
			get {return State;}
			set {State = (bool) value;}
		}

		public bool State
		{
			get
			{
				// Reading may start a background poll but returns the cached state. That poll's
				// result only shows up in a later read.
				device.UpdateStates(output);
				return state;
			}
			set
			{
				if (!output) {throw new IODeviceReadOnlyException();}

				// SetChannel runs first so that, if it throws a stored client error, the local
				// state stays unchanged.
				device.SetChannel(channel, value);

				// the channel state won't be updated until the reply comes back
				// so we set this flag to stop the driver from incorrectly updating it
				// we'll set the channel state when the reply comes back
				state = value;
				setPending = true;
			}
		}

		ValueType IDevice.ValueType
		{
			get {return ValueType.ValueTypeBoolean;}
		}

		IDeviceValues IDevice.Values
		{
			get {return DeviceValues.Boolean;}
		}
	}
}
