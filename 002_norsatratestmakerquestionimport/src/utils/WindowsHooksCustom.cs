/*
 * Installs mouse and keyboard hooks for the calling thread and reports left-button presses through
 * a static event. UnhookWindowsHooks removes both hooks by the handles that SetWindowsHooks
 * stored. Both callbacks always pass the message on to the next hook.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using HookProc = norsatra.testmaker.question.import.utils.SafeNativeMethods.HookProc;

namespace norsatra.testmaker.question.import.utils
{
    class WindowsHooksCustom
    {
        //Declare a Global hook routine 
        public static HookProc _mouseProc;
        /// <summary>
        /// The delegates are kept in static fields so the garbage collector cannot collect them
        /// while native code still calls them.
        /// </summary>
        public static HookProc _keyboardProc;

        public delegate void WindowMessagesHandler(SafeNativeMethods.WindowMessages eventName);

        /// <summary>
        /// These are the hook handles from SetWindowsHookEx, used both for unhooking and in
        /// CallNextHookEx.
        /// </summary>
        static IntPtr _hookIdMouse = IntPtr.Zero;
        static IntPtr _hookIdKeyboard = IntPtr.Zero;

        public static event WindowMessagesHandler WindowMessagesEvent;

        public static void SetWindowsHooks()
        {
            _mouseProc = new HookProc(MouseHookCallback);
            _keyboardProc = new HookProc(KeyboardHookCallback);
            // A thread id with a zero module handle makes these thread hooks, so only messages for
            // this thread arrive.
            uint threadId = (uint)SafeNativeMethods.GetCurrentThreadId();
            _hookIdMouse = SafeNativeMethods.SetWindowsHookEx(SafeNativeMethods.WH_MOUSE, _mouseProc, IntPtr.Zero, threadId);
            _hookIdKeyboard = SafeNativeMethods.SetWindowsHookEx(SafeNativeMethods.WH_KEYBOARD, _keyboardProc, IntPtr.Zero, threadId);
        }

        public static void UnhookWindowsHooks()
        {
            SafeNativeMethods.UnhookWindowsHookEx(_hookIdKeyboard);
            SafeNativeMethods.UnhookWindowsHookEx(_hookIdMouse);
        }

        private static IntPtr MouseHookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // A negative nCode means the message must be passed on without being processed.
            if (nCode >= 0)
            {
                var mouseHookStructEx = (SafeNativeMethods.MouseHookStructEx)Marshal.PtrToStructure(lParam, typeof(SafeNativeMethods.MouseHookStructEx));
                // For WH_MOUSE, wParam carries the mouse message id, and only WM_LBUTTONDOWN
                // raises the event.
                var windowMessages = (SafeNativeMethods.WindowMessages)(uint)(int)wParam;
                if (windowMessages == SafeNativeMethods.WindowMessages.WM_LBUTTONDOWN)
                {
                    if (WindowMessagesEvent != null)
                    {
                        WindowMessagesEvent(windowMessages);
                    }
                    Debug.WriteLine("{0} event detected at position {1} - {2}", windowMessages, mouseHookStructEx.pt.X, mouseHookStructEx.pt.Y);
                }
            }
            // Forwarding keeps later hooks in the chain and the normal handling of the click
            // working.
            return SafeNativeMethods.CallNextHookEx(_hookIdMouse, nCode, wParam, lParam);
        }

        private static IntPtr KeyboardHookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {           
            // Key events are only logged; no event is raised for them.
            if (nCode >= 0)
            {
                Debug.WriteLine("Key event detected.");
            }
            return SafeNativeMethods.CallNextHookEx(_hookIdKeyboard, nCode, wParam, lParam);
        }
    }
}
