/*
 * Keeps the loaded plugins in one list, finds them by name, fills a ListView with one row per
 * plugin and resolves plugin>name>method strings into values read from the matching plugin.
 */
using System.Windows.Forms;
using System.Collections;

using XPluginSDK;

namespace rentevex
{
	public class Plugins
	{
		public ArrayList plugins = new ArrayList();

		public XPlugin GetPlugin(string name)
		{
			XPlugin xreturn = null;

			for (int i = 0; i < plugins.Count; i++)
			{
				XPlugin xp = (XPlugin) plugins[i];
				// Names are compared after ToUpper, so the match ignores case, and the first
				// plugin in the list with that name wins.
				if (xp.GetName().ToUpper() == name.ToUpper())
				{
					xreturn = xp;
					break;
				}
			}
			return xreturn;
		}

		public void AddPlugin(XPlugin xp)
		{
			plugins.Add(xp);
		}

		public void Populate(ListView list)
		{
			list.Items.Clear();

			for (int i = 0; i < plugins.Count; i++)
			{
				XPlugin xp = (XPlugin) plugins[i];
				list.Items.Add(GetListViewItem(xp));
			}		
		}

		private ListViewItem GetListViewItem(XPlugin xp)
		{

			ListViewItem lvi = null;

			lvi = new ListViewItem(xp.GetName());
			// Tag holds the plugin itself, so a selected row leads back to its plugin, and the
			// subitems give its type, status and description.
			lvi.Tag = xp;
			lvi.SubItems.Add(xp.GetPluginType());
			lvi.SubItems.Add(xp.GetStatus());
			lvi.SubItems.Add(xp.GetDescription());			

			return lvi;
		}

		public object GetValue(string input)
		{
			/// plugin values start with plugin>

			/// example: plugin>svp>GetPosition()

			object xreturn = null;

			if (input.StartsWith("plugin>"))
			{
				input = input.Replace("plugin>" , "");
				// For plugin>svp>GetPosition() the input is now svp>GetPosition(), so offset_pos
				// is 3 and the name is svp. A name of length zero fails the test below, and null
				// is returned.
				int offset_pos = input.IndexOf(">");
				if (offset_pos > 0)
				{
					string p_name = input.Substring(0 , offset_pos);
					XPlugin xp = GetPluginByName(p_name);
					if (xp != null)
					{
						/// we found a plugin
						string method = input.Substring(offset_pos+1 , (input.Length-offset_pos)-1);
						// The method text is everything after the first '>': Substring(4, 17-3-1)
						// yields GetPosition(). The plugin's GetVariable interprets that text.
						xreturn = xp.GetVariable(method);
					}
				}
			}

			return xreturn;
		}

		private XPlugin GetPluginByName(string name)
		{
			XPlugin xreturn = null;

			for (int i = 0; i < plugins.Count; i++)
			{
				XPlugin xp = (XPlugin) plugins[i];
				if (xp.GetName().ToUpper() == name.ToUpper())
				{
					xreturn = xp;
					break;
				}
			}
			return xreturn;
		}



	}
}
