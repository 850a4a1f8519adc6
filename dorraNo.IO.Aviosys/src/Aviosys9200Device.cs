using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace dorraNo.IO.Aviosys
{
	public enum AviosysDeviceType
	{
		Pdu = 0,
		IoBlock = 1
	}

	public class Aviosys9200Device : IController, IDisposable
	{
		private Uri					address;
		private AviosysDeviceType	type;
		private byte				inputCount;
		private byte				outputCount;
		private Channels			channels;

		private WebClientEx			client;
		private Exception			clientException;
		private object				clientLock = new object();
		private object				clientExceptionLock = new object();
		private int					clientTimeoutInterval = 5000;
		private Timer				clientTimeout;
		private Queue<Uri>			clientQueue = new Queue<Uri>();
		private DateTime			lastInputUpdate = DateTime.MinValue;
		private DateTime			lastOutputUpdate = DateTime.MinValue;

		public Aviosys9200Device(string address)
			: this(new Uri(address))
		{
		}

		internal Aviosys9200Device(Uri address)
		{
			if (address == null) {throw new ArgumentNullException("address");}

			// set up the web client
			this.address = address;
			client = new WebClientEx();
			client.BaseAddress = address.ToString();
			client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
			// User info is expected as user:password. Without a colon, args[1] throws.
			if (address.UserInfo != string.Empty)
			{
				string[]	args = address.UserInfo.Split(new char[] {':'});
				client.Credentials = new NetworkCredential(args[0], args[1]);
				client.PreAuthenticate = true;
			}

			// create the client timeout
			clientTimeout = new Timer(new TimerCallback(ClientTimeout), null, Timeout.Infinite, Timeout.Infinite);

			// get the number of power ports
			string		reply = client.DownloadString("/Set.cmd?CMD=GetPowerNum");

			// strip the reply of HTML tags
			reply = StripTags(reply);

			// check for an error reported by the device
			if (reply.Length > 7 && reply.Substring(0, 7) == "# Error")
			{
				throw new IOSystemConnectionException(reply);
			}

			// An I/O block answers GetPowerNum with this code and has a fixed 8 inputs and 8
			// outputs. Any other reply must be a port count, or byte.Parse throws.
			if (reply == "HTTPCMD_UNKNOWPIN")
			{
				// I/O block
				type = AviosysDeviceType.IoBlock;
				inputCount = 8;
				outputCount = 8;
			}
			else
			{
				// PDU
				type = AviosysDeviceType.Pdu;
				inputCount = 0;
				outputCount = byte.Parse(reply);
			}

			// create the channels
			channels = new Channels();
			// Inputs take indexes 0 to inputCount - 1 and outputs follow, so on an I/O block the
			// outputs are 8 to 15. SetChannel and the reply parsing rely on this order.
			for (byte c = 0; c < inputCount; c++)
			{
				channels.AddChannel(new Channel(this, c, false));
			}
			for (byte c = 0; c < outputCount; c++)
			{
				channels.AddChannel(new Channel(this, (byte) (c + inputCount), true));
			}
		}

		#region IController members

		string IController.ID
		{
			get {return address.ToString();}
		}

		string IController.Name
		{
			get
			{
				switch (type)
				{
					case AviosysDeviceType.Pdu: return "Aviosys PDU at " + address.Host;
					case AviosysDeviceType.IoBlock: return "Aviosys I/O block at " + address.Host;
					default: return "Aviosys device at " + address.Host;
				}
			}
		}

		IDevices IController.Devices
		{
			get {return this.Channels;}
		}

		public Channels Channels
		{
			get {return channels;}
		}

		public AviosysDeviceType Type
		{
			get {return type;}
		}
		#endregion

		internal void SetChannel(byte channel, bool value)
		{
			// check if there was an exception in the client thread
			lock (clientExceptionLock)
			{
				// Errors from the completion handler are stored, rethrown once on the next call
				// from the caller's thread, then cleared.
				if (clientException != null)
				{
					Exception	e = clientException;
					clientException = null;
					throw e;
				}
			}

			// get the on/off URI for the output
			int			activeOutputOffset = 60 + ((type == AviosysDeviceType.Pdu) ? 0 : 1);
			// Channels are numbered inputs first, so inputCount is subtracted. PDU channel 2 gives
			// P62. I/O block channel 9, the second output, gives 61 + 9 - 8 = P62.
			int			output = activeOutputOffset + channel - inputCount;

			Uri		address = new Uri(this.address, "/Set.cmd?CMD=SetPower+P" + output.ToString() + "=" + (value ? "1" : "0"));

			// check if the client if free
			lock (clientLock)
			{
				// WebClient runs one asynchronous request at a time. While one is in flight the
				// command is queued, and the completion handler sends queued commands in order.
				if (client.IsBusy)
				{
					// the client is busy, add this to the queue for processing later
					clientQueue.Enqueue(address);
				}
				else
				{
					// the client is free, use it
					client.DownloadStringAsync(address, address.ToString());
					// If no reply arrives within 5 s, the timer cancels the request.
					clientTimeout.Change(clientTimeoutInterval, Timeout.Infinite);
				}
			}
		}

		internal void UpdateStates()
		{
			// update both if they exist
			if (inputCount > 0)
			{
				UpdateStates(false);
			}
			if (outputCount > 0)
			{
				UpdateStates(true);
			}
		}

		internal void UpdateStates(bool outputs)
		{
			// check if there was an exception in the client thread
			lock (clientExceptionLock)
			{
				if (clientException != null)
				{
					Exception	e = clientException;
					clientException = null;
					throw e;
				}
			}

			DateTime	lastUpdate = (outputs ? lastOutputUpdate : lastInputUpdate);

			// make a request and see how long ago the last one was (support for buggy hardware)
			bool		update = (DateTime.Now.Subtract(lastUpdate).TotalMilliseconds >= 1000);
			// Polls are limited to one per second per direction. Otherwise, and when the client is
			// busy, callers get the last known states. A poll skipped because the client is busy
			// leaves the timestamp unchanged, so the next read retries.
			if (update)
			{
				// check if the client is free
				lock (clientLock)
				{
					if (!client.IsBusy)
					{
						// request the input or output states
						Uri	address = new Uri(this.address, "/Set.cmd?CMD=" + (outputs ? "GetPower" : "GetIo"));
						client.DownloadStringAsync(address, address.ToString());
						clientTimeout.Change(clientTimeoutInterval, Timeout.Infinite);

						if (outputs)
						{
							lastOutputUpdate = DateTime.Now;
						}
						else
						{
							lastInputUpdate = DateTime.Now;
						}
					}
				}
			}
		}

		internal string GetReply(string address)
		{
			return StripTags(client.DownloadString(address));
		}

		#region WebClientEx
		private class WebClientEx : WebClient
		{
			private string	userAgent;
			public string UserAgent
			{
				get {return userAgent;}
				set {userAgent = value;}
			}

			private bool	preAuthenticate;
			public bool PreAuthenticate
			{
				get {return preAuthenticate;}
				set {preAuthenticate = value;}
			}

			protected override WebRequest GetWebRequest(Uri address)
			{
				WebRequest	req = base.GetWebRequest(address);
				((HttpWebRequest) req).UserAgent = userAgent;
				req.PreAuthenticate = preAuthenticate;
				req.Timeout = 5000;
				((HttpWebRequest) req).ReadWriteTimeout = 1000;
				return req;
			}
		}
		#endregion

		/// <summary>
		/// Runs on a background thread after every asynchronous request. The timeout is stopped
		/// first so it cannot cancel the queued request started at the end.
		/// </summary>
		private void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			// stop the timeout timer
			clientTimeout.Change(Timeout.Infinite, Timeout.Infinite);

			try
			{
				// check for an error in the thread
				if (e.Cancelled)
				{
					lock (clientExceptionLock)
					{
						// CancelAsync is only called by ClientTimeout, so a cancellation is
						// reported as a timeout.
						clientException = new Exception("Receive timed out");
					}
				}
				else if (e.Error != null)
				{
					lock (clientExceptionLock)
					{
						clientException = e.Error;
					}
				}
				else
				{
					string		url = (string) e.UserState;

					// parse the received data, stripping out any HTML tags
					string		reply = StripTags(e.Result);

					// split the reply
					string[]	states = reply.Split(new char[] {','});

					// The request URL, passed as user state, tells which reply format to parse.
					if (url.Contains("GetPower"))
					{
						// get channel states
						// replies are like P60=1,P61=0 (same for I/O)
						byte			offset = (byte) (60 + ((type == AviosysDeviceType.Pdu) ? 0 : 1));
						foreach (string state in states)
						{
							// Each entry looks like "P60=1": characters 1-2 hold the port number
							// and character 4 holds the state. The byte subtraction wraps, so on
							// an I/O block (offset 61) "P60" becomes 255 and the range check below
							// drops it.
							byte	index = byte.Parse(state.Substring(1, 2));
							index -= offset;
							bool	value = (state.Substring(4, 1) == "1");

							// ignore outputs we don't know about
							if (index < outputCount)
							{
								// update the channel
								index += inputCount;

								Channel	channel = channels[index];

								// we don't do anything here if the device is waiting for a reply to setting the port state
								if (!channel.setPending)
								{
									channel.state = value;
								}
							}
						}
					}
					else if (url.Contains("GetIo"))
					{
						// get channel states
						// replies are like I50=1,I51=0
						byte			offset = (byte) (50 + ((type == AviosysDeviceType.Pdu) ? 0 : 1));
						foreach (string state in states)
						{
							byte	index = byte.Parse(state.Substring(1, 2));
							index -= offset;
							bool	value = (state.Substring(4, 1) == "1");

							// ignore inputs we don't know about
							if (index < inputCount)
							{
								// update the channel
								Channel	channel = channels[index];

								// we don't do anything here if the device is waiting for a reply to setting the port state
								if (!channel.setPending)
								{
									channel.state = value;
								}
							}
						}
					}
					else if (url.Contains("SetPower"))
					{
						// reply to a port setting
						byte	offset = (byte) (60 + ((type == AviosysDeviceType.Pdu) ? 0 : 1));
						foreach (string state in states)
						{
							byte	index = byte.Parse(state.Substring(1, 2));
							index -= offset;
							bool	value = (state.Substring(4, 1) == "1");

							// ignore outputs we don't know about
							if (index < outputCount)
							{
								// update the channel
								index += inputCount;

								Channel	channel = channels[index];
								// The device's reply to a set is authoritative and ends the
								// pending period.
								channel.state = value;
								channel.setPending = false;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// store the exception for sending to the owner thread
				lock (clientExceptionLock)
				{
					clientException = ex;
				}
			}

			// send the next request, checking the queue under the lock SetChannel enqueues under
			lock (clientLock)
			{
				if (clientQueue.Count != 0)
				{
					if (!client.IsBusy)
					{
						Uri		address = clientQueue.Dequeue();
						client.DownloadStringAsync(address, address.ToString());
						clientTimeout.Change(clientTimeoutInterval, Timeout.Infinite);
					}
				}
			}
		}

		private void ClientTimeout(object state)
		{
			lock (clientLock)
			{
				client.CancelAsync();
			}
		}

		/// <summary>
		/// Returns the text between the first &lt;html&gt; and the following &lt;/html&gt;, so
		/// "&lt;html&gt;P60=1&lt;/html&gt;" gives "P60=1". Without both tags the content is
		/// returned unchanged.
		/// </summary>
		private static string StripTags(string content)
		{
			// remove all HTML
			int	firstTag = content.IndexOf("<html>");
			if (firstTag == -1) {return content;}

			int	lastTag = content.IndexOf("</html>", firstTag + 6);
			if (lastTag == -1) {return content;}

			return content.Substring(firstTag + 6, lastTag - (firstTag + 6));
		}

		#region IDisposable
		public void Dispose()
		{
			// clear all channels
			channels = null;
		}

		~Aviosys9200Device()
		{
			Dispose();
		}
		#endregion
	}
}
