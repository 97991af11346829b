/*
 * Tests an XMLTV listing read with XmlSerializer into a tv object, wrapped in a ChannelListing,
 * round-tripped through its binary .dat cache and then read through the channel and programme
 * accessors. A second test checks TvProgram.getDateTimeFromString on times behind UTC and without
 * a zone. Expected times come from Utc, so the asserts hold whatever the machine's local zone is.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using rentevex;
using XPluginSDK;
using Xunit;

namespace Tests
{
	public class TvGuideTests
	{
		/// <summary>
		/// At +0200, News on a.test runs 10:00-11:00 UTC and Film 11:00-11:30 UTC; Sport on b.test
		/// runs 10:30-12:00 UTC, so it overlaps the guide window used below.
		/// </summary>
		const string Listing = @"<?xml version=""1.0"" encoding=""utf-8""?>
<tv generator-info-name=""test"">
  <channel id=""a.test""><display-name>Alpha</display-name><url>http://a.example/</url></channel>
  <channel id=""b.test""><display-name>Beta</display-name></channel>
  <programme start=""20300601120000 +0200"" stop=""20300601130000 +0200"" channel=""a.test"">
    <title>News</title><sub-title>Evening</sub-title><desc>Today's news</desc><category>Drama</category><category>News</category>
    <length units=""minutes"">60</length><episode-num system=""xmltv_ns"">0.4.</episode-num>
    <subtitles type=""deaf-signed""/><rating system=""MPAA""><value>PG</value></rating>
  </programme>
  <programme start=""20300601130000 +0200"" stop=""20300601133000 +0200"" channel=""a.test""><title>Film</title></programme>
  <programme start=""20300601123000 +0200"" stop=""20300601140000 +0200"" channel=""b.test""><title>Sport</title></programme>
</tv>";

		/// <summary>
		/// Builds the expected instant in UTC, then shifts it to local time, the form the parsed
		/// programme times are compared in.
		/// </summary>
		static DateTime Utc(int hour, int minute)
		{
			return new DateTime(2030, 6, 1, hour, minute, 0, DateTimeKind.Utc).ToLocalTime();
		}

		static ArrayList Titles(ArrayList programs)
		{
			ArrayList titles = new ArrayList();
			foreach (XPluginSDK.Program p in programs)
				titles.Add(p.GetTitle());
			return titles;
		}

		// An XMLTV file read as the program reads xmltv/*.xml, kept in its .dat cache, seen through the
		// plugin interfaces, and the programmes a guide window shows, at the local hour of their zoned times.
		[Fact]
		public void ListingFromXmltvShowsProgrammesAtLocalTimes()
		{
			string dir = Path.Combine(Path.GetTempPath(), "tvguide-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				string xml = Path.Combine(dir, "tvguide.xml");
				File.WriteAllText(xml, Listing);
				DateTime written = File.GetLastWriteTime(xml);
				tv data;
				using (FileStream fs = File.OpenRead(xml))
					data = (tv)new XmlSerializer(typeof(tv)).Deserialize(fs);
				// The listing is written to the .dat cache and read back, so every assert below
				// checks what survives the cache, including the XML's write time kept as fileDate.
				new ChannelListing(data, written, "tvguide").serializeToBinary(Path.Combine(dir, "tvguide.dat"));
				ChannelListing listing = ChannelListing.deserializeFromBinary(Path.Combine(dir, "tvguide.dat"));
				Assert.Equal(written, listing.fileDate);

				Channel alpha = (Channel)listing.channels[0];
				Assert.Equal("Alpha", alpha.GetName());
				Assert.Equal("http://a.example/", alpha.GetUrl());
				XPluginSDK.Program news = (XPluginSDK.Program)alpha.GetPrograms()[0];
				Assert.Equal(Utc(10, 0), news.GetStartTime());
				Assert.Equal(Utc(11, 0), news.GetStopTime());
				Assert.Equal(60, news.GetTotalMinutes());
				Assert.Equal("(Drama, News)", news.GetCategory());
				Assert.Equal("MPAA PG", news.GetRating());
				Assert.Equal("Today's news", news.GetDescription());

				// the guide window 11:00-12:00 UTC holds Film on Alpha and Sport (running since 10:30) on Beta
				foreach (TvChannel channel in listing.channels)
					channel.updateCurrentListing(Utc(11, 0), Utc(12, 0), Utc(11, 15));
				// News stops exactly at 11:00, the window's start, and is not listed, while Film
				// (11:00-11:30) is.
				Assert.Equal(new ArrayList { "Film" }, Titles(((TvChannel)listing.channels[0]).currentListing));
				Assert.Equal(new ArrayList { "Sport" }, Titles(((TvChannel)listing.channels[1]).currentListing));
				// The current time, 11:15, falls inside Film's 11:00-11:30, so it is marked as on
				// now.
				Assert.True(((TvProgram)((TvChannel)listing.channels[0]).currentListing[0]).onNow);
			}
			finally
			{
				// Runs even when an assert fails, so the temporary folder is always removed.
				Directory.Delete(dir, true);
			}
		}

		// A zone west of UTC moves the time later; a time without a zone is local time as written.
		[Fact]
		public void XmltvTimesWithoutOrBehindUtc()
		{
			// A zone of -0500 adds five hours: 12:30 there is 17:30 UTC.
			Assert.Equal(Utc(17, 30), TvProgram.getDateTimeFromString("20300601123000 -0500"));
			// Twelve digits give no seconds and no zone, so the time is kept exactly as written,
			// with no shift.
			Assert.Equal(new DateTime(2030, 6, 1, 12, 30, 0), TvProgram.getDateTimeFromString("203006011230"));
		}
	}
}
