/*
 * Builds a trailer playlist by picking one random, not yet played file at a time from a directory
 * scan or from a database filtered by one field. The filter rules loaded from trailerfilters.xml
 * widen a requested genre into the genres allowed to play with it, and ToXML writes the same
 * format back. Picked paths go into playlist and also into playedtrailers, which rotates so each
 * candidate is played once before any repeats.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Text;

namespace rentevex
{
	/// <summary>
	/// All this to control trailers and filter them based on the movies type
	/// </summary>
	public class TrailerFilters
	{
		public string filter="genre";
		/// <summary>
		/// Rules that map requested genres to playable genres, consulted by CanPlayTrailer.
		/// </summary>
		public ArrayList filters=new ArrayList();
		ArrayList playlist=new ArrayList();
		public string filteringvalue="";
		public CategoryObject filteringObject=null;
		/// <summary>
		/// Cleared for a candidate set once every file of that set has been played, so the rotation
		/// restarts.
		/// </summary>
		public ArrayList playedtrailers=new ArrayList();
		public TrailerFilters()
		{
			FromXML();
		}
		public void SetFiltering(string type)
		{
			filter=type;
		}
		public void AddFilter(TrailerFilter tf)
		{
			filters.Add(tf);
		}
		public void RemoveFilter(TrailerFilter tf)
		{
			filters.Remove(tf);
		}
		public void SetFilteringObject(CategoryObject co)
		{
			this.filteringObject=co;
		}
		/// <summary>
		/// Add a trailer to the playlist
		/// </summary>
		/// <param name="dbordir">Directory or database path</param>
		/// <param name="extentions">Extentions by database tags</param>
		/// <param name="control">Control object to get the database</param>
		public void AddPlaylistItemRandom(string dbordir,string extentions,Control control)
		{
			// Uppercased first, so both the extension list and any field=value pair parsed from it
			// end up uppercase.
			extentions=extentions.ToUpper();
			string[] exts=extentions.Split(',');
			ArrayList realfiles=new ArrayList();
			ArrayList allfiles=new ArrayList();
			bool filteringOn=false;

			// Directory mode: every scanned path is wrapped as a CategoryObject so both modes
			// share the loop below, and filteringOn stays false.
			if (Directory.Exists(dbordir) && extentions!="")
			{
				ImportTemplate i=new ImportTemplate("");
				i.extentions=extentions;
				i.folderitem="";
				DatabaseImport importer=new DatabaseImport(null,null,i,null,control);
				importer.ImportPath(dbordir,false);
				allfiles=importer.GetFilesToImport();
				for (int j=0;j<allfiles.Count;j++)
				{
					CategoryObject co=new CategoryObject();
					co.parameter=(string)allfiles[j];
					allfiles[j]=co;
				}

			}
			else
			{
				if (extentions.IndexOf("=")!=-1)
				{
					// For example "genre=Action,Drama" sets filter to GENRE and filteringvalue to
					// ACTION,DRAMA.
					string[] databasepath=extentions.Split('=');
					filter=databasepath[0];
					filteringvalue=databasepath[1];
				}
				else
				{
					filter=extentions;
					// With no filteringObject, filteringvalue keeps whatever value an earlier call
					// left.
					if(filteringObject!=null)
						filteringvalue=filteringObject.GetStringSetting(filter);
				}
				CategoryObject database=control.GetDatabase(dbordir);
				if (database!=null)
				{
					database.GetFlatList(allfiles,database);
				}
				filteringOn=true;
			}
			if (allfiles.Count>0)
			{
				for (int i=0;i<allfiles.Count;i++)
				{
					CategoryObject b=(CategoryObject)allfiles[i];
					string et=b.parameter;
					bool canplay=false;
					// Directory mode, or an empty filter value, lets every item through; otherwise
					// the item passes if any of the comma-separated requested values passes
					// CanPlayTrailer.
					if (filteringvalue=="" || !filteringOn){
						canplay=true;
						
					}
					else
					{
						string TrailerPlayType=filteringvalue;
						string TrailerGenre=b.GetStringSetting(filter);
						if (TrailerGenre!="")
						{
							string[] GenreTypes=TrailerPlayType.Split(',');
							for (int q=0;q<GenreTypes.Length;q++)
							{
								string GenreType=GenreTypes[q];	
								canplay=CanPlayTrailer(GenreType,TrailerGenre);

								if (canplay)
								{	
									break;
								}
							}
						}
					}
					if (canplay)
					{

						bool add_it=false;
						for (int j=0;j<exts.Length;j++)
						{
							if (et.ToUpper().EndsWith(exts[j].ToUpper()))
							{
								add_it=true;
								break;
							}
						}
						// In database mode the extension test is bypassed; any item passing the
						// filter still needs an existing file.
						if (exts.Length==0 || filteringOn)
								add_it=true;
						if (add_it==false)
							et="";
						if (et!="" && File.Exists(et))
						{
							realfiles.Add(et);
						}
					}
				}
			}
			ArrayList alreadyplayed=new ArrayList();
			for (int j=0;j<realfiles.Count;j++)
			{
				string tf=(string)realfiles[j];
				if (playedtrailers.IndexOf(tf)!=-1)
				{
					alreadyplayed.Add(tf);
				}
			}
			// When every candidate has already been played, only these candidates are dropped from
			// the history, leaving other entries intact.
			if (alreadyplayed.Count==realfiles.Count)
			{
				for (int j=0;j<realfiles.Count;j++)
				{
					string tf=(string)realfiles[j];
					playedtrailers.Remove(tf);
				}
			}
			Random r=new Random();
			if (realfiles.Count >0)
			{
				int item=r.Next(0,realfiles.Count);
				string val=(string)realfiles[item];
				// Played entries are removed from the local candidate list until an unplayed one
				// is drawn.
				while (playedtrailers.IndexOf(val)!=-1)
				{
					realfiles.Remove(val);
					item=r.Next(0,realfiles.Count);
					val=(string)realfiles[item];
				}
				AddPlaylistItem(val);
				playedtrailers.Add(val);
			}
			
		}
		/// <summary>
		/// Collects the play types of every rule whose when-list contains genre as a
		/// case-insensitive substring. With no such rule the trailer needs genre itself in its
		/// comma list; otherwise any of its genres must be one of those play types. Example: a rule
		/// when "Horror" play "Horror,Thriller" lets genre "horror" accept a trailer tagged
		/// "Thriller".
		/// </summary>
		public bool CanPlayTrailer(string genre,string trailergenres)
		{
				
			bool canplay=false;
			ArrayList playtypes=new ArrayList();
			for (int a=0;a<filters.Count;a++)
			{
				TrailerFilter tf=(TrailerFilter)filters[a];
				if (tf.whentype.ToUpper().IndexOf(genre.ToUpper())!=-1)
				{
					string[] gts=tf.playtype.Split(',');
					for (int i=0;i<gts.Length;i++)
					{
						playtypes.Add(gts[i].ToUpper());
					}
				}
			}
			if (playtypes.Count==0)
			{
				if (Array.IndexOf(trailergenres.ToUpper().Split(','),genre.ToUpper())!=-1)
					canplay=true;
			}
			else
			{
				// Entries are compared without trimming, so a space after a comma becomes part of
				// the value.
				string[] trailergenre=trailergenres.ToUpper().Split(',');
				for (int a=0;a<trailergenre.Length;a++)
				{
					if (playtypes.IndexOf(trailergenre[a])!=-1)
					{
						canplay=true;
						break;
					}
				}
			}
			return canplay;
		}
		public void ResetPlaylist()
		{
			playlist.Clear();
		}
		public void AddPlaylistItem(string location)
		{
			playlist.Add(location);
		}
		public ArrayList GetPlaylist()
		{
			return playlist;
		}
		public void ToXML()
		{

			string filestr="trailerfilters.xml";
			// Overwrites the file in the program's current directory with the root filter and one
			// element per rule.
			FileStream fs=File.Open(Control.GetCurrentDirectory()+"/"+filestr,FileMode.Create);
			StreamWriter sw=new StreamWriter(fs,Encoding.UTF8);
			sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			sw.WriteLine("<trailerFilters filter=\""+System.Security.SecurityElement.Escape(filter)+"\">");
            for (int i=0;i<filters.Count;i++)
            {
				TrailerFilter tf=(TrailerFilter)filters[i];
                sw.WriteLine(" <trailerFilter>");
                sw.WriteLine("  <type>"+System.Security.SecurityElement.Escape(tf.type)+"</type>");
                sw.WriteLine("  <when>"+System.Security.SecurityElement.Escape(tf.whentype)+"</when>");
                sw.WriteLine("  <play>"+System.Security.SecurityElement.Escape(tf.playtype)+"</play>");
                sw.WriteLine(" </trailerFilter>");
            }
            sw.WriteLine("</trailerFilters>");

			sw.Close();
			fs.Close();
		}
		public void FromXML()
		{
			string filestr="trailerfilters.xml";

			// Read relative to the process working directory.
			if (File.Exists(filestr))
			{   
                System.Xml.XmlTextReader xtr=new XmlTextReader(filestr);
                // Without a resolver no external DTDs or entities are fetched.
                xtr.XmlResolver=null;
                xtr.WhitespaceHandling=WhitespaceHandling.None;
                while (!xtr.EOF)
                {
                    xtr.Read();
                    if (xtr.Name=="trailerFilters")
					{
						string filter=xtr.GetAttribute("filter");
						// The closing trailerFilters tag also matches this name but has no
						// attribute, so the check keeps the current value.
						if (filter!=null && filter!="")
							this.filter=filter;
					}
					else if (xtr.Name=="trailerFilter")
                    {
                        xtr.Read();
                        string type="";
                        string whentype="";
                        string playtype="";
						// Reads children until the closing trailerFilter tag; a missing child
						// leaves its field empty.
						while (xtr.Name != "trailerFilter")
						{
                                
							if (xtr.Name=="type")
							{
								type=xtr.ReadString();
							}
							else if (xtr.Name=="when")
							{
								whentype=xtr.ReadString();
							}
							else if (xtr.Name=="play")
							{
								playtype=xtr.ReadString();
							}
							xtr.Read();
						}
                        TrailerFilter tf=new TrailerFilter(type,whentype,playtype);
                        filters.Add(tf);
                    }
                }
				xtr.Close();
			}
		}
	}
	/// <summary>
	/// A single rule: whentype lists the genres that trigger it and playtype the comma-separated
	/// genres then allowed; ToString shows it by its when-list.
	/// </summary>
	public class TrailerFilter
	{
		public string type="";
		public string whentype="";
		public string playtype="";
		
		public TrailerFilter(string type,string whentype,string playtype)
		{
            this.type=type;
            this.whentype=whentype;
            this.playtype=playtype;
		}
		public override string ToString()
		{
			return whentype;
		}
		
	}

}
