/*
 * Fetches a web page of movie stills, cuts out one table, collects every src value in it and
 * downloads each one as a numbered JPEG into a stills folder for a CategoryObject. Callers set co,
 * IMDbTitleCode, search and optionally picbox, then call setImdbMovieInformation. getSubSection
 * and getAnchorSrc do the string parsing, and Control supplies the working directory, name fixing
 * and image loading.
 */
using System;

using System.IO;
using System.Collections;
using System.Net;
using System.Windows.Forms;

namespace rentevex
{
	public class CoverartDownloader
	{
        public CategoryObject co;
        ArrayList urls = new ArrayList();
        ArrayList pictures = new ArrayList();
        public string IMDbTitleCode = "";
        public string search = "";
        public PictureBox picbox = null;

        Control control = null;

		public CoverartDownloader(Control c)
		{
            control = c;
		}

		/// <summary>
		/// co must be set before this call; the two strings are passed on as they stand.
		/// </summary>
		public void setImdbMovieInformation()
		{
			
			string movieID;
			string searchString;

			movieID=IMDbTitleCode;
			searchString=search;
            getImdbMovieStills(movieID, searchString, co);
            
        }

        /// <summary>
        /// Scans left to right for each src=" and takes the text up to the next quote, removing
        /// every th- in it; src="th-a.jpg" src="b.jpg" gives a.jpg, b.jpg.
        /// </summary>
        public ArrayList getAnchorSrc(string page)
        {
            ArrayList urls = new ArrayList();
            int i=0;
            while (true)
            {
                i = page.IndexOf("src=\"", i);
                if (i==-1)
                    break;
                i+="src=\"".Length;

                int i2 = page.IndexOf("\"",i);
                int j = i2-i;
                string url = page.Substring(i, j);
                url = url.Replace("th-", "");
                urls.Add(url);
                              
            }
            return urls;
        
        }


        public void getImdbMovieStills(string codestring, string searchString, CategoryObject co)
        {
            string url = codestring + "photogallery-ss-0";
            // Spaces become + for the query string in the second argument.
            searchString = searchString.Replace(" ", "+");

            string page;
            page = Spider.getHtml(url, "http://us.imdb.com/Tsearch?title="+searchString+"&restrict=Movies+only");
            // Newlines are stripped so the table markers still match when the page breaks lines
            // inside them.
            page = page.Replace("\n", "");
            System.Console.WriteLine(url);
            string s2 = getSubSection(page, "<table cellpadding=\"10\">", "</table>");
            string urlT = co.GetRootPath();
            // For DVD folders the stills go next to the VIDEO_TS folder rather than inside it.
            if (urlT.ToUpper().EndsWith("VIDEO_TS/"))
                urlT = urlT.Substring(0, urlT.Length - "VIDEO_TS/".Length);
            ArrayList v = getAnchorSrc(s2);
            if (v.Count>0)
            {
                string pic = urlT + "stills/";
                string p2 = Control.GetCurrentDirectory()+"/offline/"+Control.FixNameSave(co.display) + "/";
                string rootCoverarts;
                // Offline entries, and online entries with an empty root path, keep stills under
                // offline/<fixed display name>/ in the current directory; others use stills/
                // beside the root.
                if (co.offline)
                {
                    rootCoverarts = Control.GetCurrentDirectory() + "/offline/" + Control.FixNameSave(co.display) + "/";
                    if (!Directory.Exists(rootCoverarts))
                        Directory.CreateDirectory(rootCoverarts);
                    pic = p2 + "/stills/";
                }
                else
                {
                    rootCoverarts = Control.GetCurrentDirectory() + "/offline/" + Control.FixNameSave(co.display) + "/";
                    if (urlT == "")
                    {
                        if (!Directory.Exists(rootCoverarts))
                            Directory.CreateDirectory(rootCoverarts);
                        pic = rootCoverarts + "stills/";
                    }
                }
                // An empty stills folder is removed so the download below runs again; a folder
                // holding any file blocks the download.
                if(Directory.Exists(pic))
                {
                    DirectoryInfo stillsdir = new System.IO.DirectoryInfo(pic);
                    if (stillsdir.GetFiles().Length == 0)
                        Directory.Delete(pic);
                }
                if (!Directory.Exists(pic))
                {
                    Directory.CreateDirectory(pic);

                    WebClient cli = new WebClient();

                    string d = pic;
                    for (int i = 0; i < v.Count; i++)
                    {
                        string s = (string)v[i];

                        // Files are numbered in source order, so the third source becomes
                        // still_2.jpg.
                        string d2 = d + "still_" + i + ".jpg";

                        cli.DownloadFile(s, d2);

                        if (File.Exists(d2))
                        {
                            co.AddStill(d2);
                           
                        }

                        // The preview shows each still as it arrives, disposing the previous image
                        // first.
                        if (this.picbox != null)
                        {
                            if (this.picbox.Image != null)
                                this.picbox.Image.Dispose();

                            if (File.Exists(d2))
                            {
                                picbox.Image = control.ImageFromFile(d2);
                                picbox.SizeMode = PictureBoxSizeMode.StretchImage;
                            }
                        }

                    }


                }



            
            }

           
        }


        /// <summary>
        /// Returns the text between the first findStart and the next findEnd, or an empty string
        /// when findStart is absent; "a&lt;x&gt;bc&lt;/x&gt;" with &lt;x&gt; and &lt;/x&gt; gives
        /// bc.
        /// </summary>
        public string getSubSection(string htmlpage, string findStart, string findEnd){
			int i1 = htmlpage.IndexOf(findStart);
			if (i1 == -1) return "";
			else{
				i1 = i1 + findStart.Length;
				int i2 = htmlpage.IndexOf(findEnd, i1);
				int j = i2 - i1;
				return htmlpage.Substring(i1, j);
			}
		}


	}
}
