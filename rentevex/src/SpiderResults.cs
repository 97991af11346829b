/*
 * Holds one search hit from a Spider and everything later scraped for it. GetInfo downloads the
 * hit's page and runs the spider's patterns over it, storing each captured group in data. A
 * captured url can lead to a second page, and a captured variable can be matched again by the next
 * pattern. LoadImageStream fetches the cover bytes into imagems from the thumbnail or coverart
 * setting. DownloadEverything then passes the result to its CategoryObject and drops that object
 * from its Category when no image arrived and the layout needs covers. SaveInfoTo and SaveCoverArt
 * copy text and image onto a CategoryObject.
 */
using System;
using System.Drawing;
using System.IO;
using System.Collections;
using System.Text.RegularExpressions;
using System.Web;
using System.Net;

namespace rentevex
{
	public class SpiderResults
	{
		public Spider spider;
		public string url;
		public string display;
		/// <summary>
		/// Downloaded image bytes; null until fetched, and once it is set, further downloads are
		/// skipped.
		/// </summary>
		public MemoryStream imagems;
		public string status = "";
		public bool everythingloaded = false;
		/// <summary>
		/// Each element is an ArrayList whose item 0 is the setting name and whose remaining items
		/// are the values captured for it, in order.
		/// </summary>
		public ArrayList data = new ArrayList();
		/// <summary>
		/// Text summary built by GetAllData at the end of GetInfo.
		/// </summary>
		public string info = "";
		/// <summary>
		/// Set at the start of GetInfo, so later calls from DownloadEverything or LoadPreview do
		/// not fetch again even if the page yielded nothing.
		/// </summary>
		public bool loaded = false;
		/// <summary>
		/// The category and the object are filled in by Spiders.CrawlFoundSpiders before any
		/// download happens.
		/// </summary>
		public Category category = null;
		public CategoryObject categoryObject = null;

		public SpiderResults(Spider spider, string url, string display)
		{
			this.spider = spider;
			// The hit's url is resolved against the spider's template url, and the title is
			// converted and HTML-decoded, so "&amp;" becomes "&".
			this.url = FixURL(url, spider.url);
			this.display = display;
			this.display = Control.ConvertToUnicode(this.display);
			this.display = HttpUtility.HtmlDecode(this.display);
		}

		public void DownloadEverything()
		{
			if(info == "" && !loaded)
			{
				GetInfo();
			}

			// Counts as having an image when a new download succeeded or a stream was already
			// present.
			bool gotdownload = LoadImageStream() || imagems != null;

			if(this.category != null && !gotdownload)
			{
				// Layouts containing "nocover" keep coverless results; all other layouts remove
				// them and reset the category.
				if(this.category.layout.IndexOf("nocover") == -1)
				{
					this.category.rootObject.RemoveCategoryObject(categoryObject);
					this.category.Reset();
				}
			}

			everythingloaded = true;
			// When LoadSpiderCover reports true, the group cover is removed. If the selected cover
			// belongs to this object, its image is disposed and the selection cleared while
			// drawingKey is held, which keeps this from overlapping other code that takes the same
			// lock.
			bool shouldoffload = categoryObject.LoadSpiderCover(spider.control);

			if(shouldoffload)
			{
			  this.category.RemoveGroupCover(categoryObject);
			  System.Threading.Monitor.Enter(this.category.drawingKey);
			  if(this.category.selectedObjectCover.categoryObject != null)
			  {
			     if(this.category.selectedObjectCover.categoryObject == categoryObject)
			     {
			        if(this.category.selectedObjectCover.image != null)
			   	   this.category.selectedObjectCover.image.Dispose();
			        
			        this.category.selectedObjectCover.categoryObject = null; 
			     }
			  }
			  System.Threading.Monitor.Exit(this.category.drawingKey);
			}
			// Stores the scraped summary and the spider's name on the object whether or not a
			// cover was found.
			categoryObject.SetSetting("info", info);
			categoryObject.SetSetting("from", spider.name);

			if(spider.control.currentForm != null)
			{
				spider.control.currentForm.Invalidate();
			}
		}

		/// <summary>
		/// The target folder is offline/&lt;sanitised display&gt;/. An offline object always gets
		/// that folder created; other objects get it only when saveTo lies inside it, compared
		/// case-insensitively. Any exception is swallowed, and the object's cover file is updated
		/// only after a non-empty image was written.
		/// </summary>
		public void SaveCoverArt(CategoryObject co, string saveTo, Control control)
		{
			try 
			{
				SpiderResults sr = this;

				string workDir, fixPath;
				if(co.offline)
				{
					workDir = Control.GetCurrentDirectory() + "/offline/";

					fixPath = Control.FixNameSave(co.display);

					workDir += fixPath + "/";

					if(!Directory.Exists(workDir))
						Directory.CreateDirectory(workDir);
				}
				else
				{
					workDir = Control.GetCurrentDirectory() + "/offline/";

					fixPath = Control.FixNameSave(co.display);

					workDir += fixPath + "/";

					if(saveTo.ToUpper().IndexOf(workDir.ToUpper()) != -1)
					{
						if(!Directory.Exists(workDir))
							Directory.CreateDirectory(workDir);
					}
				}

				// SaveImageTo opens with FileMode.OpenOrCreate, which does not truncate, so an
				// older and larger file would otherwise keep its trailing bytes.
				if(File.Exists(saveTo))
					File.Delete(saveTo);

				if(sr != null)
				{
					bool gotGood = sr.SaveImageTo(saveTo);

					if(gotGood)
					{
						co.SaveCoverArtFile(saveTo, control);
					}
				}
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// For a rule "coverart:small:large,medium", a coverart value of ".../small/x.jpg" is tried
		/// as ".../large/x.jpg" and then ".../medium/x.jpg". The first candidate that returns a
		/// non-empty page replaces all of the field's values. Rules with fewer than three parts are
		/// ignored.
		/// </summary>
		public void FixReplaces(ArrayList replaces)
		{
			for(int i=0;i<replaces.Count;i++)
			{
				bool curdone = false;
				string current = (string)replaces[i];

				string[] sps = current.Split(':');
				if(sps.Length > 2)
				{
					string field = sps[0];
					string matchFor = sps[1];
					string matchTo = sps[2];

					string addTo = GetData(field);

					string[] sps2 = matchTo.Split(',');
					for(int j=0;j<sps2.Length;j++)
					{
						string matchVal = sps2[j];
						if(addTo.IndexOf(matchFor) != -1)
						{
							string test = addTo;
							test = test.Replace(matchFor, matchVal);
							test = FixURL(test, url);

							string content = Spider.getHtml(test, "");
							if(content != "")
							{
								DeleteData(field);
								AddData(field, test);	
								curdone = true;
								break;
							}
						}
					}
				}

				// Processing ends after the first rule that made a replacement, so later rules
				// never run.
				if(curdone)
					break;
			}
		}

		public string FixURL(string url, string pageurl)
		{
			string retUrl = "";
			if(url != "")
			{
				if(url.StartsWith("/"))
				{
					Uri uri = new Uri(pageurl);
					retUrl = "http://" + uri.Authority + url;
				}
				else if(url.StartsWith("http://") || url.StartsWith("https://"))
					retUrl = url;
				else
				{
					string fixedUrl = pageurl.Substring(0,pageurl.LastIndexOf("/") + 1);
					retUrl = fixedUrl + url;
				}
			}
			return retUrl;
		}

		public override string ToString()
		{
			string s = "(" + spider.ToString() + ") " + display;
			return s;
		}

		public Image GetImage()
		{
			if(imagems != null)
			{
					return Image.FromStream(imagems);
			}
			else
				return null;
		}

		public void LoadPreview()
		{
			if(info == "" && !loaded)
			{
				GetInfo();
			}

			// The thumbnail is preferred, and coverart is used only when no thumbnail was
			// captured.
			string imageurl = GetData("thumbnail");
			if(imageurl == "")
				imageurl = GetData("coverart");

			if(imageurl != "" && imagems == null)
			{
					LoadImageStream();
			}
		}

		/// <summary>
		/// Returns true only when this call downloaded new bytes; a missing url, an existing stream
		/// or a failed download all give false.
		/// </summary>
		public bool LoadImageStream()
		{
			bool retValue = false;

			spider.control.spiders.status = "Downloading Cover";

			string imageurl = GetData("thumbnail");
			if(imageurl == "")
				imageurl = GetData("coverart");

			try 
			{
				if(imageurl != "" && imagems == null)
				{
					System.Net.WebClient wclient = new System.Net.WebClient();
					byte[] theImage = wclient.DownloadData(imageurl);
					imagems = new MemoryStream(theImage);
					retValue = true;
				}
			} 
			catch(Exception) 
			{
			}

			spider.control.spiders.status = "";
			return retValue;
		}

		/// <summary>
		/// Builds one "setting: v1,v2" line per setting, each ending with CRLF, and skips the image
		/// settings.
		/// </summary>
		private string GetAllData()
		{
			string retData = "";
			for(int i=0;i<data.Count;i++)
			{
				ArrayList al = (ArrayList)data[i];
				string setting = (string)al[0];
				if(setting != "coverart" && setting != "thumbnail")
				{
					retData += setting + ": ";
					string action = "";
					for(int j=1;j<al.Count;j++)
					{
						string dd = (string)al[j];
						if(action != "")
							action += ",";
						action += dd;
					}
					retData += action;
					retData += "\r\n";
				}
			}
			retData = Control.ConvertToUnicode(retData);
			return retData;
		}

		/// <summary>
		/// Returns the first value of the setting, or "" when it is absent, so a missing setting
		/// and an empty capture look the same.
		/// </summary>
		private string GetData(string setting)
		{
			string retData = "";
			for(int i=0;i<data.Count;i++)
			{
				ArrayList al = (ArrayList)data[i];
				string curSetting = (string)al[0];
				if(setting == curSetting)
				{
					retData = (string)al[1];
					break;
				}
			}
			return retData;
		}

		/// <summary>
		/// Repeated captures accumulate: two genre matches give the entry ["genre", "Rock", "Pop"].
		/// </summary>
		private void AddData(string setting, string val)
		{
			bool already = false;

			for(int i=0;i<data.Count;i++)
			{
				ArrayList al = (ArrayList)data[i];
				string curSetting = (string)al[0];
				if(setting == curSetting) 
				{
					already = true;
					al.Add(val);
					break;
				}
			}

			if(!already)
			{
				ArrayList al = new ArrayList();
				al.Add(setting);
				al.Add(val);
				data.Add(al);
			}
		}

		/// <summary>
		/// Removes the whole entry, including every value captured for it.
		/// </summary>
		private void DeleteData(string setting)
		{
			for(int i=0;i<data.Count;i++)
			{
				ArrayList al = (ArrayList)data[i];
				string curSetting = (string)al[0];
				if(setting == curSetting) 
				{
					data.RemoveAt(i);
					break;
				}
			}
		}

		/// <summary>
		/// Returns false when there is no stream, when the stream is empty, or when writing throws.
		/// </summary>
		public bool SaveImageTo(string filename)
		{		
			bool retBool = false;
			try 
			{				
				if(imagems != null)
				{					
					byte[] b = imagems.ToArray();
					int size = b.Length;
					if(size != 0)
					{						
						FileStream image = new FileStream(filename, FileMode.OpenOrCreate);
						image.Write(b, 0, size);
						image.Close();
						retBool = true;
					}
				}
			} 
			catch(Exception) 
			{
			}
			return retBool;
		}
				
		private int GotoURL(int i, string pageurl)
		{
			string retUrl = FixURL(GetData("url"), pageurl);
			if(retUrl != "")
			{						
				data.RemoveAt(data.Count - 1);
										
				if(i < spider.regexes.Count)
				{
					string grfind = (string)spider.regexes[i];
					Regex last = new Regex(grfind, RegexOptions.IgnoreCase);
					string page = Spider.getHtml(retUrl, "");
					page = page.Replace("\n", "");
					FindDate(last, page);

					if(grfind.IndexOf("<url>") != -1 && GetData("url") != "")
					{
						i = GotoURL(i + 1, retUrl);
					}							
					else if(grfind.IndexOf("<url>") != -1 && GetData("url") == "")
					{
						i = i + 1;
						while(GetData("url") == "")
						{
							grfind = (string)spider.regexes[i];
							last = new Regex(grfind, RegexOptions.IgnoreCase);
							FindDate(last, page);
							if(grfind.IndexOf("<url>") == -1)
							{
								break;
							}																							
							i++;
						}

						if(GetData("url") != "")
						{
							i = GotoURL(i, retUrl);
						}
					}					
				}
			}
			return i;
		}

		public void GetInfo()
		{
			spider.control.spiders.status = "Downloading Info";

			loaded = true;
			string page = Spider.getHtml(url, "");
			page = page.Replace("\n", "");
			// Patterns are applied in order against the same flattened page, except where a url or
			// variable pattern consumes the pattern after it.
			for(int i=0;i<spider.regexes.Count;i++)
			{
				string grfind = (string)spider.regexes[i];
				Regex expr = new Regex(grfind, RegexOptions.IgnoreCase);
				FindDate(expr, page);

				// The pattern is still run as a regex first. Its text after "coverart=", with
				// $display$ replaced by the title, is then added as a literal coverart address.
				if(grfind.StartsWith("coverart="))
				{
					ArrayList al = new ArrayList();
					al.Add("coverart");
					string variable = grfind.Replace("coverart=", "");
					variable = variable.Replace("$display$", display);
					al.Add(variable);
					data.Add(al);
				}
				else if(grfind.IndexOf("<url>") != -1)
				{
					// Removes the last data entry, which is the url entry when this pattern
					// created it. It then applies the next pattern to the linked page. The i++
					// below consumes that next pattern, so it never runs against the first page,
					// even when no url was captured.
					string retUrl = FixURL(GetData("url"), url);
					if(retUrl != "")
					{
						data.RemoveAt(data.Count - 1);
						int k = i + 1;
						if(k < spider.regexes.Count)
						{
							Regex last = new Regex((string)spider.regexes[k], RegexOptions.IgnoreCase);
							string page1 = Spider.getHtml(retUrl, "");
							page1 = page1.Replace("\n", "");
							FindDate(last, page1);
						}
					}
					i++;
				}
				else if(grfind.IndexOf("<variable>") != -1)
				{
					// Works like the url case, but the next pattern is matched against the
					// captured text instead of a fetched page.
					string variable = GetData("variable");
					if(variable != "")
					{
						data.RemoveAt(data.Count - 1);
						int k = i + 1;
						if(k < spider.regexes.Count)
						{
							Regex last = new Regex((string)spider.regexes[k], RegexOptions.IgnoreCase);
							FindDate(last, variable);
						}
					}
					i++;
				}
			}

			// The summary is built before the replacement rules run, so replaced values do not
			// appear in info.
			info = GetAllData();
			FixReplaces(spider.replace);
		        spider.control.spiders.status = "";
		}

		/// <summary>
		/// Every group of every non-empty match is stored under its group name; unnamed groups are
		/// stored under their number, such as "1".
		/// </summary>
		private void FindDate(Regex r, string page)
		{
			MatchCollection microMatches = r.Matches(page);
			for(int i=0;i<microMatches.Count;i++)
			{
				Match microMatch = microMatches[i];
				if(microMatch.Success)
				{
					if(microMatch.Value.Length > 0)
					{
						if(microMatch.Groups.Count > 1)
						{
							for(int m=1;m<microMatch.Groups.Count;m++)
							{
								string name = r.GroupNameFromNumber(m);
								string val = microMatch.Groups[m].Value;
								val = Control.ConvertToUnicode(val);
								val = HttpUtility.HtmlDecode(val);
								AddData(name, val);
							}
						}
					}
				}
			}
		}

		public void SaveInfoTo(CategoryObject co)
		{
			// Spiders skips the immediate download for spiders that have downloadnow off, so the
			// data is fetched here first.
			if(!spider.downloadnow)
				DownloadEverything();

			for(int i=0;i<data.Count;i++)
			{
				ArrayList al = (ArrayList)data[i];
				string setting = (string)al[0];
				if(setting != "coverart" && setting != "thumbnail")
				{
					string action = "";
					for(int j=1;j<al.Count;j++)
					{
						string dd = (string)al[j];
						// Empty values are skipped; genre values are joined with "/" and all
						// others with ",". For example, ["Rock", "", "Pop"] gives "Rock/Pop".
						if(action != "" && dd != "")
						{
							if(setting == "genre")
								action += "/";
							else
								action += ",";
						}
						if(dd != "")
						{
							action += dd;
						}
					}
					co.SetSetting(setting, Control.ConvertToUnicode(action));
				}
			}
		}
	}
}
