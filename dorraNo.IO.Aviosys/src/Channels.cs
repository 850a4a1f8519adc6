/*
 * Holds a device's channels; the byte indexer scans in order for a matching Index and throws
 * IOItemNotFoundException when none matches.
 */
using System;

namespace dorraNo.IO.Aviosys
{
	public class Channels : DevicesList
	{
		internal Channels()
		{
		}

		internal void AddChannel(Channel channel)
		{
			this.Add(channel);
		}

		public Channel this[byte channelIndex]
		{
			get
			{
				foreach (Channel channel in this)
				{
					if (channel.Index == channelIndex)
					{
						return channel;
					}
				}
				throw new IOItemNotFoundException("Channel");
			}
		}
	}
}
