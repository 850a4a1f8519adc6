using System;
using System.Runtime.InteropServices;

namespace ICIMAGESOURCELib
{
    /// <summary>
    /// The image source's playback interface, as ImgSource drives it: an ActiveX image source
    /// created from its ProgID, given the recording folder, then sent PlaybackCommand values.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    internal interface IICImgSource2
    {
        void Initialise();

        string DiskStreamPath { get; set; }

        /// <summary>
        /// A combination of PlaybackCaps flags.
        /// </summary>
        int PlaybackCaps { get; }

        /// <summary>
        /// The kind of source; 0 when undefined.
        /// </summary>
        int UUID { get; }

        /// <summary>
        /// The window the source renders into, as a 32-bit handle.
        /// </summary>
        int PlaybackWnd { get; set; }

        int XRes { get; }

        int YRes { get; }

        void SendPlayCmd(int Cmd, int CmdData);

        [return: MarshalAs(UnmanagedType.Struct)]
        object get_PlaybackData(int Cmd);

        void set_ParamValue(int Param, [MarshalAs(UnmanagedType.Struct)] object Value);

        void UnregisterFeed();
    }

    /// <summary>
    /// Offered by sources with PLAYBACK_INPLACE_ZOOMING: the area of the image to show.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    internal interface IICInPlaceZooming
    {
        void SetZoomArea(int Left, int Top, int Width, int Height);
    }

    /// <summary>
    /// The Win32 SYSTEMTIME layout in which the source reports frame times.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SYSTEMTIME
    {
        public ushort wYear;
        public ushort wMonth;
        public ushort wDayOfWeek;
        public ushort wDay;
        public ushort wHour;
        public ushort wMinute;
        public ushort wSecond;
        public ushort wMilliseconds;

        public DateTime ToDateTime()
        {
            return new DateTime(wYear, wMonth, wDay, wHour, wMinute, wSecond, wMilliseconds);
        }
    }
}
