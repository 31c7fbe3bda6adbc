/*
 * P/Invoke declarations for thread-local Windows hooks: install a hook on the current thread, pass
 * messages on to the next hook, and read the mouse data a hook receives.
 */
using System;
using System.Runtime.InteropServices;

namespace norsatra.testmaker.question.import.utils
{
    /// <summary>
    /// Windows hook declarations used by WindowsHooksCustom.
    /// </summary>
    public class SafeNativeMethods
    {
        public const int WH_KEYBOARD = 2;
        public const int WH_MOUSE = 7;

        /// <summary>
        /// The delegate handed to SetWindowsHookEx must stay referenced while the hook is
        /// installed, or the garbage collector may free it while Windows still calls it.
        /// </summary>
        public delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        public enum WindowMessages : uint
        {
            EMPTY = 0,
            WM_LBUTTONDOWN = 0x0201
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Point
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// Field order and types follow the Win32 MOUSEHOOKSTRUCTEX layout; Sequential keeps that
        /// order for marshalling.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MouseHookStructEx
        {
            public Point pt;
            public IntPtr hwnd;
            public uint wHitTestCode;
            public IntPtr dwExtraInfo;
            public uint mouseData;
        }

        [DllImport("user32.dll")]
        public static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll")]
        public static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        public static extern int GetCurrentThreadId();
    }
}
