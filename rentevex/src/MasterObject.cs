using System;
using System.Collections;

namespace rentevex
{
	/// <summary>
	/// The XNet master, published as "masterobject": keeps the connected clients and the zones
	/// (PlayListControl) they offer. Clients are remote proxies fetched from their URLs.
	/// </summary>
	public class MasterObject : MarshalByRefObject
	{
		public ArrayList clients = new ArrayList();
		public ArrayList zones = new ArrayList();
		private ArrayList clientUrls = new ArrayList(); // url of clients[i], read without a remote call
		private Control control;

		public MasterObject(Control control)
		{
			this.control = control;
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// Fetches the client published at url and adds it; a client already known under that url
		/// is replaced.
		/// </summary>
		public void AddClient(string url)
		{
			Client c = ((Client)Activator.GetObject(typeof(Client), url)).Self();
			lock(clients)
			{
				RemoveUrl(url);
				clients.Add(c);
				clientUrls.Add(url);
			}
			UpdateZones();
			UpdateSetupList();
		}

		public void Disconnect(Client client)
		{
			string url = client.url;
			lock(clients)
			{
				RemoveUrl(url);
			}
			UpdateZones();
			UpdateSetupList();
		}

		public void DisconnectAllClients()
		{
			lock(clients)
			{
				clients.Clear();
				clientUrls.Clear();
			}
			zones = new ArrayList();
			if(control.setupDialog != null)
				control.setupDialog.ClearClientInvoke();
		}

		/// <summary>
		/// Rebuilds zones from the clients' zones. A client that can no longer be reached is dropped.
		/// </summary>
		public void UpdateZones()
		{
			ArrayList newzones = new ArrayList();
			lock(clients)
			{
				int i = 0;
				while(i < clients.Count)
				{
					try
					{
						Client c = (Client)clients[i];
						newzones.AddRange(c.zones);
						i++;
					}
					catch(Exception)
					{
						clients.RemoveAt(i);
						clientUrls.RemoveAt(i);
					}
				}
			}
			zones = newzones;
		}

		public ArrayList GetAllZones()
		{
			UpdateZones();
			return zones;
		}

		/// <summary>
		/// Takes the zone out of the group it listens to, so that it can join a new group.
		/// </summary>
		public void RemoveZoneFromAllClients(PlayListControl pc)
		{
			string master = pc.GetMaster();
			if(master == "")
				return;
			ArrayList all = GetAllZones();
			for(int i=0; i<all.Count; i++)
			{
				PlayListControl zone = (PlayListControl)all[i];
				if(zone.classname == master)
					zone.playList.RemoveListenerPlayer(pc);
			}
		}

		private void RemoveUrl(string url)
		{
			int index = clientUrls.IndexOf(url);
			if(index != -1)
			{
				clients.RemoveAt(index);
				clientUrls.RemoveAt(index);
			}
		}

		private void UpdateSetupList()
		{
			if(control.setupDialog != null)
				control.setupDialog.UpdateClientListInvoke();
		}
	}
}
