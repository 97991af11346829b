/*
 * Runs a small HTTP server on its own thread that lets a browser view a rendered client screen as
 * a JPEG and click on it. The constructor starts a TcpListener, builds a default 640×480
 * ClientState and then launches StartListen, which accepts one socket at a time and answers it on
 * that same thread. Each request is checked against the Basic password. Any width, height and
 * screen values in it register a per-IP session and a ClientState of that size. The request is
 * then routed to a redirect, the setup form, the image page or the screenshot itself. The clients
 * and sessions lists are the state shared across requests, and clients[0] is the fallback screen.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace rentevex
{


	public class WebServer
	{
		/// <summary>
		/// webserver/socket stuff
		/// </summary>
		TcpListener myListener;
		/// <summary>
		/// Host object: its xlobbyobj.webserverpassword gates every request, and it is handed to
		/// each ClientState.
		/// </summary>
		Control control;
		bool debug = false;

		/// <summary>
		/// One ClientState per distinct width×height; entry 0 is the 640×480 one added in the
		/// constructor, which GetClient(ip) falls back to.
		/// </summary>
		ArrayList clients = new ArrayList();
		int port = 8002;
		/// <summary>
		/// Last Host header value seen; reused in the Location header and in the image link on the
		/// root page.
		/// </summary>
		string host = "";
		/// <summary>
		/// Holds at most one WebServerSession per IP, because AddSession removes older entries
		/// first.
		/// </summary>
		ArrayList sessions = new ArrayList();

		/// <summary>
		/// Set to "Error" when the listener could not be created or started, in which case no
		/// listener thread runs.
		/// </summary>
		public string error = "";
		public WebServer(Control control,string ip,int port)
		{
			this.port = port;
			this.control = control;
			try 
			{
				if (debug) MessageBox.Show("new TcpListener");
				myListener = new TcpListener(IPAddress.Parse(ip),port); 
				if (debug) MessageBox.Show("start TcpListener");
				myListener.Start();
				// The first client screen is built here, on the thread that starts the server, not on the
				// listener thread while the program goes on loading: Mono's libgdiplus corrupts its memory
				// when two threads lay out text at once.
				AddClient(640,480);
				Thread th = new Thread(new ThreadStart(StartListen));
				th.Start();
			} 
			catch (Exception e) 
			{
				error="Error";
			}
		}



		/// <summary>
		/// The status line is sHttpVersion + sStatusCode, so callers pass the code with a leading
		/// space, e.g. "HTTP/1.1" + " 200 OK". iTotBytes becomes Content-Length; callers pass
		/// body.Length, which equals the ASCII byte count.
		/// </summary>
		public void SendHeader(string sHttpVersion,string sMIMEHeader,int iTotBytes,string sStatusCode,ref Socket mySocket)
		{
			
			String sBuffer = "";
			
			if (sMIMEHeader.Length == 0 )
			{
				sMIMEHeader = "text/html";  // Default Mime Type is text/html
			}
	
			sBuffer = sBuffer + sHttpVersion + sStatusCode + "\r\n"; 
			sBuffer=sBuffer+"Server: quatevio-server\r\n";
			sBuffer=sBuffer+"Location: http://" + host + "\r\n";
			// Whenever a password is configured, WWW-Authenticate is sent on every response,
			// including 200 and 302.
			if (control.xlobbyobj.webserverpassword != "") sBuffer += "WWW-Authenticate: BASIC realm=\"Quatevio\"\r\n";
			sBuffer = sBuffer + "Content-Type: " + sMIMEHeader + "\r\n";
			sBuffer=sBuffer+"Accept-Ranges: bytes\r\n";
			sBuffer = sBuffer + "Content-Length: " + iTotBytes + "\r\n\r\n";


			Byte[] bSendData = Encoding.ASCII.GetBytes(sBuffer);
			
			SendToBrowser(bSendData, ref mySocket);
		}

		public void SendToBrowser(String sData,ref Socket mySocket)
		{
			SendToBrowser(Encoding.ASCII.GetBytes(sData), ref mySocket);
		}
		/// <summary>
		/// Sends the buffer once if the socket is still connected; any exception is swallowed, so a
		/// dropped browser just ends the response.
		/// </summary>
		public void SendToBrowser(Byte[] bSendData,ref Socket mySocket)
		{
			int numBytes = 0;
			try
			{
				if(mySocket.Connected)
				{
					if ((numBytes = mySocket.Send(bSendData,bSendData.Length, 0))==-1)
					{
					}
					else
					{
					}
				}
				else
				{
				}
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Appended clients are found by GetClient in insertion order; quality 90 and the webserver
		/// flag are set on every one.
		/// </summary>
		void AddClient(int width,int height)
		{
			ClientState cs = new ClientState(control,width,height);
			cs.quality=90;
			cs.webserver=true;
			clients.Add(cs);
		}

		/// <summary>
		/// Linear search for an exact size match; returns null when no client has that size.
		/// </summary>
		ClientState GetClient(int width,int height)
		{
			ClientState cs = null;

			for (int i =0; i<clients.Count; i++)
			{
				ClientState temp = (ClientState)clients[i];
				if (temp.width == width && temp.height == height)
				{
					cs = temp;
					break;
				}
			}

			return cs;
		}

		/// <summary>
		/// An IP without a session gets clients[0]; otherwise it gets the client of its session's
		/// size, which AddSession always creates before the session is looked up.
		/// </summary>
		ClientState GetClient(string ipaddress)
		{
			ClientState cs = (ClientState)clients[0];

			for (int i = 0;i<sessions.Count;i++)
			{
				WebServerSession wss = (WebServerSession)sessions[i];
				if (wss.ipaddress == ipaddress)
				{
					cs=GetClient(wss.width,wss.height);
					break;
				}
			}
			return cs;
		}

		/// <summary>
		/// Replaces this IP's session and then makes sure a client of the requested size exists,
		/// switching it to screen when one is named. Example: a browser asking for 800×600 while
		/// only 640×480 exists gets a new client; later browsers asking for 800×600 share that same
		/// client.
		/// </summary>
		void AddSession(string ip,int width, int height, string screen)
		{
			WebServerSession wss = new WebServerSession(ip,width,height);
			for (int i=0; i<sessions.Count; i++)
			{
				WebServerSession temp = (WebServerSession)sessions[i];
				if (temp.ipaddress == ip)
				{
					sessions.Remove(temp);
					// Step back so the element that shifted into slot i is also checked.
					i--;
				}
			}
			sessions.Add(wss);


			ClientState cs = GetClient(width,height);

			if (cs == null) 
			{
				AddClient(width,height);
				cs = GetClient(ip);
				if (screen != "") cs.control.GotoFormByName(screen);
			}
			else
			{
				if (screen != "") cs.control.GotoFormByName(screen);
			}
		}

		public void StartListen()
		{
			if (debug) MessageBox.Show("startup seq1");
			ClientState cs = GetClient(640,480);
			
			if (debug) MessageBox.Show("startup seq2");

			string filename;
			string mime_type;
			int get_pos;
			string received;

			string webroot="C:\\test\\";
			while (true) 
			{



				if (debug) MessageBox.Show("socket wait");
				// Blocks until a browser connects; requests are handled strictly one after another
				// here.
				Socket mySocket = myListener.AcceptSocket();
				if (debug) MessageBox.Show("socket try1");
				if (mySocket.Connected) 
				{
					if (debug) MessageBox.Show("socket connection");
					Byte[] bReceive = new Byte[1024];



					// A single Receive of at most 1024 bytes; anything past that is never seen.
					int bnum = mySocket.Receive(bReceive,bReceive.Length,0);
					IPEndPoint ep = (IPEndPoint)mySocket.RemoteEndPoint;
					IPAddress ipa = ep.Address;
					string ip = ipa.ToString();

					
					// The whole buffer is decoded, so sBuffer is always 1024 characters and the
					// fixed Substring calls below cannot run past its end.
					string sBuffer = Encoding.ASCII.GetString(bReceive);
					bool post = false;

					if (sBuffer.Substring(0,4) == "POST") post = true;

					if (sBuffer.Substring(0,3)!="GET" && !post) 
					{
						mySocket.Close();
						continue;
					}



					bool password = false;


					// Basic credentials decode to "user:password"; comparing against ":"+password
					// means only an empty user name matches.
					string auth="Authorization: Basic";
					int idx = sBuffer.IndexOf(auth);
					if (idx!=-1)
					{
						int end = sBuffer.IndexOf("\r\n",idx);
						string b64 = sBuffer.Substring(idx+auth.Length,end-(idx+auth.Length));
						b64=b64.Trim();
						byte[] decbuff;
						try
						{
							decbuff = Convert.FromBase64String(b64);
						}
						catch (FormatException)
						{
							// Invalid base64 becomes an empty string, which never equals the
							// colon-prefixed password.
							decbuff = new byte[0];
						}

						string dec = Encoding.ASCII.GetString( decbuff );

						string passw=":"+control.xlobbyobj.webserverpassword;

						if (passw == dec)
						{
							password = true;
						}
					}

					// With no password configured, every request counts as authorized.
					if (control.xlobbyobj.webserverpassword=="")
					{
						password = true;
					}

					// Set when a session was registered or a click handled; such requests get a
					// 302 instead of content.
					bool keepalive = false;

					if (post)
					{
						// Example body "width=800&height=600&screen=Main&last=last" gives stuff
						// "width=800&height=600&screen=Main&", so every field, including the last,
						// ends in '&' for the regexes.
						int start = sBuffer.IndexOf("width=");
						int end = sBuffer.IndexOf("&last=last");
						if (password && start!=-1 && end!=-1)
						{
							string stuff = sBuffer.Substring(start,end-start+1);
							string width=new Regex("width=(?<stuff>.*?)&").Match(stuff).Groups[1].ToString().Trim();
							string height=new Regex("height=(?<stuff>.*?)&").Match(stuff).Groups[1].ToString().Trim();
							string screen=new Regex("screen=(?<stuff>.*?)&").Match(stuff).Groups[1].ToString().Trim();

							try 
							{
								// Non-numeric width or height throws here; it is ignored and
								// keepalive stays false.
								AddSession(ip,int.Parse(width),int.Parse(height),screen);
								keepalive = true;
							}
							catch (Exception e) {}
						}
					}

					// Finds the version in the request line. Example: "GET /map?10,20 HTTP/1.1"
					// gives protocol "HTTP/1.1" and filename "GET /map?10,20".
					get_pos = sBuffer.IndexOf("HTTP",1);
					if (get_pos == -1)
					{
						mySocket.Close();
						continue;
					}
					string protocol = sBuffer.Substring(get_pos,8);
					filename=sBuffer.Substring(0,get_pos-1);

					// Catches the GET sent by the setup form; the appended '&' lets the last query
					// field match.
					if (filename.IndexOf("width") != -1 && filename.IndexOf("height") != -1)
					{
						post = true;
						filename = filename + "&";
						string width=new Regex("width=(?<stuff>.*?)&").Match(filename).Groups[1].ToString().Trim();
						string height=new Regex("height=(?<stuff>.*?)&").Match(filename).Groups[1].ToString().Trim();
						string screen=new Regex("screen=(?<stuff>.*?)&").Match(filename).Groups[1].ToString().Trim();

						if (password)
						{
							try 
							{
								AddSession(ip,int.Parse(width),int.Parse(height),screen);
								keepalive = true;
							}
							catch (Exception e) {}
						}
					}

					// Chosen after any session update so this request already uses the newly
					// requested size.
					cs = GetClient(ip);

					int host_pos = sBuffer.IndexOf("Host:",1);



					int host_end = host_pos == -1 ? -1 : sBuffer.IndexOf("\r\n",host_pos);

					if (host_end != -1)
					{
						string host_get = sBuffer.Substring(host_pos+5,host_end-(host_pos+5));
						host = host_get.Trim();
					}

					filename.Replace("\\", "/");


					// A path with no dot gets a trailing slash, so received, the text after the
					// last slash, is empty for "GET /" and "GET /setup".
					if ( (filename.IndexOf(".") <1) && (!filename.EndsWith("/")) )
						filename = filename + "/";

					get_pos = filename.LastIndexOf("/") + 1;
					received = filename.Substring(get_pos);

					mime_type="";


					if (!keepalive && !post) 
					{
						// Holds the path, not a MIME type: the first '/' is at index 4 after "GET
						// ", so length LastIndexOf-3 ends at the last slash. Example: "GET
						// /setup/" gives start 4, length 10-3=7, "/setup/"; "GET /" gives "/".
						mime_type=filename.Substring(filename.IndexOf("/"),filename.LastIndexOf("/")-3);

						if (mime_type=="/") 
							filename=webroot;
					}

				
					// The ISMAP image makes the browser request /map?x,y. Example: "/map?10,20/"
					// becomes "10,20", which gives a click at (10,20).
					if (mime_type.IndexOf("map?") != -1)
					{
						string mystring = mime_type.Replace("/","");
						mystring=mystring.Replace("map?","");
						if (mystring.IndexOf(",") != -1)
						{
							string[] points = mystring.Split(",".ToCharArray());
							if (points.Length == 2)
							{
								int x=int.Parse(points[0]);
								int y=int.Parse(points[1]);
								keepalive = true;

								if (password) cs.control.ClickCurrentForm(x,y);
							}
						}
					}
					
					if (keepalive || post)
					{
						string body = "";
						string response = " 302 Redirect";
						if (!password)
						{
							response = " 401 Unauthorized";
							body = "Not authorized. <br><br>Silly wabbit, tricks are for kids";
						}

						SendHeader(protocol,"",body.Length,response,ref mySocket);
						SendToBrowser(body, ref mySocket);
					}
					else if (mime_type=="/setup/")
					{
						string body = "<html><head></head><body>";

						// Submits width, height and screen as a GET to /setup, which the query
						// branch above turns into a session.
						body += "<form method='get' action='/setup'>";
						body += "<b>Session Setup</b><br><br>";
						body += "<b>Width: </b><input type='text' maxLength=8 size=8 name='width' value=''><br><br>";
						body += "<b>Height: </b><input type='text' maxLength=8 size=8 name='height' value=''><br><br>";
						body += "<b>Start Screen: </b><input type='text' maxLength=100 size=8 name='screen' value=''><br><br>";
						body += "<input type='submit' value='Start Session'>";
						body += "</form><br><br>";
						body += "<br><br><font color=#ff0000><b>Audio Streaming Disabled</b></font><br>";
						
						body += "</body></html>";
						
						string response = " 200 OK";
						if (!password)
						{
							response = " 401 Unauthorized";
							body = "Not authorized. <br><br>Silly wabbit, tricks are for kids";
						}
						SendHeader(protocol,"",body.Length,response,ref mySocket);
						SendToBrowser(body, ref mySocket);
					}
					else if (received=="")
					{
						string body = "<html><head></head><body>";
						// The tick count makes every image URL unique so the browser fetches a new
						// screenshot instead of a cached one.
						body=body+"<a href='http://"+host+"/map"+"'><img border=0 src='screenshot"+DateTime.Now.Ticks+".jpg' ISMAP></a>";
						body+="</body></html>";
						string response = " 200 OK";
						if (!password)
						{
							response = " 401 Unauthorized";
							body = "Not authorized. <br><br>Silly wabbit, tricks are for kids";
						}

						SendHeader(protocol,"",body.Length,response,ref mySocket);
						SendToBrowser(body, ref mySocket);
					}
					else if (received.StartsWith("screenshot") && received.EndsWith(".jpg"))
					{
						string response = " 200 OK";
						string body = "";
						if (!password)
						{
							response = " 401 Unauthorized";
							body = "Not authorized. <br><br>Silly wabbit, tricks are for kids";
						}

						if (password)
						{
							// The screen of the client chosen for this IP is rendered as a JPEG;
							// the header's length is taken from the array.
							MemoryStream ms = cs.control.GetCurrentPPCState(cs);
							Byte[] bSendData = ms.ToArray();
							SendHeader(protocol,"image/jpeg", bSendData.Length,response,ref mySocket);
							SendToBrowser(bSendData, ref mySocket);
							ms.Close();
							bSendData = null;
							ms = null;
						}
						else
						{
							SendHeader(protocol,"", body.Length,response,ref mySocket);
							SendToBrowser(body, ref mySocket);
						}
					}

					// Every connection is closed after one response; paths matching no branch get
					// closed with no response at all.
					mySocket.Close();
				}
			}
		}
	}

	/// <summary>
	/// Links a browser's IP to the screen size it asked for.
	/// </summary>
	public class WebServerSession
	{
		public string ipaddress ="";
		public int width = 0;
		public int height = 0;
		public WebServerSession(string ipaddress,int width, int height)
		{
			this.ipaddress=ipaddress;
			this.width=width;
			this.height=height;
		}
	}
	/// <summary>
	/// Named screen rectangle; Equals compares only rect and name, ignoring catObject and
	/// picButton.
	/// </summary>
	public class MouseArea
	{
		public Rectangle rect;
		public string name;
		public CategoryObject catObject;
		public PicButton picButton;

		public MouseArea(Rectangle r,string n)
		{
			rect = r;
			name = n;
		}
		public bool Equals(MouseArea input)
		{
			if (input == null) return false;
			else if (rect == input.rect && name == input.name) return true;
			else return false;
		}
	}

	/// <summary>
	/// Image placed at rect; shadow stays Empty, id -1 and categoryObject null until the caller
	/// sets them.
	/// </summary>
	public class ImageArea
	{
		public Image image;
		public string name;
		public Rectangle rect = Rectangle.Empty;
		public Rectangle shadow = Rectangle.Empty;
		public int id = -1;
		public CategoryObject categoryObject = null;
		public ImageArea(Image i,Rectangle r, string n)
		{
			image = i;
			rect = r;
			name = n;
		}
	}
}
