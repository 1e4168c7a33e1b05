using System;
using System.Runtime.InteropServices;

namespace PPSign_WPF_Wrapper
{
    /// <summary>
    /// Calls into user32.dll and the structures exchanged with the parent program.
    /// </summary>
    internal static class Win32
    {
        public const int HWND_MESSAGE = -3;
        public const int WM_COPYDATA = 0x004A;

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint RegisterWindowMessage(string lpString);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref COPYDATASTRUCT_STRING lParam);

        /// <summary>
        /// A received WM_COPYDATA; lpData points at cbData bytes of the sender's payload.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        /// <summary>
        /// A WM_COPYDATA sent to the parent whose payload is a null-terminated UTF-16 string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT_STRING
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RGBA
        {
            public byte R;
            public byte G;
            public byte B;
            public byte A;
        }

        /// <summary>
        /// The StartSign payload. WM_COPYDATA copies only cbData bytes, so everything is inline:
        /// 1244 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SIGN_PARAM
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string InputFile;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string OutputFile;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string Password;
            public int StrokeThickness;
            public RGBA StrokeColor;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public RGBA[] FingerPrintColors;
            public Guid SessionId;
            [MarshalAs(UnmanagedType.Bool)]
            public bool ShowSignRect;
            public int InputFileType;
            [MarshalAs(UnmanagedType.Bool)]
            public bool EnableDateTimeInfo;
        }
    }
}
