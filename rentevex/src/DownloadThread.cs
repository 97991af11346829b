using System;
using System.IO;
using System.Net;

namespace rentevex
{
	public delegate void DownloadProgressHandler(int bytesSoFar, int totalBytes, int bytesPerSec, Uri httpSite);
	public delegate void DownloadCompleteHandler(byte[] dataDownloaded, Uri httpSite, string filepath, XUpdate xupdate);

	/// <summary>
	/// Downloads DownloadUrl on its own thread (Download is the ThreadStart), reports progress,
	/// writes the data to filename and then calls CompleteCallback; a failed download calls it
	/// with no data and an empty file path. Stop ends a running download.
	/// </summary>
	public class DownloadThread
	{
		public string DownloadUrl = "";
		public string filename = "";
		public XUpdate xupdate;
		public event DownloadProgressHandler ProgressCallback;
		public event DownloadCompleteHandler CompleteCallback;
		private DownloadInfo info;
		private volatile bool stopped = false;

		public void Download()
		{
			stopped = false;
			info = new DownloadInfo();
			info.httpSite = new Uri(DownloadUrl);
			info.ProgressCallback = ProgressCallback;
			MemoryStream data = new MemoryStream();
			WebResponse response = null;
			bool failed = false;
			try
			{
				info.Request = (HttpWebRequest)WebRequest.Create(info.httpSite);
				response = info.Request.GetResponse();
				info.dataLength = (int)response.ContentLength;
				info.ResponseStream = response.GetResponseStream();
				info.StartSpeed();
				int read;
				while(!stopped && (read = info.ResponseStream.Read(info.BufferRead, 0, info.BufferRead.Length)) > 0)
				{
					data.Write(info.BufferRead, 0, read);
					info.bytesProcessed += read;
					if(info.ProgressCallback != null)
						info.ProgressCallback(info.bytesProcessed, info.dataLength, info.bytesPerSecond, info.httpSite);
				}
			}
			catch(Exception)
			{
				// Stop aborts the request, which ends a blocked read with an exception.
				failed = !stopped;
			}
			finally
			{
				info.StopSpeed();
				if(response != null)
					response.Close();
			}
			if(stopped)
				return;
			if(failed)
			{
				if(CompleteCallback != null)
					CompleteCallback(null, info.httpSite, "", xupdate);
				return;
			}
			byte[] bytes = data.ToArray();
			if(filename != null && filename != "")
			{
				FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write);
				fs.Write(bytes, 0, bytes.Length);
				fs.Close();
			}
			if(CompleteCallback != null)
				CompleteCallback(bytes, info.httpSite, filename, xupdate);
		}

		/// <summary>
		/// Ends the transfer: the read loop stops and no completion is reported. Called from the
		/// completion handler too, where the transfer is already over.
		/// </summary>
		public void Stop()
		{
			stopped = true;
			if(info != null)
			{
				info.StopSpeed();
				if(info.Request != null)
					info.Request.Abort();
			}
		}
	}
}
