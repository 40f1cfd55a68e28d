/*
 * Wraps user32 functions for finding another program's window and handing it text. Callers
 * enumerate top-level windows with EnumWindows, then read each window's title and owning process
 * id. SendStringMessage passes a string through WM_COPYDATA, which Windows copies into the
 * receiving process.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace pelvovo.Common
{
    public static class User32
    {
        public delegate bool EnumWindowsProc(int hwnd, int lParam);

        struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        const int WM_COPYDATA = 0x004A;

        [DllImport("user32.dll")]
        public static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);

        [DllImport("user32.dll")]
        public static extern int GetWindowThreadProcessId(IntPtr hWnd, out int processId);

        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        // Sends text to the window as WM_COPYDATA: the string and its terminating null.
        public static IntPtr SendStringMessage(int hwnd, string text, int wParam)
        {
            // cbData counts the text's bytes in the system default encoding plus one for the
            // terminator the LPStr marshalling appends, so "tel:3" gives 6.
            COPYDATASTRUCT data = new COPYDATASTRUCT { cbData = Encoding.Default.GetByteCount(text) + 1, lpData = text };
            // SendMessage returns only after the target window has handled the message, so the
            // marshalled buffer stays valid for the whole exchange.
            return SendMessage(new IntPtr(hwnd), WM_COPYDATA, new IntPtr(wParam), ref data);
        }
    }
}
