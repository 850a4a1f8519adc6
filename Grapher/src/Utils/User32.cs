using System;
using System.Runtime.InteropServices;

namespace dorraNo.Utils {
	/// <summary>
	/// The user32 calls the Grapher makes.
	/// </summary>
	internal static class User32 {
		public const int WM_NCLBUTTONDOWN = 0x00A1;

		/// <summary>
		/// Without SetLastError = true, Marshal.GetLastWin32Error after these calls does not report
		/// their failure.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool ReleaseCapture();
	}
}
