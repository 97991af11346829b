/*
 * Holds the settings of one client session and builds its own Control from the main one in client
 * mode, linked back to this state and sharing the main control's masterObject.
 */
using System.Resources;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing.Design;
using System.Web;
using System.Net.Sockets;

using XPluginSDK;


namespace rentevex
{
	public class ClientState
	{
		public Control maincontrol ;
		public Control control; 
		public int width;
		public int height;
		public string startScreen ;
		public long quality= 100L;
		public string remoteip="";
        public bool resume = false;
        public bool webserver = false;

		public ClientState(Control maincontrol, int width, int height){
			this.width = width;
			this.height = height;
			this.maincontrol = maincontrol;
				
			control = new Control(this.maincontrol, width, height);
			control.clientmode = true;
			control.clientState = this;

            control.masterObject = this.maincontrol.masterObject;
		
		}

		/// <summary>
		/// Only sets client mode again on the existing control; nothing is rebuilt.
		/// </summary>
		public void LoadControl()
		{
			control.clientmode = true;
		}
	}
}
