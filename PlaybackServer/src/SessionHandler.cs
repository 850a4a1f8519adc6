/*
 * Runs one playback session behind a named pipe. An asynchronous read chain turns pipe bytes into
 * command packets on a concurrent queue and signals an event. The Run loop waits on that event and
 * on two waitable timers, applies the queued commands, and then lets checkSendStreamImage decide
 * what the attached stream receives: a loading, keep-alive, end or error image, or a real frame
 * encoded as iPeg, JPEG or H264. Commands load a playback source, move its position, change speed
 * or quality, and attach SessionServer sockets for single images, timeline strips, info text or
 * the continuous stream. Command handling and stream sending share state through fields, and
 * one-shot flags such as streamSendImage and streamEncoderReset carry requests from one to the
 * other.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using IC_BLOCKDETECTLib;
using dorraNo.Console.Playback.Server.Properties;
using dorraNo.Utils;
using dorraNo.Utils.Communication;

namespace dorraNo.Console.Playback.Server
{
    /// <summary>
    /// Apart from the pipe read callbacks, which only fill the queue and set shutdown, every member
    /// is reached from Run's loop, so the playback and stream fields are used from that one thread.
    /// </summary>
    public class SessionHandler
    {
        /// <summary>
        /// Appended to the pipe name in Run, so each session index connects to its own pipe.
        /// </summary>
        private int sessionIndex;
        private NamedPipe pipe;
        private BinaryWriter pipeWriter;
        /// <summary>
        /// Filled by commandReadReply on the read callback and drained by processCommands on the
        /// Run thread.
        /// </summary>
        private ConcurrentQueue<CommandPacket> commandQueue = new ConcurrentQueue<CommandPacket>();
        private SessionServer server;
        /// <summary>
        /// Set by a zero-byte read or by CloseSession; the loop tests it once per pass, so exit can
        /// lag by up to the one-second wait.
        /// </summary>
        private bool shutdown = false;
        private Playback playback;
        /// <summary>
        /// While true, the stream gets the populating image and single-image requests get the
        /// populating status bitmap instead of a frame.
        /// </summary>
        private bool loading = false;
        /// <summary>
        /// Zero means no stream is attached, and every stream step checks this before touching the
        /// socket.
        /// </summary>
        private int streamSocketID = 0;
        /// <summary>
        /// A new encoder is created for each StartStream and is used only by encodeStreamiPEG.
        /// </summary>
        private BlockDetect streamEncoder = null;
        /// <summary>
        /// Forces encodeStreamiPEG to rebuild the encoder buffers on its next frame, which also
        /// reapplies the quality settings.
        /// </summary>
        private bool streamEncoderReset = false;
        private bool streamEncoderResetQuality = false;
        /// <summary>
        /// Requested stream size; zero keeps the source dimension, and when only one side is set
        /// the other is scaled to keep the aspect ratio.
        /// </summary>
        private int streamWidth = 0;
        private int streamHeight = 0;
        /// <summary>
        /// One-shot request for a frame, cleared once a frame or status image is chosen.
        /// </summary>
        private bool streamSendImage = false;
        /// <summary>
        /// One-shot request for the keep-alive image, used after stops and at the ends of the
        /// recording.
        /// </summary>
        private bool streamSendKeepAlive = false;
        /// <summary>
        /// One-shot timer, armed by play actions and re-armed by checkSendStreamImage with
        /// frameInterval while playing.
        /// </summary>
        private WaitableTimer frameTimer = null;
        /// <summary>
        /// True only in a loop pass woken by frameTimer.
        /// </summary>
        private bool frameReleased = false;
        /// <summary>
        /// Re-armed for ten seconds after each frame or keep-alive, so an idle stream receives a
        /// keep-alive image.
        /// </summary>
        private WaitableTimer keepAliveTimer = null;
        private bool keepAliveReleased = false;
        private bool playing = false;
        private PlaybackDirection playingDirection;
        /// <summary>
        /// pastFirst and pastLast are set when a step runs past an end. The next step in the
        /// opposite direction clears the flag instead of moving, so the view returns to the edge
        /// frame before the position changes again.
        /// </summary>
        private bool pastFirst = false;
        private bool pastLast = false;
        /// <summary>
        /// Zero or more means Seek moves 1 + skipCount frames per step; a negative value goes to
        /// the Seek overload that takes true and the absolute count.
        /// </summary>
        private int skipCount = 0;
        private bool realTimeSpeed = false;
        /// <summary>
        /// Bit set sent with StartStream; DetermineStreamType picks streamType from it.
        /// </summary>
        private StreamTypes streamTypesSupported = StreamTypes.Jpeg | StreamTypes.iPeg;
        private StreamTypes streamType = StreamTypes.iPeg;
        /// <summary>
        /// The size the encoder buffers were last built for; a change of frame size forces a
        /// rebuild.
        /// </summary>
        private Size streamEncoderSize = Size.Empty;
        /// <summary>
        /// Zero counts as a default: the JPEG encoders use 85, and the iPeg mapping treats it like
        /// 5.
        /// </summary>
        private byte quality = 25;
        /// <summary>
        /// Echoed as the X-FrameControl header on every stream reply and replaced by the SetRelease
        /// command.
        /// </summary>
        private string streamReleaseKey = "618804";
        /// <summary>
        /// Kept so LoadPlayback can reapply the same speed once the new source's capabilities are
        /// known.
        /// </summary>
        private uint speedValue = 1;
        /// <summary>
        /// Milliseconds between play steps, set by SetSpeed and recomputed per frame in real-time
        /// mode.
        /// </summary>
        private uint frameInterval = 100;
        private float realTimeMultiplier = 1;
        /// <summary>
        /// Byte after 0xFF that marks the metadata segment, both when reading it from a source JPEG
        /// and when appending it to an encoded one.
        /// </summary>
        private byte metadataMarker = 0xE0;
        
        /// <summary>
        /// Auto-reset, so several Set calls before a wait collapse into one wake; this is harmless
        /// because processCommands drains the whole queue.
        /// </summary>
        private EventWaitHandle commandEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
        
        public SessionHandler(int sessionIndex)
        {
            this.sessionIndex = sessionIndex;
            server = new SessionServer();
        }

        /// <summary>
        /// Connects the pipe, starts the read chain and loops until shutdown, disposing the pipe on
        /// every exit path including a failed connect.
        /// </summary>
        public void Run()
        {
            try
            {
                try { pipe = new NamedPipeClient(@"ICCWPB" + sessionIndex); }
                catch (Exception) { System.Console.WriteLine("Unable to connect to the pipe"); return; }
                pipeWriter = new BinaryWriter(pipe);
                // Both timers are auto-reset, so each expiry wakes WaitAny once.
                frameTimer = new WaitableTimer(EventResetMode.AutoReset);
                keepAliveTimer = new WaitableTimer(EventResetMode.AutoReset);
                commandReadStart();
                while (!shutdown)
                {
                    // The array order sets the result: 0 is a command, 1 the frame timer, 2 the
                    // keep-alive timer. When several handles are signalled, the lowest index wins.
                    int waitResult = EventWaitHandle.WaitAny(new WaitHandle[] { commandEvent, frameTimer, keepAliveTimer }, 1000);
                    // Both flags are recomputed each pass, so a command wake leaves them false and
                    // checkSendStreamImage will neither advance playback nor send a timer
                    // keep-alive in that pass.
                    frameReleased = waitResult == 1;
                    keepAliveReleased = waitResult == 2;
                    if (waitResult == WaitHandle.WaitTimeout) continue;
                    if (waitResult == 0)
                    {
                        processCommands();
                        // After commands, the stream is only checked when something is pending, so
                        // a command that changes nothing visible sends nothing.
                        if (playback != null && streamSocketID != 0 && (loading || streamSendImage || streamSendKeepAlive))
                            checkSendStreamImage();
                        continue;
                    }
                    // Timer wakes always reach checkSendStreamImage, which uses frameReleased and
                    // keepAliveReleased to decide what to send.
                    if (playback != null && streamSocketID != 0) checkSendStreamImage();
                }
            }
            finally
            {
                if (pipe != null) pipe.Dispose();
            }
        }

        #region Command + Action Dispatch

        /// <summary>
        /// An empty buffer means no header read is outstanding; commandReadStart relies on this to
        /// avoid starting a second read.
        /// </summary>
        private byte[] readBuffer = new byte[0];

        /// <summary>
        /// Starts an asynchronous read of exactly one CommandPacketHeader, and only when no read is
        /// pending.
        /// </summary>
        private void commandReadStart()
        {
            if (readBuffer.Length == 0)
            {
                readBuffer = new byte[Marshal.SizeOf(typeof(CommandPacketHeader))];
                pipe.BeginRead(readBuffer, 0, readBuffer.Length, commandReadReply, null);
            }
        }

        /// <summary>
        /// Runs on the completion callback. A zero-byte read means the pipe closed and ends the
        /// session. Otherwise the header is unmarshalled, the parameters and data are read
        /// synchronously on the same callback, the packet is queued, and the next header read is
        /// started, so the chain continues until the pipe closes.
        /// </summary>
        private void commandReadReply(IAsyncResult ar)
        {
            CommandPacket packet = new CommandPacket();
            int bytesRead = pipe.EndRead(ar);
            if (bytesRead == 0)
            {
                shutdown = true;
                return;
            }
            // The buffer is pinned only long enough to copy the header struct out of it.
            GCHandle readGCH = GCHandle.Alloc(readBuffer, GCHandleType.Pinned);
            packet.Header = (CommandPacketHeader)Marshal.PtrToStructure(readGCH.AddrOfPinnedObject(), typeof(CommandPacketHeader));
            readGCH.Free();
            if (packet.Header.ParamLength > 0)
            {
                byte[] paramBytes = new byte[packet.Header.ParamLength];
                pipe.Read(paramBytes, 0, packet.Header.ParamLength);
                // UnicodeEncoding is UTF-16 little-endian, so ParamLength counts bytes, two per
                // character.
                packet.Parameters = new UnicodeEncoding().GetString(paramBytes);
            }
            else packet.Parameters = string.Empty;
            // Data is never null; it stays empty when DataLength is zero, which LoadPlayback and
            // AttachSocket receive as given.
            packet.Data = new byte[packet.Header.DataLength];
            if (packet.Header.DataLength > 0) pipe.Read(packet.Data, 0, packet.Header.DataLength);
            commandQueue.Enqueue(packet);
            // Set after Enqueue so the Run thread cannot wake and find the queue still empty.
            commandEvent.Set();
            // Must be cleared before commandReadStart, which only starts a read when the buffer is
            // empty.
            readBuffer = new byte[0];
            commandReadStart();
        }

        /// <summary>
        /// Applies every queued packet in arrival order before the stream is checked.
        /// </summary>
        private void processCommands()
        {
            CommandPacket packet;
            while (commandQueue.TryDequeue(out packet))
                processCommand(packet);
        }

        /// <summary>
        /// Dispatches one packet. Image, Timeline, Info and StartStream carry socket data that
        /// SessionServer turns into a socket ID. Action and Image only change the position when a
        /// playback is loaded, while Timeline and Info answer with a socket error when none is
        /// loaded.
        /// </summary>
        private void processCommand(CommandPacket packet)
        {
            CommandPacketHeader packetHeader = packet.Header;
            byte[] packetData = packet.Data;
            switch (packetHeader.Command)
            {
                default:
                    return;

                case SessionCommand.LoadPlayback:
                    LoadPlayback(packetData);
                    break;

                case SessionCommand.Action:
                    if (playback != null) ProcessAction(packetHeader.Action, packetHeader.Value, packet.Parameters);
                    break;

                case SessionCommand.Image:
                    // The action runs first so the image reflects the new position; a Native
                    // action also makes encodeJPEG return the source JPEG bytes unchanged.
                    if (playback != null) ProcessAction(packetHeader.Action, packetHeader.Value, packet.Parameters);
                    int imageSocketID = server.AttachSocket(packetData);
                    SendSingleImage(imageSocketID, packetHeader.Action == PlaybackAction.Native, packet.Parameters);
                    break;

                case SessionCommand.Timeline:
                    int timelineSocketID = server.AttachSocket(packetData);
                    if (playback != null)
                        SendTimeline(timelineSocketID, packetHeader.Value, packet.Parameters);
                    else server.SendSocketError(timelineSocketID);
                    break;

                case SessionCommand.Info:
                    int infoSocketID = server.AttachSocket(packetData);
                    if (playback != null)
                        SendImageInfo(infoSocketID, packetHeader.Value);
                    else server.SendSocketError(infoSocketID);
                    break;

                case SessionCommand.SetRelease:
                    streamReleaseKey = new ASCIIEncoding().GetString(packetData);
                    break;

                // SetSpeed throws for values above 4, and nothing in this path catches it; after a
                // valid speed the stream is asked for a fresh frame.
                case SessionCommand.SetSpeed:
                    SetSpeed((uint)packetHeader.Value);
                    streamSendImage = true;
                    break;

                case SessionCommand.SetQuality:
                    // The int value is truncated to a byte, so 300 becomes 44. The encoder
                    // settings are reapplied on the next iPeg frame.
                    quality = (byte)packetHeader.Value;
                    streamEncoderResetQuality = true;
                    streamSendImage = true;
                    break;

                case SessionCommand.StartStream:
                    // Each StartStream replaces any earlier stream socket and creates a fresh
                    // encoder, which must build its buffers on the first frame.
                    streamSocketID = server.AttachSocket(packetData);
                    server.StartStream(streamSocketID);
                    streamTypesSupported = (StreamTypes)packet.Header.Value;
                    streamEncoder = new BlockDetectClass();
                    streamEncoderReset = true;
                    HTTPParameters reqParams = new HTTPParameters(packet.Parameters);
                    // TryParse leaves 0 on a missing or bad value, which means no resize for that
                    // side.
                    int.TryParse(reqParams.Value("width", "0"), out streamWidth);
                    int.TryParse(reqParams.Value("height", "0"), out streamHeight);
                    // Run before the first image so the frame uses a type the client supports.
                    DetermineStreamType();
                    streamSendImage = true;
                    break;

                case SessionCommand.EndStream:
                    streamSocketID = 0;
                    playing = false;
                    break;

                case SessionCommand.CloseSession:
                    shutdown = true;
                    break;

                case SessionCommand.None:
                    break;
            }
        }

        /// <summary>
        /// ORs 0x1000 into the command for success or 0x2000 for failure, so a command value of 3
        /// becomes 0x1003 or 0x2003.
        /// </summary>
        private SessionCommand MakeReply(SessionCommand command, bool success)
        {
            return (SessionCommand)((uint)command | (success ? 0x1000u : 0x2000u));
        }

        #endregion

        /// <summary>
        /// Expects ASCII text of at least three CRLF-separated lines: playback type, folder, and a
        /// date parsed with DateTime.Parse in the current culture.
        /// </summary>
        private void LoadPlayback(byte[] data)
        {
            string dataString = new ASCIIEncoding().GetString(data);
            string[] settings = dataString.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            LoadPlayback(settings[0], settings[1], DateTime.Parse(settings[2]));
        }

        /// <summary>
        /// An empty type or "classic" selects Classic; any other type string is passed to
        /// ImgSource. After Load, the edge flags are cleared, the stream type is redetermined
        /// because H264 depends on the new source's capabilities, and the stored speed is reapplied
        /// because SetSpeed's tables depend on both.
        /// </summary>
        private void LoadPlayback(string playbackType, string folder, DateTime date)
        {
            loading = true;
            // Sent before Load blocks the thread, so an attached stream shows the populating image
            // during the load.
            checkSendStreamImage();

            if (playbackType == string.Empty || playbackType == "classic")
                playback = new Classic(folder);
            else
            {
                playback = new ImgSource(playbackType, folder);
                playback.PreviewWindow = IntPtr.Zero;
            }
            playback.Load(date);

            loading = false;
            pastFirst = false;
            pastLast = false;
            DetermineStreamType();
            SetSpeed(speedValue);
            streamSendImage = true;
        }

        /// <summary>
        /// Applies one position or play action and records what the stream must send next through
        /// the shared flags.
        /// </summary>
        private void ProcessAction(PlaybackAction action, int value, string parameterString)
        {
            switch (action)
            {
                default:
                    break;

                case PlaybackAction.None:
                case PlaybackAction.Native:
                    if (action == PlaybackAction.Native) streamEncoderReset = true;
                    streamSendImage = true;
                    break;

                // The checks run in order. For example, at the last frame a Next sets pastLast
                // without moving, so the end image is shown. A following Previous only clears
                // pastLast and shows the last frame again, and the Previous after that moves. A
                // nonzero value gives an explicit step count; otherwise skipCount 4 seeks 5
                // frames, and skipCount -2 calls Seek(direction, true, 2).
                case PlaybackAction.SeekFrameNext:
                case PlaybackAction.SeekFramePrevious:
                    PlaybackDirection forwards = action == PlaybackAction.SeekFrameNext ? PlaybackDirection.Forward : PlaybackDirection.Backward;
                    if (forwards == PlaybackDirection.Forward && pastFirst) pastFirst = false;
                    else
                    if (forwards == PlaybackDirection.Backward && pastLast) pastLast = false;
                    else
                    if (playback.IsAtEnd(forwards))
                    {
                        if (forwards == PlaybackDirection.Forward) pastLast = true;
                        else pastFirst = true;
                    }
                    else
                    if (value != 0)
                        playback.Seek(forwards, (uint)value);
                    else
                    if (skipCount >= 0)
                        playback.Seek(forwards, (uint)(1 + skipCount));
                    else
                        playback.Seek(forwards, true, (uint)Math.Abs(skipCount));
                    streamSendImage = true;
                    break;

                case PlaybackAction.SeekEndFirst:
                case PlaybackAction.SeekEndLast:
                    // SeekEndFirst maps to Backward and SeekEndLast to Forward.
                    playback.SeekEnd(action == PlaybackAction.SeekEndFirst ? PlaybackDirection.Backward : PlaybackDirection.Forward);
                    pastFirst = false;
                    pastLast = false;
                    streamEncoderReset = true;
                    streamSendImage = true;
                    break;

                case PlaybackAction.SeekTime:
                    // The value is read as seconds, so 3725 gives 01:02:05.
                    playback.Time = new TimeSpan(0, 0, value);
                    pastFirst = false;
                    pastLast = false;
                    streamEncoderReset = true;
                    streamSendImage = true;
                    break;

                case PlaybackAction.PlayForwards:
                case PlaybackAction.PlayBackwards:
                    // Playback starts from the timer: it fires once after 10 ms, and
                    // checkSendStreamImage then re-arms it each frame with frameInterval.
                    playingDirection = action == PlaybackAction.PlayForwards ? PlaybackDirection.Forward : PlaybackDirection.Backward;
                    playing = true;
                    frameTimer.Change(10, -1);
                    break;

                case PlaybackAction.Stop:
                    playing = false;
                    // An optional FrameIndex parameter repositions the playback; a bad number or a
                    // failing Seek is ignored and the position stays where it was.
                    HTTPParameters reqParams = new HTTPParameters(parameterString);
                    if (reqParams.Exists("FrameIndex"))
                    {
                        try
                        {
                            int frameIndex = int.Parse(reqParams.Value("FrameIndex"));
                            playback.Seek(frameIndex);
                        }
                        catch { }
                    }
                    // Stopping sends the keep-alive image rather than a new frame.
                    streamSendKeepAlive = true;
                    break;
            }
        }

        /// <summary>
        /// Order of preference: H264 when both the client and the playback allow it, then iPeg,
        /// then JPEG. If the client supports none of these, streamType keeps its previous value.
        /// </summary>
        private void DetermineStreamType()
        {
            if ((streamTypesSupported & StreamTypes.H264) != 0 &&
                playback != null && 
                (playback.Capabilities & PlaybackCapabilities.RealTimeH264Stream) != 0) streamType = StreamTypes.H264;
            else
            if ((streamTypesSupported & StreamTypes.iPeg) != 0) streamType = StreamTypes.iPeg;
            else
            if ((streamTypesSupported & StreamTypes.Jpeg) != 0) streamType = StreamTypes.Jpeg;
        }

        /// <summary>
        /// Chooses frameInterval and skipCount from one of three tables: H264 streams, sources
        /// without HighFrameRate, and all other sources. Results go into locals and are stored only
        /// at the end, so a rejected speed changes nothing. For H264, speed 3 gives an 80 ms base
        /// with real-time pacing and multiplier 2. For a source without HighFrameRate, speed 0
        /// seeks 2 frames every 100 ms. For a HighFrameRate source, speed 2 seeks 10 frames every
        /// 100 ms.
        /// </summary>
        private void SetSpeed(uint speed)
        {
            if (speed < 0 || speed >= 5)
                throw new ArgumentOutOfRangeException("speed", "The speed can only be 0 to 4 inclusive");

            uint interval = 100;
            int skipCount = 0;
            bool realTimeSpeed = false;
            float realTimeMultiplier = 1;

            if (streamType == StreamTypes.H264)
            {
                skipCount = 0;

                switch (speed)
                {
                    case 0:
                        interval = 100;
                        skipCount = -2;
                        break;
                    case 1:
                        interval = 100;
                        skipCount = -1;
                        break;
                    case 2:
                        interval = 40;
                        // With realTimeSpeed set, this interval is only a starting value;
                        // checkSendStreamImage recomputes it from the source frame rate after each
                        // frame.
                        realTimeSpeed = true;
                        break;
                    case 3:
                        interval = 80;
                        realTimeSpeed = true;
                        realTimeMultiplier = 2;
                        break;
                    case 4:
                        interval = 160;
                        realTimeSpeed = true;
                        realTimeMultiplier = 4;
                        break;
                }
            }
            else
            if (playback != null && (playback.Capabilities & PlaybackCapabilities.HighFrameRate) == 0)
            {
                switch (speed)
                {
                    case 0:
                        interval = 100;
                        skipCount = 1;
                        break;
                    case 1:
                        interval = 100;
                        break;
                    case 2:
                        // These sources always step one frame at a time, and the speed only
                        // changes how long each frame is shown.
                        interval = 300;
                        break;
                    case 3:
                        interval = 900;
                        break;
                    case 4:
                        interval = 1500;
                        break;
                }
            }
            else
            {
                // All speeds tick every 100 ms here and differ only in how many frames each Seek
                // covers.
                interval = 100;
                switch (speed)
                {
                    case 0:
                        skipCount = -2;
                        break;
                    case 1:
                        skipCount = -1;
                        break;
                    case 2:
                        skipCount = 9;
                        break;
                    case 3:
                        skipCount = 4;
                        break;
                    case 4:
                        skipCount = 0;
                        break;
                }
            }

            speedValue = speed;
            frameInterval = interval;
            this.skipCount = skipCount;
            this.realTimeSpeed = realTimeSpeed;
            this.realTimeMultiplier = realTimeMultiplier;
        }

        /// <summary>
        /// Decides what, if anything, goes to the stream in this pass. The frame timer is re-armed
        /// first, and a dead socket detaches the stream. When the socket buffer is empty, choices
        /// are made in priority order: loading image, then a play step, then a pending frame
        /// request, then a keep-alive when stopped. The chosen frame is then resolved into a
        /// no-images, end, encoded or error image.
        /// </summary>
        private void checkSendStreamImage()
        {
            bool sendImage = false;
            string replyHeader = string.Empty;
            byte[] replyData = new byte[0];

            // Re-armed before the buffer check, so playback keeps its cadence. A tick that finds
            // the buffer busy does not advance the position.
            if (playing && frameReleased) frameTimer.Change(frameInterval, -1);

            if (streamSocketID != 0 && !server.SocketValid(streamSocketID))
            {
                streamSocketID = 0;
                playing = false;
            }

            // A reply is only queued when the previous one has drained, so a slow client never has
            // more than one pending; unmet requests such as streamSendImage stay set for a later
            // pass.
            if (streamSocketID != 0 && server.BufferEmpty(streamSocketID))
            {
                if (loading)
                {
                    replyData = Resources.populating;
                    replyHeader = "Content-Type: Image/gif\r\nContent-Length: " + replyData.Length + "\r\nX-FrameType: Loading\r\n";
                    streamEncoderReset = true;
                }
                else if (playing && frameReleased)
                {
                    // Uses the same edge rules as ProcessAction. On reaching an end, playback
                    // stops and a keep-alive is requested, and sendImage still becomes true so the
                    // end image is sent.
                    if (playingDirection == PlaybackDirection.Forward && pastFirst) pastFirst = false;
                    else
                    if (playingDirection == PlaybackDirection.Backward && pastLast) pastLast = false;
                    else
                    if (playback.IsAtEnd(playingDirection))
                    {
                        if (playingDirection == PlaybackDirection.Forward) pastLast = true;
                        else pastFirst = true;
                        playing = false;
                        streamSendKeepAlive = true;
                    }
                    else if (skipCount >= 0)
                    {
                        playback.Seek(playingDirection, (uint)(1 + skipCount));
                    }
                    else
                    {
                        playback.Seek(playingDirection, true, (uint)(-skipCount));
                    }

                    sendImage = true;
                }
                else if (streamSendImage)
                {
                    streamSendImage = false;
                    sendImage = true;
                }
                else if (!playing)
                {
                    // The keep-alive goes out either on the ten-second timer or when one was
                    // requested, and sending it re-arms the timer.
                    if (keepAliveReleased || streamSendKeepAlive)
                    {
                        replyData = Resources.keepalive;
                        replyHeader = "Content-Type: Image/gif\r\nContent-Length: " + replyData.Length + "\r\nX-FrameType: Empty\r\n";
                        keepAliveTimer.Change(10000, -1);
                        streamSendKeepAlive = false;
                        streamEncoderReset = true;
                    }
                }
            }

            if (sendImage)
            {
                streamSendImage = false;
                // Each real send pushes the next keep-alive ten seconds later.
                keepAliveTimer.Change(10000, -1);

                // A source with no images stops playback and shows the no-images image, followed
                // by a keep-alive.
                if (!playback.HasImages)
                {
                    replyData = Resources.noimages;
                    replyHeader = "Content-Type: Image/gif\r\nContent-Length: " + replyData.Length + "\r\nX-FrameType: AtEnd\r\n";
                    streamEncoderReset = true;
                    playing = false;
                    streamSendKeepAlive = true;
                }
                else if (pastFirst || pastLast)
                {
                    replyData = Resources.endofimages;
                    replyHeader = "Content-Type: Image/gif\r\nContent-Length: " + replyData.Length + "\r\nX-FrameType: AtEnd\r\n";
                    streamEncoderReset = true;
                }
                else try
                {
                    // Read before encoding so X-FrameTime matches the frame being sent.
                    DateTime frameTime = playback.FullTime;
                    Size feedSize = Size.Empty;
                    string frameTypeHeader;
                    if (streamType == StreamTypes.H264)
                    {
                        // H264 frames come straight from the source, with no resize and no
                        // metadata copy.
                        replyData = playback.GetImageData(ImageFormat.H264);
                        feedSize = playback.Size;
                        frameTypeHeader = "image/h264";
                    }
                    else using (Bitmap image = loadImage(out byte[] jpegData))
                    {
                        feedSize = image.Size;
                            
                        if (streamType == StreamTypes.iPeg)
                        {
                            replyData = encodeStreamiPEG(image, jpegData, out frameTypeHeader);
                        }
                        else
                        {
                            replyData = encodeStreamJpeg(image, jpegData, out frameTypeHeader);
                        }
                    }

                    // X-FrameTime uses HHmmss, so 14:03:09 becomes 140309.
                    replyHeader = "Content-Type: " + frameTypeHeader + "\r\nContent-Length: " + replyData.Length +
                                  "\r\nX-FrameType: Image\r\n" + "X-FrameTime: " + frameTime.ToString("HHmmss") + "\r\n";
                    if (!feedSize.IsEmpty) replyHeader += "X-FeedSize: " + feedSize.Width + "x" + feedSize.Height + "\r\n";
                    // A source that cannot report a frame index simply leaves this header out.
                    try { replyHeader += "X-FrameIndex: " + playback.FrameIndex + "\r\n"; }
                    catch { }

                    // Converts the source frame rate to milliseconds, clamps it to 15–250 and
                    // scales it. For example, 25 fps gives 40 ms, or 80 ms with multiplier 2,
                    // while 2 fps gives 500, clamped to 250, which becomes 1000 with multiplier 4.
                    // The timer was already re-armed at the top of this pass, so the new interval
                    // applies from the next frame.
                    if (realTimeSpeed)
                    {
                        float frameRate = playback.RealTimeFrameRate;
                        uint interval = (uint)(1000 / frameRate);
                        if (interval < 15) interval = 15;
                        if (interval > 250) interval = 250;
                        frameInterval = (uint)(interval * realTimeMultiplier);
                    }
                }
                catch(Exception ex)
                {
                    Logging.LogEntry("Error retrieving a frame from the image source: " + ex.Message,
                        LogFeatures.Preferences, LogStatus.GeneralError);
                    replyData = Resources.corrupt;
                    replyHeader = "Content-Type: Image/gif\r\nContent-Length: " + replyData.Length + "\r\nX-FrameType: AtEnd\r\n";
                    streamEncoderReset = true;
                }
            }

            // Nothing is sent when no branch chose a reply; every reply that is sent carries the
            // release key.
            if (replyHeader != string.Empty)
            {
                replyHeader += "X-FrameControl: " + streamReleaseKey + "\r\n";
                server.SendStreamReply(streamSocketID, replyHeader, replyData);
            }
        }

        private void SendSingleImage(int socketID)
        {
            SendSingleImage(socketID, false, "");
        }
        
        /// <summary>
        /// Answers a one-off image request. The loading, no-images and end states get status
        /// bitmaps; a frame is sent as JPEG through encodeJPEG, and any error while loading or
        /// encoding is logged and answered with the corrupt image.
        /// </summary>
        private void SendSingleImage(int socketID, bool nativeImage, string parameters)
        {
            string contentType;
            byte[] data;

            if (playback == null || loading)
            {
                data = Resources.populating_status;
                contentType = "Content-Type: image/bmp\r\n" + "Content-Length: " + data.Length + "\r\n";
            }
            else if (!playback.HasImages)
            {
                data = Resources.noimages_status;
                contentType = "Content-Type: image/bmp\r\n" + "Content-Length: " + data.Length + "\r\n";
            }
            else if (pastFirst || pastLast)
            {
                data = Resources.endofimages_status;
                contentType = "Content-Type: image/bmp\r\n" + "Content-Length: " + data.Length + "\r\n";
            }
            else
            {
                try
                {
                    using (Bitmap image = loadImage(out byte[] jpegData))
                    {
                        data = encodeJPEG(image, jpegData, nativeImage, parameters);
                    }
                    contentType = "Content-Type: image/jpeg\r\n" + "Content-Length: " + data.Length + "\r\n";
                }
                catch(Exception ex)
                {
                    Logging.LogEntry("Error retrieving a frame from the image source: " + ex.Message,
                        LogFeatures.Preferences, LogStatus.GeneralError);
                    data = Resources.corrupt;
                    contentType = "Content-Type: image/bmp\r\n" + "Content-Length: " + data.Length + "\r\n";
                }
            }

            server.SendSocketReply(socketID, contentType, data);
        }

        /// <summary>
        /// Renders the playback timeline at the requested size. Format 0 is BMP, 1 GIF and 2 JPEG;
        /// any other value throws. Without width and height the strip is 480 by 12, plus 4 on each
        /// side when showframe is set to anything but "0".
        /// </summary>
        private void SendTimeline(int socketID, int formatValue, string parameterString)
        {
            System.Drawing.Imaging.ImageFormat format;
            switch (formatValue)
            {
                case 0: format = System.Drawing.Imaging.ImageFormat.Bmp; break;
                case 1: format = System.Drawing.Imaging.ImageFormat.Gif; break;
                case 2: format = System.Drawing.Imaging.ImageFormat.Jpeg; break;
                default:
                    throw new ArgumentOutOfRangeException("formatValue", "The format value is invalid.");
            }
            HTTPParameters reqParams = new HTTPParameters(parameterString);
            bool showFrame = reqParams.Exists("showframe") && reqParams.Value("showframe") != "0";
            int width, height;
            if (!reqParams.Exists("width") || !int.TryParse(reqParams.Value("width"), out width)) width = 480 + (showFrame ? 4 : 0);
            if (!reqParams.Exists("height") || !int.TryParse(reqParams.Value("height"), out height)) height = 12 + (showFrame ? 4 : 0);

            Image image;
            if (!showFrame)
            {
                image = playback.TimelineImage(new Size(width, height));
            }
            else
            {
                // With a frame, the strip is 4 pixels smaller and drawn at (2,2); for example, 484
                // by 16 holds a 480 by 12 strip inside a two-pixel border.
                Image stripImage = playback.TimelineImage(new Size(width - 4, height - 4));
                image = new Bitmap(width, height);
                Graphics graphics = Graphics.FromImage(image);
                graphics.DrawImageUnscaled(stripImage, new Point(2, 2));
                // Gray and DimGray lines trace the top and left edges, and Silver and White trace
                // the bottom and right, one pixel per line.
                graphics.DrawLines(Pens.Gray, new Point[] { new Point(0, height - 2), new Point(0, 0), new Point(width - 2, 0) });
                graphics.DrawLines(Pens.DimGray, new Point[] { new Point(1, height - 3), new Point(1, 1), new Point(width - 3, 1) });
                graphics.DrawLines(Pens.Silver, new Point[] { new Point(1, height - 2), new Point(width - 2, height - 2), new Point(width - 2, 1) });
                graphics.DrawLines(Pens.White, new Point[] { new Point(0, height - 1), new Point(width - 1, height - 1), new Point(width - 1, 0) });
                graphics.Dispose();
                stripImage.Dispose();
            }
            EncoderParameters jpegFormatParameters = null;
            // Only JPEG gets an explicit quality of 100 through the codec lookup; BMP and GIF use
            // the default Save.
            if (format == System.Drawing.Imaging.ImageFormat.Jpeg)
            {
                jpegFormatParameters = new EncoderParameters();
                jpegFormatParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
            }
            MemoryStream ms = new MemoryStream();
            if (jpegFormatParameters == null)
            {
                image.Save(ms, format);
            }
            else
            {
                ImageCodecInfo imageCodec = getImageCodec(format);
                image.Save(ms, imageCodec, jpegFormatParameters);
            }
            image.Dispose();
            byte[] imageData = ms.ToArray();
            string contentType = string.Empty;
            if (format == System.Drawing.Imaging.ImageFormat.Bmp) contentType = "image/bmp";
            else
            if (format == System.Drawing.Imaging.ImageFormat.Gif) contentType = "image/gif";
            else
            if (format == System.Drawing.Imaging.ImageFormat.Jpeg) contentType = "image/jpeg";
            // This overload receives the bare MIME type, whereas SendSingleImage passes a full
            // header block.
            server.SendSocketReply(socketID, imageData, contentType);
        }

        /// <summary>
        /// Format 0 returns the frame time as plain text in the sortable yyyy-MM-ddTHH:mm:ss
        /// pattern. Format 1 returns XML whose frame is marked invalid while past either end. Other
        /// values send an empty body with an empty type.
        /// </summary>
        private void SendImageInfo(int socketID, int infoFormat)
        {
            byte[] infoData = new byte[0];
            string infoType = string.Empty;

            switch (infoFormat)
            {
                case 0:
                    infoData = new ASCIIEncoding().GetBytes(playback.FullTime.ToString("s"));
                    infoType = "text/plain";
                    break;
                case 1:
                    string xmlInfo = "<info>";
                    if (pastFirst || pastLast)
                    {
                        xmlInfo += "<frame valid=\"false\" />";
                    }
                    else
                    {
                        xmlInfo += "<frame valid=\"true\">";
                        xmlInfo += "<time>" + playback.FullTime.ToString("s") + "</time>";
                        xmlInfo += "</frame>";
                    }
                    xmlInfo += "</info>";
                    infoData = new ASCIIEncoding().GetBytes(xmlInfo);
                    infoType = "text/xml";
                    break;
            }

            server.SendSocketReply(socketID, infoData, infoType);
        }

        private Bitmap loadImage()
        {
            byte[] jpegData;
            return loadImage(out jpegData);
        }

        /// <summary>
        /// Tries the source's JPEG first and falls back to a packed DIB on any failure.
        /// Rotate180FlipX amounts to a vertical flip, so the JPEG bitmap's rows match the DIB path,
        /// which wraps the rows in stored order; both JPEG encoders flip again before saving.
        /// </summary>
        private Bitmap loadImage(out byte[] jpegData)
        {
            try
            {
                byte[] data = playback.GetImageData(ImageFormat.JPEG);
                jpegData = data;
                MemoryStream ms = new MemoryStream(data);
                Bitmap image = new Bitmap(ms);
                image.RotateFlip(RotateFlipType.Rotate180FlipX);
                return image;
            }
            catch
            {
                byte[] data = playback.GetImageData(ImageFormat.PackedDIB);
                GCHandle gch = GCHandle.Alloc(data, GCHandleType.Pinned);
                BitmapData bd = new BitmapData();
                using (BinaryReader br = new BinaryReader(new MemoryStream(data)))
                {
                    // The code takes width and height as the second and third 32-bit fields and
                    // the pixels as starting at byte 40 with 32 bits each, so a width of 640 gives
                    // a stride of 2560.
                    br.ReadInt32();
                    bd.Width = br.ReadInt32();
                    bd.Height = br.ReadInt32();
                    bd.PixelFormat = PixelFormat.Format32bppRgb;
                    bd.Stride = bd.Width * 4;
                    bd.Scan0 = Marshal.UnsafeAddrOfPinnedArrayElement(data, 40);
                }
                // The DIB is copied, as a Bitmap made on the buffer reads it only while it is pinned.
                Bitmap dib = new Bitmap(bd.Width, bd.Height, bd.Stride, bd.PixelFormat, bd.Scan0);
                Bitmap image = new Bitmap(dib);
                dib.Dispose();
                gch.Free();
                // An empty array tells callers there is no source JPEG to return unchanged or read
                // metadata from.
                jpegData = new byte[0];
                return image;
            }
        }

        /// <summary>
        /// Produces one stream packet through the BlockDetect encoder. Frames are resized as
        /// requested; for example, 640 by 480 with only streamWidth 320 becomes 320 by 240. Encoder
        /// buffers are rebuilt on a reset or a size change, and a rebuild always reapplies quality.
        /// Source JPEG metadata is appended to the output.
        /// </summary>
        private byte[] encodeStreamiPEG(Bitmap image, byte[] jpegData, out string contentType)
        {
            byte[] metadata = new byte[0];
            if (jpegData.Length > 0) metadata = readMetadata(jpegData);

            Size resizeTo = Size.Empty;
            if (streamWidth > 0 || streamHeight > 0)
            {
                if (streamWidth > 0 && streamHeight > 0) resizeTo = new Size(streamWidth, streamHeight);
                else
                if (streamWidth > 0) resizeTo = new Size(streamWidth, (int)(image.Height * ((float)streamWidth / image.Width)));
                else
                if (streamHeight > 0) resizeTo = new Size((int)(image.Width * ((float)streamHeight / image.Height)), streamHeight);
            }
            Bitmap resized = null;
            if (!resizeTo.IsEmpty) image = resized = new Bitmap(image, resizeTo);
            if (streamEncoderReset || streamEncoderSize != image.Size)
            {
                streamEncoder.MakeBuffers((short)image.Width, (short)image.Height);
                streamEncoderReset = false;
                streamEncoderSize = image.Size;
                streamEncoderResetQuality = true;
            }
            if (streamEncoderResetQuality)
            {
                // Quality accepts either a level from 1 to 5 or a percentage band. The default 25
                // falls in 16–35, giving EncodingQuality 33, IFrameEncodingQuality 25 and
                // IFrameLevel 50. Bands 4 and 5 leave EncodingQuality as it was, and values from
                // 101 to 255 match no band and change nothing.
                if (quality == 1 || (quality >= 6 && quality <= 15))
                {
                    streamEncoder.EncodingQuality = 28;
                    streamEncoder.IFrameEncodingQuality = 20;
                    streamEncoder.IFrameLevel = 50;
                }
                else
                if (quality == 2 || (quality >= 16 && quality <= 35))
                {
                    streamEncoder.EncodingQuality = 33;
                    streamEncoder.IFrameEncodingQuality = 25;
                    streamEncoder.IFrameLevel = 50;
                }
                else
                if (quality == 3 || (quality >= 36 && quality <= 65))
                {
                    streamEncoder.EncodingQuality = 38;
                    streamEncoder.IFrameEncodingQuality = 30;
                    streamEncoder.IFrameLevel = 50;
                }
                else
                if (quality == 4 || (quality >= 66 && quality <= 85))
                {
                    streamEncoder.IFrameEncodingQuality = 50;
                    streamEncoder.IFrameLevel = 0;
                }
                else
                if (quality == 5 || (quality >= 86 && quality <= 100) || quality == 0)
                {
                    streamEncoder.IFrameEncodingQuality = 75;
                    streamEncoder.IFrameLevel = 0;
                }
                streamEncoderResetQuality = false;
            }
            // Locked as 32-bit RGB, and the scan address is handed to the encoder as an int.
            BitmapData bdata = image.LockBits(new Rectangle(Point.Empty, image.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
            streamEncoder.ProcessData((int)bdata.Scan0);
            image.UnlockBits(bdata);
            if (resized != null) resized.Dispose();
            byte[] data = new byte[0];
            // Packet type 1 joins the iPeg header and payload buffers, and is empty when no blocks
            // changed. Type 0 is a plain JPEG taken from buffer 6. Any other type throws, and
            // checkSendStreamImage answers with the corrupt image.
            switch (streamEncoder.PacketType)
            {
                case 1:
                    if (streamEncoder.TotalTransmitBlocks > 0)
                    {
                        data = new byte[streamEncoder.IPEGHeaderLen + streamEncoder.IPEGPacketSize];
                        Marshal.Copy((IntPtr)streamEncoder.get_MemPointer(5), data, 0, streamEncoder.IPEGHeaderLen);
                        Marshal.Copy((IntPtr)streamEncoder.get_MemPointer(6), data, streamEncoder.IPEGHeaderLen, streamEncoder.IPEGPacketSize);
                    }
                    contentType = "image/ipeg";
                    break;

                case 0:
                    if (streamEncoder.get_MemPointer(6) > 0)
                    {
                        data = new byte[streamEncoder.IPEGPacketSize];
                        Marshal.Copy((IntPtr)streamEncoder.get_MemPointer(6), data, 0, streamEncoder.IPEGPacketSize);
                    }
                    contentType = "image/jpeg";
                    break;

                default:
                    throw new Exception(@"iPEG encoder returned a packet type of " + streamEncoder.PacketType);
            }

            if (metadata.Length > 0) addMetadata(ref data, metadata);
            return data;
        }

        /// <summary>
        /// Same resize rules as encodeStreamiPEG, followed by GDI+ JPEG encoding at the session
        /// quality. RotateFlip changes the bitmap in place; with no resize that is the caller's
        /// bitmap, which checkSendStreamImage disposes right after.
        /// </summary>
        private byte[] encodeStreamJpeg(Bitmap image, byte[] jpegData, out string contentType)
        {
            byte[] metadata = new byte[0];
            if (jpegData.Length > 0) metadata = readMetadata(jpegData);
            Size resizeTo = Size.Empty;
            if (streamWidth > 0 || streamHeight > 0)
            {
                if (streamWidth > 0 && streamHeight > 0) resizeTo = new Size(streamWidth, streamHeight);
                else
                if (streamWidth > 0) resizeTo = new Size(streamWidth, (int)(image.Height * ((float)streamWidth / image.Width)));
                else
                if (streamHeight > 0) resizeTo = new Size((int)(image.Width * ((float)streamHeight / image.Height)), streamHeight);
            }
            Bitmap resized = null;
            if (!resizeTo.IsEmpty) image = resized = new Bitmap(image, resizeTo);

            byte[] data;
            using (MemoryStream ms = new MemoryStream())
            {
                byte q = quality;
                if (q == 0) q = 85;
                EncoderParameters eps = new EncoderParameters();
                eps.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)q);
                image.RotateFlip(RotateFlipType.Rotate180FlipX);
                image.Save(ms, getImageCodec(System.Drawing.Imaging.ImageFormat.Jpeg), eps);
                data = ms.ToArray();
            }
            if (resized != null) resized.Dispose();
            contentType = "image/jpeg";

            if (metadata.Length > 0) addMetadata(ref data, metadata);
            return data;
        }

        /// <summary>
        /// Returns the source JPEG bytes unchanged when a native image is requested, or when
        /// quality is 0 and no full width and height are given; otherwise it re-encodes. With the
        /// default quality 25 it always re-encodes. Resizing needs both width and height. A
        /// non-numeric width or height throws here, and SendSingleImage answers with the corrupt
        /// image.
        /// </summary>
        private byte[] encodeJPEG(Bitmap image, byte[] jpegData, bool nativeImage, string parameterString)
        {
            HTTPParameters reqParams = new HTTPParameters(parameterString);
            bool encodeToJpeg = !nativeImage &&
                (quality != 0 || (int.Parse(reqParams.Value("width", "0")) > 0 && int.Parse(reqParams.Value("height", "0")) > 0));
            if (jpegData.Length > 0 && !encodeToJpeg) return jpegData;
            byte[] metadata = new byte[0];
            if (jpegData.Length > 0) metadata = readMetadata(jpegData);
            byte[] resultData;
            Bitmap resized = null;
            if (int.Parse(reqParams.Value("width", "0")) > 0 && int.Parse(reqParams.Value("height", "0")) > 0)
                image = resized = new Bitmap(image, new Size(int.Parse(reqParams.Value("width")), int.Parse(reqParams.Value("height"))));
            using (MemoryStream ms = new MemoryStream())
            {
                byte q = quality;
                if (q == 0) q = 85;
                EncoderParameters eps = new EncoderParameters();
                eps.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)q);
                image.RotateFlip(RotateFlipType.Rotate180FlipX);
                image.Save(ms, getImageCodec(System.Drawing.Imaging.ImageFormat.Jpeg), eps);
                resultData = ms.ToArray();
            }
            if (resized != null) resized.Dispose();
            if (metadata.Length > 0) addMetadata(ref resultData, metadata);
            return resultData;
        }

        /// <summary>
        /// Returns the first installed encoder whose format GUID matches; the exception text names
        /// JPEG whatever format was requested.
        /// </summary>
        private ImageCodecInfo getImageCodec(System.Drawing.Imaging.ImageFormat format)
        {
            foreach (ImageCodecInfo ici in ImageCodecInfo.GetImageEncoders())
                if (ici.FormatID == format.Guid)
                    return ici;
            throw new Exception("JPEG encoder not found.");
        }

        /// <summary>
        /// Reads the metadata segment nearest the end of a JPEG. The two bytes after the marker are
        /// a big-endian length that counts themselves, so 0x00 0x12 gives 18 and copies 16 payload
        /// bytes. Only a marker within the last 1024 bytes is used.
        /// </summary>
        private byte[] readMetadata(byte[] jpegData)
        {
            if (jpegData.Length == 0) return new byte[0];
            int metadataIndex = findJPEGMarker(jpegData, metadataMarker) + 2;
            if (metadataIndex < jpegData.Length - 1024) return new byte[0];
            if (metadataIndex == jpegData.Length - 2) return new byte[0];
            // The cast to short turns lengths of 0x8000 and above negative, and the check below
            // rejects them along with empty segments.
            int dataLength = (short)((jpegData[metadataIndex] << 8) | jpegData[metadataIndex + 1]);
            if (dataLength < 2) return new byte[0];
            if (dataLength == 2) return new byte[0];

            byte[] allData = new byte[dataLength - 2];
            Array.Copy(jpegData, metadataIndex + 2, allData, 0, dataLength - 2);
            return allData;
        }

        /// <summary>
        /// Appends metadata after the last end-of-image marker (FF D9). The old D9 becomes the
        /// metadata marker, followed by the length and payload, and a new FF D9 closes the data.
        /// For example, 1000 bytes ending in FF D9 plus 10 metadata bytes grow to 1014: byte 999
        /// becomes the marker, 1000–1001 hold 0x000C, 1002–1011 the payload and 1012–1013 the new
        /// FF D9.
        /// </summary>
        private void addMetadata(ref byte[] imageData, byte[] metadata)
        {
            int insertIndex = findJPEGMarker(imageData, 0xD9) + 2;
            Array.Resize(ref imageData, imageData.Length + metadata.Length + 4);
            imageData[insertIndex - 1] = metadataMarker;
            imageData[insertIndex] = (byte)(((metadata.Length + 2) & 0xFF00) >> 8);
            imageData[insertIndex + 1] = (byte)((metadata.Length + 2) & 0xFF);
            Array.Copy(metadata, 0, imageData, insertIndex + 2, metadata.Length);
            imageData[imageData.Length - 2] = 255;
            imageData[imageData.Length - 1] = 217;
        }

        /// <summary>
        /// Scans backwards and returns the index of the 0xFF byte of the last matching pair, or -1
        /// when there is none; the backward scan is what lets readMetadata find a segment appended
        /// at the end.
        /// </summary>
        private int findJPEGMarker(byte[] jpegData, byte marker)
        {
            for (int i = jpegData.Length - 2; i >= 0; i--)
                if (jpegData[i] == 255 && jpegData[i + 1] == marker)
                    return i;
            return -1;
        }
    }
}
