// Stand-in for the web hosts the program names (www.google.com, nowplaying.example, updates.example,
// weather.yahoo.com, www.weather.com, spider and cover sites): none can be reached here. A small HTTP server
// that the program reaches through the http_proxy setting (Mono's WebRequest honours it). It serves
// <root>/<host>/<path> (a folder gives its index.html; a query string first tries "<path>?<query>"), stores
// the body of every request that has one under <root>/received/<host>/, and hands the hosts that have a
// page generator (see generators) to it.
// Usage: mono WebHost.exe <port> <root>
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WebHost
{
	public delegate byte[] PageGenerator(string root, string pathAndQuery);

	public class Program
	{
		/// <summary>Hosts whose pages are made from data rather than read from files, by host name.</summary>
		public static Hashtable generators = new Hashtable();
		static string root;
		static int received = 0;

		public static void Main(string[] args)
		{
			int port = Int32.Parse(args[0]);
			root = Path.GetFullPath(args[1]);
			generators["weather.yahoo.com"] = new PageGenerator(WeatherPages.Page);
			generators["www.weather.com"] = new PageGenerator(WeatherPages.Page);
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("WebHost on 127.0.0.1:" + port + " serving " + root);
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				Thread t = new Thread(delegate() { Serve(client); });
				t.IsBackground = true;
				t.Start();
			}
		}

		static string ReadLine(Stream s)
		{
			StringBuilder sb = new StringBuilder();
			int b;
			while ((b = s.ReadByte()) != -1 && b != '\n')
				if (b != '\r') sb.Append((char)b);
			return sb.ToString();
		}

		static void Serve(TcpClient client)
		{
			try
			{
				NetworkStream s = client.GetStream();
				string[] request = ReadLine(s).Split(' ');
				string host = "", line;
				int length = 0;
				while ((line = ReadLine(s)) != "")
				{
					int colon = line.IndexOf(':');
					if (colon < 0) continue;
					string name = line.Substring(0, colon).Trim().ToLower(), value = line.Substring(colon + 1).Trim();
					if (name == "host") host = value;
					if (name == "content-length") length = Int32.Parse(value);
				}
				string target = request[1];
				if (target.StartsWith("http://"))
				{
					Uri uri = new Uri(target);
					host = uri.Host;
					target = uri.PathAndQuery;
				}
				int portAt = host.IndexOf(':');
				if (portAt > 0) host = host.Substring(0, portAt);
				byte[] body = new byte[length];
				for (int read = 0; read < length; )
				{
					int n = s.Read(body, read, length - read);
					if (n <= 0) break;
					read += n;
				}
				if (length > 0)
				{
					string dir = Path.Combine(root, "received/" + host);
					Directory.CreateDirectory(dir);
					string name = Interlocked.Increment(ref received) + "-" + Uri.UnescapeDataString(target).Trim('/').Replace('/', '_');
					File.WriteAllBytes(Path.Combine(dir, name.Length > 120 ? name.Substring(0, 120) : name), body);
				}
				byte[] page = Page(host, target);
				string head = page != null ? "HTTP/1.0 200 OK\r\nContent-Type: " + ContentType(target) + "\r\n" : "HTTP/1.0 404 Not Found\r\n";
				if (page == null) page = Encoding.ASCII.GetBytes("not found");
				byte[] headBytes = Encoding.ASCII.GetBytes(head + "Content-Length: " + page.Length + "\r\nConnection: close\r\n\r\n");
				s.Write(headBytes, 0, headBytes.Length);
				if (request[0] != "HEAD")
					s.Write(page, 0, page.Length);
				s.Flush();
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
			finally
			{
				client.Close();
			}
		}

		static byte[] Page(string host, string target)
		{
			PageGenerator generator = (PageGenerator)generators[host];
			if (generator != null)
				return generator(root, target);
			string path = Uri.UnescapeDataString(target);
			string query = "";
			int q = path.IndexOf('?');
			if (q >= 0)
			{
				query = path.Substring(q);
				path = path.Substring(0, q);
			}
			string file = Path.Combine(root, host + path);
			if (Directory.Exists(file))
				file = Path.Combine(file, "index.html");
			if (query != "" && File.Exists(file + query))
				file = file + query;
			return File.Exists(file) ? File.ReadAllBytes(file) : null;
		}

		static string ContentType(string target)
		{
			string ext = Path.GetExtension(target.Split('?')[0]).ToLower();
			switch (ext)
			{
				case ".jpg": case ".jpeg": return "image/jpeg";
				case ".gif": return "image/gif";
				case ".png": return "image/png";
				case ".xml": case ".rss": return "text/xml";
				case ".zip": return "application/zip";
				default: return "text/html";
			}
		}
	}
}
