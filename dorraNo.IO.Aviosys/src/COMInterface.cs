/*
 * Exposes an Aviosys device to COM as an ICIO IODevice. Connect turns the device string into a
 * base URL and builds the device. Port queries then go through that device's channel list. Port
 * indices are zero-based, while channel IDs are one-based strings.
 */
using System;
using System.Runtime.InteropServices;
using ICIO;

namespace dorraNo.IO.Aviosys
{
	[ComVisible(true)]
	public class COMInterface : IODevice, _IODevice
	{
		// ICIO-to-driver mapping:
		//  device string -> base Uri
		//  device port index -> Channel

		private Aviosys9200Device		device;
		private Channels				channels;

		#region IODevice implementation

		public void Connect(string deviceString)
		{ try
		{
			// split the device string into its arguments
			string[]	args = deviceString.Split(new char[] {','});
			if (args.Length != 1)
			{
				// the driver only takes the base URL
				throw new ArgumentException("Invalid device string for the Aviosys driver: (" + deviceString + ")");
			}

			// create the base URI
			string		baseString = args[0];
			if (!baseString.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !baseString.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
				baseString = "http://" + baseString;
			}

			device = new Aviosys9200Device(baseString);
			channels = device.Channels;
		}
		catch (Exception e)
		{
			// Any failure is rethrown as a plain Exception with the same message and the original
			// as its inner exception.
			throw new Exception(e.Message, e);
		} }

		public void Disconnect()
		{
			if (device != null)
			{
				device.Dispose();
				device = null;
			}
		}

		public int Ports
		{
			get {return channels.Count;}
		}

		public IOPortDirection get_PortDirection(int index)
		{
			if (GetChannel(index).ReadOnly) {return IOPortDirection.IODirectionInput;} else {return IOPortDirection.IODirectionInputOutput;}
		}

		public string get_PortName(int index)
		{
			return GetChannel(index).Name;
		}

		public VBA.VbVarType get_PortType(int index)
		{
			return VBA.VbVarType.vbBoolean;
		}

		public object get_PortValue(int index)
		{
			return GetChannel(index).Value;
		}

		public void set_PortValue(int index, object value)
		{
			GetChannel(index).Value = value;
		}

		private IDevice GetChannel(int index)
		{
			// Port index 0 asks for the channel whose ID is "1", because Channel IDs are its Index
			// plus one.
			return channels[(index + 1).ToString()];
		}

		#endregion
	}
}
