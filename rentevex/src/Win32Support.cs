/*
 * Wraps user32 calls as static imports and caches registered window message ids per name.
 * RegisterWindowMessage calls the native function only the first time a name is seen and answers
 * from a shared table after that. DoExitWin always adds the force flag before ending the session.
 */
using System;
using System.Runtime.InteropServices;

namespace rentevex
{
	/// <summary>
	/// user32 calls for window focus, window messages and leaving Windows.
	/// </summary>
	public class Win32Support
	{
		[DllImport("user32.dll")]
		public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);
		[DllImport("user32.dll")]
		public static extern IntPtr SetActiveWindow(IntPtr hWnd);
		[DllImport("user32.dll")]
		public static extern IntPtr SetFocus(IntPtr hWnd);
		[DllImport("user32.dll")]
		public static extern IntPtr GetWindowThreadProcessId(IntPtr hWnd, IntPtr lpdwProcessId);
		[DllImport("user32.dll")]
		public static extern int AttachThreadInput(IntPtr idAttach, IntPtr idAttachTo, int fAttach);
		[DllImport("user32.dll")]
		public static extern IntPtr GetForegroundWindow();
		[DllImport("user32.dll", EntryPoint="RegisterWindowMessage")]
		private static extern int RegisterWindowMessageNative(string lpString);
		[DllImport("user32.dll")]
		private static extern bool ExitWindowsEx(int uFlags, int dwReason);

		/// <summary>
		/// Maps each message name to its id; it is shared by all threads and guarded by locking on
		/// itself.
		/// </summary>
		private static System.Collections.Hashtable messages = new System.Collections.Hashtable();

		/// <summary>
		/// Registered once per name; later calls answer from the table.
		/// </summary>
		public static int RegisterWindowMessage(string name)
		{
			// The lock keeps the check and the store together, so two threads asking for a new
			// name get one stored id.
			lock(messages)
			{
				if(!messages.ContainsKey(name))
					messages[name] = RegisterWindowMessageNative(name);
				return (int)messages[name];
			}
		}

		public const int EWX_SHUTDOWN = 0x01;
		public const int EWX_REBOOT = 0x02;
		public const int EWX_FORCE = 0x04;

		/// <summary>
		/// 1 shuts the machine down, 2 reboots it.
		/// </summary>
		public static bool DoExitWin(int flag)
		{
			// EWX_FORCE is always ORed in, so a flag of 1 becomes 0x05 and applications are ended
			// without being asked; the reason code is 0.
			return ExitWindowsEx(flag | EWX_FORCE, 0);
		}
	}
}
