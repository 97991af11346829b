/*
 * Describes one named state of a picture button: an image name, a default flag and three event
 * slots, each held as an Event object or as an event ID string. The ID getters prefer the object's
 * own ID and fall back to the string; Clone and CloneStates copy states for reuse.
 */
using System.Collections;
using System.Web;
using XPluginSDK;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Checksums;
using ICSharpCode.SharpZipLib.GZip;

namespace rentevex
{
	public class PicButtonState
	{
		private bool defaultstate = false;
		private string name="";
		public Event eventHolder=null;
		public string eventIDHolder="";
		public Event eventHolderEnter=null;
		public string eventIDHolderEnter="";
		public Event eventHolderExit=null;
		public string eventIDHolderExit="";
		private string imagename = "";


		public PicButtonState(string name)
		{
			SetName(name);
		}
		/// <summary>
		/// Builds a new list of cloned states; the Event objects inside are shared rather than
		/// copied, and any element that is not a PicButtonState throws on the cast.
		/// </summary>
		public static ArrayList CloneStates(ArrayList states)
		{
			ArrayList list = new ArrayList();
			for (int i=0;i<states.Count;i++) {
				PicButtonState state = (PicButtonState)states[i];
				PicButtonState state2 = state.Clone();
				list.Add(state2);
			}
			return list;
		}
		public PicButtonState Clone()
		{
			PicButtonState state = new PicButtonState(name);
			state.defaultstate = defaultstate;
			state.eventHolder = eventHolder;
			state.eventHolderEnter = eventHolderEnter;
			state.eventHolderExit = eventHolderExit;
			state.eventIDHolder = eventIDHolder;
			state.eventIDHolderEnter = eventIDHolderEnter;
			state.eventIDHolderExit = eventIDHolderExit;
			state.imagename = imagename;
			return state;
		}
		public string GetImageName()
		{
			return imagename;
		}

		public void SetImageName(string name)
		{
			imagename = name;
		}
		public string GetName()
		{
			return name;
		}

		public void SetName(string name)
		{
			this.name = name;
		}

		public override string ToString()
		{
			return name;
		}

		public bool IsDefault()
		{
			return defaultstate;
		}

		public void SetDefault(bool val)
		{
			defaultstate = val;
		}

		/// <summary>
		/// Returns the Event's own ID when one is attached, so the stored string is used only while
		/// eventHolder is null; the two getters below follow the same rule.
		/// </summary>
		public string GetEventHolderId()
		{
			if (eventHolder!=null)
				return eventHolder.GetEventId();
			else
				return eventIDHolder;
		}

		public string GetEventHolderEnterId()
		{
			if (eventHolderEnter!=null)
				return eventHolderEnter.GetEventId();
			else
				return eventIDHolderEnter;
		}

		public string GetEventHolderExitId()
		{
			if (eventHolderExit!=null)
				return eventHolderExit.GetEventId();
			else
				return eventIDHolderExit;
		}
		
	}
}
