/*
 * Reports the track being played to a web endpoint, either as a GET request with the fields in the
 * query string or as a multipart POST that also uploads a file. Both report methods send username,
 * artist, album, track, password and realusername as query parameters. UploadFileEx writes the
 * multipart body by hand and returns the response text, or an empty string when any step throws.
 * MD5hash returns an uppercase hex digest of a string.
 */
namespace rentevex {
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Security.Cryptography;

    public class Website {
        public Website() {
        }

        /// <summary>
        /// Artist, album and track are URL-encoded here, while username, hash and realuser are
        /// inserted as given. The response text goes to the console, so an empty line there means
        /// the upload threw or the server returned nothing.
        /// </summary>
        public static void UpdateNowPlaying(string username,string hash,string uploadfile,string remotename, string artist, string album, string track, string realuser) {
            NameValueCollection reqparm = new NameValueCollection();
            reqparm["username"] = username;
            reqparm["artist"] = System.Web.HttpUtility.UrlEncode(artist);
            reqparm["album"] = System.Web.HttpUtility.UrlEncode(album);
            reqparm["track"] = System.Web.HttpUtility.UrlEncode(track);
            reqparm["password"] = hash;
            reqparm["realusername"] = realuser;
            string res = UploadFileEx(uploadfile, remotename,"http://nowplaying.example/upload.php", "userfile", "image/pjpeg", reqparm);
            Console.WriteLine(res);
        }
        public static void UpdateNowPlaying(string username,string hash, string artist, string album, string track, string realuser) {
            NameValueCollection reqparm = new NameValueCollection();
            reqparm["username"] = username;
            reqparm["artist"] = System.Web.HttpUtility.UrlEncode(artist);
            reqparm["album"] = System.Web.HttpUtility.UrlEncode(album);
            reqparm["track"] = System.Web.HttpUtility.UrlEncode(track);
            reqparm["password"] = hash;
            reqparm["realusername"] = realuser;
            // Pairs are appended in insertion order, each followed by &, so the query ends with a
            // trailing & as in ?username=a&artist=b&...&realusername=c&. The finished URL is
            // passed to Spider.getHtml.
            string querystring = "?";
            if (reqparm != null) {
                foreach (string k in reqparm.Keys) {

                    querystring += k + "=" + reqparm.Get(k) + "&";
                }
            }
            string t0 = "http://www.nowplaying.example/upload.php";
            string theurl = t0 + querystring;
            Spider.getHtml(theurl,"quatevio");
            
        }
        /// <summary>
        /// Hashes the ASCII bytes of data, so any character outside ASCII becomes '?' before
        /// hashing. Each of the 16 digest bytes becomes two uppercase hex digits, giving 32
        /// characters.
        /// </summary>
        public static string MD5hash(string data) {
            MD5 md5 = new MD5CryptoServiceProvider();
            ASCIIEncoding encoder = new ASCIIEncoding();
            byte[] message = md5.ComputeHash(encoder.GetBytes(data));
            string temp = "";
            for (int i = 0; i <= message.Length - 1; i++) {
                temp += message[i].ToString("X2");
            }
            return temp;
        }
        /// <summary>
        /// The form fields travel in the query string, built the same way as in UpdateNowPlaying.
        /// The body is a part header, the raw file bytes and a closing boundary. A null or empty
        /// form name or content type becomes file or application/octet-stream.
        /// </summary>
        private static string UploadFileEx(string uploadfile, string filenameremote, string url,
                                    string fileFormName, string contenttype, NameValueCollection querystring) {
            string result = "";
            try {
                if ((fileFormName == null) ||
                    (fileFormName.Length == 0)) {
                    fileFormName = "file";
                }

                if ((contenttype == null) ||
                    (contenttype.Length == 0)) {
                    contenttype = "application/octet-stream";
                }
                string querystr1 = "?";
                if (querystring != null) {
                    foreach (string k in querystring.Keys) {
                        querystr1 += k + "=" + querystring.Get(k) + "&";
                    }
                }

                Uri uri1 = new Uri(url + querystr1);

                string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
                HttpWebRequest webrequest = (HttpWebRequest)System.Net.WebRequest.Create(uri1);
                webrequest.ContentType = "multipart/form-data; boundary=" + boundary;
                webrequest.Method = "POST";
                // With write buffering off, ContentLength must be set before GetRequestStream and
                // must match the bytes written, so it is the sum of the header bytes, the file
                // length and the trailing boundary bytes.
                webrequest.AllowWriteStreamBuffering = false;
                // Build up the post message header
                StringBuilder sb = new StringBuilder();
                sb.Append("--");
                sb.Append(boundary);
                sb.Append("\r\n");
                sb.Append("Content-Disposition: form-data; name=\"");
                sb.Append(fileFormName);
                sb.Append("\"; filename=\"");
                sb.Append(filenameremote);
                sb.Append("\"");
                sb.Append("\r\n");
                sb.Append("Content-Type: ");
                sb.Append(contenttype);
                sb.Append("\r\n");
                sb.Append("\r\n");

                string postHeader = sb.ToString();
                // The header is encoded as UTF-8 and its byte count, not its character count, goes
                // into the length, so a non-ASCII remote file name still gives a matching
                // ContentLength.
                byte[] postHeaderBytes = System.Text.Encoding.UTF8.GetBytes(postHeader);

                // Build the trailing boundary string as a byte array
                // ensuring the boundary appears on a line by itself
                byte[] boundaryBytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");


                FileStream fileStream = new FileStream(uploadfile,
                                                        FileMode.Open, FileAccess.Read);
                long length = postHeaderBytes.Length + fileStream.Length +
                                                    boundaryBytes.Length;
                webrequest.ContentLength = length;
                Stream requestStream = webrequest.GetRequestStream();
                // Write out our post header
                requestStream.Write(postHeaderBytes, 0, postHeaderBytes.Length);

                // Write out the file contents
                byte[] buffer = new Byte[(int)Math.Min(4096, (int)fileStream.Length)];
                // The buffer holds at most 4096 bytes and never more than the file. An empty file
                // gives a zero-length buffer, so Read returns 0 at once and only the header and
                // boundary are sent.
                int bytesRead = 0;

                while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0) {
                    requestStream.Write(buffer, 0, bytesRead);
                }
                // Write out the trailing boundary

                fileStream.Close();
                requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                requestStream.Flush();
                requestStream.Close();
                // GetResponse throws WebException on HTTP error statuses, and the outer catch
                // turns that into an empty result. Otherwise the whole response body is read as
                // text and returned.
                WebResponse respon=webrequest.GetResponse();
                if (webrequest.HaveResponse) {
                    Stream responseStream = respon.GetResponseStream();

                    StreamReader stmRespStream = new StreamReader(responseStream);
                    result = stmRespStream.ReadToEnd();
                    stmRespStream.Close();
                    responseStream.Close();
                    respon.Close();
                }
                buffer = null;
                fileStream = null;
                uri1 = null;
            } catch (Exception) {
            }
            return result;
        }
    }
}
