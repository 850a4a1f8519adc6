/*
 * Plays back recorded video from a remote server over HTTP: a session is opened per feed and date,
 * commands go out as small action.cgi requests, and frames arrive on a separate multipart stream.
 * Stream events are marshalled with Send onto the synchronization context captured at
 * construction, where frames go to the H.264 viewer or the iPeg/JPEG decoder and are drawn into
 * the hooked preview window. Commands that block rendering stamp a random release key, and only
 * frames echoing it are drawn. Timers batch speed changes and keep the session alive, and a closed
 * stream clears the session so the next Load opens a new one.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Threading;
using System.Reflection;
using System.Drawing.Imaging;

using H264ViewerLib;
using IPEG_RECEIVERLib;

using Timer = System.Windows.Forms.Timer;

namespace dorraNo.Console.Playback
{
	public class Remote : Playback
	{
		private WebClientEx client;
		/// <summary>
		/// Zero means no open session; SendRequest and TimelineImage test for it, and Load creates
		/// a session only while it is zero.
		/// </summary>
		private int sessionID;
		private string feedID = string.Empty;
		private string clientUserString = string.Empty;
		private bool canCloseSession;
		private string sessionKey = string.Empty;
		private string sessionParameters = string.Empty;
		/// <summary>
		/// Random key attached by blocking commands; while it is non-empty, a frame is drawn only
		/// if its X-FrameControl header equals it.
		/// </summary>
		private string releaseKey = string.Empty;
		/// <summary>
		/// Index of the last frame accepted for rendering, sent back with each blocking command.
		/// </summary>
		private string frameIndex = string.Empty;

		private RemotePlaybackStreamType streamType;
		private PlaybackStreamReceiver videoStream;

		/// <summary>
		/// Set by Load and cleared by the first Image or AtEnd part, which then raises the
		/// loading-finished events.
		/// </summary>
		private bool loading;
		private bool hasImages;

		private CIPEGReceiver imageDecoder = new CIPEGReceiverClass();
		private H264ViewClass h264Viewer;

		/// <summary>
		/// Set by Load and by setting Time; the next H.264 frame is then passed to the viewer
		/// twice.
		/// </summary>
		private bool doubleRender;
		/// <summary>
		/// Records whether the last frame was H.264, which decides where Size and GetImage read
		/// from.
		/// </summary>
		private bool h264Stream;

		private IntPtr previewWindow = IntPtr.Zero;
		private DateTime imageTime;
		private DateTime loadedDate;

		/// <summary>
		/// Captured from the constructing thread; stream events are sent onto it, so a Remote needs
		/// to be created on a thread that has a context, such as a WinForms UI thread.
		/// </summary>
		private SynchronizationContext mainContext;
		private PreviewSubclass previewSubclass = new PreviewSubclass();
		private Timer keepaliveTimer;

		public Remote(string baseURL, string feedID)
			: this(baseURL, feedID, RemotePlaybackStreamType.iPeg)
		{ }

		public Remote(string baseURL, string feedID, RemotePlaybackStreamType streamType)
		{
			if (!Enum.IsDefined(typeof(RemotePlaybackStreamType), streamType))
				throw new ArgumentOutOfRangeException("streamType");

			this.streamType = streamType;

			mainContext = SynchronizationContext.Current;
			previewSubclass.Paint += new PreviewSubclass.PaintDelegate(previewSubclass_Paint);

			this.feedID = feedID;

			client = new WebClientEx();
			client.UserAgent = "i-Catcher remote playback library/" + Assembly.GetExecutingAssembly().GetName().Version.ToString();
			// baseURL is concatenated directly, so it needs its trailing slash for relative
			// requests such as "createsession" to land under playback/.
			client.BaseAddress = baseURL + "playback/";

			Uri hostURL = new Uri(baseURL);
			// User info from the URL becomes the client's credentials; it must hold a colon, since
			// authParts[1] is read unconditionally, and the user name is also passed to the server
			// as forceuser.
			if (hostURL.UserInfo != string.Empty)
			{
				string[] authParts = hostURL.UserInfo.Split(':');
				client.Credentials = new NetworkCredential(Uri.UnescapeDataString(authParts[0]), Uri.UnescapeDataString(authParts[1]));
				client.PreAuthenticate = true;
				clientUserString = "&forceuser=" + Uri.EscapeDataString(authParts[0]);

			}

			speedUpdateTimer = new Timer();
			speedUpdateTimer.Enabled = false;
			speedUpdateTimer.Interval = 250;
			speedUpdateTimer.Tick += new EventHandler(speedUpdateTimer_Tick);

			keepaliveTimer = new Timer();
			keepaliveTimer.Enabled = false;
			keepaliveTimer.Interval = 60000;
			keepaliveTimer.Tick += new EventHandler(keepaliveTimer_Tick);

			Speed = 0;
		}

		enum SessionDataType
		{
			XML,
			HTML
		}

		/// <summary>
		/// Opens a session: the XML endpoint is tried first and a 404 falls back to the HTML page,
		/// while a 401 from either becomes a PlaybackException. The session ID and key then build
		/// sessionParameters, and the video stream is connected right away.
		/// </summary>
		private void CreateSession(DateTime date)
		{
			string output;

			SessionDataType contentType;

			try
			{
				try
				{
					output = client.DownloadString("createsession?feed=" + Uri.EscapeDataString(feedID) + "&date=" + date.ToString("yyyy-MM-dd") + clientUserString);
					contentType = SessionDataType.XML;
				}
				// try the HTML version if the XML version is not supported
				catch (WebException ex)
				{
					if (ex.Status == WebExceptionStatus.ProtocolError && ex.Response is HttpWebResponse
						&& ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.NotFound)
					{
						output = client.DownloadString("index.htm?feed=" + Uri.EscapeDataString(feedID) + "&date=" + date.ToString("yyyy-MM-dd") + clientUserString);
						contentType = SessionDataType.HTML;
					}
					else
						throw;
				}

			}
			catch (WebException ex)
			{
				if (ex.Status == WebExceptionStatus.ProtocolError && ex.Response is HttpWebResponse
					&& ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Unauthorized)
				{
					throw new PlaybackException("You do not have permission to playback this feed.", ex);
				}
				else
					throw;
			}

			if (contentType == SessionDataType.XML)
			{
				XmlDocument sessionData = new XmlDocument();
				sessionData.LoadXml(output);

				sessionID = int.Parse(sessionData.SelectSingleNode("playback/session/@id").Value);
				sessionKey = sessionData.SelectSingleNode("playback/session/@key").Value;

				// When the streamformat capability lacks "mixed", a requested H.264 stream is
				// downgraded to iPeg; a missing node throws inside the try and leaves the type
				// unchanged.
				try
				{
					string capability = sessionData.SelectSingleNode("playback/capabilities[@type='streamformat']").InnerText;
					bool mixed = capability.Contains("mixed");

					if (streamType == RemotePlaybackStreamType.H264 && !mixed)
						streamType = RemotePlaybackStreamType.iPeg;
				}
				catch { }

			}
			else if (contentType == SessionDataType.HTML)
			{
				// Get the connection ID and key from the HTML response
				foreach (string row in output.Split(new string[] { "\r\n" }, StringSplitOptions.None))
				{
					// A row counts only when "ConnectionID" starts at index 7; the ID is the text
					// from index 24 up to but not including the last character. The key row is
					// read the same way from index 25, dropping the last two characters.
					if (row.Length >= 20 && row.Substring(7, 12) == "ConnectionID")
						sessionID = int.Parse(row.Substring(24, row.Length - 25));
					else if (row.Length >= 21 && row.Substring(7, 13) == "ConnectionKey")
						sessionKey = row.Substring(25, row.Length - 27);

				}
			}

			if (sessionID == 0)
				throw new Exception("Unable to create a remote playback session.");

			sessionParameters = "ID=" + sessionID.ToString() + "&Key=" + Uri.EscapeDataString(sessionKey);

			// Only XML sessions are closed explicitly in Dispose.
			canCloseSession = contentType == SessionDataType.XML;

			string streamName = string.Empty;
			if (streamType == RemotePlaybackStreamType.H264)
				streamName = "stream.dat";
			else if (streamType == RemotePlaybackStreamType.iPeg)
				streamName = "stream.ipeg";
			else if (streamType == RemotePlaybackStreamType.Jpeg)
				streamName = "stream.mjpg";

			Uri streamUri = new Uri(new Uri(client.BaseAddress), streamName + "?" + sessionParameters);
			videoStream = new PlaybackStreamReceiver(streamUri);
			videoStream.NewPartEvent += new PlaybackStreamReceiver.NewPartDelegate(videoStream_NewPart);
			videoStream.StreamClosedEvent += new PlaybackStreamReceiver.StreamClosedDelegate(videoStream_StreamClosed);

			keepaliveTimer.Enabled = true;
		}

		/// <summary>
		/// Gets or sets optional user agent string for all HTTP requests to the server.
		/// </summary>
		public string UserAgent
		{
			get { return client.UserAgent; }
			set { client.UserAgent = value; }
		}

		public override PlaybackCapabilities Capabilities
		{
			get
			{
				PlaybackCapabilities capabilities = PlaybackCapabilities.None;
				// Fixed set: direct rendering into a window, and timelines only as images.
				capabilities |= PlaybackCapabilities.DirectRender | PlaybackCapabilities.TimelineImageOnly;
				return capabilities;
			}
		}

		private void keepaliveTimer_Tick(object sender, EventArgs e)
		{
			// small request keeps the session open, even when paused
			SendRequest("action.cgi", false);
		}

		/// <summary>
		/// Stops an active session before reloading; a new session loads the date through
		/// CreateSession, an existing one through a load action.
		/// </summary>
		public override void Load(DateTime date)
		{
			if ((sessionID != 0) && (playing))
				Stop();

			OnLoadingStarted();

			loadedDate = date.Date;

			loading = true;

			if (sessionID == 0)
				CreateSession(date);
			else
			{
				SendRequest("action.cgi?action=load&year=" + date.Year.ToString()
					+ "&month=" + date.Month.ToString()
					+ "&day=" + date.Day.ToString(), true);
			}

			doubleRender = true;
		}

		public override bool HasImages
		{
			get { return hasImages; }
		}

		public override TimeSpan Time
		{
			get
			{
				return imageTime.TimeOfDay;
			}
			set
			{
				// The position is sent in minutes with an invariant decimal point, so 01:30:30
				// goes out as "90.5"; FullTime is updated at once rather than waiting for the next
				// frame.
				SendRequest("action.cgi?action=specframe&timecode=" + value.TotalMinutes.ToString(System.Globalization.CultureInfo.InvariantCulture), true);
				doubleRender = true;

				imageTime = loadedDate + value;
				OnNewTime(imageTime);
			}
		}

		public override DateTime FullTime
		{
			get { return imageTime; }
		}

		/// <summary>
		/// Setting a new handle releases the old hook and subclasses the new window; the H.264
		/// viewer is created on the first non-zero handle. The window is refreshed even when the
		/// handle is unchanged.
		/// </summary>
		public override IntPtr PreviewWindow
		{
			get
			{
				return previewWindow;
			}
			set
			{
				if (previewWindow != value)
				{
					if (previewWindow != IntPtr.Zero)
						previewSubclass.ReleaseHandle();

					previewWindow = value;

					// hook the new window so we can redraw images when necessary
					if (previewWindow != IntPtr.Zero)
					{
						previewSubclass.AssignHandle(previewWindow);

						if (h264Viewer == null)
						{
							h264Viewer = new H264ViewClass();
							h264Viewer.ForceNoDXVA = 1;
							h264Viewer.Initialise();
						}

					}

				}

				UpdatePreviewWindow();
			}
		}

		public override void UpdatePreviewWindow()
		{
			// Any failure, including an H.264 viewer not yet created, is ignored.
			try
			{
				h264Viewer.TargetWindow = previewWindow.ToInt32();
				imageDecoder.Render(previewWindow.ToInt32());
			}
			catch (Exception) { }
		}

		private void previewSubclass_Paint()
		{
			UpdatePreviewWindow();
		}

		public override System.Drawing.Size Size
		{
			get
			{
				if (h264Stream)
					return new System.Drawing.Size(h264Viewer.XRes, h264Viewer.YRes);
				else
					return new System.Drawing.Size(imageDecoder.Width, imageDecoder.Height);
			}
		}

		public override void Play(PlaybackDirection direction)
		{
			playDirection = direction;
			playing = true;

			// "action=play" normally, "action=bplay" when direction is reversed
			if (direction == PlaybackDirection.Forward)
				SendRequest("action.cgi?action=play", true);
			else
				SendRequest("action.cgi?action=bplay", true);

			OnPlaying(direction);
		}

		public override void Stop()
		{
			playing = false;
			SendRequest("action.cgi?action=stop", true);
			OnStopped(false);
		}

		public override void Seek(PlaybackDirection direction, bool keyFrame, uint count)
		{
			// A count of zero leaves the parameter out; for example a count of 5 forward sends
			// action=next&count=5.
			SendRequest("action.cgi?action=" + (direction == PlaybackDirection.Forward ? "next" : "previous")
						+ (count == 0 ? "" : "&count=" + count.ToString()), true);
		}

		public override void SeekEnd(PlaybackDirection direction)
		{
			SendRequest("action.cgi?action=" + (direction == PlaybackDirection.Forward ? "last" : "first"), true);
		}

		/// <summary>
		/// Does nothing without a session. A blocking request gets a fresh five-digit release key
		/// plus the current frame index, and every request ends with the current millisecond so
		/// consecutive identical commands differ in their query string.
		/// </summary>
		private void SendRequest(string action, bool blockRendering)
		{
			if (sessionID == 0)
				return;

			string actionURI;

			if (blockRendering)
				releaseKey = new Random().Next(10000, 99999).ToString();

			actionURI = action + (action.Contains("?") ? "&" : "?") + sessionParameters
				+ (blockRendering ? "&releasekey=" + releaseKey + "&FrameIndex=" + frameIndex : "")
				+ "&uniq=" + DateTime.Now.Millisecond.ToString();

			client.DownloadData(actionURI);

		}

		/// <summary>
		/// Runs for an AtEnd part; if it arrives before any image, loading ends with HasImages
		/// false and the H.264 window hidden.
		/// </summary>
		private void NewEndFrame(object parameters)
		{
			// hack: finish loading when first frame arrives
			if (loading)
			{
				loading = false;
				hasImages = false;
				if (h264Viewer != null)
					h264Viewer.ShowWindow(0);

				OnUpdateTimeline();
				OnLoadingFinished();
			}

			// stop the UI when playback finishes
			if (playing)
			{
				playing = false;
				OnStopped(true);
			}
		}

		private bool playing;

		private PlaybackDirection playDirection;

		private int speed;

		public override int Speed
		{
			get { return speed; }
			// Restarting the timer means a burst of changes sends one speed request 250 ms after
			// the last change.
			set
			{
				speed = value;
				speedUpdateTimer.Enabled = false;
				speedUpdateTimer.Enabled = true; // don't wait for further speed changes to make the request

			}
		}

		private Timer speedUpdateTimer;

		private void speedUpdateTimer_Tick(object sender, EventArgs e)
		{
			speedUpdateTimer.Enabled = false;
			// The server value is 2 minus Speed: Speed 0 sends 2, MaxSpeed 2 sends 0, and Speed -1
			// sends 3.
			SendRequest("action.cgi?action=speed&speed=" + (-speed + 2).ToString(), false);
		}

		public override int MaxSpeed
		{
			get { return 2; }
		}

		[Obsolete("This source does not support timeline data.")]
		public override int[] TimelineData
		{
			get { throw new Exception("Timeline data is not supported."); }
		}

		/// <summary>
		/// Without a session, or when the server answers the timeline request with a WebException,
		/// an image is drawn from 1440 zero entries instead.
		/// </summary>
		public override Image TimelineImage(Size size)
		{
			if (sessionID != 0)
			{
				byte[] imageData;
				Image timelineImage;

				try
				{
					imageData = client.DownloadData("timeline.bmp?width=" + size.Width.ToString() + "&height=" + size.Height.ToString()
						+ "&" + sessionParameters + "&uniq=" + DateTime.Now.Millisecond.ToString());
					MemoryStream imageStream = new MemoryStream(imageData);
					timelineImage = new Bitmap(imageStream); // defer disposing of the stream...
				}
				catch (WebException) // required for 1.0 playback support
				{
					timelineImage = Timeline.TimelineImage(new int[1440], size);
				}

				return timelineImage;

			}
			else
				return Timeline.TimelineImage(new int[1440], size);

		}

		/// <summary>
		/// H.264 frames are read from the viewer's rendered buffer: the first int is skipped, width
		/// and height follow, and 32-bit pixels start at byte 40. Other frames come from the
		/// decoder's memory, which throws when empty. Both results are flipped vertically.
		/// </summary>
		public override Image GetImage()
		{
			if (h264Stream)
			{
				byte[] source = (byte[])h264Viewer.RenderedFrame;
				System.Runtime.InteropServices.GCHandle pinnedSource = System.Runtime.InteropServices.GCHandle.Alloc(source, System.Runtime.InteropServices.GCHandleType.Pinned);
				BitmapData image = new BitmapData();

				using (BinaryReader input = new BinaryReader(new MemoryStream(source)))
				{
					input.ReadInt32();
					image.Width = input.ReadInt32();
					image.Height = input.ReadInt32();
					image.PixelFormat = System.Drawing.Imaging.PixelFormat.Format32bppRgb;
					image.Stride = image.Width * 4;
					image.Scan0 = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(source, 40);
				}

				// copied, so the returned image no longer needs the pinned frame
				Bitmap frameImage = new Bitmap(image.Width, image.Height, image.Stride, image.PixelFormat, image.Scan0);
				Bitmap bitmapImage = new Bitmap(frameImage);
				frameImage.Dispose();
				pinnedSource.Free();
				bitmapImage.RotateFlip(RotateFlipType.Rotate180FlipX);

				return bitmapImage;
			}
			else
			{
				IntPtr sourcePointer = new IntPtr(imageDecoder.MemPointer);
				if (sourcePointer == IntPtr.Zero)
					throw new Exception("No image is currently available");

				Bitmap fullImage = new Bitmap(imageDecoder.Width, imageDecoder.Height, 4 * imageDecoder.Width, System.Drawing.Imaging.PixelFormat.Format32bppRgb, sourcePointer);
				fullImage.RotateFlip(RotateFlipType.Rotate180FlipX);

				return fullImage;
			}
		}

		public override byte[] GetImageData(ImageFormat format)
		{
			throw new Exception("The " + format.ToString() + " image format is not supported.");
		}

		/// <summary>
		/// The stream handler is detached before the stream is disposed, and closesession is sent
		/// while sessionParameters are still valid.
		/// </summary>
		public override void Dispose()
		{
			speedUpdateTimer.Enabled = false;
			keepaliveTimer.Enabled = false;
			// a stream closed by disposing is not an expired session
			if (videoStream != null)
				videoStream.StreamClosedEvent -= new PlaybackStreamReceiver.StreamClosedDelegate(videoStream_StreamClosed);

			if (canCloseSession && sessionID != 0)
				SendRequest("closesession", false);

			if (videoStream != null)
				videoStream.Dispose();

			if (previewWindow != IntPtr.Zero)
				previewSubclass.ReleaseHandle();
		}

		private class WebClientEx : WebClient
		{
			private string userAgent;
			/// <summary>
			/// Gets or sets optional user agent string, will override webclient configuration setting.
			/// </summary>
			public string UserAgent
			{
				get { return userAgent; }
				set { userAgent = value; }
			}

			private bool preAuthenticate;
			public bool PreAuthenticate
			{
				get { return preAuthenticate; }
				set { preAuthenticate = value; }
			}

			/// <summary>
			/// Applies the user agent and pre-authentication to every request the client makes; the
			/// cast assumes http or https addresses.
			/// </summary>
			protected override WebRequest GetWebRequest(Uri address)
			{
				WebRequest request = base.GetWebRequest(address);
				((HttpWebRequest)request).UserAgent = userAgent;
				request.PreAuthenticate = preAuthenticate;
				return request;
			}
		}

		private class PreviewSubclass : NativeWindow
		{
			internal delegate void PaintDelegate();
			internal event PaintDelegate Paint;

			[System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "ValidateRect")]
			static extern bool ValidateRect(IntPtr hWnd, IntPtr lpRect);

			protected override void WndProc(ref Message m)
			{
				switch (m.Msg)
				{
					case 0x000F: // WM_PAINT
						if (Paint != null)
							Paint();
						// Marks the whole client area valid, so Windows stops repeating WM_PAINT
						// for it.
						ValidateRect(m.HWnd, IntPtr.Zero);
						break;
					case 0x0014: // WM_ERASEBKGND
						// Returning non-zero reports the background as erased, so the default
						// erase is skipped.
						m.Result = new IntPtr(1);
						break;
					default:
						base.WndProc(ref m);
						break;
				}
			}
		}

		private class PlaybackStreamReceiver : dorraNo.StreamReceiver.MultipartMimeReceiver
		{
			public delegate void NewPartDelegate(Dictionary<string, string> headers, byte[] content);
			public event NewPartDelegate NewPartEvent;

			public delegate void StreamClosedDelegate(bool streamError);
			public event StreamClosedDelegate StreamClosedEvent;

			/// <summary>
			/// Uses the base class's parameterless constructor and connects immediately, so events
			/// raised before the handlers are attached in CreateSession have no listeners.
			/// </summary>
			public PlaybackStreamReceiver(Uri streamUri)
			{
				ConnectStream(streamUri);
			}

			protected override void ProcessPart(string headers, byte[] content)
			{
				// split the part headers into name/value pairs
				string[] headerLines = headers.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
				Dictionary<string, string> headerValues = new Dictionary<string, string>();

				foreach (string line in headerLines)
				{
					// Lines without ": " are stored with an empty value; a repeated header name
					// makes Dictionary.Add throw.
					int separator = line.IndexOf(": ");
					if (separator == -1)
						headerValues.Add(line, string.Empty);
					else
						headerValues.Add(line.Substring(0, separator), line.Substring(separator + 2));
				}

				if (NewPartEvent != null)
					NewPartEvent(headerValues, content);
			}

			/// <summary>
			/// Remote handles a clean close and an error the same way; only the flag differs.
			/// </summary>
			protected override void StreamClosed()
			{
				base.StreamClosed();

				if (StreamClosedEvent != null)
					StreamClosedEvent(false);
			}

			protected override void StreamError(Exception ex)
			{
				base.StreamError(ex);

				if (StreamClosedEvent != null)
					StreamClosedEvent(true);
			}
		}

		/// <summary>
		/// Runs on the receiving thread; image and end parts are passed synchronously to the
		/// context thread, while Loading and Empty parts are dropped.
		/// </summary>
		void videoStream_NewPart(Dictionary<string, string> headers, byte[] content)
		{
			string frameType = headers["X-FrameType"]; // first thing we'll need to look at

			switch (frameType)
			{
				case "Loading":
				case "Empty":
					break;
				case "Image":
					mainContext.Send(NewFramePart, new object[] {
						content,
						headers["Content-Type"],
						headers["X-FrameTime"],
						headers["X-FrameControl"],
						headers.ContainsKey("X-FrameIndex") ? headers["X-FrameIndex"] : string.Empty });
					break;
				case "AtEnd":
					mainContext.Send(NewEndFrame, null);
					break;
				default:
					OnPlayException(new PlaybackException("Unknown frame type: " + frameType));
					break;
			}

		}

		private void NewFramePart(object parameters)
		{
			object[] headers = (object[])parameters;
			byte[] content = (byte[])headers[0];

			string contentType = (string)headers[1];
			string frameTime = (string)headers[2];
			string frameControl = (string)headers[3];
			string frameIndex = (string)headers[4];

			// True when no blocking command is pending or the frame echoes its key; only such
			// frames are rendered and update the frame index.
			bool notForRelease = releaseKey == "" || releaseKey == frameControl;

			if (notForRelease)
				this.frameIndex = frameIndex;

			if (contentType.Equals("image/h264", StringComparison.InvariantCultureIgnoreCase))
			{
				DecodeH264Frame(content, notForRelease);
				h264Stream = true;
			}
			else // jpeg and ipeg
			{
				DecodeiPegFrame(content, contentType.Equals("image/ipeg", StringComparison.InvariantCultureIgnoreCase), notForRelease);
				h264Stream = false;
			}

			// fire time events
			DateTime clockTime = DateTime.ParseExact(frameTime, "HHmmss", null); // assume all times as belonging to the current day (frame counting gets screwed up otherwise)
			imageTime = loadedDate + clockTime.TimeOfDay;
			OnNewTime(imageTime);

			// fire success events
			if (loading)
			{
				loading = false;
				hasImages = true;
				if (h264Viewer != null)
					h264Viewer.ShowWindow(1);

				OnUpdateTimeline();
				OnLoadingFinished();
			}

		}

		private void DecodeH264Frame(byte[] content, bool renderFrame)
		{
			// Unmanaged copy handed to the viewer by address and freed right after PutFrame.
			IntPtr streamFrame = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(content.Length + 4);
			System.Runtime.InteropServices.Marshal.Copy(content, 0, streamFrame, content.Length);

			// the viewer decodes frames even when no preview window has been given
			if (h264Viewer == null)
			{
				h264Viewer = new H264ViewClass();
				h264Viewer.ForceNoDXVA = 1;
				h264Viewer.Initialise();
			}

			h264Viewer.PutFrame(streamFrame.ToInt32(), content.Length, (renderFrame ? 1 : 0), 0);
			System.Runtime.InteropServices.Marshal.FreeCoTaskMem(streamFrame);

			// The flag is cleared before recursing, so a frame is sent at most twice.
			if (doubleRender)
			{
				doubleRender = false;
				DecodeH264Frame(content, renderFrame);
			}
		}

		private void DecodeiPegFrame(byte[] content, bool ipeg, bool renderFrame)
		{
			// Each iPeg metadata block starts with a non-zero byte and a little-endian 16-bit
			// length; for example 5, 0x10, 0x00 skips 3 + 16 bytes, and the loop stops at a zero
			// byte.
			int offset = 0; // we need to skip the metadata for the decoder
			int metadataLength;
			if (ipeg)
				while (content[offset] != 0)
				{
					metadataLength = content[offset + 1] + (content[offset + 2] << 8);
					offset += metadataLength + 3;
				}

			// pin the content in place while the ActiveX processes it
			System.Runtime.InteropServices.GCHandle gcHandle = System.Runtime.InteropServices.GCHandle.Alloc(content, System.Runtime.InteropServices.GCHandleType.Pinned);
			IntPtr unmanagedPointer = gcHandle.AddrOfPinnedObject();
			imageDecoder.ReceiveUpdate((ipeg ? 1 : 0), unmanagedPointer.ToInt32(),
				unmanagedPointer.ToInt32() + offset, 1, (content.Length - offset));
			gcHandle.Free();

			if (!renderFrame)
				return;

			// Without a preview window the image is announced through OnNewImage instead of drawn.
			if (previewWindow == IntPtr.Zero)
				OnNewImage();
			else
				imageDecoder.Render(previewWindow.ToInt32());

		}

		private void videoStream_StreamClosed(bool streamError)
		{
			mainContext.Send(ClosedStream, null);
		}

		private void ClosedStream(object parameters)
		{
			// Marks the session gone so the next Load runs CreateSession again.
			sessionID = 0; // destroy the session to allow CreateSession(...) to be called again

			OnPlayException(new RemoteSessionExpiredException()); // this is the only time we can expect streams to close when not disposing
		}

	}
}
