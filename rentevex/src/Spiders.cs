/*
 * Loads every spider definition from the .txt files in the spiders folder and runs the selected
 * ones in the background. StartCrawlFoundSpiders aborts any running crawl and starts
 * CrawlFoundSpiders on a new thread. It also starts a second thread that repaints the status
 * button once a second while the crawl thread is alive. The crawl gives spicat a fresh
 * CategoryObject as its database, runs each spider in foundSpiders with search, and adds one
 * CategoryObject per result, linking result and object both ways. spicat and search must be set
 * before starting.
 */
using System;
using System.IO;
using System.Collections;
using System.Threading;

namespace rentevex
{
	public class Spiders
	{
		/// <summary>
		/// Spiders chosen for the next crawl; null entries are skipped.
		/// </summary>
		public ArrayList foundSpiders = new ArrayList();
		/// <summary>
		/// Progress text that Spider and SpiderResults write and the status button displays.
		/// </summary>
		public string status = "";
		public ArrayList spiders = new ArrayList();
		public Control control = null;
		public Category spicat = null;
		public string search = "";

		private Thread spiderCrawl = null;

		public Spiders(Control control)
		{
			this.control = control;
			LoadSpiders();
		}

		public Spider GetSpiderByName(string name)
		{
			Spider sp = null;
			for(int i=0;i<spiders.Count;i++)
			{
				Spider current = (Spider)spiders[i];
				if(current.name.ToUpper() == name.ToUpper())
				{
					sp = current;
					break;
				}
			}

			return sp;
		}

		/// <summary>
		/// The field is cleared only when Abort returns normally; any exception from Abort is
		/// swallowed.
		/// </summary>
		public void KillCrawl()
		{
			if(spiderCrawl != null)
			{
				try 
				{
					spiderCrawl.Abort();
					spiderCrawl = null;
				} 
				catch(Exception) 
				{
				}
			}
		}

		public void StartCrawlFoundSpiders()
		{
			KillCrawl();

			spiderCrawl = new Thread(new ThreadStart(CrawlFoundSpiders));
			spiderCrawl.Start();

			Thread T = new Thread(new ThreadStart(Monitor));
			T.Start();
		}

		/// <summary>
		/// Ends when the crawl thread finishes or the field is cleared; any exception, such as a
		/// missing form, ends it silently.
		/// </summary>
		private void Monitor()
		{
			try 
			{
				while(spiderCrawl != null && spiderCrawl.IsAlive)
				{
					PicButton pb = control.currentForm.getPicButtonByTextIndex("spiderstatus");
					if(pb != null)
					{
						control.currentForm.Invalidate(pb.rect);
					}
					Thread.Sleep(1000);
				}
			}
			catch(Exception)
			{
			}
		}

		public void CrawlFoundSpiders()
		{
			if(spicat != null)
			{
				if(search != "")
				{
					CategoryObject co = new CategoryObject();
					// The new object is installed before crawling, so results appear in spicat as
					// they are added.
					spicat.SetDB(co);

					for(int i=0;i<control.spiders.foundSpiders.Count;i++)
					{
						Spider curSpider = (Spider)control.spiders.foundSpiders[i];
						if(curSpider != null)
						{
							curSpider.Crawl(search);

							int madeit = 0;
							for(int j=0;j<curSpider.searchresults.Count;j++)
							{
								SpiderResults sr = (SpiderResults)curSpider.searchresults[j];

								CategoryObject sro = new CategoryObject();
								sro.display = sr.display;
								sro.spiderResults = sr;

								co.AddCategoryObject(sro);
								sr.category = spicat;
								sr.categoryObject = sro;

								// With downloadnow set, each result is downloaded on the crawl
								// thread before the next result is handled.
								if(curSpider.downloadnow)
									sr.DownloadEverything();

								madeit++;
								// With limit 6, the loop stops after the sixth result; with 0,
								// every result is kept.
								if(curSpider.limit == 0)
								{
								}
								else
								{
									if(madeit == curSpider.limit)
										break;
								}
							}
						}
					}

					control.currentForm.Invalidate();
				}
			}
		}

		/// <summary>
		/// Case-insensitive prefix match over all loaded spiders, returned in load order.
		/// </summary>
		public ArrayList GetSpidersStartWith(string start)
		{
			ArrayList al = new ArrayList();
			for(int i=0;i<spiders.Count;i++)
			{
				Spider curSpider = (Spider)spiders[i];
				if(curSpider.name.ToUpper().StartsWith(start.ToUpper()))
				{
					al.Add(curSpider);
				}
			}
			return al;
		}

		private void LoadSpiders()
		{
			spiders.Clear();

			// Each file is read line by line. "url=", "results=", "limit=" and "replace=" set
			// those values, and a line beginning "downloadresultsonly" turns downloadnow off.
			// Lines starting with "//" and blank lines are skipped, and every other line becomes a
			// detail pattern in file order.
			string bdir = Control.GetCurrentDirectory() + "/spiders";
			if(Directory.Exists(bdir))
			{	
				DirectoryInfo info = new DirectoryInfo(bdir);
				FileInfo[] files = info.GetFiles();
				for(int i=0;i<files.Length;i++)
				{
					FileInfo current = files[i];
					if(current.FullName.ToUpper().EndsWith("TXT"))
					{
						StreamReader f = File.OpenText(current.FullName);

						Spider currentSpider = new Spider(control);
						// The spider is named after the file without its extension, so
						// "movies.txt" becomes "movies".
						currentSpider.name = current.Name.Replace(current.Extension, "");

						string str;
						while((str = f.ReadLine()) != null)
						{
							if(str.StartsWith("url="))
								currentSpider.url = str.Remove(0, 4);
							else if(str.StartsWith("results="))
								currentSpider.results = str.Remove(0, 8);
							else if(str.StartsWith("downloadresultsonly"))
							{	
								currentSpider.downloadnow = false;
							}
							else if(str.StartsWith("limit="))
							{	
								string s = str.Remove(0, 6);
								try 
								{
									// A limit value that does not parse keeps the default of 6.
									int xi = int.Parse(s);
									currentSpider.limit = xi;
								} 
								catch(Exception)
								{
								}
							}
							else if(str.StartsWith("replace="))
							{	
								currentSpider.AddReplace(str.Remove(0, 8));
							}
							else 
							{
								if(str.StartsWith("//"))
									continue;

								if(str != "")
								{
									currentSpider.regexes.Add(str);
								}
							}
						}
						f.Close();

						// Files without a url= line are discarded.
						if(currentSpider.url != null)
							spiders.Add(currentSpider);
					}
				}
			}
		}
	}
}
