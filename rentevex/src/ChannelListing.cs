/*
 * Builds an in-memory TV guide from a parsed `tv` object. Channels are wrapped first; then each
 * programme is attached to the first channel whose non-empty id matches its channel; then each
 * channel fills in missing stop times from the programme that follows it. The whole listing can be
 * written to a file and read back with BinaryFormatter, except each channel's `currentListing`,
 * which is marked NonSerialized. Channel icons are downloaded once and cached on disk under the
 * hash code of their URL. Programme times are parsed from compact date strings with an optional
 * zone offset and converted to local time.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web;
using System.Net;
using System.Drawing;
using XPluginSDK;


namespace rentevex
{
	[Serializable()]
	public class ChannelListing
	{
        
		private string date;
		public System.DateTime fileDate;
		public ArrayList channels = new ArrayList();
		/// <summary>
		/// Despite its name, this holds text, not a number. After construction it is the longest
		/// channel name, or the longer word of that name when it has exactly two words.
		/// </summary>
		public string maxChannelLength = "";
        public string name="";


        public override string ToString()
        {
            return name;
        }

		/// <summary>
		/// The order of the three loops matters. `addProgram` searches `channels`, so channels must
		/// exist before programmes are added, and `updateNoStopPrograms` needs every programme
		/// already attached.
		/// </summary>
		public ChannelListing(tv tv,DateTime created, string name)
		{
            this.name = name;
			fileDate = created;

			date = tv.date;
			TvChannel tvChannel;
			
			for(int i=0;i<tv.channel.Length;i++)
			{
				channel ch = tv.channel[i];
			
				tvChannel = new TvChannel(ch);
				channels.Add(tvChannel);
			}

			for(int i=0;i<tv.programme.Length;i++)
			{
				programme prog = tv.programme[i];
				TvProgram tvProg = new TvProgram(prog);
	 			addProgram(tvProg);
			}

			for(int i=0;i<channels.Count;i++)
			{
				tvChannel = (TvChannel)channels[i];
				tvChannel.updateNoStopPrograms();
				// Strictly greater, so on a tie the earliest channel in the list keeps the slot.
				if (tvChannel.channelname.Length > maxChannelLength.Length)
				{
					maxChannelLength = tvChannel.channelname;
				}
				
			}

			string s = maxChannelLength;
				
			// Names with one word, or with three or more, are kept whole. For "BBC Three" the
			// words have lengths 3 and 5, so `s` becomes "Three". When the two words are equally
			// long, the else branch picks the second word.
			if (!(maxChannelLength.Trim().IndexOf(" ")==-1))
			{
				string[] ss = maxChannelLength.Trim().Split(' ');
				if (ss.Length == 2)
				{
					s = "";
					if (ss[0].Length > ss[1].Length)
					{
						if (ss[0].Length > s.Length) 
							s = ss[0];
					}
					else
					{
						if (ss[1].Length > s.Length) 
							s = ss[1];
					}
				}
			}

			maxChannelLength = s;
		}

		/// <summary>
		/// Linear search that stops at the first matching channel. Channels with an empty id are
		/// skipped. A programme whose channel matches no id is silently dropped.
		/// </summary>
		public void addProgram(TvProgram programme)
		{
		 
			for(int c=0;c<channels.Count;c++)
			{
				TvChannel ch = (TvChannel)channels[c];
				if (ch.id != "")
				{
					if (ch.id == programme.channel)
					{
						ch.addProgram(programme);
						return;
					}
				}

			}

		}
		

		/// <summary>
		/// `File.Create` overwrites any existing file. The graph written includes every channel,
		/// its programmes and its icon image.
		/// </summary>
		public void serializeToBinary(string datfilename)
		{
			FileStream writerFileStream = File.Create(datfilename);
		
			BinaryFormatter binarySerializer = new BinaryFormatter();
			binarySerializer.Serialize(writerFileStream, this);
			writerFileStream.Close();
		}
		
		/// <summary>
		/// The cast throws if the file holds any other type. Because `currentListing` is
		/// NonSerialized, it comes back null on every channel; `updateCurrentListing` recreates it.
		/// </summary>
		public static ChannelListing deserializeFromBinary(string datfilename)
		{
			FileStream readerFileStream = File.Open(datfilename, FileMode.Open);
			BinaryFormatter binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			
			ChannelListing listing =(ChannelListing) binaryFormatter.Deserialize(readerFileStream);   
			readerFileStream.Close();
			return listing;
		}

	}

[Serializable()]
public class TvChannel :XPluginSDK.Channel
{
	public System.Drawing.Image icon=null;
	public string channelname="";
    public string id="";
	public string url="";

	[NonSerialized()]	// Never persist this. Will not be serializable anyway
	public System.Collections.ArrayList currentListing = new System.Collections.ArrayList();
	/// <summary>
	/// Programmes are kept in the order they were added, which is document order.
	/// `updateNoStopPrograms` relies on that order to find each programme's successor.
	/// </summary>
	public System.Collections.ArrayList programs = new System.Collections.ArrayList();
	System.DateTime startListing;
	System.DateTime stopListing;
	
	
	/// <summary>
	/// Only the first icon, first display name and first URL are used. `displayname` is read
	/// without a null check, unlike `icon` and `url`.
	/// </summary>
	public TvChannel(channel channel)
	{
		if (channel.icon!=null) 
			getIcon(channel.icon[0].src);

		if (channel.displayname.Length > 0)
		{
			displayname disp = channel.displayname[0];
			this.channelname = disp.Value;
		}

		this.id = channel.id;
		if(channel.url!=null &&channel.url.Length>0 )
			url=channel.url[0];
	}
	public string GetName()
	{
		return channelname;
	}
	public string GetID()
	{
		return id;
	}
	public string GetUrl()
	{
		return url;
	}

	/// <summary>
	/// Returns a new list, so adding or removing items does not change `programs`. The TvProgram
	/// objects inside are still shared.
	/// </summary>
	public ArrayList GetPrograms()
	{
		ArrayList list=new ArrayList();
		for (int p=0;p<programs.Count;p++)
		{
			TvProgram prog = (TvProgram)programs[p];
			list.Add(prog);
		}
		return list;
	}

	public void addProgram(TvProgram program)
	{
		programs.Add(program);
	}
	public void getIcon(string url)
	{
		
		string filePath = Control.GetCurrentDirectory() + "/offline/xmltv/";
		// The cache file name is the URL's string hash code, placed under offline/xmltv in the
		// current directory.
		int hashcode = url.GetHashCode();
		string datFile = filePath+hashcode;

		if (!File.Exists(datFile))
		{
			// On any failure while downloading, decoding or writing, the exception is swallowed
			// and nothing is cached, so a later call retries the download. If only the write
			// fails, `icon` has already been set and keeps the downloaded image.
			try
			{
				
				WebClient webClient = new WebClient();	
				Image webIcon = Image.FromStream(new MemoryStream(webClient.DownloadData(url)));
				icon = webIcon;

				if (!Directory.Exists(filePath))
					Directory.CreateDirectory(filePath);

				FileStream writerFileStream = File.Create(datFile);
				BinaryFormatter binarySerializer = new BinaryFormatter();
				
				binarySerializer.Serialize(writerFileStream, webIcon);
				writerFileStream.Close();
			}
			catch(Exception)
			{
			}
		}
		else
		{
			FileStream readerFileStream = File.Open(datFile, FileMode.Open);
			BinaryFormatter binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			
			try
			{
				icon =(Image) binaryFormatter.Deserialize(readerFileStream);   
    			readerFileStream.Close();
			}
			catch(Exception)
			{
				readerFileStream.Close();
				File.Delete(datFile);
			}
		}
	}

	public void updateNoStopPrograms()
	{
		for(int c=0;c<programs.Count;c++)
		{
			TvProgram tvProgram = (TvProgram)programs[c];
			// Zero ticks means no stop time was parsed, which happens only when the source stop
			// was null. Example: a programme at 20:00 with no stop, followed by one at 21:00, gets
			// stop 21:00 and 60 minutes. The last programme has no successor and keeps zero.
			if (tvProgram.stop.Ticks==0)
			{
				if (c+1<programs.Count)
				{
					TvProgram nextProgram = (TvProgram)programs[c+1];
					tvProgram.stop = nextProgram.start;
					TimeSpan ti = tvProgram.stop.Subtract(tvProgram.start);
					tvProgram.totalMinutes=ti.TotalMinutes;
				}						
			}
		}
	}
	/// <summary>
	/// Rebuilds `currentListing` with the programmes that overlap the window from `start` to
	/// `stop`, and refreshes their `onNow` flags against `now`. The null check covers channels
	/// restored by deserialization.
	/// </summary>
	public void updateCurrentListing(DateTime start,DateTime stop, DateTime now)
	{
		startListing = start;
		stopListing=stop;

		if (currentListing ==null)
			currentListing  = new ArrayList();
		
		currentListing.Clear();
		ArrayList list = currentListing;
		for(int i=0;i<programs.Count;i++)
		{
			TvProgram program = (TvProgram)programs[i];
			if (program.onBetween(start,stop))
			{
				program.currentlyPlaying(now);
				list.Add(program);
			}
		}
	}
	
	/// <summary>
	/// Returns true when any programme's `onNow` flag changed, not when something is playing. The
	/// loop never exits early, so every flag is refreshed.
	/// </summary>
	public bool NowPlaying(DateTime now)
	{
		bool update = false;
		for(int i=0;i<programs.Count;i++)
		{
			TvProgram program = (TvProgram)programs[i];
			bool playing=program.currentlyPlaying(now);
			if (playing) update=true;
		}
		return update;
	}
}

[Serializable()]
public class TvProgram:XPluginSDK.Program
{
	public bool onNow=false;
	/// <summary>
	/// `DateTime(0)` serves as the "not set" marker that `updateNoStopPrograms` tests for.
	/// </summary>
	public DateTime start = new DateTime(0);
	public DateTime stop = new DateTime (0);
	public double totalMinutes=0;
	public string desc="";
	public string channel="";
	public string rating="";
	public string title="";
	public string category="";

	public string GetDescription(){return this.desc;}
	public string GetChannelName(){return this.channel;}
	public string GetRating(){return this.rating;}
	public string GetTitle(){return this.title;}
	public string GetCategory(){return this.category;}
	/// <summary>
	/// Truncates toward zero, so 59.9 minutes becomes 59.
	/// </summary>
	public int GetTotalMinutes(){return (int)totalMinutes;}
	public System.DateTime GetStartTime(){return  start;}
	public System.DateTime GetStopTime(){return stop;}



	/// <summary>
	/// Only the first description, rating and title are used. The rating becomes "system value".
	/// All categories are joined inside parentheses, for example "(News, Sports)".
	/// </summary>
	public TvProgram(programme programme)
	{
		if (programme.desc!=null)
		{
			desc desc = programme.desc[0];
			this.desc=desc.Value;
		}
		if (programme.rating!=null)
		{
			rating rat = programme.rating[0];			
			this.rating = rat.system + " " +rat.value;			
		}
		if (programme.title!=null)
		{
			title title =programme.title[0];
			this.title=title.Value;
		}
		if (programme.category!=null)
		{
			this.category="(";
			for(int c=0;c<programme.category.Length;c++)
			{
				category cat = programme.category[c];
				this.category+=cat.Value;
				if (c != programme.category.Length-1)
					this.category+=", ";
			}
			this.category+=")";
			
		}
		this.channel=programme.channel;
		// Casting to object makes this a plain reference comparison with null.
		if ((object)programme.start !=null)
			start = getDateTimeFromString(programme.start);
		if ((object)programme.stop !=null)
		{
				// An empty stop string is replaced by midnight after the start date.
				if (programme.stop !="")
					stop = getDateTimeFromString(programme.stop);
			else
				stop = start.Date.AddDays(1);
		}
		// When stop is null, `totalMinutes` stays 0 here and is filled in later by
		// `updateNoStopPrograms`.
		if ((object)programme.start !=null && (object)programme.stop !=null)
		{				
				TimeSpan ti = stop.Subtract(start);
				totalMinutes=ti.TotalMinutes;
		}
	}
	
	/// <summary>
	/// Two programmes are equal when they share channel and start time. This is an overload, not an
	/// override of `object.Equals`, so ArrayList methods such as `Contains` do not call it.
	/// </summary>
	public bool Equals(TvProgram compare)
	{
		if (this.channel==compare.channel && start==compare.start)
			return true;
		else
			return false;
	}
	
	
	/// <summary>
	/// Expects "yyyyMMddHHmm", optional "ss", then an optional space and a "+HHMM" or "-HHMM" zone.
	/// A time part 193000 with zone +0200 gives 19:30 minus 2 hours, so 17:30 UTC, which is then
	/// converted to local time. Without a zone, the parsed value is returned with unspecified kind.
	/// </summary>
	public static DateTime getDateTimeFromString(string dateString)
	{
		
		string[] array = dateString.Split(' ');
		if (array.Length>0)
			dateString=array[0];
		
		int year = Int32.Parse ( dateString.Substring(0,4));
		int month = Int32.Parse ( dateString.Substring(4,2));
		int day = Int32.Parse ( dateString.Substring(6,2));
		int hour= Int32.Parse ( dateString.Substring(8,2));
		int minute = Int32.Parse ( dateString.Substring(10,2));
		int second = 0;
		// Seconds are read only when the string is longer than 12 characters.
		if ( dateString.Length > 12) 
			second= Int32.Parse(dateString.Substring(12,2));
		DateTime datetime = new DateTime(year,month,day,hour,minute,second);

		if (array.Length>1)
		{
			string zone = array[1];
			bool neg = false;
			if (zone.StartsWith("-")) neg=true;
			// Drops the first character, which is taken to be the sign.
			zone=zone.Substring(1,zone.Length-1);
			int hours= int.Parse(zone.Substring(0,2) );
			int minutes = int.Parse(zone.Substring(2,2));

			System.TimeSpan span = new TimeSpan(hours,minutes,0 );
			if (neg)
				datetime = datetime.Add(span);
			else
				datetime = datetime.Subtract(span);
			datetime = DateTime.SpecifyKind(datetime, DateTimeKind.Utc).ToLocalTime();
		}
			
		return datetime;
		
	}

	/// <summary>
	/// True when the programme starts inside the window, ends inside it, or spans it. For a
	/// 20:00–21:00 window, a programme from 19:30 to 20:15 matches the second test, and one from
	/// 19:00 to 22:00 matches the third. A programme ending exactly at 20:00 does not match.
	/// </summary>
	public bool onBetween(DateTime start, DateTime stop)
	{
		if (this.start >=start && this.start<stop) return true;
		if (this.stop>start && this.stop <=stop) return true;	
		if (this.start <=start && this.stop >= stop) return true;
		return false;
	}
	/// <summary>
	/// Sets `onNow` when `now` falls from start up to but excluding stop, and returns whether the
	/// flag changed.
	/// </summary>
	public bool currentlyPlaying(DateTime now)
	{
		bool update=false;
		bool wasNow = this.onNow;
		if (this.start <=now && this.stop>now) 
			this.onNow=true;
		else this.onNow = false;
		if (wasNow!=onNow)
			update=true;

		return update;
	}
}
}
