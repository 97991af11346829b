/*
 * Runs one configured site search. Crawl first requests the url with its placeholder emptied, only
 * to learn the site's character set. It then URL-encodes the search string in that encoding,
 * fetches the real results page, and uses the results pattern to extract url/display pairs into
 * SpiderResults. Results are collected only when that probe yields a character set that the
 * platform recognises. If nothing matches and no detail pattern mentions coverart, the search page
 * itself becomes a single result and is parsed by SpiderResults.GetInfo. getHtml is the shared
 * fetcher for both classes and returns an empty string on any failure.
 */
using System;
using System.IO;
using System.Net;
using System.Collections;
using System.Text.RegularExpressions;
using System.Web;

namespace rentevex
{
	public class Spider
	{
		/// <summary>
		/// Address template; Crawl substitutes the encoded search text for %searchstring%.
		/// </summary>
		public string url;
		/// <summary>
		/// Regex whose named groups "url" and "display" mark each hit on the results page; other
		/// groups are ignored.
		/// </summary>
		public string results;
		public string name;
		/// <summary>
		/// When true, Spiders downloads each result in full as soon as it is found; when false,
		/// SaveInfoTo triggers the download later.
		/// </summary>
		public bool downloadnow = true;
		/// <summary>
		/// Maximum number of results that Spiders keeps per crawl; 0 means no limit.
		/// </summary>
		public int limit = 6;
		/// <summary>
		/// Detail-page patterns that SpiderResults.GetInfo applies in this order.
		/// </summary>
		public ArrayList regexes = new ArrayList();
		public ArrayList searchresults = new ArrayList();
		/// <summary>
		/// Rules of the form "field:find:alt1,alt2" that SpiderResults.FixReplaces consumes.
		/// </summary>
		public ArrayList replace = new ArrayList();
		public Control control = null;

		public Spider(Control control)
		{
			this.control = control;
		}

		public void AddReplace(string input)
		{
			replace.Add(input);
		}

		public override string ToString()
		{
			return name;
		}

		public void Crawl(string searchstring)
		{
		        control.spiders.status = "Searching:" + name;

			searchresults.Clear();

			// Backslashes and slashes are dropped before encoding, so "AC/DC" is searched as
			// "ACDC".
			searchstring = searchstring.Replace("\\", "");
			searchstring = searchstring.Replace("/", "");

			// Probe request: only the response's character set is used, and the body is never
			// read.
			string url1 = url.Replace("%searchstring%", "");

			string charSet = "";
			System.Text.Encoding encoding = System.Text.Encoding.ASCII;
			// Stays false if the probe fails or the charset name is unknown, in which case the
			// results block below is skipped entirely.
			bool realEncoding = false;
			try 
			{
				HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url1);
				req.UserAgent = "Mozilla/4.0 (compatible; MSIE 5.5; Windows 98)";
				req.Referer = url1;
				req.Timeout = 10000;
				HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
				charSet = resp.CharacterSet;
				if(charSet != "")
				{
					try 
					{
						encoding = System.Text.Encoding.GetEncoding(charSet);
						realEncoding = true;
					} 
					catch(Exception) 
					{
					}
				}
				resp.Close();
			} 
			catch (Exception) 
			{
				Console.WriteLine("dd");
			}

			// Encodes using the site's own charset, so non-ASCII characters become that charset's
			// percent-escaped bytes; a space becomes "+".
			searchstring = HttpUtility.UrlEncode(searchstring, encoding);
			string url2= url.Replace("%searchstring%", searchstring);
			
			if(realEncoding)
			{
				string crawl = getHtml(url2, "");
				// Line breaks and tabs are removed so that a results pattern can match markup that
				// originally spanned several lines.
				crawl = crawl.Replace("\n", "");
				crawl = crawl.Replace("\r", "");
				crawl = crawl.Replace("\t", "");

				Regex takeOutResults = new Regex(results, RegexOptions.IgnoreCase);
				MatchCollection microMatches = takeOutResults.Matches(crawl);
				for(int i=0;i<microMatches.Count;i++)
				{
					Match microMatch = microMatches[i];
					if(microMatch.Success)
					{
						if(microMatch.Value.Length > 0)
						{
							if(microMatch.Groups.Count > 1)
							{
								string urlFind = "";
								string titleFind = "";
								// Group 0 is the whole match, so the named groups start at index
								// 1.
								for(int j=1;j<microMatch.Groups.Count;j++)
								{
									string groupName = takeOutResults.GroupNameFromNumber(j);
									string val = microMatch.Groups[j].Value;
									if(groupName == "url")
										urlFind = val;
									else if(groupName == "display")
										titleFind = val;
								}

								if(url != "" && titleFind != "")
								{
									SpiderResults sr = new SpiderResults(this, urlFind, titleFind);
									searchresults.Add(sr);
								}
							}
						}
					}
				}

				// A detail pattern that mentions coverart blocks the fallback that treats the
				// search page itself as a result.
				bool autogettable = true;
				for(int i=0;i<regexes.Count;i++)
				{
					string regex = (string)regexes[i];
					if(regex.IndexOf("coverart") != -1)
						autogettable = false;
				}

				if(searchresults.Count == 0 && autogettable)
				{
					SpiderResults sr = new SpiderResults(this, url2, searchstring);
					// The fallback is kept only if GetInfo extracted at least one setting from the
					// page.
					sr.GetInfo();
					if(sr.data.Count > 0)
						searchresults.Add(sr);
				}
			}
		
		        control.spiders.status = "";
		}

		/// <summary>
		/// Sends a fixed browser user agent and a 10-second timeout, decodes the body with the
		/// response charset or falls back to ASCII, and pauses 50 ms after each successful fetch.
		/// Every exception is swallowed, so callers treat "" as failure.
		/// </summary>
		public static string getHtml(string url, string referer)
		{
			string contentn = "";    
			try 
			{
				HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
				req.UserAgent = "Mozilla/4.0 (compatible; MSIE 5.5; Windows 98)";
				if(referer != "")
					req.Referer = referer + "\r\n";   
				req.Timeout = 10000;
				
				HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
				string charSet = resp.CharacterSet;

				System.Text.Encoding encoding = System.Text.Encoding.ASCII;					
				if(charSet != "")
				{
					try 
					{
						encoding = System.Text.Encoding.GetEncoding(charSet);
					} 
					catch(Exception) 
					{
					}
				}

				StreamReader strm = new StreamReader(resp.GetResponseStream(), encoding);
				contentn= strm.ReadToEnd();
				strm.Close();
				resp.Close();

				System.Threading.Thread.Sleep(50);
			} 
			catch (Exception) 
			{
			}
			return contentn;    
		}
	}
}
