/*
 * Runs a weather plugin. The constructor loads saved forecast settings from forecasts.xml in the
 * plugin directory. SetHelper then starts a background thread that refreshes the forecasts
 * whenever the host reports an internet connection, and repeats after the configured number of
 * minutes. The host reads display values through GetVariable, which routes "current>" names either
 * to the current forecast or to one of its daily forecasts, and drives navigation through Execute.
 * SaveForecasts writes the list back in the element layout the loader reads. The forecasts list,
 * currentForecast and minutes are shared between host calls and the update thread.
 */
using System;
using System.IO;
using System.Xml;
using XPluginSDK;
using System.Collections;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Threading;

namespace XWeather
{
	public class Weather : XPlugin
	{
		/// <summary>
		/// Null until SetHelper runs; several methods check it for null before use.
		/// </summary>
		public XPluginHelper helper;

		/// <summary>
		/// Creating an instance runs the constructor and so loads forecasts.xml; the instance is
		/// then dropped.
		/// </summary>
		[STAThread]
			private static void Main()
			{
				Weather w = new Weather();
			}
		/// <summary>
		/// WeatherForecast objects in file order; this order drives next/previous navigation, and
		/// the first entry becomes current by default.
		/// </summary>
		public ArrayList forecasts = new ArrayList();
		public string directory = "";
		/// <summary>
		/// Stays null until SetNewCurrent finds a non-empty list; while it is null, GetVariable
		/// returns an empty string.
		/// </summary>
		public WeatherForecast currentForecast = null;
		/// <summary>
		/// Refresh interval in minutes, read from the update element; 0 turns off periodic refresh
		/// in Update and leaves the element out on save.
		/// </summary>
		public int minutes = 0;

        public Weather()
        {
            // The path is relative to the process's current directory. The trailing separator is
            // needed because file names are appended directly.
            directory = System.IO.Directory.GetCurrentDirectory() + "/plugins/xweather/";
            LoadWeatherForecastsFromXML();
        }

        /// <summary>
        /// Only fills an empty selection, so a forecast chosen by next/previous is kept; with an
        /// empty list it stays null.
        /// </summary>
        public void SetNewCurrent()
        {
            if ((forecasts.Count > 0) && (currentForecast == null))
            {
                currentForecast = (WeatherForecast)forecasts[0];
            }
        }

        /// <summary>
        /// Walks the file with a forward-only reader and compares tag names without checking node
        /// type, so reaching the end tag of forecast or map is what stops each inner loop. A
        /// missing file leaves the list empty.
        /// </summary>
        public void LoadWeatherForecastsFromXML()
        {
            string path = directory + "forecasts.xml";
            if (File.Exists(path))
            {
                XmlTextReader reader = new XmlTextReader(path);
                reader.WhitespaceHandling = WhitespaceHandling.None;
                while (!reader.EOF)
                {
                    reader.Read();
                    if (reader.Name == "update")
                    {
                        // ReadString returns the element's text; a value that is not an integer
                        // leaves minutes at its previous value.
                        string us = reader.ReadString();
                        try
                        {
                            int u = int.Parse(us);
                            minutes = u;
                        }
                        catch (Exception)
                        {
                        }
                    } else if (reader.Name == "forecast")
                    {
                        // Steps past the forecast start tag so the inner loop does not stop on it
                        // at once.
                        reader.Read();
                        string imagecode = "";
                        bool metric = false;
                        // Starts with an empty image code and non-metric units; the child elements
                        // below overwrite these.
                        WeatherForecast f = new WeatherForecast(imagecode, metric);
                        while (reader.Name != "forecast")
                        {
                            if (reader.Name == "code")
                                f.code = reader.ReadString();
                            else if (reader.Name == "type")
                                f.type = reader.ReadString();
                            else if (reader.Name == "metric")
                            {
                                // Any value other than true, in any letter case, leaves the
                                // default false.
                                if (reader.ReadString().ToUpper() == "TRUE")
                                    f.metric = true;
                            }
                            else if (reader.Name == "map")
                            {
                                RegionItem r = new RegionItem();
                                // Steps past the map start tag for the same reason as the forecast
                                // loop.
                                reader.Read();
                                while (reader.Name != "map")
                                {
                                    if (reader.Name == "name")
                                        r.name = reader.ReadString();
                                    else if (reader.Name == "url")
                                        r.page = reader.ReadString();
                                    else if (reader.Name == "enabled")
                                    {
                                        if (reader.ReadString().ToUpper() == "TRUE")
                                            r.enabled = true;
                                    }
                                    reader.Read();
                                }
								// A map whose url element is empty is dropped; adding a map also
								// sets oldmaps to false on the forecast.
								if (r.page != "")
                                {
                                    f.mapurls.Add(r);
									f.oldmaps = false;
                                }
                            }
                            // Advances to the next node, so element names the loop does not know,
                            // such as maps, are skipped.
                            reader.Read();
                        }
                        forecasts.Add(f);
                    }
                }
                reader.Close();
            }
        }

        /// <summary>
        /// Rewrites the file from scratch in the layout the loader reads, because FileMode.Create
        /// truncates an existing file. Text fields go through SecurityElement.Escape so characters
        /// like &lt; and &amp; keep the XML well formed.
        /// </summary>
        public void SaveForecasts()
        {
            string path = directory + "forecasts.xml";
            FileStream fs = File.Open(path, FileMode.Create);
            StreamWriter writer = new StreamWriter(fs, System.Text.Encoding.UTF8);
            writer.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            writer.WriteLine("<forecasts>");
            for (int i = 0; i < forecasts.Count; i++)
            {
                WeatherForecast f = (WeatherForecast)forecasts[i];
                // The update element is written before each forecast; the loader keeps the last
                // value it parses.
                if (minutes != 0)
                {
                    string update = " <update>" + minutes + "</update>";
                    writer.WriteLine(update);
                }
                writer.WriteLine(" <forecast>");
                writer.WriteLine("  <type>" + System.Security.SecurityElement.Escape(f.type) + "</type>");
                writer.WriteLine("  <code>" + System.Security.SecurityElement.Escape(f.code) + "</code>");
                // bool.ToString gives True or False; the loader upper-cases this and matches TRUE,
                // so the setting round-trips.
                writer.WriteLine("  <metric>" + f.metric + "</metric>");
                writer.WriteLine("  <maps>");
                for (int j = 0; j < f.mapurls.Count; j++)
                {
                    RegionItem r = (RegionItem)f.mapurls[j];
                    writer.WriteLine("   <map>");
                    writer.WriteLine("   <name>" + System.Security.SecurityElement.Escape(r.name) + "</name>");
                    writer.WriteLine("   <url>" + System.Security.SecurityElement.Escape(r.page) + "</url>");
                    writer.WriteLine("   <enabled>" + r.enabled.ToString() + "</enabled>");
                    writer.WriteLine("   </map>");

                }

                writer.WriteLine("  </maps>");
                writer.WriteLine(" </forecast>");
            }


            writer.WriteLine("</forecasts>");
            // Closing the writer flushes the buffered UTF-8 text to the stream before the stream
            // itself is closed.
            writer.Close();
            fs.Close();
        }

        /// <summary>
        /// Asks the host about connectivity first; any reply other than the exact string true skips
        /// the whole refresh. The host is asked to repaint only when the refreshed forecast is the
        /// one currently shown.
        /// </summary>
        public void UpdateWeatherForecasts()
        {
            string net = helper.SendCommand("connectedToInternet");
            if (net == "true")
            {
                for (int i = 0; i < forecasts.Count; i++)
                {
                    WeatherForecast f = (WeatherForecast)forecasts[i];
                    f.Update(this);
                    SetNewCurrent();
                    if (helper != null)
                    {
                        if (currentForecast == f)
                            helper.SendCommand("invalidate");
                    }
                }
            }
        }

        /// <summary>
        /// Shows a modal dialog kept on top of other windows, passing it this instance.
        /// </summary>
        public void ShowDialog()
        {						
            Form1 f = new Form1(this);
            f.TopMost = true;
            f.ShowDialog();
        }

        /// <summary>
        /// The helper is stored before the thread starts because Update uses it immediately.
        /// IsBackground lets the process exit without waiting for the endless loop.
        /// </summary>
        public void SetHelper(XPluginHelper helper)
        {
            this.helper = helper;
            helper.XLEvent += new XLPluginEventHandler(helper_XLEvent);
            Thread t = new Thread(new ThreadStart(Update));
            t.IsBackground = true;
            t.Start();

        }

        /// <summary>
        /// Refreshes once at start, then counts minutes by sleeping 60 seconds per pass. Example:
        /// with minutes = 30, mins reaches 30 after thirty sleeps, the forecasts refresh and the
        /// count restarts at 0. minutes is read on every pass, so a changed value takes effect
        /// without restarting the thread, and lowering it below the current count triggers a
        /// refresh on the next pass.
        /// </summary>
        private void Update()
        {
            UpdateWeatherForecasts();
            SetNewCurrent();
            if (helper != null)
                helper.SendCommand("invalidate");

            int mins = 0;
            while (true)
            {
                if (minutes != 0)
                {
                    if (minutes <= mins)
                    {
                        mins = 0;
                        UpdateWeatherForecasts();
                    }
                }
                Thread.Sleep(60000);
                mins++;
            }


        }



        public string GetName()
        {
            return "XWeather";
        }


        public string GetDescription()
        {
            return "Weather plugin ver 2.0";
        }


        public string GetPluginType()
        {
            return "";
        }


        /// <summary>
        /// Literal backslash-n pairs become real newlines first. After "current&gt;", the name
        /// selects image, radar (map 1), map, mapN, or N&gt;rest for the Nth daily forecast counted
        /// from 1; anything else is a template for the forecast's ReplaceVariables. Example:
        /// current&gt;2&gt;%high% takes daily entry index 1 and returns its high value with a
        /// degree sign.
        /// </summary>
        public object GetVariable(string name)
        {
            name = name.Replace("\\n", "\n");
            object o = "";

            if (name.StartsWith("current>") && (currentForecast != null))
            {
                WeatherForecast f = currentForecast;
                // Replace removes every occurrence of current>, not only the leading one.
                name = name.Replace("current>", "");
                if (name == "image")
                {
                    o = f.GetImage();
                }
                else if (name == "radar")
                {
                    o = f.GetMapImage(1);
                }
                else if (name == "map")
                {
                    o = f.GetCurrentMap();
                }
                else if (name.StartsWith("map"))
                {
                    // For example, map3 becomes 3; a suffix that does not parse leaves the result
                    // empty.
                    name = name.Replace("map", "");
                    try
                    {
                        int t = int.Parse(name);

                        o = f.GetMapImage(t);
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // A > marks a daily-forecast prefix; the text before the first > must parse as
                    // a 1-based index.
                    int i = name.IndexOf(">");
                    if (i != -1)
                    {
                        try
                        {
                            string s = name.Substring(0, i);
                            int j = int.Parse(s);
                            j--;
                            // Indices out of range, including 0, leave the result empty instead of
                            // falling back.
                            if ((j >= 0) && (j < f.dailyForecasts.Count))
                            {
                                name = name.Replace(s + ">", "");
                                DailyForecast df = (DailyForecast)f.dailyForecasts[j];
                                if (name == "image")
                                    o = df.GetImage();
                                else
                                    o = df.ReplaceVariables(name);
                            }
                        }
                        catch (Exception)
                        {
                            // A prefix that does not parse makes int.Parse throw, and the whole
                            // remaining name is then expanded against the forecast itself.
                            o = f.ReplaceVariables(name);
                        }

                    }
                    else
                    {
                        o = f.ReplaceVariables(name);
                    }
                }
            }

            return o;
        }


        public string GetStatus()
        {
            return "";
        }


        /// <summary>
        /// These strings must match the branches in Execute exactly.
        /// </summary>
        public ArrayList GetCommands()
        {
            ArrayList l = new ArrayList();
            l.Add("refresh all forecasts");
            l.Add("next forecast");
            l.Add("previous forecast");
            l.Add("next map");
            l.Add("previous map");

            return l;
        }


        /// <summary>
        /// Every command, including an unknown one, ends by asking the host to repaint.
        /// </summary>
        public void Execute(string command)
        {

            if (command == "refresh all forecasts")
            {
                // Runs on the calling thread and does not check connectivity first.
                for (int i = 0; i < forecasts.Count; i++)
                {

                    WeatherForecast f = (WeatherForecast)forecasts[i];
                    f.Update(this);
                }
            }
            else if (command == "next forecast")
            {

                // IndexOf gives -1 when no forecast is current, so navigation does nothing until
                // one is set. Moving past the last entry wraps to the first: with 3 forecasts at
                // index 2, next picks index 0.
                int i = forecasts.IndexOf(currentForecast);
                if (i != -1)
                {
                    i++;
                    if (i < forecasts.Count)
                        currentForecast = (WeatherForecast)forecasts[i];
                    else
                        currentForecast = (WeatherForecast)forecasts[0];
                }
            }
            else if (command == "previous forecast")
            {
                int i = forecasts.IndexOf(currentForecast);
                if (i != -1)
                {
                    // Stepping back from index 0 wraps to the last entry.
                    i--;
                    if ((i >= 0) && (i < forecasts.Count))
                        currentForecast = (WeatherForecast)forecasts[i];
                    else
                    {
                        currentForecast = (WeatherForecast)forecasts[forecasts.Count - 1];
                    }
                }
            }

            else if (command == "previous map")
            {
                if (currentForecast != null)
                    currentForecast.PrevMap(this);
            }
            else if (command == "next map")
            {
                if (currentForecast != null)
                    currentForecast.NextMap(this);
            }

            helper.SendCommand("invalidate");

        }


        /// <summary>
        /// Downloads the page at addon appended to a fixed site root and scrapes its links. Links
        /// under /regional/ become region entries to browse further, and links under /forecast/
        /// become entries with region set to false. Inner tags are stripped from the link text, so
        /// &lt;b&gt;Ohio&lt;/b&gt; gives Ohio.
        /// </summary>
        public ArrayList GetStartRegions(string addon)
        {

            string url = "http://weather.yahoo.com" + addon;
            string referrer = "http://weather.yahoo.com/";
            string source = WeatherForecast.getHtml(url, referrer);

            // The local list shadows the forecasts field, so the loaded forecasts are left
            // unchanged.
            ArrayList forecasts = new ArrayList();
            // The dot after a matches any single character before href. Groups[1] and Groups[2]
            // are the page and name groups, the only groups in the pattern besides group 0.
            MatchCollection matches = new Regex("<a.href=\"(?<page>/regional/.*?)\">(?<name>.*?)</a>").Matches(source);
            for (int i = 0; i < matches.Count; i++)
            {


                Match m = matches[i];
                RegionItem item = new RegionItem();
                item.page = m.Groups[1].ToString().Trim();
                item.name = m.Groups[2].ToString().Trim();

                Regex regex = new Regex("<.*?>");
                item.name = regex.Replace(item.name, "");
                forecasts.Add(item);
            }



            matches = new Regex("<a.href=\"(?<page>/forecast/.*?)\">(?<name>.*?)</a>").Matches(source);
            for (int i = 0; i < matches.Count; i++)
            {


                Match m = matches[i];
                RegionItem item = new RegionItem();
                item.page = m.Groups[1].ToString().Trim();
                item.name = m.Groups[2].ToString().Trim();

                Regex regex = new Regex("<.*?>");
                item.name = regex.Replace(item.name, "");
                item.region = false;
                forecasts.Add(item);
            }
            return forecasts;
        }

        /// <summary>
        /// Shows a message box with the event data, cast to string, for Command events from the
        /// host.
        /// </summary>
        private void helper_XLEvent(object sender, XPluginSDK.XLEventArgs evt)
        {
            if (evt.eventEnum == XPluginSDK.XLEventEnum.Command)
            {
                System.Windows.Forms.MessageBox.Show((string)evt.eventData);
            }
        }


    }


    /// <summary>
    /// A selectable place or map: name is shown in lists, and page holds the relative link or the
    /// map url. region defaults to true; enabled is the map toggle stored in forecasts.xml.
    /// </summary>
    public class RegionItem
    {
        public string name;
        public string page;
        public bool region = true;
        public bool enabled = false;
        /// <summary>
        /// Returns name so list controls display the entry by its name.
        /// </summary>
        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>
    /// Holds one day's values as text; GetVariable and ReplaceVariables expand placeholders in
    /// templates against these fields.
    /// </summary>
    public class DailyForecast
    {
        public DateTime date;
        public string high = "";
        public string low = "";
        public string outlook = "";
        public string detailedOutlook = "";
        public string detailedNightOutlook = "";
        public string imagecode = "";

        /// <summary>
        /// Names must match in lower case, and an unknown name gives an empty string. date:FORMAT
        /// passes FORMAT to DateTime.ToString, so date:ddd gives the abbreviated day name. high and
        /// low get a degree sign appended.
        /// </summary>
        public string GetVariable(string name)
        {
            string s = "";

            if (name == "high")
                s = high + "°";
            else if (name == "low")
                s = low + "°";
            else if (name == "outlook")
                s = outlook;
            else if (name == "detailedoutlook")
                s = detailedOutlook;
            else if (name == "detailednightoutlook")
                s = detailedNightOutlook;
            else if (name.StartsWith("date:"))
            {
                string format = name.Replace("date:", "");
                s = date.ToString(format);
            }
            return s;
        }
        /// <summary>
        /// Owned by this object: LoadImage disposes the old image before replacing it.
        /// </summary>
        private Image image = null;
        public System.Drawing.Image GetImage()
        {
            return image;
        }



        /// <summary>
        /// Lazily matches from one % to the next, so "%high%/%low%" yields two matches; the regex
        /// is shared by all instances.
        /// </summary>
        public static Regex regexVar = new Regex(@"(?<var>%.*?%)", RegexOptions.IgnoreCase);

        /// <summary>
        /// Takes the host's paint key around the image swap and releases it after the try block, so
        /// the key is released even when loading throws. If the png file is missing, image stays
        /// null.
        /// </summary>
        public void LoadImage(Weather weather)
        {

        if (weather.helper != null)
                weather.helper.GrabPaintKey();

            try
            {
                if (image != null)
                {
                    image.Dispose();
                    image = null;
                }

                // The image file is images/<imagecode>.png under the plugin directory.
                string file = weather.directory + "images/" + imagecode + ".png";

                if (File.Exists(file))
                {
                    image = Image.FromFile(file);
                }
            }
            catch (Exception e)
            {
                // The exception is written out only when xweatherdebug.txt exists in the current
                // directory.
                if (File.Exists("xweatherdebug.txt"))
                {
                    StreamWriter writer = File.CreateText("xdegbugweather2.txt");
                    writer.Write(e.ToString());
                    writer.Close();
                }
            }
            if (weather.helper != null)
                weather.helper.ReleasePaintKey();
        }




        /// <summary>
        /// Replaces each %name% everywhere in args with its value, stripping the percent signs
        /// before lookup. Example: "%low% to %high%" with low 5 and high 12 gives "5° to 12°". An
        /// unknown name is replaced with an empty string.
        /// </summary>
        public string ReplaceVariables(string args)
        {
            MatchCollection m = regexVar.Matches(args);
            for (int i = 0; i < m.Count; i++)
            {
                Match vm = m[i];
                if (vm.Success)
                {
                    if ((vm.Value.Length > 0) && (vm.Groups.Count > 1))
                    {
                        for (int x = 1; x < vm.Groups.Count; x++)
                        {

                            string v = vm.Groups[x].Value;
                            string vx = v.Replace("%", "");
                            string o2 = GetVariable(vx);
                            args = args.Replace(v, o2);
                        }
                    }
                }
            }
            return args;
        }

    }







}
