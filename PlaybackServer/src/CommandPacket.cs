using System;
using System.Runtime.InteropServices;

namespace dorraNo.Console.Playback.Server
{
    /// <summary>
    /// The commands the console sends over the session's pipe.
    /// </summary>
    public enum SessionCommand : uint
    {
        None = 0,
        LoadPlayback = 1,
        Action = 2,
        Image = 3,
        Timeline = 4,
        Info = 5,
        SetRelease = 6,
        SetSpeed = 7,
        SetQuality = 8,
        StartStream = 9,
        EndStream = 10,
        CloseSession = 11
    }

    /// <summary>
    /// The playback actions of the Action and Image commands.
    /// </summary>
    public enum PlaybackAction : int
    {
        None = 0,
        Native = 1,
        SeekFrameNext = 2,
        SeekFramePrevious = 3,
        SeekEndFirst = 4,
        SeekEndLast = 5,
        SeekTime = 6,
        PlayForwards = 7,
        PlayBackwards = 8,
        Stop = 9
    }

    /// <summary>
    /// The stream formats a client takes.
    /// </summary>
    [Flags]
    public enum StreamTypes : int
    {
        Jpeg = 0x1,
        iPeg = 0x2,
        H264 = 0x4
    }

    /// <summary>
    /// The fixed-size start of every packet on the pipe; ParamLength bytes of UTF-16 parameters
    /// and DataLength bytes of data follow it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CommandPacketHeader
    {
        public SessionCommand Command;
        public PlaybackAction Action;
        public int Value;
        public int ParamLength;
        public int DataLength;
    }

    public class CommandPacket
    {
        public CommandPacketHeader Header;
        public string Parameters;
        public byte[] Data;
    }
}
