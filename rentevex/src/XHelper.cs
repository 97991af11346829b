using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using XPluginSDK;

namespace rentevex
{
	/// <summary>
	/// The host side of XPluginHelper handed to each plugin; every call goes through Control.
	/// </summary>
	public class XHelper : XPluginHelper
	{
		private Control control;
		public event XLPluginEventHandler XLEvent;

		public XHelper(Control control)
		{
			this.control = control;
		}

		public void OnXLEvent(XLEventArgs evt)
		{
			XLPluginEventHandler handler = XLEvent;
			if(handler != null)
				handler(this, evt);
		}

		/// <summary>
		/// "connectedToInternet" answers "true" or "false"; "invalidate" repaints the current screen;
		/// an IR plugin's lines (irid:, progress:, ircode:, ERROR:) go to IR.ProcessCommand.
		/// Other commands are not known and answer "".
		/// </summary>
		public string SendCommand(string command)
		{
			if(command == "connectedToInternet")
				return ConnectedToNet() ? "true" : "false";
			if(command == "invalidate")
				Invalidate();
			else if(command.StartsWith("irid:") || command.StartsWith("progress:") || command.StartsWith("ircode:") || command.StartsWith("ERROR:"))
				control.ir.ProcessCommand(command);
			return "";
		}

		/// <summary>
		/// Runs the command like an event's command; Command.Run gives no result, so the answer is "".
		/// </summary>
		public string SendCommand(string type, string command, ArrayList parameters)
		{
			Command c = new Command(type, command);
			if(parameters != null)
			{
				for(int i=0; i<parameters.Count; i++)
					c.AddParameter(Convert.ToString(parameters[i]));
			}
			c.Run(control);
			return "";
		}

		public XEPG GetXEPG(string name)
		{
			for(int i=0; i<control.epgs.Count; i++)
			{
				EPG epg = (EPG)control.epgs[i];
				if(epg.name == name)
					return epg;
			}
			return null;
		}

		/// <summary>
		/// The EPG of the current screen.
		/// </summary>
		public XEPG GetXEPG()
		{
			if(control.currentForm == null)
				return null;
			return control.currentForm.formSkin.GetEpg();
		}

		public void GrabPaintKey()
		{
			Monitor.Enter(control.paintKey);
		}

		public void ReleasePaintKey()
		{
			Monitor.Exit(control.paintKey);
		}

		public bool ConnectedToNet()
		{
			return control.ConnectedToNet();
		}

		public void Invalidate()
		{
			if(control.currentForm != null)
				control.currentForm.Invalidate();
		}

		public void Invalidate(Rectangle rectangle)
		{
			if(control.currentForm != null)
				control.currentForm.Invalidate(rectangle);
		}

		public XPluginSDK.Button GetButton(string id)
		{
			if(control.currentForm == null)
				return null;
			return control.currentForm.getPicButtonById(id);
		}

		public XPluginSDK.Button GetButtonByText(string text)
		{
			if(control.currentForm == null)
				return null;
			return control.currentForm.getPicButtonByText(text);
		}

		public ArrayList GetButtonsContainingText(string text)
		{
			if(control.currentForm == null)
				return new ArrayList();
			return control.currentForm.getPicButtonsByTextIndex(text);
		}

		public void SetQuatevioForeground()
		{
			control.SetQuatevioForeground();
		}

		public void SetQuatevioActive()
		{
			control.SetQuatevioActive();
		}

		public void SetQuatevioFocus()
		{
			control.SetQuatevioFocus();
		}

		public string ConvertVariables(string text)
		{
			return Command.ReplaceVariables(text, control);
		}
	}
}
