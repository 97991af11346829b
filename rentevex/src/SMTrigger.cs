/*
 * Stores a wparam and lparam pair as raw IntPtr values without interpreting them.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Management;

namespace rentevex
{
	public class SMTrigger
	{
		public IntPtr lparam;
		public IntPtr wparam;
		public SMTrigger(IntPtr wparam,IntPtr lparam)
		{
			this.lparam = lparam;
			this.wparam = wparam;
		}
	}
}
