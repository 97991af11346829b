/*
 * Runs a blocking TCP server on port 8000 that gives each accepted connection its own thread,
 * reads text commands from it and answers most of them with length-prefixed byte replies. A
 * connection whose first usable message is "resolution:" is bound to a ClientState, which is
 * looked up or created in the shared clients list by remote address and screen size. Its later
 * messages go to processPocketPC. Unbound connections can only use "pc:" commands, which
 * processNormalPC handles. userip must be set before ListenForClients is called, and that call
 * then holds its thread in the accept loop.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Web;
using System.Management;

namespace rentevex
{
	public class SocketServer
	{
		private Control control;
		/// <summary>
		/// ClientState entries shared by every connection thread; GetClient searches it and
		/// listenclient appends to it.
		/// </summary>
		public ArrayList clients = new ArrayList();
		public ArrayList fullClients = new ArrayList();
		public Socket serversocket;
		public string userip = "";
		public Object key = new Object();

		public SocketServer(Control c)
		{
			this.control = c;
		}

		public void ClearClients()
		{
			clients.Clear();
		}

		/// <summary>
		/// Overwritten on each accept; each connection thread receives its own socket as the thread
		/// start argument.
		/// </summary>
		private Socket clientsock = null;

		/// <summary>
		/// Returns only when an exception ends the accept loop; after that no new connections are
		/// accepted.
		/// </summary>
		public void ListenForClients()
		{
			int a = 0;

			try
			{
				serversocket = new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp);
				serversocket.Blocking = true;

				// Resolves userip and binds to the first address in its list.
				IPHostEntry IPHost = Dns.Resolve(userip);
				string[]            Aliases = IPHost.Aliases;
				IPAddress[]         Addresses = IPHost.AddressList;
				int PORT = 8000;
				IPEndPoint ep = new IPEndPoint(Addresses[0],PORT);
				serversocket.Bind(ep);
				serversocket.Listen(-1);
			    
				string s = "Server Started: \n" + userip + " Port: " + PORT;

				// BeginInvoke posts the status text to the setup dialog's own thread rather than
				// updating the control from the listener thread.
				myMethodDelegate setlabel5 = new myMethodDelegate(this.control.setupDialog.SetLabel15);
				this.control.setupDialog.BeginInvoke(setlabel5, new object[] {s});
				
				while(true)
				{
					clientsock = serversocket.Accept();
				
					if(clientsock.Connected)
					{
						// The counter a gives threads names in order: client:0, client:1 and so
						// on.
						Thread t = new Thread(new ParameterizedThreadStart(listenclient));
						t.Name="client:"+a;
						a++;
						t.Start(clientsock);
					}
				}
			}
			catch( System.Net.Sockets.SocketException sex )
			{
				Console.WriteLine("???" + sex.Message);
				GC.Collect();
			}
			catch( System.Exception ex )
			{
				MessageBox.Show("Socket Connect Error.\n\n" + ex.Message + "\nPossible Cause: Server Already running. Check the tasklist for running processes","Startup Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Loops until Receive returns 0, meaning the peer closed, or until an exception occurs. cs
		/// stays null until a resolution message binds the connection.
		/// </summary>
		private void listenclient(object client)
		{
			ClientState cs = null;
			Console.WriteLine("connect");
			Socket s = (Socket)client;
			string received="";

			try
			{
				while(s != null)
				{
					// Each Receive of up to 32767 bytes is handled as exactly one command.
					Byte[] receivedBytes = new Byte[32767];
				
					// Receive bytes, blocking socket
					int bytes = s.Receive(receivedBytes, receivedBytes.Length, 0);
					if(bytes == 0)
						break;
				
					// Convert to ASCII, disregarding any bits above binary 01111111
					received = System.Text.Encoding.ASCII.GetString(receivedBytes);

					// Truncate that pesky ASCII 0 (NULL)
					received = received.Substring(0, bytes);

					// For example, "resolution:240:320" gives width 240 and height 320. If parsing
					// fails, cs stays null, but the empty acknowledgement is still sent.
					if(cs == null && received.StartsWith("resolution:"))
					{
						received = received.Replace("resolution:","");
						string[] widthheight = received.Split(':');
						try
						{
							int width = Int32.Parse(widthheight[0]);
							int height = Int32.Parse(widthheight[1]);
							IPEndPoint iR = ((IPEndPoint)s.RemoteEndPoint);
							string remoteip = iR.Address.ToString();
							// A reconnect from the same address with the same size reuses the
							// existing state, and GetClient marks it as resumed.
							cs = GetClient(remoteip,width,height);
							if(cs == null)
							{
								cs = new ClientState(this.control,width,height);
								cs.remoteip=remoteip;
								clients.Add(cs);
							}
						}
						catch(Exception)
						{}
						socketSendBytes(new byte[0],s);
					}
					else if(cs != null)
					{
						processPocketPC(cs,received,s);				
					}
					else if(received.StartsWith("pc:"))
					{
						received = received.Substring(3,received.Length-3);
						processNormalPC(received,s);
					}

				}
			}
			catch( System.Exception ex )
			{
				string msg = ex.Message;
				GC.Collect();
				Console.WriteLine("XXXXXXX:" + msg);
			}
		}

		/// <summary>
		/// Linear search that returns the first entry matching address, width and height, or null.
		/// Setting resume makes processPocketPC skip zone: and mimic: for that client.
		/// </summary>
		public ClientState GetClient(string ip, int width, int height)
		{
			ClientState cl = null;
			for(int i = 0; i < this.clients.Count; i++)
			{
				ClientState CS = (ClientState)this.clients[i];
				if(CS.remoteip == ip && CS.width == width && CS.height == height)
				{
					cl=CS;
					cl.resume = true;
					break;
				}
			}
			return cl;
		}

		/// <summary>
		/// The frame is the 4-byte BitConverter length, in machine byte order, followed by the
		/// payload. An empty array sends just four zero bytes, which works as a plain
		/// acknowledgement.
		/// </summary>
		private void socketSendBytes(byte[] ba, Socket sock)
		{
			byte[] bufsize = BitConverter.GetBytes(ba.Length);
			MemoryStream ms = new MemoryStream();
			ms.Write(bufsize,0,bufsize.Length);
			ms.Write(ba,0,ba.Length);
			sock.Send(ms.ToArray());
		}

		public delegate void myMethodDelegate(string name);

		/// <summary>
		/// Only "file:" requests are answered; any other "pc:" text gets no reply at all.
		/// </summary>
		private void processNormalPC(string received, Socket sock)
		{
			if(received.StartsWith("file:"))
			{
				string filename = received.Replace("file:","");
				// only files inside the program's folder are served
				string folder = Path.GetFullPath(Control.GetCurrentDirectory()) + Path.DirectorySeparatorChar;
				string file = Path.GetFullPath(Path.Combine(folder, filename));
				System.Console.WriteLine(file);
				FileStream read = null;
				if(file.StartsWith(folder) && File.Exists(file))
				{
					read = File.OpenRead(file);

				}
				else
				{
					socketSendBytes(new byte[0],sock);
					return;
				}
				// The whole file is loaded into memory and sent as a single frame.
				int bufflen = (int)read.Length;
				byte[] buff = new byte[bufflen];
				read.Read(buff,0,bufflen);
				read.Close();
				socketSendBytes(buff,sock);
			}
		}

		/// <summary>
		/// Branches are tested in order and the first matching prefix wins, so a command that no
		/// branch takes ends in the final else.
		/// </summary>
		private void processPocketPC(ClientState cs, string received, Socket sock)
		{
			Control conObj = cs.control;

			if(received.StartsWith("startscreen:"))
			{
				received = received.Replace("startscreen:","");
				cs.startScreen = received;
				socketSendBytes(new byte[0],sock);
				// After acknowledging, the named screen is shown, any highlighted button on the
				// current form is exited and cleared, and the form's default button is set.
				Command c = new Command("quatevio","goto screen");
				c.AddParameter(received);
				c.Run(cs.control);
				if(cs.control.currentForm.currentButton != null)
				{
					cs.control.currentForm.currentButton.exitPicButton(cs.control.currentForm,false);
					cs.control.currentForm.currentButton = null;
				}
				cs.control.currentForm.setDefaultButton();
			}
			else if(received.StartsWith("quality:"))
			{
				received = received.Replace("quality:","");
				// For example, "quality:75%" gives 75 and "quality:150%" gives 100. Unparsable
				// text keeps the old value. Without a trailing % no reply is sent.
				if(received.EndsWith("%"))
				{
					received = received.Replace("%","");
					try
					{
						cs.quality = long.Parse(received);
						if(cs.quality < 0 || cs.quality > 100)
							cs.quality = 100;
					}
					catch( System.Exception ex )
					{}
					socketSendBytes(new byte[0],sock);
				}
			}
			else if(received.StartsWith("zone:") && cs.resume == false)
			{
				socketSendBytes(new byte[0],sock);
				received = received.Replace("zone:","");
				if(conObj.maincontrol != null)
				{
					conObj.SetZone(received);
				}
			}
			else if(received.StartsWith("mimic:") && cs.resume == false)
			{
				socketSendBytes(new byte[0],sock);
				received = received.Replace("mimic:","");
				if(conObj != null)
				{
					// Any value other than "true", in any letter case, turns mimic off.
					if(received.ToUpper() == "TRUE")
						conObj.mimic = true;
					else
						conObj.mimic = false;
				}
			}
			else if(received.StartsWith("clienthardkey:"))
			{
				received = received.Replace("clienthardkey:","");
				if(conObj.maincontrol != null)
				{
					conObj.maincontrol.setupDialog.SetHardKeyCode(received);
					conObj.TriggerNoThread("client:hardkey:" + received);

					// The reply is the pending ASCII text followed by one byte holding its length
					// modulo 256. For example, 300 bytes of text give a trailing byte of 44. The
					// pending text is cleared once it is sent.
					if(conObj.datatosend != "")
					{
						MemoryStream ms = new MemoryStream();
						byte[] dts = Encoding.ASCII.GetBytes(conObj.datatosend);
						System.Console.WriteLine(conObj.datatosend);
						conObj.datatosend = "";
						byte dataLength = (byte)dts.Length;
						ms.Write(dts,0,dts.Length);
						ms.WriteByte(dataLength);
						socketSendBytes(ms.ToArray(),sock);
					}
					else
					{
						socketSendBytes(new byte[0],sock);
					}
				}
			}
			else if(received.StartsWith("clientkey:"))
			{
				// The acknowledgement goes out before parsing, so an unparsable key code still
				// gets a reply.
				socketSendBytes(new byte[0],sock);
				received = received.Replace("clientkey:","");
				try
				{
					int keyCode = Int32.Parse(received);
					Keys k = (Keys)keyCode;
					KeyEventArgs kea = new KeyEventArgs(k);
					conObj.currentForm.KeyDowned(new Object(),kea);
				}
				catch(Exception err)
				{}
			}
			else if(received.StartsWith("pocketpc:"))
			{
				received = received.Replace("pocketpc:","");
				// A "pocketpc:" subcommand that matches none of these branches gets no reply.
				if(received.StartsWith("getcurrentstate:"))
				{
					MemoryStream ms = conObj.GetCurrentPPCState(cs);
					socketSendBytes(ms.ToArray(),sock);
				}
				else if(received.StartsWith("executehotspot:"))
				{
					received = received.Replace("executehotspot:","");
					// For example, "executehotspot:10:20" gives x 10 and y 20. ExectutePPCButton
					// writes the reply payload into ms.
					string[] x_y = received.Split(':');
					int x = Int32.Parse(x_y[0]);
					int y = Int32.Parse(x_y[1]);
					MemoryStream ms = new MemoryStream();
					conObj.ExectutePPCButton(cs,x,y,ms);
					socketSendBytes(ms.ToArray(),sock);
				}
				else if(received.StartsWith("file:"))
				{
					received = received.Replace("file:","");
					// For example, "file:blue:back.png" resolves to pocketpc/skins/blue/back.png
					// under the current directory. A path outside the skins folder, or a missing
					// file, gets an empty reply.
					string[] skinImg = received.Split(':');
					string skin = skinImg[0];
					string img = skinImg[1];
					string folder = Path.GetFullPath(Control.GetCurrentDirectory() + "/pocketpc/skins/");
					string filename = Path.GetFullPath(folder + skin+"/"+img);
					System.Console.WriteLine(filename);
					FileStream read = null;
					if(filename.StartsWith(folder) && File.Exists(filename))
					{
						read = File.OpenRead(filename);
					}
					else
					{
						socketSendBytes(new byte[0],sock);
						return;
					}
					int bufflen = (int)read.Length;
					byte[] buff = new byte[bufflen];
					read.Read(buff,0,bufflen);
					read.Close();
					socketSendBytes(buff,sock);
				}
			}
			else
			{
				socketSendBytes(new byte[0],sock);
				System.Console.WriteLine("unknowncommand:" + received);
			}
		}
	}
}
