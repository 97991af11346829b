using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;

namespace rentevex
{
	/// <summary>
	/// One XNet computer with its zones, published under its name and fetched by the master
	/// from its url.
	/// </summary>
	public class Client : MarshalByRefObject
	{
		public string name = "";
		public string ip = "";
		public int port;
		public string url = "";
		public string type = "";
		public bool server = false;
		public ArrayList zones = new ArrayList();
		private Control control;

		/// <summary>
		/// address is "ip:port" or a host name; a host name is resolved to its IPv4 address
		/// (not a loopback one if it has another) and takes the remoting port.
		/// </summary>
		public Client(string address, string type, Control control)
		{
			this.type = type;
			this.control = control;
			port = control.tcpchannelport;
			string host = address;
			int colon = address.LastIndexOf(':');
			if(colon != -1)
			{
				host = address.Substring(0, colon);
				port = int.Parse(address.Substring(colon + 1));
			}
			name = host;
			ip = host;
			IPAddress parsed;
			if(!IPAddress.TryParse(host, out parsed))
			{
				IPAddress[] addresses = Dns.GetHostAddresses(host);
				for(int i=0; i<addresses.Length; i++)
				{
					IPAddress a = addresses[i];
					if(a.AddressFamily == AddressFamily.InterNetwork && (ip == host || IPAddress.IsLoopback(IPAddress.Parse(ip))))
						ip = a.ToString();
				}
			}
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// Returns this client as its own typed reference: under Mono a proxy made by
		/// Activator.GetObject cannot be passed on to a third computer, one returned here can.
		/// </summary>
		public Client Self()
		{
			return this;
		}

		public void AddZone(PlayListControl zone)
		{
			zones.Add(zone);
		}

		public PlayListControl GetCurrentPlaylistControl()
		{
			if(control.playList == null)
				return null;
			return control.playList.playListControl;
		}
	}
}
