using System;

namespace XPluginSDK
{
	/// <summary>
	/// Kinds of host notice; eventEnum tells how to read eventData.
	/// </summary>
	public enum XLEventEnum
	{
		newscreen,
		overlayAdded,
		overlayRemoved,
		Command
	}

	public class XLEventArgs : EventArgs
	{
		public XLEventEnum eventEnum;
		public Object eventData; // typically the screen name, other case a Trace object
	}
}
