using System;
using System.Runtime.InteropServices;

namespace IRC
{
    /// <summary>
    /// The user32 calls that WindowControl makes on its message boxes. Under Mono, user32 is the
    /// stand-in built from stubs/user32.c.
    /// </summary>
    public class Win32
    {
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        public static extern int GetScrollPos(IntPtr hWnd, int nBar);
    }
}
