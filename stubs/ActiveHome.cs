// Stands in for the X10 ActiveHome scripting COM library (ActiveHomeScriptLib) and the X10 interface
// (CM11/CM15) behind it: there is no X10 device here, so each action sent is recorded in activehome.log
// in the working directory and kept as the last action.
using System;
using System.IO;

namespace ActiveHomeScriptLib
{
	public class ActiveHomeClass
	{
		// the program makes a new object for every send, so the last action is kept for all of them
		public static string lastAction = "";

		/// <summary>
		/// Sends an action (e.g. "sendplc") with its parameter (e.g. "a1 on") to the X10 interface.
		/// </summary>
		public void SendAction(object action, object parameter, object reserved1, object reserved2)
		{
			lock (typeof(ActiveHomeClass))
			{
				lastAction = (action + " " + parameter).Trim();
				File.AppendAllText("activehome.log", DateTime.Now.ToString("s") + " " + lastAction + Environment.NewLine);
			}
		}
	}
}
