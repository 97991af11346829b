using System;
using System.Collections;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Resources;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Net;

namespace XWeather
{
	public class WeatherForecast
	{
		/// <summary>
		/// Sets name to the placeholder "Loading" so that ToString has something to show before the
		/// first update replaces it.
		/// </summary>
		public WeatherForecast(string code, bool metric)
		{
			this.code = code;
			this.metric = metric;
			this.name = "Loading";
		}
		
		public System.Drawing.Image GetImage()
		{
			return this.image;
		}
		
		/// <summary>
		/// The index is 1-based, matching currentmapindex. Any index outside 1..Count, including 0
		/// when the list is empty, returns null instead of throwing.
		/// </summary>
		public System.Drawing.Image GetMapImage(int index)
		{
			index--;
			ArrayList list = this.maps;
			if(list.Count > 0 && index >= 0 && index < list.Count)
				return (System.Drawing.Image)list[index];
			return null;
		}
		
		public System.Drawing.Image GetCurrentMap()
		{
			return GetMapImage(this.currentmapindex);
		}
		
		/// <summary>
		/// Wraps forward over the 1-based index. With 3 maps and currentmapindex 3: i becomes 2,
		/// then 3, which is not below Count, so it resets to 0 and the index becomes 1. The helper
		/// is then invalidated so the new map gets painted.
		/// </summary>
		public void NextMap(Weather weather)
		{
			int i = this.currentmapindex-1;
			i++;
			
			if(!(this.maps.Count > 0 && i < this.maps.Count))
				i = 0;
			
			currentmapindex = i+1;
			weather.helper.Invalidate();
		}
		
		/// <summary>
		/// Wraps backward. With currentmapindex 1, i goes 0 then -1, fails the range test and
		/// becomes Count-1, so the last map is shown. With no maps the index ends at 0, and
		/// GetMapImage then returns null.
		/// </summary>
		public void PrevMap(Weather weather)
		{
			int i = this.currentmapindex-1;
			i--;
			
			if(this.maps.Count > 0 && i < this.maps.Count && i >= 0)
			{
			}
			else
				i = this.maps.Count-1;
			
			currentmapindex = i+1;
			weather.helper.Invalidate();
		}
		
		/// <summary>
		/// Falls back to the location code when name is empty. WeatherUpdateOld can leave name
		/// empty, for example when the breadcrumb has no parts after the first.
		/// </summary>
		public override string ToString()
		{
			if(this.name != string.Empty)
				return this.name;
			else return this.code;
		}
		
		/// <summary>
		/// The pattern comes from DailyForecast.regexVar. Whatever text each capture group holds is
		/// replaced everywhere in args. For example, a group holding "%city%" is looked up as
		/// "city" and replaced by the city field. Unknown names are replaced with "".
		/// </summary>
		public string ReplaceVariables(string args)
		{
			MatchCollection matches = DailyForecast.regexVar.Matches(args);
				
			for(int i=0;i<matches.Count;i++)
			{
				Match match = matches[i];
				if(match.Success)
					if(match.Value.Length > 0)
						if(match.Groups.Count > 1)
							for(int n = 1;n<match.Groups.Count;n++)
							{
								string g = match.Groups[n].Value;
								string cleaned = g.Replace("%","");
								string var = GetVariable(cleaned);
								args = args.Replace(g, var);
							}
			}
			return args;
		}
		
		/// <summary>
		/// Returns "" for any unknown name. The temperature-like values get a degree sign appended.
		/// "location&gt;N" and "updated&gt;FORMAT" are parameterised forms that are handled after
		/// the fixed names.
		/// </summary>
		public string GetVariable(string name)
		{
			string result = "";
			
			if(name == "visibility") result = this.visibility;
			else if(name == "temperature") result = this.temperature + "°";
			else if(name == "dewpoint") result = this.dewpoint + "°";
			else if(name == "humidity") result = this.humidity;
			else if(name == "uv") result = this.uv;
			else if(name == "feelslike") result = this.feelslike + "°";
			else if(name == "barometer") result = this.barometer;
			else if(name == "city") result = this.city;
			else if(name == "name") result = this.name;
			else if(name == "outlook") result = this.outlook;
			else if(name == "sunrise") result = this.sunrise;
			else if(name == "sunset") result = this.sunset;
			else if(name == "wind") result = this.wind;
			else if(name == "uvtoday") result = this.uvtoday;
			else if(name == "uvtomorrow") result = this.uvtom;
			else if(name == "sunrisetomrrow") result = this.sunrisetom;
			else if(name == "sunsetomrrow") result = this.sunsettom;
			else if(name == "daylightleft") result = this.daylightleft;
			else if(name == "mappage") result = this.currentmapindex + " of " + this.maps.Count;
			else if(name.StartsWith("location>"))
			{
				// For "location>1" this leaves "1" and returns locations[1]. A bad number, an
				// out-of-range index or a null locations array (before the first update) all throw
				// here and are caught, so the result stays "".
				name = name.Replace("location>","");
				try
				{
					int index = int.Parse(name);
					result = locations[index];
				}
				catch(Exception)
				{
				}
			}
			else if(name.StartsWith("updated>"))
			{
				// "updated>date:HH:mm" becomes "HH:mm", which is passed as a DateTime format
				// string for the last refresh time. An invalid format throws and is swallowed,
				// giving "".
				name = name.Replace("updated>","");
				string name2 = name.Replace("date:", "");
				try
				{
					result = this.refreshed.ToString(name2);
				}
				catch(Exception)
				{
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Expects imagecode to be set already. The helper's GrabPaintKey and ReleasePaintKey calls
		/// surround the swap of the image field.
		/// </summary>
		private void LoadImage(Weather weather)
		{
			if(weather.helper != null)
				weather.helper.GrabPaintKey();
			
			try
			{
				// The old image is disposed and dropped even when the new file is missing.
				if(this.image != null)
				{
					this.image.Dispose();
					this.image = null;
				}
				
				// Icons are looked up as "<imagecode>.png" under the images folder of
				// weather.directory. If the file is missing, the image stays null.
				string filename = weather.directory + "images/" + imagecode + ".png";
				if(File.Exists(filename))
				{
					this.image = Image.FromFile(filename);
				}
			}
			catch(Exception error)
			{
				// Errors are written to a file only when the debug marker file exists in the
				// working directory. Otherwise they are silently dropped.
				if(File.Exists("xweatherdebug.txt"))
				{
					StreamWriter stream = File.CreateText("xdegbugweather2.txt");
					stream.Write(error.ToString());
					stream.Close();
				}
			}
			
			if(weather.helper != null)
				weather.helper.ReleasePaintKey();
		}
		
		/// <summary>
		/// Returns null on any failure, such as a missing or unreadable file.
		/// </summary>
		public static System.Drawing.Image ImageFromFile(string filename)
		{
			try
			{
				System.IO.FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read);
				// GDI+ reads the stream for as long as the image lives, so it is given a copy that
				// stays open.
				MemoryStream copy = new MemoryStream();
				stream.CopyTo(copy);
				System.Drawing.Image image = System.Drawing.Image.FromStream(copy);
				
				stream.Close();
				return image;
			}
			catch(Exception)
			{
			}
			
			return null;
		}
		
		/// <summary>
		/// With a helper present, the update runs only when the helper answers exactly "true" to
		/// the connectivity command. Without a helper it always runs.
		/// </summary>
		public void Update(Weather weather)
		{
			if(weather.helper != null)
			{
				string result = weather.helper.SendCommand("connectedToInternet");
				if(result == "true")
				{
					WeatherUpdate(weather);
				}
			}
			else WeatherUpdate(weather);
		}
		
		/// <summary>
		/// Follows three levels of pages: the business-traveler map page gives the first local-map
		/// link, that page lists region OPTIONs, and each region page gives its mapImg source. The
		/// results, as RegionItem entries with name and page set, replace mapurls. WeatherUpdateNew
		/// uses the enabled ones when oldmaps is false.
		/// </summary>
		public ArrayList GetAllMaps()
		{
			string n = this.code;
			string url = "http://www.weather.com/outlook/travel/businesstraveler/map/" + n;
			string html = getHtml(url, url);
			Regex regmapurl = new Regex("\"(?<stuff>/maps/local.*?html)\"");
			// A failed match yields an empty group, so regions becomes just the host prefix.
			// getHtml returns "" on a WebException, so later matches then find nothing.
			string regions = regmapurl.Match(html).Groups[1].ToString().Trim();
			regions = "http://www.weather.com" + regions;
			html = getHtml(regions, url);
			Regex regall = new Regex("\"(?<stuff>/maps/local.*?html)\".*?>(?<stuff2>.*?)</OPTION");
			MatchCollection m2 = regall.Matches(html);
			ArrayList m2Urls = new ArrayList();
			for (int i=0;i<m2.Count;i++)
			{
				Match m = m2[i];
				RegionItem item = new RegionItem();
				
				string x = m.Groups[1].ToString().Trim();
                string rname = m.Groups[2].ToString().Trim();
                item.name = rname;
                x = "http://www.weather.com" + x;
                // Fetches one page per region, so the run time grows with the number of regions
                // listed.
                html = getHtml(x, url);
                x = new Regex("mapImg\".SRC=\"(?<stuff>.*?)\"").Match(html).Groups[1].ToString().Trim();
				item.page = x;
				m2Urls.Add(item);
			}
			this.mapurls = m2Urls;
			return m2Urls;
		}
		
		/// <summary>
		/// Uses the Yahoo page only for the day's high, which serves as a fallback later. Current
		/// conditions, the 36-hour narrative and the ten-day table come from weather.com pages.
		/// Nothing happens when code is empty.
		/// </summary>
		public void WeatherUpdateNew(Weather weather)
		{
			if(this.code != "")
			{
				string url = "http://weather.yahoo.com/forecast/" + code;
				{
					url += ".html";
				}
				
				string referer = "http://weather.yahoo.com/forecast/";
				string html = getHtml(url, referer);
				
				// This page is always the non-metric one, so high is in Fahrenheit. It is
				// converted later only if it is used as the first day's high.
				string high = new Regex(".p.High:(?<stuff>.*?)&deg;").Match(html).Groups[1].ToString().Trim();
				url = "http://www.weather.com/outlook/travel/businesstraveler/local/" + this.code + "?from=tenDay_topnav_business";
				referer = "http://www.weather.com/outlook/travel/businesstraveler/hourbyhour/" + this.code + "?from=36hr_topnav_business";
				string html2 = getHtml(url, referer);
				// Line breaks, tabs and runs of spaces are removed so that the single-line regexes
				// below can span what were separate lines.
				html2 = html2.Replace("\n","");
				html2 = html2.Replace("\r","");
				html2 = html2.Replace("\t","");
				html2 = html2.Replace("                    ","");
				html2 = html2.Replace("    ","");
				// html3 and junk keep the tags for the icon and pressure-arrow lookups. html2 then
				// loses its tags and its degree entities for the text regexes.
				string html3 = html2;
				string junk = html2;
				html2 = html2.Replace("&deg;","");
				html2 = System.Text.RegularExpressions.Regex.Replace(html2, "<[^>]+?>", String.Empty);
				if(File.Exists("xweatherdebug.txt"))
				{
					StreamWriter stream = File.CreateText("xdegbugweather.txt");
					stream.Write(html2);
					stream.Close();
				}
				// ExplicitCapture makes only the named groups capture. Group numbers 1..n
				// therefore map to names through GroupNameFromNumber in the loop below, and the
				// unnamed sign and digit parts of temp and tempfeel are not counted.
				Regex regWeather = new Regex(@"Right Now for(?<location>.*?)Save this Location.*?      (?<conditions>.*?)(?<temp>(-)?([0-9])?([0-9])F)Feels Like (?<tempfeel>(-)?([0-9])?([0-9])F).*?UV Index:(?<uv>.*?)Wind:(?<wind>.*?)Humidity:(?<humidity>.*?)Pressure:(?<pressure>.*?)Dew Point:(?<dew>.*?)Visibility:(?<visibility>.*?)      ",RegexOptions.ExplicitCapture);
				Match m = regWeather.Match(html2);
				
				string icode = new Regex("wxicons.52.(?<stuff>.*?).gif").Match(html3).Groups[1].ToString().Trim();
				if(icode != "")
				{
					imagecode = icode;
					LoadImage(weather);
				}
				
				if(m.Success)
					if(m.Value.Length > 0)
						if(m.Groups.Count > 1)
							for(int n = 1;n<m.Groups.Count;n++)
							{
								string name = regWeather.GroupNameFromNumber(n);
								string cond = m.Groups[n].Value;
								cond = cond.Trim();
								cond = cond.Replace("&nbsp;"," ");
								// Temperatures arrive like "72F". The F is stripped, and in metric
								// mode the number is converted with integer arithmetic: 72 gives
								// (40*5)/9 = 22. Values that do not parse stay as the stripped
								// text.
								if(cond.EndsWith("F"))
								{
									cond = cond.Replace("F","");
									if(this.metric)
									{
										int tempr = 0;
										if(int.TryParse(cond, out tempr))
										{
											string old = " " + tempr + "F";
											int C = ((tempr - 32) * 5)/ 9;
											cond = "" + C;
										}
									}
								}
								// The location text is split on commas, and the first part becomes
								// city. For example, "Albany, NY" gives the city "Albany".
								if(name == "location")
								{
									this.name = cond;
									this.locations = this.name.Split(',');
									if(this.locations.Length > 0)
										city = this.locations[0].Trim();
								}
								else if(name == "conditions")
									this.outlook = cond;
								else if(name == "temp")
									this.temperature = cond;
								else if(name == "tempfeel")
									this.feelslike = cond;
								else if(name == "uv")
									this.uv = cond;
								else if(name == "wind")
								{
									if(this.metric)
									cond = FixMetric(cond);
									this.wind = cond;
								}
								else if(name == "humidity")
									this.humidity = cond;
								else if(name == "pressure")
								{
									this.barometer = cond;
									// The trend comes from which arrow image appears in the tagged
									// page. When neither image is present, the pressure is
									// reported as steady.
									if(junk.IndexOf("up_pressure.gif") != -1)	this.barometer += " and rising";
									else if(junk.IndexOf("down_pressure.gif") != -1) this.barometer += " and falling";
									else this.barometer += " and steady";
								}
								else if(name == "dew")
									this.dewpoint = cond;
								else if(name == "visibility")
									this.visibility = cond;
							}
				// Takes a query-string fragment from "&locpres=" up to "&chtxt=" and splits it on
				// '&' into key=value parts. For example, "srise0=6:45" sets sunrise to "6:45".
				// Index 0 keys are for today and index 1 keys for tomorrow.
				string sunrise = new Regex("(?<stuff>&locpres=.*?)&chtxt=").Match(html2).Groups[1].ToString().Trim();
				string[] alltimes = sunrise.Split('&');
				for (int i=0;i<alltimes.Length;i++)
				{
					string item = alltimes[i];
					if(item.StartsWith("uv0=")) uvtoday = item.Replace("uv0=", "");
					else if(item.StartsWith("uv1=")) uvtom = item.Replace("uv1=", "");
					else if(item.StartsWith("srise0=")) this.sunrise = item.Replace("srise0=", "");
					else if(item.StartsWith("srise1=")) this.sunrisetom = item.Replace("srise1=", "");
					else if(item.StartsWith("sset0=")) this.sunset = item.Replace("sset0=", "");
					else if(item.StartsWith("sset1=")) this.sunsettom = item.Replace("sset1=", "");
					else if(item.StartsWith("dlight0=")) this.daylightleft = item.Replace("dlight0=", "");
				}
				
				//Get 36 Hour Forecast Data
				this.dailyForecasts.Clear();
				url = "http://www.weather.com/outlook/travel/businesstraveler/narrative/" + this.code + "?from=36hr_bottomnav_business";
				string html5 = getHtml(url, referer);
				MatchCollection dayMatches = new Regex("lapDataRow..(?<outlook>.*?)</TD>").Matches(html5);
				
				this.dailyForecasts.Clear();
				
				bool startedToday = false;
				// The narrative rows start either with Today (a day/night pair) or with tonight
				// only. This flag sets how the row numbers map onto days below.
				if(html5.IndexOf("dayNum=0\">Today") != -1)
					startedToday = true;
				
				for (int i=0;i<dayMatches.Count;i++)
				{
					Match m2 = dayMatches[i];
					string outlook = m2.Groups[1].ToString().Trim();
					outlook = outlook.Replace("&nbsp;","");
					
					if(this.metric)
						outlook = FixMetric(outlook);
					
					// With Today present, rows 0 and 1 are today's day and night, and rows 2 and 3
					// are tomorrow's. Without it, row 0 is tonight, stored as the night outlook of
					// a today entry, and rows 1 and 2 are tomorrow's.
					if(startedToday && i == 0)
					{
						DailyForecast day = new DailyForecast();
						day.detailedOutlook = outlook;
						day.date = DateTime.Now.AddDays(0);
						dailyForecasts.Add(day);
					}
					else if(!startedToday && i == 0)
					{
						DailyForecast day = new DailyForecast();
						day.detailedNightOutlook = outlook;
						day.date = DateTime.Now.AddDays(0);
						dailyForecasts.Add(day);
					}
					else if(startedToday && i == 1)
					{
						DailyForecast day = (DailyForecast)dailyForecasts[0];
						day.detailedNightOutlook = outlook;
					}
					
					int offsetdays = 0;
					// The offset shifts the tomorrow rows one earlier when the list starts with
					// tonight.
					if(!startedToday) offsetdays = -1;
					
					if(i == 2+offsetdays)
					{
						DailyForecast day = new DailyForecast();
						day.detailedOutlook = outlook;
						day.date = DateTime.Now.AddDays(1);
						dailyForecasts.Add(day);
					}
					else if(i == 3+offsetdays)
					{
						DailyForecast day = (DailyForecast)dailyForecasts[1];
						day.detailedNightOutlook = outlook;
					}
					
					if(i > 3+offsetdays)
					{
						DailyForecast day = new DailyForecast();
						day.detailedOutlook = outlook;
						// Later rows are one day each, after the two day/night pairs (one pair
						// and tonight without "Today").
						day.date = DateTime.Now.AddDays(i-2-offsetdays);
						// Date trace: with Today, row 4 gives AddDays(2). Without Today, row 3
						// gives AddDays(3-2+1) = 2, so both layouts date the first single-day row
						// two days ahead.
						dailyForecasts.Add(day);
					}
				}
				
				
				//Get 10-day Forecast Data
				url = "http://www.weather.com/outlook/travel/businesstraveler/tenday/" + this.code + "?from=36hr_bottomnav_business";
				string tenday = getHtml(url, referer);
				string tempholder = "";
				// If either marker is missing, Substring throws, the error is swallowed, and
				// tempholder stays "". The ten-day loop then finds no cells and leaves the
				// narrative entries unchanged.
				int start = tenday.IndexOf("dayNum=0");
				int end = tenday.IndexOf("vbgA");
				try
				{
					tempholder = tenday.Substring(start, end - start);
				}
				catch(Exception)
				{
				}
				dayMatches = new Regex(@"<td.*?>(?<location>.*?)</td>",(RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace)).Matches(tempholder);
				
				// Table cells are walked in order. Because the slice starts at the first dayNum
				// marker, cells count toward entry 0 until another cell containing dayNum moves
				// the pointer on. The walk stops once the pointer passes the existing entries, so
				// the ten-day table never adds entries.
				int forecastPointer = 0;
				bool first = true;
				for (int i=0;i<dayMatches.Count;i++)
				{
					Match dateMatch = dayMatches[i];
					if(forecastPointer >= dailyForecasts.Count)
						break;
					DailyForecast day = (DailyForecast)dailyForecasts[forecastPointer];
					string item = dateMatch.Groups[1].ToString().Trim();
					if(item.IndexOf("dayNum") != -1)
						forecastPointer++;
					else if(item.IndexOf("wxicons") != -1)
					{
						// The icon code is the text between the last '/' before ".gif" and ".gif".
						// For example, ".../wxicons/31/28.gif" gives "28".
						int start2 = item.IndexOf(".gif");
						int numstart = item.LastIndexOf("/", start2)+1;
						string ic = item.Substring(numstart, start2-numstart);
						day.imagecode = ic;
						day.LoadImage(weather);
					}
					else if(item.IndexOf("</B>/") != -1)
					{
						item = item.Replace("&deg;","");
						item = item.Replace("<B CLASS=\"blueVerdanaText11\">","");
						item = item.Replace("</B>","");
						item = item.Replace("N/A","");
						// After the bold tags, degree entities and "N/A" are removed, a cell like
						// "75/58" splits into high 75 and low 58. In metric mode these become 23
						// and 14. A cell of "N/A/58" leaves an empty high.
						string []cel = item.Split('/');
						if(cel.Length == 2)
						{
							day.high = cel[0];
							// Only the first high/low cell may borrow the Yahoo high, and only
							// when its own high is empty. The borrowed value is converted
							// afterwards along with the rest.
							if(first)
							{
								if(day.high == "")
									day.high = high;
								first = false;
							}
							
							day.low = cel[1];
							if(this.metric)
							{
								int tempr = 0;
								if(int.TryParse(day.high, out tempr))
								{
									int C = ((tempr - 32) * 5)/ 9;
									day.high = "" + C;
								}
								if(int.TryParse(day.low, out tempr))
								{
									int C = ((tempr - 32) * 5)/ 9;
									day.low = "" + C;
								}
							}
						}
					}
					else if(item != "")
						day.outlook = item;
				}
				this.refreshed = DateTime.Now;
				
				// In oldmaps mode, image links in the Yahoo page are turned into .jpg URLs.
				// Otherwise the enabled regions from GetAllMaps are used, so GetAllMaps must have
				// run for any maps to appear.
				if(oldmaps)
				{
					MatchCollection maps = new Regex("\"/img/(?<stuff>.*?)\"").Matches(html);
					maplocations.Clear();
					for (int i=0;i<maps.Count;i++)
					{
						Match map = maps[i];
						string mapurl = map.Groups[1].ToString().Trim();
						mapurl = mapurl.Replace(".html","");
						mapurl = "http://weather.yahoo.com/images/" + mapurl + ".jpg";
						maplocations.Add(mapurl);
					}
				}
				else
				{
					maplocations.Clear();
					foreach(RegionItem item in this.mapurls)
					{
						if(item.enabled)
							this.maplocations.Add(item.page);
					}
				}
				
				// Map images download on a background thread, and the maps list is replaced once
				// they have all been tried.
				Thread t = new Thread(new ThreadStart (this.LoadHTTPImages));
				t.Start();
				Console.WriteLine("d");
			}
		}
		
		/// <summary>
		/// Only "old" and "new" do anything. Any other value of type leaves all fields untouched.
		/// </summary>
		public void WeatherUpdate(Weather weather)
		{
			if(this.type == "old")
			{
				WeatherUpdateOld(weather);
			}
			else if(this.type == "new")
			{
				WeatherUpdateNew(weather);
			}
		}
		
		public void WeatherUpdateOld(Weather weather)
		{
			if(this.code != "")
			{
				string url = "http://weather.yahoo.com/forecast/" + code;
				if(this.metric)
					url += "_c.html";
				else url += ".html";
				
				string referer = "http://weather.yahoo.com/forecast/";
				string html = getHtml(url, referer);
				
				html = html.Replace("\n","");
				html = html.Replace("\r","");
				html = html.Replace("\t","");
				
				html = html.Replace("&deg;","");
				string html2 = html;
				html = System.Text.RegularExpressions.Regex.Replace(html, "<[^>]+?>", String.Empty);
				if(File.Exists("xweatherdebug.txt"))
				{
					StreamWriter stream = File.CreateText("xdegbugweather.txt");
					stream.Write(html);
					stream.Close();
				}
				
				// The breadcrumb after "Weather>" is split on '>'. A trailing "var" is cut off
				// first. Part 0 is skipped, and the rest are trimmed and joined with ", ": "A > B
				// > C" gives name "B, C".
				string locationstr = new Regex("Weather.\\>(?<stuff>.*?)F.\\|.C").Match(html).Groups[1].ToString().Trim();
				if(locationstr.EndsWith("var"))
					locationstr = locationstr.Substring(0, locationstr.Length-3);
				this.locations = locationstr.Split('>');
				name = "";
				if(this.locations.Length > 0)
					for (int i=1;i<this.locations.Length;i++)
					{
						this.locations[i] = this.locations[i].Trim();
						name += this.locations[i];
						if(i != this.locations.Length -1)
							name += ", ";
					}
				city = new Regex("Add(?<stuff>.*?)Weather").Match(html).Groups[1].ToString().Trim();
				// This pattern has no location or uv group, so those branches of the loop never
				// run here. The name set above stays, and uv keeps its previous value.
				Regex regWeather = new Regex(@"<h3>(?<conditions>.*?)</h3>.*?<dd>(?<tempfeel>.*?)</dd>.*?<dd>(?<pressure>.*?)</dd>.*?<dd>(?<humidity>.*?)</dd>.*?<dd>(?<visibility>.*?)</dd>.*?<dd>(?<dew>.*?)</dd>.*?<dd>(?<wind>.*?)</dd>.*?<dd>(?<sunrise>.*?)</dd>.*?<dd>(?<sunset>.*?)</dd>.*?<h3>(?<temp>.*?)</h3>.*?<p>High:(?<high>.*?)Low:(?<low>.*?)</p>",RegexOptions.ExplicitCapture);
				Match m = regWeather.Match(html2);
				
				string icode = new Regex("weather_icon.*?src=.*?weather/gr/(?<stuff>.*?)[a-zA-Z]*?.png").Match(html2).Groups[1].ToString().Trim();
				if(icode != "")
				{
					imagecode = icode;
					LoadImage(weather);
				}
				if(m.Success)
					if(m.Value.Length > 0)
						if(m.Groups.Count > 1)
							for(int n = 1;n<m.Groups.Count;n++)
							{
								string name = regWeather.GroupNameFromNumber(n);
								string cond = m.Groups[n].Value;
								cond = cond.Trim();
								cond = cond.Replace("&nbsp;"," ");
								if(cond.EndsWith("F"))
								{
									cond = cond.Replace("F","");
									if(this.metric)
									{
										int tempr = 0;
										if(int.TryParse(cond, out tempr))
										{
											string old = " " + tempr + "F";
											int C = ((tempr - 32) * 5)/ 9;
											cond = "" + C;
										}
									}
								}
								if(name == "location")
								{
									this.name = cond;
									this.locations = this.name.Split(',');
									if(this.locations.Length > 0)
										city = this.locations[0].Trim();
								}
								else if(name == "conditions")
									this.outlook = cond;
								else if(name == "temp")
									this.temperature = cond;
								else if(name == "tempfeel")
									this.feelslike = cond;
								else if(name == "uv")
									this.uv = cond;
								else if(name == "wind")
								{
									if(this.metric)
									cond = FixMetric(cond);
									this.wind = cond;
								}
								else if(name == "humidity")
									this.humidity = cond;
								else if(name == "pressure")
								{
									this.barometer = cond;
									if(html2.IndexOf("up_pressure.gif") != -1)	this.barometer += " and rising";
									else if(html2.IndexOf("down_pressure.gif") != -1) this.barometer += " and falling";
									else this.barometer += " and steady";
								}
								else if(name == "dew")
									this.dewpoint = cond;
								else if(name == "visibility")
									this.visibility = cond;
								else if(name == "sunrise")
									this.sunrise = cond;
								else if(name == "sunset")
									this.sunset = cond;
							}
				//Get 24 Hour Forecast Data
				string detailedstr = new Regex("<tr class=\"titles\">(?<stuff>.*?)</table>").Match(html2).Groups[1].ToString().TrimStart();
				this.dailyForecasts.Clear();
				// The table is read as five outlook cells followed by five high/low cells. Day i
				// pairs cell i with cell i+5 and is dated i days from now. Fewer than ten cells
				// gives fewer days.
				MatchCollection dayMatches = new Regex("<td>(?<outlook>.*?)</td>").Matches(detailedstr);
				// The first five cells are outlooks and the next five are the matching high/low
				// cells.
				for (int i=0;i<5 && i+5<dayMatches.Count;i++)
				{
					Match m2 = dayMatches[i];
					DailyForecast day = new DailyForecast();
					
					string outlook = m2.Groups[1].ToString().Trim();
					outlook = outlook.Replace("&nbsp;","");
					day.outlook = outlook;
					
					Match m3 = dayMatches[i+5];
					string highlow = m3.Groups[1].ToString().Trim();
					
					day.high = new Regex("High:(?<high>.*?)</strong>").Match(highlow).Groups[1].ToString().Trim();
					day.low = new Regex("Low:(?<high>.*)</span>").Match(highlow).Groups[1].ToString().Trim();
					day.date = DateTime.Now.AddDays(i);
					
					dailyForecasts.Add(day);
				}
				
				//Get 24 Hour Detailed Forecast Data
				string detailedstr2 = new Regex("How.to.Read.This(?<stuff>.*?)View.6-10.Day").Match(html).Groups[1].ToString().Trim();
				
				if(this.metric)
				{
					detailedstr2 = FixMetric(detailedstr2);
				}
				
				// Splits the narrative into sentences, each ending at a period. A "Label:" prefix
				// starts a new period. Unlabelled sentences are appended to the current entry in
				// the current day or night mode.
				dayMatches = new Regex("(?<stuff>.*?\\.)").Matches(detailedstr2);
				int forecastPointer = -1;
				bool night = false;
				bool startedNow = false;
				for (int i=0;i<dayMatches.Count;i++)
				{
					Match thatday = dayMatches[i];
					string dayi = thatday.Groups[1].ToString().Trim();
					
					// A night label moves to the next entry only when no earlier label was seen.
					// So a text starting with "Tonight:" puts that night into entry 0, while
					// "Tonight:" after "Today:" stays on entry 0 as its night part.
					if( (dayi.IndexOf("night") != -1) && (dayi.IndexOf(":") != -1) )
					{
						night = true;
						string[] spp = dayi.Split(':');
						if(spp.Length > 1)
							dayi = spp[1];
						if(!startedNow)
						{
							forecastPointer++;
							startedNow = true;
						}
					}
					
					// Runs only when the text still has a colon after the night handling, that is,
					// for a daytime label. The label advances the pointer, so "Today:" selects
					// entry 0 and "Tomorrow:" then selects entry 1.
					if(dayi.IndexOf(":") != -1)
					{
						night = false;
						string[] spp = dayi.Split(':');
						if(spp.Length > 1)
							dayi = spp[1];
						if(spp[0] == "Today")
							startedNow = true;
						forecastPointer++;
					}
					
					// Sentences before the first label leave the pointer at -1 and are dropped. So
					// are labels beyond the five table entries.
					if(forecastPointer < this.dailyForecasts.Count && forecastPointer >= 0)
					{
						DailyForecast day = (DailyForecast)this.dailyForecasts[forecastPointer];
						if(!night)
						{
							day.detailedOutlook = day.detailedOutlook + dayi + " ";
						}
						else
						{
							day.detailedNightOutlook = day.detailedNightOutlook + dayi + " ";
						}
					}
				}
				
				//Finish
				this.refreshed = DateTime.Now;
				
				// Day icons are assigned in page order to dailyForecasts[i]. The regex drops the
				// trailing "s.png", and extra icons beyond the entry count are ignored.
				dayMatches = new Regex("<td><div style=.background.image.url.*?weather/gr/(?<stuff>.*?)s.png").Matches(html2);
				for (int i=0;i<dayMatches.Count;i++)
				{
					Match thatday = dayMatches[i];
					if(i < this.dailyForecasts.Count)
					{
						DailyForecast day = (DailyForecast)this.dailyForecasts[i];
						day.imagecode = thatday.Groups[1].ToString().Trim();
						day.LoadImage(weather);
					}
				}
				
				//Update the Satelite Map
				MatchCollection maps = new Regex("\"/img/(?<stuff>.*?)\"").Matches(html2);
				maplocations.Clear();
				for (int i=0;i<maps.Count;i++)
				{
					Match map = maps[i];
					string mapurl = map.Groups[1].ToString().Trim();
					mapurl = mapurl.Replace(".html","");
					mapurl = "http://weather.yahoo.com/images/" + mapurl + ".jpg";
					this.maplocations.Add(mapurl);
				}
				
				Thread t = new Thread(new ThreadStart (this.LoadHTTPImages));
				t.Start();
			}
			
			// Clears the constructor placeholder when no fetch happened because code was empty, so
			// that ToString falls back to the code.
			if(name == "Loading")
				name = "";
		}
		
		/// <summary>
		/// Runs on its own thread. Each map gets five seconds, and failures are skipped, so the new
		/// list may be shorter than maplocations. maps is replaced in one assignment at the end, so
		/// readers see either the old list or the complete new one. currentmapindex is not
		/// adjusted, and an index past the new count makes GetMapImage return null.
		/// </summary>
		private void LoadHTTPImages()
		{
			ArrayList loaded = new ArrayList();
			for (int i=0;i<maplocations.Count;i++)
			{
				try
				{
					string l = (string)maplocations[i];
					HttpWebRequest request = (HttpWebRequest)WebRequest.Create(l);
					request.KeepAlive = false;
					request.Timeout = 5000;
					request.Referer = "http://weather.yahoo.com/forecast/";
					HttpWebResponse response = (HttpWebResponse)request.GetResponse();
					Stream s = response.GetResponseStream();
					MemoryStream copy = new MemoryStream();
					s.CopyTo(copy);
					loaded.Add(System.Drawing.Image.FromStream(copy));
					s.Close();
				}
				catch(Exception)
				{
				}
			}
			this.maps = loaded;
		}
		
		/// <summary>
		/// Rewrites Fahrenheit and mph phrases in text. Vague ranges become point values: "in the
		/// low 70s" uses 72, giving (40*5)/9 = 22, so "around 22". The mid and upper ranges use 75
		/// and 78, for decades 10s through 140s.
		/// </summary>
		public static string FixMetric(string input)
		{
			for (int n = 1;n < 15;n++)
			{
				string degree = "" + (n*10) + "s";
				string old = "in the low " + degree;
				int Temp = (((n*10)+2) - 32) * 5/9;
				input = input.Replace(old,"around " + Temp);
				
				old = "in the mid " + degree;
				Temp = (((n*10)+5) - 32) * 5/9;
				input = input.Replace(old,"around " + Temp);
				
				old = "in the upper " + degree;
				Temp = (((n*10)+8) - 32) * 5/9;
				input = input.Replace(old,"around " + Temp);
			}
			input = input.Replace("teens","range");
			input = input.Replace("single digits","range");

			// Negative ranges are handled before single values. "-5 to -10F" becomes "-20 to
			// -23C", because FtoC(-5) = (-37*5)/9 = -20. Only text spelled exactly "-N to -MF" is
			// replaced, even though the pattern allows any single character around "to".
			MatchCollection matches = new Regex("-(?<stuff>\\d+).to.-(?<stuff2>\\d+)F").Matches(input);
			for(int i = 0;i < matches.Count;i++)
			{
				Match m = matches[i];
				string temp1 = m.Groups[1].ToString().Trim();
				string temp2 = m.Groups[2].ToString().Trim();
				int temp1n; int temp2n;
				if(int.TryParse(temp1, out temp1n) && int.TryParse(temp2, out temp2n))
				{
					string old = "-" + temp1n + " to -" + temp2n + "F";
					string replace = FtoC(temp1n*-1) + " to " + FtoC(temp2n*-1) + "C";
					input = input.Replace(old,replace);
				}
			}
			
			matches = new Regex("(?<stuff>\\d+)F").Matches(input);
			for(int i = 0;i < matches.Count;i++)
			{
				Match m = matches[i];
				string temp1 = m.Groups[1].ToString().Trim();
				int temp1n;
				if(int.TryParse(temp1, out temp1n))
				{
					// Only values with a leading space are replaced. " 75F" becomes " 23C", and C
					// is truncated toward zero: 20F gives -60/9 = -6.
					string old = " " + temp1n + "F";
					int Temp = ((temp1n) - 32) * 5/9;
					input = input.Replace(old," " + Temp + "C");
				}
			}
			
			matches = new Regex("(?<stuff>\\d+).to.(?<stuff2>\\d+).mph").Matches(input);
			for(int i = 0;i < matches.Count;i++)
			{
				Match m = matches[i];
				string temp1 = m.Groups[1].ToString().Trim();
				string temp2 = m.Groups[2].ToString().Trim();
				int temp1n; int temp2n;
				if(int.TryParse(temp1, out temp1n) && int.TryParse(temp2, out temp2n))
				{
					// Miles are converted with 1.60934 and floored, so " 10 to 15 mph" becomes "
					// 16 to 24 kph". As above, only the exact spaced form is replaced.
					string old = " " + temp1n + " to " + temp2n + " mph";
					string replace = " " + Math.Floor(temp1n * 1.60934) + " to " + Math.Floor(temp2n * 1.60934) + " kph";
					input = input.Replace(old,replace);
				}
			}
			
			return input;
		}
		
		/// <summary>
		/// Integer Fahrenheit-to-Celsius conversion, truncated toward zero. For example, 50 gives
		/// 10 and 33 gives 0.
		/// </summary>
		private static int FtoC(int fer)
		{
			return ((fer) - 32) * 5/9;
		}
		
		/// <summary>
		/// Returns the body as a string, or "" on any WebException, including a timeout after 60
		/// seconds. Other exception types propagate to the caller.
		/// </summary>
		public static string getHtml(string url, string referer)
		{
            string respHTML = "";
            HttpWebRequest req;

            try
            {
                req = (HttpWebRequest)WebRequest.Create(url);
                req.UserAgent = "Mozilla/4.0 (compatible; MSIE 5.5; Windows 98)";
                if (referer != "") req.Referer = referer + "\r\n";
                req.Timeout = 60000;//60000ms=1min
                HttpWebResponse r = (HttpWebResponse)req.GetResponse();
                StreamReader myStreamReader = new StreamReader(r.GetResponseStream());
                respHTML = myStreamReader.ReadToEnd();
                myStreamReader.Close();
                r.Close();
            }
            catch (WebException e)
            {
                if (e.Status == WebExceptionStatus.Timeout)
                {
                }
            }
            return respHTML;
        }
		
		/// <summary>
		/// Rebuilt on each update. Entry 0 is today, or tonight when the narrative page starts
		/// without Today.
		/// </summary>
		public ArrayList dailyForecasts = new ArrayList();
		/// <summary>
		/// URLs read by the LoadHTTPImages thread, and cleared and refilled by each update.
		/// </summary>
		private ArrayList maplocations = new ArrayList();
		private ArrayList maps = new ArrayList();
		/// <summary>
		/// Selects the scraper in WeatherUpdate: "old" or "new".
		/// </summary>
		public string type = "old";
		/// <summary>
		/// In the new scraper, picks the Yahoo image links (true) or the enabled GetAllMaps regions
		/// (false) as the map source.
		/// </summary>
		public bool oldmaps = true;
        public string uvtoday = "";
        public string uvtom = "";
        public string sunrisetom = "";
        public string sunsettom = "";
        public string daylightleft = "";
		/// <summary>
		/// 1-based position in maps, used by GetCurrentMap and the "mappage" variable.
		/// </summary>
		private int currentmapindex = 1;
		/// <summary>
		/// Null until the first update, and parsed from either the breadcrumb or the
		/// comma-separated location name.
		/// </summary>
		public string[] locations = null;
		public string imagecode = "";
		public DateTime refreshed = DateTime.Now;
		public bool metric = false;
		public string code = "";
		public ArrayList mapurls = new ArrayList();
		private System.Drawing.Image image = null;
		public string visibility = "";
		public string city = "";
		public string name = "";
		public string temperature = "";
		public string outlook = "";
		public string feelslike = "";
		public string barometer = "";
		public string humidity = "";
		public string dewpoint = "";
		public string wind = "";
		public string sunrise = "";
		public string sunset = "";
		public string uv = "";
	}
}
