// Stand-in for the weather sites the XWeather plugin reads (weather.yahoo.com and www.weather.com, see
// XWeather/src/WeatherForecast.cs): region lists, forecast pages (yahoo "old" and weather.com "new"
// kind, Fahrenheit and the yahoo _c Celsius page), map pages and map images, all built from the
// locations in <root>/weather.txt in the form the plugin's regular expressions read.
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;

namespace WebHost
{
	public class WeatherPages
	{
		/// <summary>The locations of weather.txt: each a Hashtable of its values, "days" a list of string[] {outlook, icon, high, low}.</summary>
		static ArrayList Load(string root)
		{
			ArrayList locations = new ArrayList();
			string file = Path.Combine(root, "weather.txt");
			if (!File.Exists(file))
				return locations;
			Hashtable l = null;
			foreach (string raw in File.ReadAllLines(file))
			{
				string line = raw.Trim();
				if (line == "" || line.StartsWith("#"))
					continue;
				int space = line.IndexOf(' ');
				string key = space < 0 ? line : line.Substring(0, space);
				string value = space < 0 ? "" : line.Substring(space + 1).Trim();
				if (key == "location")
				{
					l = new Hashtable();
					l["days"] = new ArrayList();
					locations.Add(l);
				}
				if (l == null)
					continue;
				if (key == "day")
				{
					string[] day = value.Split(',');
					for (int i = 0; i < day.Length; i++)
						day[i] = day[i].Trim();
					((ArrayList)l["days"]).Add(day);
				}
				else
					l[key] = value;
			}
			return locations;
		}

		static Hashtable Find(ArrayList locations, string code)
		{
			foreach (Hashtable l in locations)
				if ((string)l["location"] == code)
					return l;
			return null;
		}

		/// <summary>The page for a path of either site, or null when nothing is there.</summary>
		public static byte[] Page(string root, string pathAndQuery)
		{
			string path = pathAndQuery;
			int q = path.IndexOf('?');
			if (q >= 0)
				path = path.Substring(0, q);
			path = Uri.UnescapeDataString(path);
			ArrayList locations = Load(root);
			string[] parts = path.Trim('/').Split('/');
			string last = parts[parts.Length - 1];
			if (path.EndsWith(".jpg"))
				return MapImage(locations, last.Substring(0, last.Length - 4));
			string html = null;
			if (path == "/")
				html = RegionList(locations, "");
			else if (path.StartsWith("/regional/") && path.EndsWith(".html"))
				html = RegionList(locations, path.Substring(10, path.Length - 15).Replace('_', ' '));
			else if (path.StartsWith("/forecast/"))
			{
				Hashtable l = Find(locations, last.Replace("_c.html", "").Replace(".html", ""));
				if (l != null)
					html = Yahoo(l, last.EndsWith("_c.html"));
			}
			else if (path.StartsWith("/maps/local/") && parts.Length == 4)
			{
				Hashtable l = Find(locations, parts[2]);
				if (l != null)
					html = last == "index.html" ? MapList(l) : MapPage(l, last.Replace(".html", ""));
			}
			else if (path.StartsWith("/outlook/travel/businesstraveler/") && parts.Length == 5)
			{
				Hashtable l = Find(locations, last);
				if (l != null)
				{
					if (parts[3] == "map")
						html = "<html><body><a href=\"/maps/local/" + last + "/index.html\">Maps</a></body></html>";
					else if (parts[3] == "local")
						html = Local(l);
					else if (parts[3] == "narrative")
						html = Narrative(l);
					else if (parts[3] == "tenday")
						html = TenDay(l);
				}
			}
			return html == null ? null : Encoding.UTF8.GetBytes(html);
		}

		/// <summary>The regions below a region path ("" for the start page) and the locations in it.</summary>
		static string RegionList(ArrayList locations, string region)
		{
			StringBuilder sb = new StringBuilder("<html><head><title>Weather</title></head><body><ul>\n");
			ArrayList seen = new ArrayList();
			int found = 0;
			string prefix = region == "" ? "" : region + "/";
			foreach (Hashtable l in locations)
			{
				string r = (string)l["region"];
				if (r == region || r.StartsWith(prefix))
					found++;
				if (r == region)
					sb.Append("<li><a href=\"/forecast/" + l["location"] + ".html\">" + l["city"] + "</a></li>\n");
				else if (r.StartsWith(prefix))
				{
					string sub = prefix + r.Substring(prefix.Length).Split('/')[0];
					if (seen.Contains(sub))
						continue;
					seen.Add(sub);
					sb.Append("<li><a href=\"/regional/" + sub.Replace(' ', '_') + ".html\">" + sub.Substring(prefix.Length) + "</a></li>\n");
				}
			}
			if (found == 0)
				return null;
			return sb.Append("</ul></body></html>\n").ToString();
		}

		static string Temp(string fahrenheit, bool celsius)
		{
			if (!celsius)
				return fahrenheit;
			return "" + (int)Math.Round((int.Parse(fahrenheit) - 32) * 5 / 9.0);
		}

		static string DayName(int i)
		{
			return i == 0 ? "Today" : DateTime.Now.AddDays(i).ToString("dddd", CultureInfo.InvariantCulture);
		}

		/// <summary>The maps of a location as {id, name}: "maps Radar, Satellite" gives radar and satellite.</summary>
		static ArrayList Maps(Hashtable l)
		{
			ArrayList maps = new ArrayList();
			if (l["maps"] != null)
				foreach (string m in ((string)l["maps"]).Split(','))
					if (m.Trim() != "")
						maps.Add(new string[] { m.Trim().ToLower().Replace(' ', '_'), m.Trim() });
			return maps;
		}

		/// <summary>weather.yahoo.com/forecast/CODE.html (or CODE_c.html in Celsius): what WeatherUpdateOld reads.</summary>
		static string Yahoo(Hashtable l, bool celsius)
		{
			string deg = celsius ? "&deg;" : "&deg;F";
			string code = (string)l["location"], city = (string)l["city"];
			ArrayList days = (ArrayList)l["days"];
			StringBuilder sb = new StringBuilder("<html><head><title>" + city + " Weather</title></head><body>\n");
			sb.Append("<div id=\"crumbs\"><a href=\"/\">Weather</a> > " + ((string)l["region"]).Replace("/", " > ") + " > " + city);
			sb.Append(" <a href=\"/forecast/" + code + ".html\">F</a> | <a href=\"/forecast/" + code + "_c.html\">C</a></div>\n");
			sb.Append("<div><a href=\"#\">Add " + city + " Weather to My Yahoo!</a></div>\n");
			sb.Append("<div id=\"weather_icon\"><img src=\"http://l.yimg.com/a/i/us/we/52/weather/gr/" + l["icon"] + "d.png\"></div>\n");
			sb.Append("<h3>" + l["conditions"] + "</h3>\n<dl><dt>Feels Like:</dt><dd>" + Temp((string)l["feelslike"], celsius) + deg + "</dd>\n");
			sb.Append("<dt>Barometer:</dt><dd>" + l["pressure"] + "</dd>");
			if ((string)l["trend"] == "rising" || (string)l["trend"] == "falling")
				sb.Append("<img src=\"http://l.yimg.com/a/i/us/we/" + ((string)l["trend"] == "rising" ? "up" : "down") + "_pressure.gif\">");
			sb.Append("\n<dt>Humidity:</dt><dd>" + l["humidity"] + "</dd>\n<dt>Visibility:</dt><dd>" + l["visibility"] + "</dd>\n");
			sb.Append("<dt>Dewpoint:</dt><dd>" + Temp((string)l["dewpoint"], celsius) + deg + "</dd>\n<dt>Wind:</dt><dd>" + l["wind"] + "</dd>\n");
			sb.Append("<dt>Sunrise:</dt><dd>" + l["sunrise"] + "</dd>\n<dt>Sunset:</dt><dd>" + l["sunset"] + "</dd></dl>\n");
			string[] today = (string[])days[0];
			sb.Append("<h3>" + Temp((string)l["temperature"], celsius) + deg + "</h3><p>High: " + Temp(today[2], celsius) + "&deg; Low: " + Temp(today[3], celsius) + "&deg;</p>\n");
			StringBuilder icons = new StringBuilder(), titles = new StringBuilder(), outlooks = new StringBuilder(), temps = new StringBuilder(), detail = new StringBuilder();
			for (int i = 0; i < days.Count; i++)
			{
				string[] d = (string[])days[i];
				icons.Append("<td><div style=\"background-image:url('http://l.yimg.com/a/i/us/we/52/weather/gr/" + d[1] + "s.png')\"></div></td>");
				titles.Append("<th>" + DayName(i) + "</th>");
				outlooks.Append("<td>" + d[0] + "</td>");
				temps.Append("<td><strong>High: " + Temp(d[2], celsius) + "</strong><br><span>Low: " + Temp(d[3], celsius) + "</span></td>");
				// the detailed text is in Fahrenheit on both pages; the plugin converts it for metric
				detail.Append(DayName(i) + ": " + d[0] + ". High " + d[2] + "F. " + (i == 0 ? "Tonight" : DayName(i) + " night") + ": Low " + d[3] + "F. ");
			}
			sb.Append("<table><tr class=\"icons\">" + icons + "</tr>\n<tr class=\"titles\">" + titles + "</tr>\n<tr>" + outlooks + "</tr>\n<tr>" + temps + "</tr></table>\n");
			sb.Append("<div><h4>Detailed Forecast</h4><a href=\"#\">How to Read This</a><p>" + detail + "</p><a href=\"#\">View 6-10 Day Forecast</a></div>\n<div id=\"maps\">");
			foreach (string[] m in Maps(l))
				sb.Append("<a href=\"/img/" + code + "_" + m[0] + ".html\">" + m[1] + "</a> ");
			return sb.Append("</div></body></html>\n").ToString();
		}

		/// <summary>www.weather.com .../local/CODE: the current conditions WeatherUpdateNew reads (fields apart by runs of spaces split by tags).</summary>
		static string Local(Hashtable l)
		{
			string[] region = ((string)l["region"]).Split('/');
			TimeSpan left = DateTime.Parse((string)l["sunset"], CultureInfo.InvariantCulture) - DateTime.Now;
			if (left < TimeSpan.Zero)
				left = TimeSpan.Zero;
			string uv = ((string)l["uv"]).Split(' ')[0];
			StringBuilder sb = new StringBuilder("<html><body>\n<script>var wxdata=\"&locpres=1&uv0=" + uv + "&uv1=" + uv);
			sb.Append("&srise0=" + l["sunrise"] + "&srise1=" + l["sunrise"] + "&sset0=" + l["sunset"] + "&sset1=" + l["sunset"]);
			sb.Append("&dlight0=" + (int)left.TotalHours + ":" + left.Minutes.ToString("00") + "&chtxt=\";</script>\n");
			sb.Append("<table><tr><td>Right Now for</td><td><b>" + l["city"] + ", " + region[region.Length - 1] + "</b> <a href=\"#\">Save this Location</a>   </td>");
			sb.Append("<td>   <img src=\"http://image.weather.com/web/common/wxicons/52/" + l["icon"] + ".gif\"> " + l["conditions"]);
			sb.Append(" <b>" + l["temperature"] + "&deg;F</b><br>Feels Like " + l["feelslike"] + "&deg;F</td></tr>\n");
			sb.Append("<tr><td>UV Index:</td><td>" + l["uv"] + "</td></tr>\n<tr><td>Wind:</td><td>" + l["wind"] + "</td></tr>\n");
			sb.Append("<tr><td>Humidity:</td><td>" + l["humidity"] + "</td></tr>\n<tr><td>Pressure:</td><td>" + l["pressure"] + "</td>");
			if ((string)l["trend"] == "rising" || (string)l["trend"] == "falling")
				sb.Append("<td><img src=\"http://image.weather.com/web/common/icons/" + ((string)l["trend"] == "rising" ? "up" : "down") + "_pressure.gif\"></td>");
			sb.Append("</tr>\n<tr><td>Dew Point:</td><td>" + l["dewpoint"] + "&deg;F</td></tr>\n");
			return sb.Append("<tr><td>Visibility:</td><td>" + l["visibility"] + "   </td><td>   </td></tr></table>\n</body></html>\n").ToString();
		}

		/// <summary>www.weather.com .../narrative/CODE: day and night text of the first two days, then the later days.</summary>
		static string Narrative(Hashtable l)
		{
			ArrayList days = (ArrayList)l["days"];
			StringBuilder sb = new StringBuilder("<html><body><table>\n");
			for (int i = 0; i < days.Count; i++)
			{
				string[] d = (string[])days[i];
				string name = i == 0 ? "<a href=\"/outlook/travel/businesstraveler/tenday/" + l["location"] + "?dayNum=0\">Today</a>" : DayName(i);
				sb.Append("<tr><td>" + name + "</td><TD CLASS=\"lapDataRow\">" + d[0] + ". High " + d[2] + "F.</TD></tr>\n");
				if (i < 2)
					sb.Append("<tr><td>" + (i == 0 ? "Tonight" : DayName(i) + " night") + "</td><TD CLASS=\"lapDataRow\">Low " + d[3] + "F.</TD></tr>\n");
			}
			return sb.Append("</table></body></html>\n").ToString();
		}

		/// <summary>www.weather.com .../tenday/CODE: a row per day (dayNum link, icon, outlook, high/low) ended by vbgA.</summary>
		static string TenDay(Hashtable l)
		{
			ArrayList days = (ArrayList)l["days"];
			StringBuilder sb = new StringBuilder("<html><body><table>\n");
			for (int i = 0; i < days.Count; i++)
			{
				string[] d = (string[])days[i];
				sb.Append("<tr><td><a href=\"/outlook/travel/businesstraveler/local/" + l["location"] + "?dayNum=" + i + "\">" + DayName(i) + "</a></td>");
				sb.Append("<td><img src=\"http://image.weather.com/web/common/wxicons/31/" + d[1] + ".gif\"></td><td>" + d[0] + "</td>");
				sb.Append("<td><B CLASS=\"blueVerdanaText11\">" + d[2] + "&deg;</B>/" + d[3] + "&deg;</td></tr>\n");
			}
			return sb.Append("</table><div class=\"vbgA\"></div></body></html>\n").ToString();
		}

		/// <summary>www.weather.com/maps/local/CODE/index.html: the location's maps as options.</summary>
		static string MapList(Hashtable l)
		{
			StringBuilder sb = new StringBuilder("<html><body><FORM><SELECT NAME=\"maps\">\n");
			foreach (string[] m in Maps(l))
				sb.Append("<OPTION VALUE=\"/maps/local/" + l["location"] + "/" + m[0] + ".html\">" + m[1] + "</OPTION>\n");
			return sb.Append("</SELECT></FORM></body></html>\n").ToString();
		}

		static string MapPage(Hashtable l, string id)
		{
			foreach (string[] m in Maps(l))
				if (m[0] == id)
					return "<html><body><h2>" + m[1] + "</h2><IMG NAME=\"mapImg\" SRC=\"http://www.weather.com/images/maps/" + l["location"] + "_" + id + ".jpg\" WIDTH=\"320\"></body></html>\n";
			return null;
		}

		/// <summary>The image of map CODE_id: its location's city and the map's name on a colour of the map's own.</summary>
		static byte[] MapImage(ArrayList locations, string name)
		{
			int cut = name.IndexOf('_');
			Hashtable l = cut > 0 ? Find(locations, name.Substring(0, cut)) : null;
			if (l == null)
				return null;
			string id = name.Substring(cut + 1);
			foreach (string[] m in Maps(l))
			{
				if (m[0] != id)
					continue;
				int hue = 0;
				foreach (char c in id)
					hue = (hue * 31 + c) % 200;
				using (Bitmap b = new Bitmap(320, 240))
				using (Graphics g = Graphics.FromImage(b))
				using (Font f = new Font(FontFamily.GenericSansSerif, 16))
				{
					g.Clear(Color.FromArgb(40, 55 + hue, 255 - hue));
					g.DrawString(l["city"] + ": " + m[1], f, Brushes.White, 10, 10);
					MemoryStream stream = new MemoryStream();
					b.Save(stream, ImageFormat.Jpeg);
					return stream.ToArray();
				}
			}
			return null;
		}
	}
}
