/*
 * Holds the state of one download: a read buffer, the request and response stream, progress
 * counters and a callback, plus a thread that turns the running byte count into a per-second rate.
 */
namespace rentevex {
    using System;
    using System.IO;
    using System.Net;
    using System.Threading;

    public class DownloadInfo {
        private const int BufferSize = 1024;
        public byte[] BufferRead;
        public int dataLength;
        public int bytesProcessed;
        public int bytesPerSecond;
        public WebRequest Request;
        public Stream ResponseStream;
        public Uri httpSite;
        public DownloadProgressHandler ProgressCallback;
        Thread speed;

        public DownloadInfo() {
            BufferRead = new byte[BufferSize];
            Request = null;
            dataLength = -1;
            bytesProcessed = 0;
            bytesPerSecond = 0;
        }

        public void StartSpeed() {
            speed=new Thread(new ThreadStart(Speed));
            speed.Start();
        }

        public void StopSpeed() {
            try {
                if (speed!= null) {
                    speed.Abort();
                    speed = null;
                }
            } catch (Exception) { }
        }

        /// <summary>
        /// Each pass reads bytesProcessed, sleeps one second and stores the difference, so a count
        /// that rose from 5000 to 7048 gives 2048. The loop has no exit of its own; only StopSpeed
        /// ends it.
        /// </summary>
        public void Speed() {
            while (true) {
                int temp = bytesProcessed;
                Thread.Sleep(1000);
                bytesPerSecond=bytesProcessed - temp;
            }
        }
    }
}
