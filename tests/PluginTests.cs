using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Net;
using XWeather;
using Xunit;

namespace Tests
{
	public class PluginTests
	{
		/// <summary>A web stand-in root with www.google.com (the connection check) and weather.txt of two locations.</summary>
		static string WeatherSite()
		{
			// A fresh GUID folder per call keeps parallel or leftover runs apart; callers delete
			// it themselves.
			string root = Path.Combine(Path.GetTempPath(), "rentevex-weather-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(root, "www.google.com"));
			File.WriteAllText(Path.Combine(root, "www.google.com/index.html"), "<html>google</html>");
			// Five day lines of outlook, icon, high and a fourth value; the second test reads
			// outlook and high from them.
			string days = "day Sunny, 32, 80, 62\nday Showers, 11, 72, 60\nday Cloudy, 26, 70, 58\nday Sunny, 32, 77, 64\nday Sunny, 32, 82, 65\n";
			File.WriteAllText(Path.Combine(root, "weather.txt"),
				"location USNY0996\nregion America/New York\ncity New York\nconditions Sunny\nicon 32\ntemperature 75\nfeelslike 77\n" +
				"pressure 30.12 in\ntrend rising\nhumidity 54%\nvisibility 10 mi\ndewpoint 57\nwind S 10 mph\nuv 5 Moderate\n" +
				"sunrise 6:12 am\nsunset 7:48 pm\nmaps Radar, Satellite\n" + days +
				"location UKXX0085\nregion Europe/England\ncity London\nconditions Showers\nicon 11\ntemperature 59\nfeelslike 57\n" +
				"pressure 29.80 in\ntrend steady\nhumidity 82%\nvisibility 6 mi\ndewpoint 53\nwind SW 12 mph\nuv 2 Low\n" +
				"sunrise 5:05 am\nsunset 8:55 pm\nmaps Satellite\n" + days.Replace("Sunny, 32", "Showers, 11"));
			return root;
		}

		static string Forecast(string code, string type, bool metric)
		{
			// The bool concatenates as "True" or "False".
			return "<forecast><type>" + type + "</type><code>" + code + "</code><metric>" + metric + "</metric><maps></maps></forecast>";
		}

		static bool Near(Color c, int r, int g, int b)
		{
			// Each channel must be within 39, so (240, 200, 30) still counts as gold (255, 215,
			// 0).
			return Math.Abs(c.R - r) < 40 && Math.Abs(c.G - g) < 40 && Math.Abs(c.B - b) < 40;
		}

		// From the program's start: the weather plugin is loaded from plugins/xweather/, gets its
		// helper, reads its forecasts through the web stand-in and the weather screen shows the plugin's image
		// (the sun of the first city's icon); the skin's "Next city" button runs the plugin's command.
		[Fact]
		public void WeatherScreenShowsThePluginsForecastAndRunsItsCommands()
		{
			string site = WeatherSite();
			using (ProgramRun run = new ProgramRun(delegate(string dir)
			{
				File.WriteAllText(Path.Combine(dir, "plugins/xweather/forecasts.xml"), "<forecasts>" + Forecast("USNY0996", "old", false) + Forecast("UKXX0085", "old", true) + "</forecasts>");
			}, site))
			{
				run.Click(run.SkinPoint("menu", "Weather"));
				// The middle of the plugin's current image, the point checked before and after the
				// city changes.
				Point icon = run.SkinPoint("weather", "plugin>XWeather>current>image", 0.5, 0.5);
				Assert.True(ProgramRun.WaitFor(delegate { using (Bitmap b = run.Screenshot()) return Near(b.GetPixel(icon.X, icon.Y), 255, 215, 0); }, 30), "the sun icon of New York");
				run.Click(run.SkinPoint("weather", "Next city"));
				Assert.True(ProgramRun.WaitFor(delegate { using (Bitmap b = run.Screenshot()) return Near(b.GetPixel(icon.X, icon.Y), 128, 128, 128); }, 10), "the rain cloud of London");
			}
			// Deleted only after the run is disposed, because the web host serves this folder
			// until then.
			Directory.Delete(site, true);
		}

		// Through the plugin's classes: the settings dialog's way to a location through the region lists,
		// its maps, both kinds of forecast pages (Celsius, days on consecutive dates), forecasts.xml saved and read.
		[Fact]
		public void WeatherForecastsComeFromTheSitesAndAreSaved()
		{
			string site = WeatherSite();
			// DefaultWebProxy is process-wide, so the old one is kept and restored in finally.
			IWebProxy proxy = WebRequest.DefaultWebProxy;
			try
			{
				using (WebHostRun host = new WebHostRun(site))
				{
					WebRequest.DefaultWebProxy = new WebProxy(host.Url);
					Weather weather = new Weather();
					// Both Weather instances use this folder, so the saved forecasts.xml is the
					// one read back below.
					weather.directory = site + "/";
					// Each region's page leads to the next list: start list index 1 is Europe,
					// then England, then London.
					RegionItem europe = (RegionItem)weather.GetStartRegions("/")[1];
					RegionItem england = (RegionItem)weather.GetStartRegions(europe.page)[0];
					RegionItem london = (RegionItem)weather.GetStartRegions(england.page)[0];
					Assert.Equal(new object[] { "Europe", "England", "London", false }, new object[] { europe.name, england.name, london.name, london.region });
					Assert.Equal("/forecast/UKXX0085.html", london.page);

					WeatherForecast f = new WeatherForecast("UKXX0085", true);
					f.type = "new";
					((RegionItem)f.GetAllMaps()[0]).enabled = true;
					f.oldmaps = false;
					f.WeatherUpdate(weather);
					// Metric converts and truncates: 59°F gives (59-32)*5/9 = 15 and dewpoint 53
					// gives 11.67, shown as "11".
					Assert.Equal(new object[] { "London", "15", "11", "Showers", 5 }, new object[] { f.city, f.temperature, f.dewpoint, f.outlook, f.dailyForecasts.Count });
					for (int i = 0; i < 5; i++)
						Assert.Equal(DateTime.Today.AddDays(i), ((DailyForecast)f.dailyForecasts[i]).date.Date);
					// Day 0's high of 80°F converts to 26.67, shown as "26°".
					Assert.Equal("26°", ((DailyForecast)f.dailyForecasts[0]).GetVariable("high"));
					// Polled for up to 10 seconds, because the map image may come later than
					// WeatherUpdate's return.
					Assert.True(ProgramRun.WaitFor(delegate { return f.GetMapImage(1) != null; }, 10), "the chosen map image");

					// Not metric, so 75 and the high of 72 stay in Fahrenheit.
					WeatherForecast old = new WeatherForecast("USNY0996", false);
					old.WeatherUpdate(weather);
					// The barometer joins pressure and trend, giving "30.12 in and rising".
					Assert.Equal(new object[] { "New York, New York", "75", "30.12 in and rising", "72", "Showers" },
						new object[] { old.name, old.temperature, old.barometer, ((DailyForecast)old.dailyForecasts[1]).high, ((DailyForecast)old.dailyForecasts[1]).outlook });

					weather.forecasts.Add(f);
					weather.minutes = 30;
					weather.SaveForecasts();
					Weather again = new Weather();
					again.directory = site + "/";
					again.LoadWeatherForecastsFromXML();
					WeatherForecast read = (WeatherForecast)again.forecasts[0];
					// Round trip of the refresh minutes, code, type, metric, oldmaps and the
					// enabled first map.
					Assert.Equal(new object[] { 30, "UKXX0085", "new", true, false, true }, new object[] { again.minutes, read.code, read.type, read.metric, read.oldmaps, ((RegionItem)read.mapurls[0]).enabled });
				}
			}
			finally
			{
				WebRequest.DefaultWebProxy = proxy;
				Directory.Delete(site, true);
			}
		}

		// From the program's start: the IR stand-in (an IR-TL plugin in a subfolder of plugins/) reports a
		// code; the event whose trigger is that code's device command runs and transmits another command of the
		// device (recorded by the stand-in); a repeat within the device's anti-repeat time is dropped.
		[Fact]
		public void IncomingIrCodeTriggersItsEventWhichTransmits()
		{
			// The parent folder of the test output is the build configuration, used to find the
			// matching stub build.
			string config = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')).Parent.Name;
			string plugin = Path.Combine(ProgramRun.RepoDir, "stubs/irplugin/bin/" + config + "/net48/IRPlugin.dll");
			using (ProgramRun run = new ProgramRun(delegate(string dir)
			{
				Directory.CreateDirectory(Path.Combine(dir, "plugins/ir"));
				File.Copy(plugin, Path.Combine(dir, "plugins/ir/IRPlugin.dll"));
				// The antirepeat value of 1000 is what the 1500 ms wait below is measured against.
				File.WriteAllText(Path.Combine(dir, "ir/codes/(dvd)_Panasonic_DVD_DMR-EX78.xml"), "<?xml version=\"1.0\"?><irdevice antirepeat=\"1000\">" +
					"<ircommand><name>Play</name><format>NEC1</format><repeat>2</repeat><irid>dvdplay</irid><ircode>b24dd1cdf</ircode></ircommand>" +
					"<ircommand><name>Power</name><format>NEC1</format><repeat>1</repeat><irid>dvdpower</irid><ircode>b24d00ff</ircode></ircommand></irdevice>");
				// The event fires on the device's Play command and transmits its Power command.
				File.WriteAllText(Path.Combine(dir, "eventgroups/remote.xml"), "<?xml version=\"1.0\"?><events><event><name>play powers</name>" +
					"<triggers><trigger><type>ir</type><execute>command</execute><parameter>dvd</parameter><parameter>Play</parameter></trigger></triggers>" +
					"<commands><command><type>ir</type><execute>command</execute><parameter>dvd</parameter><parameter>Power</parameter></command></commands></event></events>");
			}))
			{
				string received = Path.Combine(run.dir, "plugins/ir/received.txt"), sent = Path.Combine(run.dir, "plugins/ir/transmitted.txt");
				// Two Play codes arrive together; the second falls within the anti-repeat time and
				// must not transmit again.
				File.AppendAllText(received, "dvdplay\ndvdplay\n");
				Assert.True(ProgramRun.WaitFor(delegate { return File.Exists(sent); }, 10), "a transmit recorded");
				// Waiting past the 1000 anti-repeat lets any wrongly repeated transmit land before
				// the check, and makes the next code count as new.
				System.Threading.Thread.Sleep(1500);
				// One line of format:repeat:code for Power, 16 characters long.
				Assert.Equal("NEC1:1:b24d00ff\n", File.ReadAllText(sent));
				File.AppendAllText(received, "dvdplay\n");
				// A length over 16 means a second line was appended.
				Assert.True(ProgramRun.WaitFor(delegate { return File.ReadAllText(sent).Length > 16; }, 10), "a second transmit after the anti-repeat time");
			}
		}
	}
}
