/*
 * Keeps one TCP connection to a server on port 8000 and, once it is up, joins the server's .NET
 * remoting session by publishing a local Client and registering its URL. SendMessage writes an
 * ASCII request and reads back a reply framed by a four-byte length. Connect and SendMessage share
 * the socket and stream under the key lock, and SendMessage reconnects when it finds the link
 * down.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Threading;
using System.Runtime.Remoting;

namespace rentevex
{
	public class SocketClient
	{
		Socket socket;
		public NetworkStream nts;
		int port=8000;
		public string hostname="";	
		public object key=new object();
		DateTime lastsend=DateTime.Now;
		Control control=null;
		public SocketClient(Control c)
		{
			control=c;
		}
		public void ConnectAndDownload(string server)
		{
			hostname=server;
			// Starting at 4 means one failure raises the count to 5 and ends the retries, so this
			// makes a single attempt.
			Connect(4);
			bool downloaded=false;
			if (Connected())
			{
				control.fatclient=true;
				downloaded=true;
				control.setupDialog.setStatusLabel("Connected to the server :)");
			}
			else
			{	
				control.setupDialog.setStatusLabel("Could not connect, me so sad :(");
			}
			if (downloaded==true)
			{
				string MasterObjectURL="masterobject";

				 // Get Remote Object
				object remote=Activator.GetObject(typeof(MasterObject),"tcp://"+server+":"+control.tcpchannelport+"/"+MasterObjectURL);
				MasterObject mao=(MasterObject)remote;
		
                // The socket's local endpoint text is what identifies this machine to the server.
                string clientip=socket.LocalEndPoint.ToString();
				Client temp = new Client(clientip,"PC",this.control);
				
				// Add Zones
				for (int i=0;i<control.playlists.Count;i++)
				{
					PlayList pl=(PlayList)control.playlists[i];
					temp.AddZone(pl.playListControl);
				}
				// Marshal client
				string clientUrl="tcp://"+temp.ip+":"+control.tcpchannelport+"/"+temp.name;
                temp.url=clientUrl;
				// Marshaled before AddClient so the URL handed to the server already resolves to
				// this object.
				RemotingServices.Marshal(temp,temp.name);
				// tell the server we're here
				control.fatclientClient=temp;
				control.masterObject=mao;
				mao.AddClient(clientUrl);
			}
		}


		public bool Connected()
		{
			bool connected=false;
			try
			{
				// A readable socket with nothing to read means the peer closed; a null socket
				// throws and also counts as disconnected.
				if ((socket.Poll(1,SelectMode.SelectRead) && (socket.Available==0)))
					connected=false;
				else if (socket.LocalEndPoint !=null)
					connected=true;
			}
			catch (Exception e)
			{
				connected=false;
			}
			return connected;
		}
		public MemoryStream SendMessage(string message)
		{
			Monitor.Enter(key);
			MemoryStream ms=new MemoryStream();
			try
			{
			if (Connected())
			{
				if (nts.CanWrite)
				{
					string sendmessage="";
					
					// Send Request
					sendmessage=message;
					byte[] request = Encoding.ASCII.GetBytes(sendmessage.ToCharArray());
					nts.Write(request, 0, request.Length);
                    nts.Flush();
				}

				// Read Stream Length
				byte[] responsebuflength = new byte[4];
				int numbytesread = nts.Read(responsebuflength, 0, responsebuflength.Length);

				// Convert 4 Byte Length Array To Int
				Int32 fullsize = BitConverter.ToInt32(responsebuflength, 0);
		
				// Read Streamed Data Into MemoryStream
				Int32 size = 0;
				// Loops until exactly fullsize bytes are copied; the stream is returned positioned
				// at its end, so readers must seek to zero first.
				while (!(fullsize == size))
				{
					if (nts.DataAvailable)
					{
						byte[] sendbuffer = new byte[8192];
						int numberread = nts.Read(sendbuffer, 0, sendbuffer.Length);
						ms.Write(sendbuffer, 0, numberread);
						size = size + Convert.ToInt32(numberread);						
					}
				}	
				lastsend=DateTime.Now;
			}		
			else
			{
				// No request is sent, so the caller gets an empty stream; Connect(0) allows up to
				// five tries.
				Connect(0);
			}
			}
			finally
			{
				Monitor.Exit(key);
			}
			return ms;
		}
		public void SetLastSend(TimeSpan timespan)
		{
			lastsend=lastsend.Subtract(timespan);
		}
		public void Connect(int attempt)
		{
			Monitor.Enter(key);
			try
			{
				IPAddress ipAddress=null;
				try
				{
					ipAddress = IPAddress.Parse(hostname);
				}
				catch (Exception er)
				{
					IPHostEntry hostEntry = Dns.Resolve(hostname);	
					ipAddress= hostEntry.AddressList[0];
				}
				IPEndPoint ep = new IPEndPoint(ipAddress,port);
				socket = new Socket(ep.AddressFamily,SocketType.Stream,ProtocolType.Tcp);
				socket.Connect(ep);
				nts = new NetworkStream(socket);
			}
			catch (Exception e)
			{
				// The lock is released during the 300 ms pause so other callers are not blocked,
				// then re-held so the final Exit stays balanced.
				attempt++;
				if (attempt!=5)
				{
					Monitor.Exit(key);
					Thread.Sleep(300);
					Connect(attempt);
					Monitor.Enter(key);
				}
			}
			Monitor.Exit(key);
		}
	}
}
