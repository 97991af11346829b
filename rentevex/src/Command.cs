/*
 * Represents one scripted action as a type string, a command string and an ordered list of string
 * parameters, and carries it out against a Control. Run picks a branch first by type and then by
 * command name, and reads parameters by position, so callers must add them with AddParameter in
 * the order each command expects. Many branches first pass text through the static
 * ReplaceVariables, which expands percent-delimited placeholders such as category fields,
 * variables, dates, zones and the last input button into current values. Several commands build a
 * new Command and run it, so closing overlays, showing overlays, filtering and slideshows share
 * one path. GetTriggerString turns the same fields into a colon-joined string, and GetTreeNode
 * wraps the command for display in a tree.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.Management;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.IO;
using System.Data;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Reflection;
using ActiveHomeScriptLib;
using XPluginSDK;
namespace rentevex
{
	public class Command
	{
		/// <summary>
		/// When true, the category "refresh" command calls RefreshNonthreaded instead of Refresh;
		/// no other branch in Run reads this flag.
		/// </summary>
		public bool multithreadedwait = false;
		/// <summary>
		/// The parameter list starts empty; AddParameter appends in order, and Run reads entries by
		/// index, so parameter order must match what each command branch expects.
		/// </summary>
		public Command(string type, string command)
		{
			this.type = type;
			this.parameters = new ArrayList();
			this.command = command;
		}
		public void AddParameter(string param)
		{
			parameters.Add(param);
		}
		/// <summary>
		/// Builds a node labelled with the command name and stores the Command itself in Tag, so a
		/// selected node leads back to this object; the normal and selected image both use the
		/// index that control maps from the type string.
		/// </summary>
		public TreeNode GetTreeNode(Control control)
		{
			TreeNode node = new TreeNode(this.command);
			node.Tag = this;
			int ind = control.GetIndexForImage(this.type);
			node.ImageIndex = ind;
			node.SelectedImageIndex = ind;
			return node;
		}
		/// <summary>
		/// Joins type, command and every parameter with colons, e.g. type "client", command
		/// "hardkey" and parameters "A" and "1" give "client:hardkey:A:1".
		/// </summary>
		public string GetTriggerString(bool global)
		{
			string trigger = this.type;
			trigger = trigger + ":" + this.command;
			for(int i = 0; i < parameters.Count; i++)
			{
				string s = (string)parameters[i];
				trigger = trigger + ":" + s;
			}
			// Only for triggers beginning "client:hardkey" is the last colon-separated piece
			// dropped when global is false, so the example becomes "client:hardkey:A"; with no
			// parameters the cut falls on the command itself and leaves "client".
			if( trigger.StartsWith("client:hardkey") )
			{
				if( !global )
				{
					//don't need the flags parameters unless global
					int lastcolon = trigger.LastIndexOf(":");
					trigger = trigger.Substring(0,lastcolon);
				}
				else
				{
				}
			}
			return trigger;
		}
		/// <summary>
		/// Expands placeholders in args from the current state of control and returns the result; a
		/// leading "audioplayer&gt;" prefix is handled first and replaces args entirely, then every
		/// percent-delimited key that Control.percentRegex finds is substituted in place.
		/// </summary>
		public static string ReplaceVariables(string args, Control control)
		{
			// The prefix selects one of three subforms: "now" for the playing entry, "next" for
			// the queued entry and "time>" for playback times. Any other subform leaves the
			// prefix-stripped text unchanged.
			if(args.StartsWith("audioplayer>"))
			{
				string tmp = args.Replace("audioplayer>","");
				Control c = control;
				// Only this subform checks playList for null; with no playlist, or with nothing
				// playing, the result is an empty string.
				if ( tmp.StartsWith("now") && c.playList != null )
				{
					tmp = tmp.Replace("now>","");
					if(c.playList.playing != null && !c.playList.playing.parameter.StartsWith("http://"))
					{
						if ( c.playList.playing.playerwindow )
							tmp = c.playList.audioPlayer.GetWindowText().Trim();
						else
							tmp = c.playList.playing.ReplaceVariables(tmp);
					}
					else if(c.playList.playing != null && c.playList.playing.parameter.StartsWith("http://"))
					{
						string windowtext = c.playList.audioPlayer.GetWindowText();
						windowtext = windowtext.Trim();
						if(windowtext.ToUpper().StartsWith("WINAMP") || windowtext.ToUpper().StartsWith("HTTP://"))
							tmp = c.playList.playing.display;
						else
							tmp = windowtext;
					}
					else
					{
						tmp = "";
					}
				}
				else if ( tmp.StartsWith("next" ) )
				{
					// With nothing queued next, the whole result is empty rather than the
					// unexpanded template.
					if(c.playList.nextToPlay != null )
					{
						tmp = tmp.Replace("next>","");
						tmp = c.playList.nextToPlay.ReplaceVariables(tmp);
					}
					else
						tmp = "";
				}
				else if ( tmp.StartsWith("time>") )
				{
					if( c.playList.playing != null )
					{
						tmp = tmp.Replace("time>","");
						// Replaces every occurrence of each token in the remaining template, e.g.
						// "time>%elapsed%/%total%" becomes the getCurrentTime and
						// getCurrentTimeLeft values joined by a slash.
						tmp = tmp.Replace("%elapsed%",c.playList.getCurrentTime());
						tmp = tmp.Replace("%total%",c.playList.getCurrentTimeLeft());
						tmp = tmp.Replace("%remaining%",c.playList.getCurrentTimeRemaining());
					}
					else
					{
						tmp = "";
					}
				}
				// From here on args holds only the expanded audioplayer text, so percent keys left
				// inside it are still processed below.
				args = tmp;
			}
			//find all strings within percent signs, separated by > , categoryname, and parameter
			//handle these first
			MatchCollection match_col = Control.percentRegex.Matches(args);
			// A match may carry several capture groups; every group after the whole match is
			// treated as one key, stripped of percent signs and split on '>' into a category name
			// and a field.
			for (int ii=0; ii<match_col.Count; ii++)
			{
				Match m=match_col[ii];
				if(m.Success)
				{
					if(m.Value.Length > 0)
					{
						if( m.Groups.Count > 1 )
						{
							for(int nn = 1;nn < m.Groups.Count;nn++)
							{
								// key keeps its percent signs, so the Replace calls below swap the
								// full placeholder text, and all occurrences of the same key in
								// args change at once.
								string key = m.Groups[nn].Value;
								string newvalue = key.Replace("%","");
								string newvalue2 = newvalue;
								string[] realparser = newvalue2.Split('>');
								// Keys with at least one '>' are category lookups; keys without
								// one are recognised only as INPUTBUTTON or playlistname, and any
								// other such key is left in args as it was.
								if( realparser.Length > 1 )
								{
									string categoryname = realparser[0];
									string paramm = realparser[1];
									Category c = control.getCategoryByName(categoryname);
									string paramvalue = "";
									// "epg" is tested before the category lookup result, so it
									// reads from the current form's program guide even if a
									// category has that name; with no guide the value stays empty.
									if(categoryname == "epg")
									{
										if(control.currentForm.formSkin.GetEpg() != null)
										{
											paramvalue = control.currentForm.formSkin.GetEpg().GetValue(paramm);
										}
									}
									else
									if( c != null )
									{
										// A named setting on the selected object wins; the
										// built-in fields below are used only when that setting
										// comes back empty.
										if( c.GetSelectedObject() != null )
										{
											paramvalue = c.GetSelectedObject().GetStringSetting(paramm);
										}
										if( paramvalue == "" )
										{
											// "page" uses scrollpage when it is non-zero, else
											// currentpage, e.g. scrollpage 0 and currentpage 3
											// give "3"; numbers are appended to the empty string,
											// giving their decimal text.
											if( paramm == "page" )
											{
												if( c.scrollpage != 0 )
													paramvalue += c.scrollpage;
												else
													paramvalue += (c.currentpage);
											}
											else if( paramm == "index" )
												paramvalue += (c.CurrentPositionIndex());
											else if( paramm == "filter" )
												paramvalue += (c.filtervalue);
											else if( paramm == "position" )
											{
												paramvalue += (c.CurrentPosition());
											}
											else if( paramm == "totalpages" )
												paramvalue += c.totalPages;
											else if( paramm == "total" && c.rootObject != null )
												paramvalue += c.currentObject.GetTotalObjects();
											else if( paramm == "branches" && c.rootObject != null )
												paramvalue += c.currentObject.GetTotalBranches();
										}
									}
									else if( categoryname == "variable" )
									{
										// Variables can hold any object, but only strings are
										// substituted; a variable holding an image, as "save to
										// variable" can store, expands to an empty string.
										object o = control.VariableGet(paramm);
										if( o != null )
										{
											if( o.GetType().ToString() == "System.String" )
											{
												string tmpvalue=(string)o;
												paramvalue = tmpvalue;
											}
										}
									}
									else if( categoryname == "datetime" )
									{
										// The field is used directly as a .NET date format string,
										// e.g. "%datetime>HH:mm%" becomes the current hour and
										// minute such as "14:05".
										string dt = DateTime.Now.ToString( paramm );
										paramvalue = dt;
									}
									else if( categoryname == "button" )
									{
										//allow them to get INPUTBUTTON somehow. used for TEAM mode
										if( paramm == "input" )
										{
											// The last real input button takes priority over the
											// last input button; if neither exists the key is
											// replaced by an empty string.
											if( control.currentForm.lastRealInputButton != null )
												paramvalue = control.currentForm.lastRealInputButton.input;
											else if( control.currentForm.lastInputButton != null )
												paramvalue = control.currentForm.lastInputButton.input;
											args = args.Replace(key,paramvalue);
										}
									}
									else if( categoryname == "zone" )
									{
										// Zone keys take either "current", or a zone name followed
										// by a third part; only the third part "status" produces
										// text, so other zone keys expand to empty.
										if( paramm == "current" )
										{
											paramvalue = control.CurrentZone();
										}
										else if( realparser.Length > 2 )
										{
											PlayListControl pc = control.GetZone(paramm);
											if(pc != null)
											{
												string cmd = realparser[2];
												if(cmd == "status")
												{
													// Builds a multi-line summary starting "Zone: " plus
													// the class name, then the listen status line when
													// non-empty, then playing, artist/album and status
													// lines only when the playing file is found in the
													// databases.
													string str = "Zone: " + pc.classname + "\n";
													string listenstatus = pc.GetListenStatus();
													if(listenstatus != "")
														str = str + listenstatus + "\n";
													string fn = pc.GetPlaying();
													if(fn != "")
													{
														CategoryObject co = control.playList.SearchAllDBS(fn);
														if(co != null)
														{
															str = str + "Playing: " + co.display + "\n";
															str = str + "Artist/Album: " + co.GetArtistAlbum() + "\n";
															str = str + "Status: " + pc.playList.getStatus() + "\n";
															// The zone image is stored for the found object, or
															// cleared with null when the zone reports nothing
															// playing; a playing file found in no database
															// stores nothing.
															control.StoreZoneImage(co,paramm);
														}
													}
													else
													{
														//can't find object to connect to
														control.StoreZoneImage(null,paramm);
													}
													paramvalue = str;
												}
											}
										}
									}
									// Every key with a category part is replaced, even when no
									// branch matched, so an unknown category or field expands to
									// an empty string.
									args = args.Replace(key,paramvalue);
								}
								else
								if( newvalue.ToUpper() == "INPUTBUTTON" )
								{
									string paramvalue = "";
									if( control.currentForm.lastRealInputButton != null )
										paramvalue = control.currentForm.lastRealInputButton.input;
									else if( control.currentForm.lastInputButton != null )
										paramvalue = control.currentForm.lastInputButton.input;
									// INPUTBUTTON is matched in any letter case and uses the same
									// input-button priority as the button>input key.
									args = args.Replace(key,paramvalue);
								}
								else if( string.Compare( newvalue, "playlistname", true ) == 0 )
								{
									//get name of playlist maybe dot net 1.1 issue, has to be in form of all lower case
									string paramvalue = control.playList.GetName();
									// playlistname is compared without regard to case and replaced
									// by the playlist's name.
									args = args.Replace(key,paramvalue);
								}
							}
						}
					}
				}
			}
			// Only keys without '>' that matched neither INPUTBUTTON nor playlistname remain in
			// the returned text with their percent signs.
			return args;
		}
		/// <summary>
		/// Runs the command against control by testing type and then command name; a type or
		/// command with no matching branch does nothing. Most branches index parameters without
		/// checking Count, so a missing parameter throws ArgumentOutOfRangeException out of Run.
		/// </summary>
		public void Run(Control control)
		{
			if ( this.type == "girder" )
			{
				if(this.command == "send event string")
				{
					// The first parameter is expanded with ReplaceVariables before being handed to
					// Control.ExecuteGirder.
					Control.ExecuteGirder(ReplaceVariables((string)parameters[0],control));
				}
			}
			// This test starts an if chain separate from the girder test; type holds one value, so
			// at most one branch runs.
			if ( this.type == "x10" )
			{
				if(this.command == "send action")
				{
					string address = (string)parameters[0];
					string units = (string)parameters[1];
					// A new ActiveHomeClass is created for each send; address and units are passed
					// as given, without variable expansion, and the last two arguments are null.
					ActiveHomeScriptLib.ActiveHomeClass ah = new ActiveHomeScriptLib.ActiveHomeClass();
					ah.SendAction(address, units, null, null);
				}
			}
			else if ( this.type == "timer" )
			{
				if(command == "wait")
				{
					string msecStr = (string)parameters[0];
					// This branch has no catch, so non-numeric text throws from Int32.Parse; the
					// repaint is requested before Thread.Sleep blocks the thread that called Run
					// for msec milliseconds.
					int msec = Int32.Parse(msecStr);
					control.currentForm.Invalidate();
					Thread.Sleep(msec);
				}
			}
			else if ( this.type == "music" )
			{
				// Music commands forward to control.playList or control; those that change visible
				// state call ToggleButtons afterwards so button images follow the new state.
				if(command == "start visualization")
					control.playList.audioPlayer.startVisualization();
				else if(command == "play")
					control.playList.play();
				else if(command == "player load playlist")
				{
					control.playList.playerLoadPlaylist();
				}
				else if(command == "stop")
					control.playList.stop();
				else if(command == "equalizer toggle")
				{
					control.playList.Equalizer();
					control.currentForm.ToggleButtons();
				}
				else if(command == "pause")
				{
					PicButton button = control.currentForm.getPicButtonById("pause");
					control.playList.pause();
					control.currentForm.ToggleButtons();
				}
				else if(command == "mute")
				{
					PicButton button = control.currentForm.getPicButtonById("mute");
					control.playList.Mute();
					control.currentForm.ToggleButtons();
				}
				else if(command == "next")
					control.playList.next();
				else if(command == "previous")
					control.playList.previous();
				else if(command == "advance track")
				{
					// Seeks relative to the position bar: parameter "10" with barValue 50 seeks to
					// 60; non-numeric text or any failure while seeking is swallowed by the empty
					// catch.
					string secStr = (string)parameters[0];
					try
					{
						int sec = Int32.Parse(secStr);
						int flatbar = sec + control.playList.audioPanel.barValue;
						control.playList.seekTo(flatbar);
						control.playList.CheckStatus();
					}
					catch(Exception ef){}
				}
				else if(command == "clear playlist")
				{
					// After control clears the playlist, every category named "playlist" is Reset
					// and the form is repainted.
					control.clearPlaylist();
					ArrayList cats = control.GetCategoriesByName("playlist");
					for( int i = 0; i < cats.Count; i++ )
					{
						Category c = (Category)cats[i];
						c.Reset();
					}
					control.currentForm.Invalidate();
				}
				else if(command == "save playlist")
				{
					control.playList.SavePlaylist();
				}
				else if(command == "play audio cd")
				{
					// Plays only when control.audioCD exists and has child objects; the playlist
					// is cleared first, so the CD replaces the queue rather than joining it.
					CategoryObject catObj = control.audioCD;
					if( catObj != null )
					{
						if( catObj.categoryObjects.Count > 0 )
						{
							control.playList.clearPlaylist();
							control.playList.addAlbumAt( catObj );
						}
					}
				}
				else if(command == "play file")
				{
					string filename = (string)parameters[0];
					filename = ReplaceVariables(filename,control);
					// The expanded filename is looked up in all databases; when absent, a bare
					// CategoryObject is made with the filename as parameter and playerwindow set,
					// which makes the "audioplayer>now" placeholder read the player window text.
					CategoryObject newAudio = control.playList.SearchAllDBS(filename);
					if (newAudio == null)
					{
						newAudio = new CategoryObject();
						newAudio.parameter = filename;
						newAudio.playerwindow = true;
					}
					control.playList.playAudioFileAt(newAudio);
				}
				else if(command == "volume")
				{
					string volumeStr = (string)parameters[0];
					try
					{
						int volume = Int32.Parse(volumeStr);
						// The number goes to AddToVolume, so it changes the volume relative to its
						// current level; negative numbers pass through as written and parse
						// failures are ignored.
						control.playList.audioPlayer.AddToVolume(volume);
					}
					catch(Exception ew){}
				}
				else if(command == "eq")
				{
					string eqStr = (string)parameters[0];
					string volumeStr = (string)parameters[1];
					// Turns the second parameter into a negated fraction: "25%" becomes 25, then
					// 0.25, then -0.25, which is passed with the band number to AddPercentToEq
					// only when the band parses below 11; either parse failure skips the call.
					volumeStr = volumeStr.Replace("%","");
					try
					{
						int vol = Int32.Parse(volumeStr);
						double volumepercent = (vol / 100.0);
						volumepercent *= -1;
						try
						{
							int eqtype = Int32.Parse(eqStr);
							if( eqtype < 11 )
							{
								control.playList.audioPlayer.AddPercentToEq(eqtype,volumepercent);
							}
						}
						catch(Exception er){}
					}
					catch(Exception et){}
				}
				else if ( command == "zone next" )
				{
					control.NextZone();
				}
				else if ( command == "zone previous" )
				{
					control.PrevZone();
				}
				else if(command == "zone set")
				{
					string zone = (string)parameters[0];
					control.SetZone( zone );
				}
				else if(command == "zone synch all")
				{
					control.SynchAllPlayersToCurrentPlaylist();
				}
				else if(command == "zone new group")
				{
					// Two-step toggle: the first call only enters synch mode, and the second
					// leaves it and calls CreateNewZoneGroup.
					if( control.synchmode )
					{
						control.synchmode = false;
						control.CreateNewZoneGroup();
					}
					else
					{
						control.synchmode = true;
					}
				}
				else if(command == "shuffle")//ok
				{
					//switch shuffle on/off
					if ( control.playList.Shuffle() )
						control.playList.SetShuffle( false );
					else
						control.playList.SetShuffle( true );
				}
				else if(command == "repeat")//ok
				{
					//switch repeat on/of
					if ( control.playList.Repeat() )
						control.playList.SetRepeat( false );
					else
						control.playList.SetRepeat( true );
				}
				else if(command == "shuffle album")//ok
				{
					//switch shuffle album on/off
					if ( control.playList.AlbumShuffle() )
						control.playList.SetAlbumShuffle( false );
					else
						control.playList.SetAlbumShuffle( true );
				}
				else if(command == "snap track")//ok
				{
					// Toggles snap track and then refreshes button images; the track commands
					// below differ only in the flag passed to AddTrack.
					control.toggleSnaptrack();
					control.currentForm.ToggleButtons();
				}
				else if(command == "track play")//ok
				{
					//stands alone
					control.AddTrack( false );
					control.currentForm.ToggleButtons();
					ArrayList others = new ArrayList();
					others.Add("playtrack");
					others.Add("addtrack");
				}
				else if(command == "track add")//ok
				{
					//stands alone
					control.AddTrack( true );
					control.currentForm.ToggleButtons();
					ArrayList others = new ArrayList();
					others.Add("playtrack");
					others.Add("addtrack");
				}
				else if(command == "album add")//ok
				{
					//stands alone - hmmmm.. toggles with others
					control.addalbum = true;
					control.playalbum = false;
					control.openalbum = false;
					control.currentForm.ToggleButtons();
					ArrayList others = new ArrayList();
					others.Add("addalbum");
					others.Add("playalbum");
					others.Add("openalbum");
				}
				else if(command == "album play")//ok
				{
					control.addalbum = false;
					control.playalbum = true;
					control.openalbum = false;
					control.currentForm.ToggleButtons();
					ArrayList others = new ArrayList();
					others.Add("addalbum");
					others.Add("playalbum");
					others.Add("openalbum");
				}
				else if(command == "album open")//ok
				{
					control.addalbum = false;
					control.playalbum = false;
					control.openalbum = true;
					control.currentForm.ToggleButtons();
					ArrayList others = new ArrayList();
					others.Add("addalbum");
					others.Add("playalbum");
					others.Add("openalbum");
				}
				else if(command == "playlist play")//ok
				{
					control.addplaylist = false;
					control.playplaylist = true;
					control.currentForm.ToggleButtons();
					ArrayList others = new ArrayList();
					others.Add("addplaylist");
					others.Add("playplaylist");
				}
				else if(command == "playlist add")//ok
				{
					control.addplaylist = true;
					control.playplaylist = false;
					control.currentForm.ToggleButtons();
					ArrayList others = new ArrayList();
					others.Add("addplaylist");
					others.Add("playplaylist");
				}
				else if(command == "m3u play")//ok
				{
					control.m3uplay = true;
					control.m3udelete = false;
					control.m3udown = false;
					control.m3uup = false;
					control.currentForm.ToggleButtons();
					ArrayList others = new ArrayList();
					others.Add("m3uplay");
					others.Add("m3udelete");
					others.Add("m3uup");
					others.Add("m3udown");
				}
				else if(command == "m3u delete")//ok
				{
					control.m3uplay = false;
					control.m3udelete = true;
					control.m3udown = false;
					control.m3uup = false;
					control.currentForm.ToggleButtons();
					ArrayList others = new ArrayList();
					others.Add("m3uplay");
					others.Add("m3udelete");
					others.Add("m3uup");
					others.Add("m3udown");
				}
				else if(command == "m3u down")//ok
				{
					control.m3uplay = false;
					control.m3udelete = false;
					control.m3udown = true;
					control.m3uup = false;
					control.currentForm.ToggleButtons();
					ArrayList others = new ArrayList();
					others.Add("m3uplay");
					others.Add("m3udelete");
					others.Add("m3uup");
					others.Add("m3udown");
				}
				else if(command == "m3u up")//ok
				{
					control.m3uplay = false;
					control.m3udelete = false;
					control.m3udown = false;
					control.m3uup = true;
					control.currentForm.ToggleButtons();
					ArrayList others = new ArrayList();
					others.Add("m3uplay");
					others.Add("m3udelete");
					others.Add("m3uup");
					others.Add("m3udown");
				}
			}
			// A new if chain starts here, separate from the x10, timer and music chain; the type
			// test still lets only one chain's branch act.
			if( this.type == "video playlist" )
			{
				if(command == "play random trailer from path")
				{
					string path = (string)parameters[0];
					string ext = (string)parameters[1];
					// Both random-trailer commands call the same AddPlaylistItemRandom, the first
					// with a path and extension, the second with a database and category, and both
					// do nothing while control.trailers is false.
					if( control.trailers )control.trailerFilters.AddPlaylistItemRandom( path, ext, control );
				}
				else if(command == "play random trailer from db")
				{
					string db = (string)parameters[0];
					string cat = (string)parameters[1];
					if( control.trailers )control.trailerFilters.AddPlaylistItemRandom( db, cat, control );
				}
				else if(command == "play trailer")
				{
					string filename = (string)parameters[0];
					filename = ReplaceVariables(filename,control);
					// A single trailer is queued only when the expanded filename exists on disk
					// and trailers are enabled.
					if( File.Exists( filename ) )
					{
						if( control.trailers )control.trailerFilters.AddPlaylistItem( filename );
					}
				}
				else if(command == "play video")
				{
					// Adds the literal text "play video" as a playlist item and, unlike the
					// trailer commands, does not check control.trailers.
					control.trailerFilters.AddPlaylistItem( "play video" );
				}
				else if(command == "new playlist")
				{
					control.trailerFilters.ResetPlaylist();
				}
				else if(command == "toggle trailers")
				{
					// Flips control.trailers, which gates the three trailer commands above.
					if( control.trailers ) control.trailers = false; else control.trailers = true;
				}
			}
			else if( this.type == "category" )
			{
				// Most category commands use the category named by the first parameter, or the
				// current category when that parameter is empty, and do nothing when neither
				// yields a category.
				if(command == "load http covers")
				{
					string categoryname = (string)parameters[0];
					Category c = null;
					if( categoryname != "" )
						c = control.getCategoryByName(categoryname);
					else
						c = control.GetCurrentCategory();
					if( c != null )
					{
						c.LoadHttpCovers();
					}
				}
				else if(command == "save db to xml")
				{
					// Here an empty name selects no category, so nothing is saved.
					string categoryname = (string)parameters[0];
					Category c = null;
					if( categoryname != "" )
						c = control.getCategoryByName(categoryname);
					if( c != null )
					{
						if( c.rootObject != null)
							c.rootObject.SaveRootToXML();
					}
				}
				else if(command == "set sort order")
				{
					string categoryname = (string)parameters[0];
					string paramStr = (string)parameters[1];
					Category c = null;
					if( categoryname != "" )
						c = control.getCategoryByName(categoryname);
					else
						c = control.GetCurrentCategory();
					if( c != null )
					{
						if( c.rootObject != null )
						{
							// The second parameter is passed unchanged to SortCategory on the
							// category's root object.
							c.rootObject.SortCategory(paramStr);
						}
					}
				}
				else if(command == "variable set")
				{
					string categoryname = (string)parameters[0];
					string var = (string)parameters[1];
					string valueStr = (string)parameters[2];
					Category c = null;
					if( categoryname != "" )
						c = control.getCategoryByName(categoryname);
					else
						c = control.GetCurrentCategory();
					string oldvalueStr = valueStr;
					// Only the value is expanded; the category name and setting name are used
					// literally.
					valueStr = ReplaceVariables(valueStr,control);
					if( c != null )
					{
						CategoryObject co = c.GetSelectedObject();
						if( co != null )
						{
							// Four setting names map to fields and any other name is stored with
							// SetSetting. For "offline", only "true" in any letter case gives
							// true; any other value gives false.
							if( var == "offline" )
							{
								if( valueStr.ToUpper() == "TRUE" )
									co.offline = true;
								else
									co.offline = false;
							}
							else if( var == "coverart" )
							{
								co.SaveCoverArtFile(valueStr,control);
							}
							else if( var == "parameter" )
							{
								co.parameter = valueStr;
							}
							else if( var == "display" )
							{
								co.display = valueStr;
							}
							else
							{
								co.SetSetting(var,valueStr);
							}
							// The root object is written back to XML after each change so the edit
							// persists.
							if( c.rootObject != null )
								c.rootObject.SaveRootToXML();
						}
					}
				}
				else if(command == "variable unset")
				{
					string categoryname = (string)parameters[0];
					string var = (string)parameters[1];
					Category c = null;
					if( categoryname != "" )
						c = control.getCategoryByName(categoryname);
					else
						c = control.GetCurrentCategory();
					if( c != null )
					{
						CategoryObject co = c.GetSelectedObject();
						if( co != null )
						{
							if( var == "offline" )
							{
								// Unsetting "offline" sets it to true; coverart, parameter and
								// display are cleared to empty strings, and any other name is
								// removed with RemoveSetting.
								co.offline = true;
							}
							else if( var == "coverart" )
							{
								co.SaveCoverArtFile("",control);
							}
							else if( var == "parameter" )
							{
								co.parameter = "";
							}
							else if( var == "display" )
							{
								co.display = "";
							}
							else
							{
								co.RemoveSetting(var);
							}
							if( c.rootObject != null )
								c.rootObject.SaveRootToXML();
						}
					}
				}
				else if(command == "columns increase")
				{
					string categoryname = (string)parameters[0];
					// Columns change by one per call; the category name goes to the form skin
					// rather than to a Category lookup.
					control.currentForm.formSkin.SetColumns(1,categoryname);
				}
				else if(command == "columns decrease")
				{
					string categoryname = (string)parameters[0];
					control.currentForm.formSkin.SetColumns(-1,categoryname);
				}
				else if(command == "next page")
				{
					string categoryname = (string)parameters[0];
					Category c = null;
					if( categoryname != "" )
						c = control.getCategoryByName(categoryname);
					else
						c = control.GetCurrentCategory();
					if( c != null )
						c.NextPage();
				}
				else if(command == "previous page")
				{
					string categoryname = (string)parameters[0];
					Category c = null;
					if( categoryname != "" )
						c = control.getCategoryByName(categoryname);
					else
						c = control.GetCurrentCategory();
					if( c != null )
						c.PrevPage();
				}
				else if(command == "next item")
				{
					string categoryname = (string)parameters[0];
					Category c = null;
					if( categoryname != "" )
						c = control.getCategoryByName(categoryname);
					else
						c = control.GetCurrentCategory();
					if( c != null )
						c.NextItem();
				}
				else if(command == "previous item")
				{
					string categoryname = (string)parameters[0];
					Category c = null;
					if( categoryname != "" )
						c = control.getCategoryByName(categoryname);
					else
						c = control.GetCurrentCategory();
					if( c != null )
						c.PrevItem();
				}
				else if(command == "back")
				{
					string categoryname = "";
					// Of the category commands here, only back treats its parameter as optional;
					// with none, the current category goes back.
					if(parameters.Count > 0)
						categoryname = (string)parameters[0];
					Category c = null;
					if( categoryname != "" )
						c = control.getCategoryByName(categoryname);
					else
						c = control.GetCurrentCategory();
					if( c != null )
						c.GoBack();
				}
				else if(command == "update status")
				{
					string categoryname = (string)parameters[0];
					Category c = null;
					if( categoryname != "" )
						c = control.getCategoryByName(categoryname);
					else
						c = control.GetCurrentCategory();
					if( c != null )
						c.UpdateStatus();
				}
				else if(command == "custom search")
				{
					string categoryname = (string)parameters[0];
					string propname = (string)parameters[1];
					string propvalue = (string)parameters[2];
					    // All three parameters are expanded, so category, property and value may
					    // all come from placeholders.
					    categoryname = ReplaceVariables(categoryname,control);
						propname = ReplaceVariables(propname,control);
						propvalue = ReplaceVariables(propvalue,control);
					Category c = null;
					// In client mimic mode the category is first looked up on maincontrol, falling
					// back to this control's current category when the main control has none by
					// that name; otherwise, or when still null, it is looked up by name on
					// control.
					if( control.clientmode && control.mimic )
					{
						if( control.maincontrol != null )
						{
							c = control.maincontrol.getCategoryByName(categoryname);
							if( c == null )
								c = control.GetCurrentCategory();
						}
					}
					if( c == null )
						c = control.getCategoryByName(categoryname);
					if( c != null )
					{
						string trimmed = propname;
						//checked for sort order attribute or child
						ArrayList sortparameters = new ArrayList();
						sortparameters.Add( trimmed );
						// A SortOptions built over the root with the single property name yields a
						// filtered root; when non-null it becomes the category's current object
						// and SetOtherCategories updates related categories.
						SortOptions sort = new SortOptions( sortparameters, c.rootObject );
						CategoryObject newroot = sort.GetCustomSearch( trimmed, propvalue );
						if( newroot != null )
						{
							c.currentObject = newroot;
							c.SetOtherCategories();
						}
					}
				}
				else if(command == "slideshow shuffle")
				{
					// Sets the shuffle flag and then runs a "slideshow" command that shares this
					// command's parameter list, since the ArrayList reference is assigned rather
					// than copied.
					control.shuffleslides = true;
					Command c = new Command("category","slideshow");
					c.parameters = parameters;
					c.Run( control );
				}
				else if(command == "slideshow delay")
				{
					string slidespeed = (string)parameters[0];
					try
					{
						// Only positive numbers are stored in tempslidespeed; zero, negatives and
						// non-numeric text leave it unchanged.
						int speed = Int32.Parse(slidespeed);
						if( speed > 0 )
						{
							control.tempslidespeed = speed;
						}
					}
					catch(Exception eh){}
				}
				else if(command == "slideshow")
				{
					string categoryname = (string)parameters[0];
					categoryname = ReplaceVariables(categoryname,control);
					Category c = null;
					if( categoryname != "" )
						c = control.getCategoryByName(categoryname);
					else
						c = control.GetCurrentCategory();
					// In client mimic mode the command is re-run on maincontrol with the expanded
					// name, so the toggle happens there instead of here.
					if( control.clientmode && control.mimic )
					{
						Command clientc = new Command( "category" , "slideshow" );
						clientc.parameters.Add( categoryname );
						clientc.Run( control.maincontrol );
					}
					else
					{
						// Acts as a toggle: with a picture showing, the slideshow thread is
						// aborted and cleared; otherwise a slideshow starts for the resolved
						// category, if there is one.
						if( control.showPicture )
						{
							control.showPicture = false;
							if( control.slideshow != null )
							{
								control.slideshow.Abort();
								control.slideshow=null;
							}
						}
						else
						if( c != null )
						{
							control.StartSlideShow( c );
						}
					}
				}
				else if(command == "execute")
				{
					string categoryname = (string)parameters[0];
					Category c = null;
					if( categoryname != "" )
						c = control.getCategoryByName(categoryname);
					else
						c = control.GetCurrentCategory();
					if( c != null )
					{
						// RealExecute runs only when the category has a selected object.
						if( c.GetSelectedObject() != null )
							c.GetSelectedObject().RealExecute(c,control);
					}
				}
				else if(command == "play all")
				{
					string categoryname = (string)parameters[0];
					Category c = null;
					if( categoryname != "" )
						c = control.getCategoryByName(categoryname);
					else
						c = control.GetCurrentCategory();
					if( c != null )
					{
						c.PlayAll(control);
					}
				}
				else if(command == "add all")
				{
					string categoryname = (string)parameters[0];
					Category c = null;
					if( categoryname != "" )
						c = control.getCategoryByName(categoryname);
					else
						c = control.GetCurrentCategory();
					if( c != null )
					{
						c.QueueAll(control);
					}
				}
				else if(command == "reset")
				{
					string categoryname = (string)parameters[0];
					Category c = null;
					if( categoryname != "" )
						c = control.getCategoryByName(categoryname);
					else
						c = control.GetCurrentCategory();
					if( c != null )
					{
						c.SetBackToNormal();
					}
				}
				else if(command == "play")
				{
					string categoryname = (string)parameters[0];
					Category c = null;
					if( categoryname != "" )
						c = control.getCategoryByName(categoryname);
					else
						c = control.GetCurrentCategory();
					if( c != null )
						c.Play(control);
				}
				else if(command == "add")
				{
					string categoryname = (string)parameters[0];
					Category c = null;
					if( categoryname != "" )
						c = control.getCategoryByName(categoryname);
					else
						c = control.GetCurrentCategory();
					if( c != null )
						c.Add(control);
				}
				else if(command == "refresh")
				{
					string categoryname = (string)parameters[0];
					Category c = null;
					if( categoryname != "" )
						c = control.getCategoryByName(categoryname);
					else
						c = control.GetCurrentCategory();
					if( c != null )
					{
						if( multithreadedwait )
							c.RefreshNonthreaded();
						else
							c.Refresh();
					}
				}
				else if(command == "set database")
				{
					string categoryname = (string)parameters[0];
					string databasename = (string)parameters[1];
					databasename = ReplaceVariables(databasename,control);
					// Every category with this name is updated, each getting the object that
					// control.GetDatabase returns for the expanded name; when that is null the
					// category is left untouched.
					ArrayList categories = control.GetCategoriesByName(categoryname);
					for( int i = 0; i < categories.Count; i++ )
					{
						Category c = (Category)categories[i];
						if( c != null )
						{
							CategoryObject co = control.GetDatabase( databasename );
							if( co != null )
							{
								c.SetDB( co );
								// With more than two parameters the third to fifth entries are
								// read, so five must exist; an empty column count or ratio leaves
								// that setting alone, and a non-numeric column count is ignored.
								if( parameters.Count > 2 )
								{
									string playlistType = (string)parameters[2];
									string numcolumns = (string)parameters[3];
									string ratio = (string)parameters[4];
									if(numcolumns != "")
									{
										try
										{
											c.numCol = Int32.Parse(numcolumns);
										}
										catch(Exception ei){}
									}
									if(ratio != "")
										c.SetRatio(ratio);
								}
								// Reset runs after the database and any layout settings are
								// applied, whether or not the optional ones were given.
								c.Reset();
							}
						}
					}
				}
			}
			else if( this.type == "os" )
			{
				if(command == "master volume set")
				{
					string paramStr = (string)parameters[0];
					try
					{
						// The number goes to AudioMixerHelper as an absolute master percentage
						// here and as a relative change in "master volume adjust"; parse failures
						// are ignored in both.
						int sec = Int32.Parse(paramStr);
						AudioMixerHelper.SetMasterPercentage(sec);
					}
					catch(Exception ej){}
				}
				else if(command == "master volume adjust")
				{
					string paramStr = (string)parameters[0];
					try
					{
						int sec = Int32.Parse(paramStr);
						AudioMixerHelper.IncDecMasterPercentage(sec);
					}
					catch(Exception ek){}
				}
				else if(command == "shutdown pc")
				{
					control.ShutDownPC();
				}
				else if(command == "reboot pc")
				{
					control.RebootPC();
				}
				else if(command == "rename")
				{
					string categoryname = (string)parameters[0];
					Category c = null;
					if( categoryname != "" )
						c = control.getCategoryByName(categoryname);
					else
						c = control.GetCurrentCategory();
					// Rename needs the last real input button; its input text is the new base
					// name, without extension.
					if( c != null && control.currentForm.lastRealInputButton != null )
					{
						string newname = control.currentForm.lastRealInputButton.input;
						CategoryObject co = c.GetSelectedObject();
						// For the "m3uplaylists" category the currently loaded playlist file is
						// renamed instead of the selected item, found by its dbfile path under the
						// root object.
						if(c.name == "m3uplaylists")
						{
							if(control.playList.playlistfilename != null)
							{
								if( c.rootObject != null)
								{
									string oldname = control.playList.playlistfilename.dbfile;
									co = Category.GetCategoryObjectByParameter( oldname, c.rootObject, false );
								}
							}
						}
						// Example: parameter "C:\lists\old.m3u" and input "new" give newfilename
						// "new.m3u", oldname "old" and newparameter "C:\lists/new.m3u"; nothing
						// happens if that path already exists.
						if( co != null && File.Exists( co.parameter ) && newname != "" )
						{
							FileInfo f = new FileInfo(co.parameter);
							string newfilename = newname + f.Extension;
							string oldname = f.Name.Replace(f.Extension,"");
							string newparameter = f.DirectoryName + "/" + newfilename;
							if( !File.Exists( newparameter ) )
							{
								// Display text changes only when it equalled the old base name or
								// the old full file name, so other display text is kept.
								if( co.display == oldname )
									co.display = newname;
								else if( co.display == f.Name )
									co.display = newfilename;
								// FixM3UDB is called while co.parameter still holds the old path,
								// so it receives both old and new paths; the input text is cleared
								// only after the move.
								File.Move( co.parameter, newparameter );
								control.FixM3UDB( co.parameter, newparameter );
								co.parameter = newparameter;
								control.currentForm.lastRealInputButton.input = "";
							}
						}
					}
				}
				else if(command == "kill process")
				{
					string filename = (string)this.parameters[0];
					// Compares full executable paths without regard to case and kills each match;
					// reading MainModule can throw for some processes, and those are skipped by
					// the empty catch.
					foreach( Process process in Process.GetProcesses() )
					{
						try
						{
							if( process.MainModule != null)
							{
								if(process.MainModule.FileName != "")
								{
									if(filename.ToUpper() == process.MainModule.FileName.ToUpper())
										process.Kill();
								}
							}
						}
						catch(Exception exxx)
						{
						}
					}
				}
				else if(command == "delete")
				{
					string categoryname = (string)parameters[0];
					Category c = null;
					if( categoryname != "" )
						c = control.getCategoryByName(categoryname);
					else
						c = control.GetCurrentCategory();
					if( c != null )
					{
						CategoryObject co = c.GetSelectedObject();
						bool fileremoved = false;
						// Files are tried before directories, and a directory is deleted with all
						// its contents. A failed delete leaves fileremoved false, and then the
						// item stays in the category.
						if( co != null && File.Exists( co.parameter ) )
						{
							try
							{
								File.Delete( co.parameter );
								fileremoved = true;
							}
							catch(Exception exxx)
							{
							}
						}
						else if( co != null && Directory.Exists( co.parameter ) )
						{
							try
							{
								Directory.Delete( co.parameter, true );
								fileremoved = true;
							}
							catch(Exception exxx)
							{
							}
						}
						// After a delete the path is removed from the M3U data and
						// GetNextLogicalItemAfterDelete runs before the item leaves both the
						// current and root object; state and enter/exit rectangle are then reset,
						// and XML is saved only when the root is one of control.databases.
						if( c.currentObject != null && fileremoved )
						{
							control.FixM3UDB( co.parameter, "" );
							c.GetNextLogicalItemAfterDelete();
							c.currentObject.RemoveCategoryObject(co);
							c.rootObject.RemoveCategoryObject(co);
							c.ResetState();
							c.UpdateEnterExitRectangle();
							//if we reset category with deleted file, it still shows deleted file if we don't save the xml file
							if( control.databases.IndexOf( c.rootObject ) != - 1 )
								c.rootObject.SaveRootToXML();
						}
					}
				}
				else if(command == "show window")
				{
					string classname = (string)parameters[0];
					string title = (string)parameters[1];
					IntPtr hwnd=IntPtr.Zero;
					// An empty class name or title is passed as null so FindWindow ignores it;
					// when both are empty the search uses an empty title.
					if( classname != "" && title != "" )
						hwnd = Command.FindWindow(classname,title);
					else if( classname == "" )
						hwnd = Command.FindWindow(null,title);
					else if( title == "" )
						hwnd = Command.FindWindow(classname,null);
					// ShowWindow gets 1 to show the window normally here and 0 to hide it in "hide
					// window"; when no window was found hwnd is zero.
					Command.ShowWindow( hwnd, 1 );
				}
				else if(command == "hide window")
				{
					string classname = (string)parameters[0];
					string title = (string)parameters[1];
					IntPtr hwnd=IntPtr.Zero;
					if( classname != "" && title != "" )
						hwnd = Command.FindWindow(classname,title);
					else if( classname == "" )
						hwnd = Command.FindWindow(null,title);
					else if( title == "" )
						hwnd = Command.FindWindow(classname,null);
					Command.ShowWindow( hwnd, 0 );
				}
				else if(command == "execute file")
				{

					string filename = (string)this.parameters[0];
					// All four parameters must be present; only the arguments are expanded, not
					// the filename or working directory.
					string arguments = (string)this.parameters[1];
					string workingdir = (string)this.parameters[2];
					string windowstyle = (string)this.parameters[3];
					arguments = ReplaceVariables( arguments, control );
					// The filename passes through control.ImageFromSkin before the existence
					// check; a missing file starts nothing.
					filename = control.ImageFromSkin(filename);
					if( File.Exists(filename) )
					{
						Process newprocess = new Process();
						newprocess.StartInfo.FileName=filename;
						newprocess.StartInfo.Arguments=arguments;
						// The working directory is the third parameter when it is an existing
						// folder, otherwise the folder holding the executable.
						if( Directory.Exists( workingdir ) )
							newprocess.StartInfo.WorkingDirectory = workingdir;
						else
						{
							//maybe they passed in a filename, find out source directory
							FileInfo fexec = new FileInfo(filename);
							workingdir = fexec.DirectoryName;
							if( Directory.Exists( workingdir ) )
								newprocess.StartInfo.WorkingDirectory = workingdir;
						}
						//Source Directory is just the filename and working directory to open the file up in
							ProcessWindowStyle style = ProcessWindowStyle.Normal;
							// Style is matched without regard to case against "hidden",
							// "maximized" or "minimized", else Normal; "wait" or any value ending
							// "-wait" blocks until the process exits, e.g. "minimized" gives
							// Minimized without waiting, while "hidden-wait" keeps Normal style
							// and waits.
							if(windowstyle.ToLower() == "hidden")
								style = ProcessWindowStyle.Hidden;
							else if(windowstyle.ToLower() == "maximized")
								style = ProcessWindowStyle.Maximized;
							else if(windowstyle.ToLower() == "minimized")
								style = ProcessWindowStyle.Minimized;
						newprocess.StartInfo.WindowStyle=style;
						newprocess.Start();
						try
						{
							if(windowstyle.ToLower() == "wait")
								newprocess.WaitForExit();
							else if(windowstyle.ToLower().EndsWith("-wait"))
								newprocess.WaitForExit();
						}
						catch(Exception exe)
						{
						}
					}
				}
				else if(command == "execute file on client")
				{
					string filename = (string)this.parameters[0];
					string arguments = (string)this.parameters[1];
					string workingdir = (string)this.parameters[2];
					string windowstyle = (string)this.parameters[3];
					arguments = ReplaceVariables( arguments, control );
				}
				else if(command == "send message")
				{
					//doesn't work for external programs (like media player classic com server)
					string classname = (string)parameters[0];
					// Five parameters are read: class, title, message, wparam and lparam; any
					// exception while sending is swallowed by the outer catch.
					string title = (string)parameters[1];
					string message = (string)parameters[2];
					string wparam = (string)parameters[3];
					string lparam = (string)parameters[4];
					try
					{
						// wparam and lparam stay 0 when their text does not parse.
						int int1 = 0;
						int int2 = 0;
						int int3 = 0;
						IntPtr hwnd=IntPtr.Zero;
						if(classname != "" && title != "")
							hwnd = Command.FindWindow(classname,title);
						else if(classname == "")
							hwnd = Command.FindWindow(null,title);
						else if(title == "")
							hwnd = Command.FindWindow(classname,null);
						try
						{
							int1 = Int32.Parse(wparam);
						}
						catch(Exception exxx){}
						try
						{
							int2 = Int32.Parse(lparam);
						}
						catch(Exception exx){}
						message = message.Trim();
						// Nothing is sent when no window was found.
						if( hwnd != IntPtr.Zero )
						{
							// Message text "command" in any case sends 0x0111; otherwise the text
							// is tried as a decimal number, then as a WM_Messages name in any
							// case, and nothing is sent if neither works.
							if ( message.ToUpper() == "COMMAND" )
							{
								//special case for winamp
								int3 = 0x0111;//WM_COMMAND
								Command.SendMessageA(hwnd,int3,int1,int2);
							}
							else
							{
								bool ok = false;
								try
								{
									int3 = Int32.Parse(message);
									ok = true;
								}
								catch(Exception exx){}
								if( !ok )
								{
									try
									{
										int3 = (int)Enum.Parse(typeof(WM_Messages), message, true );
										ok = true;
									}
									catch(Exception exx){}
								}
								if( ok )
									Command.SendMessageA(hwnd,int3,int1,int2);
							}
						}
					}
					catch(Exception e)
					{
					}
				}
				else if(command == "eject")
				{
					string param = (string)parameters[0];
					control.EjectDrive(param);
				}
			}
			else if( this.type == "ir" )
			{
				if(this.command == "command")
				{
					string port = (string)this.parameters[0];
					string cmdStr = (string)this.parameters[1];
					// The second parameter is sent unchanged to control.ir.Blast on the given
					// port.
					control.ir.Blast(port,cmdStr);
				}
				else if(command == "send number")
				{
					string port = (string)this.parameters[0];
					string cmdstr = (string)this.parameters[1];
					cmdstr = ReplaceVariables(cmdstr,control);
					// Sends each character of the expanded text as its own blast with one second
					// between them, so "123" sends three blasts and waits two seconds in all,
					// blocking the calling thread.
					for( int i = 0;i < cmdstr.Length;i++)
					{
						string output = cmdstr[i].ToString();
						control.ir.Blast(port,output);
						// 1 second between button presses
						if( (i+1) < cmdstr.Length)
							Thread.Sleep(1000);
					}
				}
			}
			else if( this.type == "web browser" )
			{
				if(command == "back")
					control.currentForm.formSkin.webbrowsercommand( "back" );
				else if(command == "forward")
					control.currentForm.formSkin.webbrowsercommand( "forward" );
				else if(command == "stop")
					control.currentForm.formSkin.webbrowsercommand( "stop" );
				else if(command == "refresh")
					control.currentForm.formSkin.webbrowsercommand( "refresh" );
				else if(command == "home")
					control.currentForm.formSkin.webbrowsercommand( "home" );
				else if(command == "goto url")
				{
					string url = (string)parameters[0];
					url = ReplaceVariables(url,control);
					// The expanded URL reaches webbrowsercommand with a "url>" prefix, in the same
					// string argument as the fixed commands above.
					control.currentForm.formSkin.webbrowsercommand( "url>" + url );
				}
				else if(command == "refresh all browsers")
				{
					string refreshurl = (string)parameters[0];
					control.currentForm.formSkin.RefreshAllBrowsers( refreshurl );
				}
			}
			else if( this.type == "plugin" )
			{
				if(command == "command")
				{
					string pluginname = (string)parameters[0];
					string cmd = (string)parameters[1];
					XPlugin p = control.plugins.GetPlugin( pluginname );
					string lastembedded = "";
					// An optional third parameter is expanded and appended after a space, then the
					// whole string is trimmed, e.g. "play" with "%variable>track%" holding "5"
					// becomes "play 5"; with an unknown plugin name nothing runs.
					if( parameters.Count > 2 )
					{
						//last parm is the command to embed
						lastembedded = (string)parameters[2];
						lastembedded = ReplaceVariables(lastembedded,control);
						cmd = cmd + " " + lastembedded;
						cmd = cmd.Trim();
					}
					if( p != null )
					{
						p.Execute( cmd );
					}
				}
			}
			else if( type == "quatevio" )
			{
				if(command == "back")
				{
					// Back order: an open overlay is closed first, else a showing picture and its
					// slideshow are stopped, else the previous form is opened.
					if( control.currentForm.overlays.Count > 0 )
					{
						Command c = new Command("quatevio","close overlay");
						c.Run( control );
					}
					else
					{
						if( control.showPicture )
						{
							control.showPicture = false;
							if( control.slideshow != null )
							{
								control.slideshow.Abort();
								control.slideshow = null;
							}
						}
						else
							control.GotoFormByName( control.prevForm.formName, false );
					}
				}
				else if(command == "back combo")
				{
					// Same as "back", except that a current button with a category steps that
					// category back before falling back to the previous form.
					if( control.currentForm.overlays.Count > 0 )
					{
						Command c = new Command("quatevio","close overlay");
						c.Run( control );
					}
					else
					{
						if( control.showPicture )
						{
							control.showPicture = false;
							if( control.slideshow != null )
							{
								control.slideshow.Abort();
								control.slideshow = null;
							}
						}
						else
						if( control.currentForm.currentButton != null && control.currentForm.currentButton.category != null )
						{
							control.currentForm.currentButton.category.GoBack();
						}
						else
							control.GotoFormByName( control.prevForm.formName, false );
					}
				}
				else if(command == "back category then screen")
				{
					if( control.currentForm.overlays.Count > 0 )
					{
						Command c = new Command("quatevio","close overlay");
						c.Run( control );
					}
					else
					{
						if( control.showPicture )
						{
							control.showPicture = false;
							if( control.slideshow != null )
							{
								control.slideshow.Abort();
								control.slideshow = null;
							}
						}
						else
						if( control.currentForm.currentButton != null && control.currentForm.currentButton.category != null )
						{
							//special for internet radio, go back to category of radio stations
							//but if we are already there, then go back to parent screen
							int prevhistory = control.currentForm.currentButton.category.history.Count;
							// The history count is compared around GoBack; if it did not change,
							// the category was already at its top, so the previous form is opened
							// instead.
							control.currentForm.currentButton.category.GoBack();
							int curhistory = control.currentForm.currentButton.category.history.Count;
							if( prevhistory == curhistory )
								control.GotoFormByName( control.prevForm.formName, false );
						}
						else
							control.GotoFormByName( control.prevForm.formName, false );
					}
				}
				else if(command == "set skin theme")
				{
					string theme = (string)parameters[0];
					control.resources.SetTheme( theme );
				}
				else if( command == "button state set" )
				{
					string controlname = (string)parameters[0];
					string state = (string)parameters[1];
					// Both the button id and state are expanded, and every button returned for the
					// id is changed, not only the first.
					controlname = ReplaceVariables(controlname,control);
					state = ReplaceVariables(state,control);
					ArrayList buttons = control.getButtonsByID(controlname);
					for( int i = 0; i < buttons.Count; i++ )
					{
						PicButton button = (PicButton)buttons[i];
						button.SetState(state,control);
					}
				}
				else if( command == "button state next" )
				{
					string controlname = (string)parameters[0];
					controlname = ReplaceVariables(controlname,control);
					ArrayList buttons = control.getButtonsByID(controlname);
					for( int i = 0; i < buttons.Count; i++ )
					{
						PicButton button = (PicButton)buttons[i];
						button.NextState( control );
					}
				}
				else if( command == "button state prev" )
				{
					string controlname = (string)parameters[0];
					controlname = ReplaceVariables(controlname,control);
					ArrayList buttons = control.getButtonsByID(controlname);
					for( int i = 0; i < buttons.Count; i++ )
					{
						PicButton button = (PicButton)buttons[i];
						button.PrevState( control );
					}
				}
				else if(command == "set input text")
				{
					string newvalue = (string)this.parameters[0];
					newvalue = ReplaceVariables( newvalue, control );
					// CategorySetInput is called with "%reset%" before it receives the expanded
					// value.
					control.currentForm.CategorySetInput("%reset%",false);
					control.currentForm.CategorySetInput(newvalue,false);
				}
				else if(command == "refresh image library")
				{
                    if (control.skinEditor != null)
                        control.skinEditor.RefreshImageLibrary();
				}
				else if(command == "button set text")
				{
					string controlname = (string)this.parameters[0];
					string newvalue = (string)parameters[1];
					// An empty text is replaced by a single space before SetPicButtonText is
					// called.
					if( newvalue == "" )
						newvalue = " ";
					control.SetPicButtonText( controlname, newvalue );
				}
                else if (command == "button next page")
                {
                    string controlname = (string)this.parameters[0];
                    control.SetPicButtonNextPage(controlname);
                }
                else if (command == "button prev page")
                {
                    string controlname = (string)this.parameters[0];
                    control.SetPicButtonPrevPage(controlname);
                }
				else if ( command == "play sound resource" )
				{
					// An unknown sound name returns null and plays nothing.
					SoundResource sound = control.resources.GetSound((string)parameters[0]);
					if( sound != null )
						sound.PlayClickSound(control);
				}
				else if(command == "spider set")
				{
					string categoryname = (string)parameters[0];
					string spiders = (string)parameters[1];

					// An empty category name makes GetCurrentCategoryNoDetails the source category
					// for later spider commands; spiderNames keeps the second parameter unparsed
					// for "spider search".
					if( categoryname != "" )
					{
						Category testcat = control.getCategoryByName(categoryname);
						control.spiderCategory = testcat;
					}
					else
					{
						control.spiderCategory = control.GetCurrentCategoryNoDetails();
					}
					control.spiderNames = spiders;
					// The "spider" category is given a fresh empty CategoryObject, clearing
					// earlier results.
					Category c = control.getCategoryByName("spider");
					if( c != null )
					{
						c.SetDB( new CategoryObject() );
					}
					// When the last real input button has no category, its input is prefilled from
					// the source selection: the multi-line artist/album text joined with spaces,
					// or the display text when that is empty.
					if( control.currentForm.lastRealInputButton != null && control.currentForm.lastRealInputButton.category == null )
					{
						CategoryObject obj = control.spiderCategory.GetSelectedObject();
						if( obj != null )
						{
							string artistAlbum = obj.GetArtistAlbumMultiLine().Replace("\n"," ");
							if( artistAlbum == "" )
								control.currentForm.lastRealInputButton.input = obj.display;
							else
								control.currentForm.lastRealInputButton.input = artistAlbum;
						}
					}
				}
				else if(command == "spider search")
				{
					// Any running crawl is stopped first; the search text comes from the input
					// button or, if that is empty, from the source selection in the same way as
					// "spider set".
					control.spiders.KillCrawl();
					string search = "";
					if( control.currentForm.lastRealInputButton != null && control.currentForm.lastRealInputButton.category == null )
					{
						search = control.currentForm.lastRealInputButton.input;
					}
					Category spidercat = control.getCategoryByName( "spider" );
					// The current source selection is stored on the spider category, where "spider
					// save" reads it back as the object to update.
					CategoryObject curselection = control.spiderCategory != null ? control.spiderCategory.GetSelectedObject() : null;
					if( spidercat != null )
					{
						spidercat.spiderselection = curselection;
						if(search == "" && control.spiderCategory != null )
						{
							if( curselection != null )
							{
								string artistAlbum = curselection.GetArtistAlbumMultiLine().Replace("\n"," ");
								if( artistAlbum == "" )
									search = curselection.display;
								else
									search = artistAlbum;
							}
						}
						if( control.spiderCategory != null && spidercat != null )
						{
							CategoryObject catObj = new CategoryObject();
							spidercat.SetDB(catObj);

							control.spiders.foundSpiders.Clear();
							// spiderNames is split on ':'; a name ending in '*' adds every spider
							// whose name starts with the rest, e.g. "ab*:cd" adds spiders starting
							// "ab" plus the spider named "cd", and unknown exact names are
							// skipped.
							foreach(string spid in control.spiderNames.Split(':'))
								if(spid.EndsWith("*"))
								{
									ArrayList foundspids = control.spiders.GetSpidersStartWith(spid.Substring(0,spid.Length-1));
									control.spiders.foundSpiders.AddRange(foundspids);
								}
								else
								{
									Spider s = control.spiders.GetSpiderByName(spid);
									if(s!=null)
									{
										control.spiders.foundSpiders.Add(s);
									}
								}
							// Target category and search text are set on control.spiders before
							// StartCrawlFoundSpiders runs.
							control.spiders.spicat = spidercat;
							control.spiders.search = search;
							control.spiders.StartCrawlFoundSpiders();
						}
					}
				}
				else if(command == "spider save")
				{
					Category spidercat = control.getCategoryByName("spider");
					if( spidercat != null )
					{
						CategoryObject spidersel = spidercat.spiderselection;
						if( spidersel != null )
						{
							CategoryObject selected = spidercat.GetSelectedObject();
							if( selected != null && selected.spiderResults != null )
							{
								// Cover art from the selected result is saved for the stored
								// selection at the path from CategoryEditor.GetSaveToPath, then
								// categories of the source database and playing covers are reset.
								string path = CategoryEditor.GetSaveToPath( spidersel );
								SpiderResults results = selected.spiderResults;
								results.SaveCoverArt( spidersel, path , control );
								control.ResetCategories( control.spiderCategory.dbname );
								if(control.currentForm!=null) control.ResetPlayingCovers( spidersel.categoryObjects );
								if( control.spiderCategory.rootObject != null )
								{
									// The XML save runs on a new thread, so Run returns before the
									// file is written.
									Thread saveThread= new Thread( new ThreadStart( control.spiderCategory.rootObject.SaveRootToXMLThreaded ) );
									saveThread.Start();
								}
							}
						}
					}
				}
				else if(command == "spider save info")
				{
					Category spidercat = control.getCategoryByName("spider");
					if( spidercat != null )
					{
						CategoryObject spidersel = spidercat.spiderselection;
						if( spidersel != null )
						{
							CategoryObject selected = spidercat.GetSelectedObject();
							if( selected != null && selected.spiderResults != null )
							{
								string path = CategoryEditor.GetSaveToPath( spidersel );
								SpiderResults results = selected.spiderResults;
								// Same flow as "spider save", except that SaveInfoTo copies result
								// information onto the selection instead of cover art.
								results.SaveInfoTo( spidersel );
								control.ResetCategories( control.spiderCategory.dbname );
								if(control.currentForm!=null) control.ResetPlayingCovers( spidersel.categoryObjects );
								if( control.spiderCategory.rootObject != null )
								{
									Thread saveThread= new Thread( new ThreadStart( control.spiderCategory.rootObject.SaveRootToXMLThreaded ) );
									saveThread.Start();
								}
							}
						}
					}
				}
				else if(command == "button show")
				{
					string controlname = (string)parameters[0];
					control.ShowButton( controlname );
				}
				else if(command == "button hide")
				{
					string controlname = (string)parameters[0];
					control.HideButton( controlname );
				}
				else if(command == "button select")
				{
					string controlname = (string)parameters[0];
					control.SelectButton(controlname);
			   }
				else if(command == "popup help")
				{
					if( control.xlobbyobj.popuphelp ) control.xlobbyobj.popuphelp = false; else control.xlobbyobj.popuphelp = true;
				}
				else if(command == "exit")
				{
					// Outside client mode exit always runs; in client mode it runs only when the
					// client state reports webserver.
					if( !control.clientmode )
					{
						control.exitQuatevio();
					}
					else if( control.clientmode && control.clientState != null )
					{
						if(control.clientState.webserver)
							control.exitQuatevio();
					}
				}
				else if(command == "exit client")
				{
				}
				else if(command == "minimize client")
				{
				}
				else if(command == "maximize")
				{
					// BeginInvoke queues the call on currentscreen's UI thread and returns at
					// once, so these window commands are safe to issue from another thread.
					control.currentscreen.BeginInvoke(new MethodInvoker( control.currentscreen.Maximize));
				}
				else if(command == "minimize")
				{
					control.currentscreen.BeginInvoke(new MethodInvoker( control.currentscreen.Minimize));
				}
				else if(command == "bring to front")
				{
					// BringToFront and Activate are queued in that order on the UI thread.
					control.currentscreen.BeginInvoke(new MethodInvoker(control.currentscreen.BringToFront));
					control.currentscreen.BeginInvoke(new MethodInvoker(control.currentscreen.Activate));
				}
				else if(command == "send to back")
				{
					control.currentscreen.BeginInvoke(new MethodInvoker( control.currentscreen.SendToBack));
				}
				else if(command == "continue start event")
				{
					string overwritestring = (string)parameters[0];
					// Runs the pending offline start once: parameterOffline gets the object's
					// parameter or, when non-empty, the first parameter instead, then Execute runs
					// and both pending fields are cleared.
					if( control.offlineCategoryObject != null && control.offlineCategory != null )
					{
						control.offlineCategoryObject.parameterOffline = control.offlineCategoryObject.parameter;
						if(overwritestring != "")
							control.offlineCategoryObject.parameterOffline = overwritestring;
						Category offlineCat = control.offlineCategory;
						control.offlineCategoryObject.Execute( offlineCat, control );
						control.offlineCategory = null;
						control.offlineCategoryObject = null;
					}
				}
				else if(command == "refresh http images")
				{
					// The downloading flag is set before refreshHttpImages starts on a new thread.
					control.currentForm.downloading = true;
					Thread downloadThread = new Thread( new ThreadStart( control.currentForm.formSkin.refreshHttpImages ) );
					downloadThread.Start();
				}
				else if(command == "send to back")
					control.currentscreen.SendToBack();
				else if(command == "hide mouse")
				{
					control.currentscreen.HideMouse();
				}
				else if(command == "mimic")
				{
					if( !control.mimic )
						control.mimic = true;
					else
						control.mimic = false;
					control.currentForm.ToggleButtons();
				}
				else if(command == "save to variable")
				{
					//not going to work for client/tell quite the same, unless we send a command back to server
					string name = (string)parameters[0];
					string var = (string)parameters[1];
					string realvalue = ReplaceVariables( name, control );
					// A value that Control.IsPicture accepts is loaded as an image unless the
					// variable name ends with '!', e.g. name "cover!" stores the path text itself;
					// image variables expand to an empty string in ReplaceVariables.
					if( Control.IsPicture( realvalue ) && !var.EndsWith("!") )
					{
						Image img = control.GetImageExtra(realvalue);
						control.VariableSet( img, var );
					}
					else
					{
						control.VariableSet( realvalue, var );
					}
				}
				else if(command == "goto screen")
				{
					// Any overlay is removed first. When the target form has no password it opens
					// directly, with "ppc" prefixed if the current form's name starts with "ppc".
					control.RemoveOverlay(control.currentForm,false);
					string screen = (string)parameters[0];
					screen = ReplaceVariables(screen,control);
					string password = "";
					if( parameters.Count > 1 )
					{
						password = (string)parameters[1];
					}
					string originalscreen = screen;
					string originalpassword = "";
					GdiForm gf = control.GetFormByName(screen);
					if( gf != null )
					{
						originalpassword = gf.formSkin.password;
					}
					if( originalpassword == "" )
					{
						if( control.currentForm.formName.StartsWith("ppc") )
						{
							if( !screen.StartsWith("ppc") )
								screen = "ppc" + screen;
						}
						control.GotoFormByName( screen, false );
					}
					else
					if( password != "" && originalpassword != "" )
					{
						// With a password on the target and a second parameter, the second
						// parameter names a form shown as an overlay instead; a protected target
						// without a second parameter does nothing.
						screen = password;
						control.currentForm.formSkin.temppassword = "";
						gf = control.GetFormByName(screen);
						// The overlay opens only if that form exists and has buttons; its enter
						// event runs before it is added, xhelper gets an overlayAdded event, and
						// its "show>" buttons get ">password>screen" appended with the old id kept
						// in originalid.
						if( gf != null && gf.formSkin.buttonPositions.buttons.Count > 0 )
						{
							gf.StartEnterEvent();
							control.currentForm.overlays.Add( gf );
							if( control.xhelper != null )
							{
								XPluginSDK.XLEventArgs xevent = new XLEventArgs();
								xevent.eventEnum = XPluginSDK.XLEventEnum.overlayAdded;
								xevent.eventData = screen;
								control.xhelper.OnXLEvent( xevent );
							}
							for( int i = 0; i < gf.formSkin.buttonPositions.buttons.Count; i++)
							{
								PicButton button = (PicButton)(gf.formSkin.buttonPositions.buttons[i]);
								if( button.id.StartsWith("show>" ) )
								{
									button.originalid = button.id;
									if( originalscreen != "" )
									{
										button.id = button.id + ">" + originalpassword + ">" + originalscreen;
									}
									else
										button.id = button.id + ">" + originalpassword;
								}
								// A button marked defaultNav becomes the current button after the
								// old one is saved; if several are marked, the last one wins.
								if( button.defaultNav )
								{
									control.currentForm.SaveCurrentButton();
									control.currentForm.currentButton = button;
									control.currentForm.currentButton.enterPicButton( control.currentForm , false );
								}
							}
						}
					}
				}
				else if( command == "setup" )
				{
					//easier to test if we have one command to do this, so adding this command
					KeyEventArgs kevent = new KeyEventArgs( Keys.F2 );
					// Sends an F2 key press through KeyDowned, so this command does whatever the
					// form does for that key; "skin editor" does the same with the Pause key.
					control.currentForm.KeyDowned( new object(), kevent );
				}
				else if( command == "skin editor" )
				{
					//easier to test if we have one command to do this, so adding this command
					KeyEventArgs kevent = new KeyEventArgs( Keys.Pause );
					control.currentForm.KeyDowned( new object(), kevent );
				}
				else if(command == "clear cache")
				{
					control.DeletePictureCache();
				}
				else if(command == "close overlay")
				{
					control.RemoveOverlay(control.currentForm,false);
				}
				else if(command == "close global overlay")
				{
					// In client mode the overlay is closed on the main control, then also on every
					// client connected to that control's socket server.
					Control c = control;
					if( c.clientmode )
					{
						if( c.clientState != null )
							c = c.clientState.maincontrol;
					}
					c.RemoveOverlay(c.currentForm,false);
					if( c.socketServer != null )
					{
						for(int i = 0;i < c.socketServer.clients.Count;i++)
						{
							ClientState cs = (ClientState)c.socketServer.clients[i];
							cs.control.RemoveOverlay(cs.control.currentForm,false);
						}
					}
				}
				else if(command == "show overlay new layer")
				{
					string gotoscreen = (string)this.parameters[0];
					if( control.currentForm.formName.StartsWith("ppc") )
					{
						if( !gotoscreen.StartsWith("ppc") )
							gotoscreen = "ppc" + gotoscreen;
					}
					GdiForm newform = control.GetFormByName(gotoscreen);
					if( newform != null )
					{
						// Marks the form as an overlay dialog, then shows it through a nested
						// "show overlay" command.
						newform.overlaydialog = true;
						Command c = new Command("quatevio","show overlay" );
						c.parameters.Add( gotoscreen );
						c.Run(control);
					}
				}
				else if(command == "show overlay")
				{
					string gotoscreen = (string)this.parameters[0];
					// "ppc" is prefixed when the current form's name starts with "ppc"; a form
					// that is missing, has no buttons or is already an overlay is not added, but
					// SaveCurrentButton runs either way.
					if( control.currentForm.formName.StartsWith("ppc") )
					{
						if( !gotoscreen.StartsWith("ppc") )
							gotoscreen = "ppc" + gotoscreen;
					}
					GdiForm newform = control.GetFormByName(gotoscreen);
					control.currentForm.SaveCurrentButton();
					if( newform != null && newform.formSkin.buttonPositions.buttons.Count > 0 )
					{
						if( control.currentForm.overlays.IndexOf( newform ) == -1 )
						{
							newform.StartEnterEvent();
							control.currentForm.overlays.Add( newform );
							if( control.xhelper != null )
							{
								XPluginSDK.XLEventArgs xevent = new XLEventArgs();
								xevent.eventEnum = XPluginSDK.XLEventEnum.overlayAdded;
								xevent.eventData = gotoscreen;
								control.xhelper.OnXLEvent( xevent );
							}
							for( int i = 0; i < newform.formSkin.buttonPositions.buttons.Count; i++)
							{
								PicButton button = (PicButton)(newform.formSkin.buttonPositions.buttons[i]);
								if(button.axWebBrowser1 != null)
								{
									// Web browser controls of the overlay's buttons are added to
									// the current screen's controls so they appear with it.
									control.currentscreen.Controls.Add(button.axWebBrowser1);
								}
								if( button.defaultNav )
								{
									control.currentForm.SaveCurrentButton();
									control.currentForm.currentButton = button;
									control.currentForm.currentButton.enterPicButton( control.currentForm , false );
								}
								// An input button without a category becomes lastRealInputButton,
								// which input placeholders and rename read.
								if( button.IsInputButton()&& button.category == null )
								{
									control.currentForm.lastRealInputButton = button;
								}
							}
						}
					}
				}
				else if(command == "show global overlay")
				{
					Control c = control;
					if( c.clientmode )
					{
						if( c.clientState != null )
							c = c.clientState.maincontrol;
					}
					string gotoscreen = (string)this.parameters[0];
					Command sc = new Command("quatevio", "show overlay" );
					// The overlay is shown first on the main control through a nested command that
					// shares this parameter list.
					sc.parameters = parameters;
					sc.Run(c);
                    // For clients the name always carries the "ppc" prefix, and each client gets
                    // the overlay with the same steps as "show overlay" minus the xhelper event
                    // and input-button assignment.
                    if (!gotoscreen.StartsWith("ppc"))
                    {
                        gotoscreen = "ppc" + gotoscreen;
                    }

					if( c.socketServer != null )
					{
						for(int i = 0;i < c.socketServer.clients.Count;i++)
						{
							ClientState cs = (ClientState)c.socketServer.clients[i];
							GdiForm newform = cs.control.GetFormByName(gotoscreen);
							cs.control.currentForm.SaveCurrentButton();
							if( newform != null && newform.formSkin.buttonPositions.buttons.Count > 0 )
							{
								if( cs.control.currentForm.overlays.IndexOf( newform ) == -1 )
								{
									newform.StartEnterEvent();
									cs.control.currentForm.overlays.Add( newform );
									for( int j = 0; j < newform.formSkin.buttonPositions.buttons.Count; j++)
									{
										PicButton button = (PicButton)(newform.formSkin.buttonPositions.buttons[j]);
										if(button.axWebBrowser1 != null)
										{
											cs.control.currentscreen.Controls.Add(button.axWebBrowser1);
										}
										if( button.defaultNav )
										{
											cs.control.currentForm.SaveCurrentButton();
											cs.control.currentForm.currentButton = button;
											cs.control.currentForm.currentButton.enterPicButton( cs.control.currentForm , false );
										}
									}
								}
							}
							// Each client form is repainted even when no overlay was added to it.
							cs.control.currentForm.Invalidate();
						}
					}
				}
				else if(command == "show abc overlay")
				{
					string gotoscreen = (string)this.parameters[0];
					string categoryname = (string)this.parameters[1];
					// The category name is stored in abcoverlaycat and written into the overlay's
					// buttons: "show>" ids get ">name" appended and "category>input" text becomes,
					// e.g., "category>music>input" for "music", with the old values kept in
					// originalid and originaltext.
					control.abcoverlaycat = categoryname;
					GdiForm newform = control.GetFormByName(gotoscreen);
					if( newform != null && newform.formSkin.buttonPositions.buttons.Count > 0 )
					{
						if( control.currentForm.overlays.IndexOf( newform ) == -1 )
						{
							newform.StartEnterEvent();
							control.currentForm.overlays.Add( newform );
							if( control.xhelper != null )
							{
								XPluginSDK.XLEventArgs xevent = new XLEventArgs();
								xevent.eventEnum = XPluginSDK.XLEventEnum.overlayAdded;
								xevent.eventData = gotoscreen;
								control.xhelper.OnXLEvent( xevent );
							}
							for( int i = 0; i < newform.formSkin.buttonPositions.buttons.Count; i++)
							{
								PicButton button = (PicButton)(newform.formSkin.buttonPositions.buttons[i]);
								if( button.id.StartsWith("show>" ) )
								{
									button.originalid = button.id;
									if( categoryname != "" )
										button.id = button.id + ">" + categoryname;
								}
								if( button.text == "category>input" )
								{
									button.originaltext = button.text;
									button.text = "category>" + categoryname + ">input";
								}
								if(button.axWebBrowser1 != null)
								{
									control.currentscreen.Controls.Add(button.axWebBrowser1);
								}
								if( button.IsInputButton()&& button.category == null )
								{
									control.currentForm.lastRealInputButton = button;
								}
								if( button.defaultNav )
								{
									control.currentForm.SaveCurrentButton();
									control.currentForm.currentButton = button;
									control.currentForm.currentButton.enterPicButton( control.currentForm, false );
								}
							}
						}
					}
				}
				else if(command == "set filter again")
				{
					// Re-runs "set filter" with these parameters plus "again", which makes it
					// start from the category's current object instead of its root.
					Command c = new Command("quatevio","set filter");
					c.parameters.AddRange( parameters );
					c.parameters.Add("again");
					c.Run(control);
				}
				else if(command == "set filter")
				{
					string categoryname = (string)parameters[0];
					string filter = (string)parameters[1];
					//in case filter only has one element, it won't have a "again" command
					//below, thus we need this except
					bool startover = false;
					string nextscreen = "";
					// The third parameter, when present, is either a next category name or
					// "again"; when absent the exception is caught and both defaults stay.
					try
					{
						nextscreen = (string)parameters[2];
						if(nextscreen == "again")
						{
							startover = true;
							nextscreen = "";
						}
					}
					catch(Exception e)
					{
					}
					// A comma list is split with empty pieces dropped, e.g. "artist,,albumname"
					// gives two filters; a filter of only commas gives none, while an empty filter
					// becomes the single filter "root".
					ArrayList realfilters = new ArrayList();
					if( filter.IndexOf(",") != -1 )
					{
						foreach(string filterpiece in filter.Split(','))
						{
							if(filterpiece!="")
								realfilters.Add(filterpiece);
						}
					}
					else
					{
						realfilters.Add( filter );
					}
					if ( filter == "" )
					{
						filter = "root";
						realfilters.Clear();
						realfilters.Add("root");
					}
					PicButton filterbutton = control.currentForm.getPicButton("filterdetails");
					
					// The work runs only when the current form has a "filterdetails" button or a
					// next screen is given, and the named category must exist, since its
					// rootObject is read directly.
					if( (filterbutton!=null && filterbutton.name == "filterdetails") || nextscreen != "" )
					{
						Category cat = control.getCategoryByName(categoryname);
						if( cat.rootObject != null )
						{
							ArrayList categoryObjects = new ArrayList();
							categoryObjects.AddRange( realfilters );
							SortOptions options = null;
							if( !startover )
								options = new SortOptions(categoryObjects, cat.rootObject );
							else
								options = new SortOptions(categoryObjects, cat.currentObject );
							if( options != null )
							{
								CategoryObject newroot = new CategoryObject();
								foreach( string filterpiece in realfilters )
								{
									// Each piece's results are labelled: albumname, trackname and
									// artist become Album, Song and Artist, other pieces keep
									// their own text, and a lone filter gets no label.
									CategoryObject newroot2 = options.GetFilter( filterpiece, categoryname, true );
									string filtertype = filterpiece;
									if(filtertype=="albumname")
										filtertype="Album";
									if(filtertype=="trackname")
										filtertype="Song";
									if(filtertype=="artist")
										filtertype="Artist";
									if( realfilters.Count == 1 )
										filtertype = "";
									foreach( Object o in newroot2.categoryObjects )
									{
										CategoryObject zzz = (CategoryObject)o;
										zzz.filtertype = filtertype;
										// When a next screen is given, objects of type "filter"
										// lose that type; each piece's results are appended to one
										// merged root.
										if( zzz.type == "filter" && nextscreen != "" )
											zzz.type = "";
									}
									newroot.categoryObjects.AddRange( newroot2.categoryObjects );
								}
								//put it in the categoryname category, but if nextscreen is present don't sortselect screen        
								if( nextscreen == "" )
								{
									// Without a next screen the merged results become the filter
									// button's category database, its group rectangle is set if
									// missing while that button is current, and its input text is
									// cleared.
									filterbutton.category.SetDB(newroot);
									if(filterbutton == control.currentForm.currentButton)
									{
										if (filterbutton.category.groupRectangle == null)
										{
											filterbutton.category.SetGroupRectangle();
										}
									}
									if( filterbutton.category != null )
									{
										filterbutton.category.input = "";
									}
								}
								else
								{
									//HACK! works only when button that activates filter is from another screen
									//this requires the "again" command in the form.filter command
									Category nextcat = control.getCategoryByName(nextscreen);
									// With a next screen the results become children of a new
									// middle object set as the next category's current object,
									// then that category is reset and SetOtherCategories updates
									// related categories.
									if( nextcat != null && newroot != null )
									{
										//set it up 1 level back so GoBack takes us to a filter screen
										//because nextform should have same root as other categories
										CategoryObject middle = new CategoryObject();
										middle.categoryObjects.AddRange( newroot.categoryObjects );
										nextcat.currentObject = middle;
										nextcat.Reset();
										//in case it is still set to last root
										nextcat.SetOtherCategories();
									}
								}
							}
						}
					}
				}
			}
			else if(this.type == "epg")
			{
				// set listing shows the named channel in the current form's program guide and
				// refresh refreshes that channel; any other epg command name is passed to the
				// guide's executeCommand.
				if(command == "set listing")
				{
					string channelname = (string)parameters[0];
					ChannelListing cl = control.GetListing(channelname);
					if( cl != null )
					{
						EPG epg = control.currentForm.formSkin.GetEpg();
						if( epg != null )
							epg.SetListing(cl);
					}
				}
				else if(command == "refresh")
				{
					string channelname = (string)parameters[0];
					ChannelListing cl = control.GetListing(channelname);
					if( cl != null )
					{
						control.RefreshChannelListing(cl);
					}
				}
				else
				{
					EPG epg = control.currentForm.formSkin.GetEpg();
					if( epg != null )
						epg.executeCommand(command);
				}
			}
			else if(this.type == "navigation")
			{
				// Each navigation command feeds the matching key to the current form's KeyDowned
				// as if it had been pressed.
				if(command == "left")
				{
					Keys key = Keys.Left;
					KeyEventArgs keyargs = new KeyEventArgs(key);
					control.currentForm.KeyDowned( new object() /*we don't need the send data*/, keyargs );
				}
				else if(command == "right")
				{
					Keys key = Keys.Right;
					KeyEventArgs keyargs = new KeyEventArgs(key);
					control.currentForm.KeyDowned( new object() /*we don't need the send data*/, keyargs );
				}
				else if(command == "up")
				{
					Keys key = Keys.Up;
					KeyEventArgs keyargs = new KeyEventArgs(key);
					control.currentForm.KeyDowned( new object() /*we don't need the send data*/, keyargs );
				}
				else if(command == "down")
				{
					Keys key = Keys.Down;
					KeyEventArgs keyargs = new KeyEventArgs(key);
					control.currentForm.KeyDowned( new object() /*we don't need the send data*/, keyargs );
				}
				else if(command == "enter")
				{
					Keys key = Keys.Enter;
					KeyEventArgs keyargs = new KeyEventArgs(key);
					control.currentForm.KeyDowned( new object() /*we don't need the send data*/, keyargs );
				}
			}
		}


		/// <summary>
		/// type selects the command group in Run and command the action within it; GetTriggerString
		/// joins both with the parameters.
		/// </summary>
		public string type;
		/// <summary>
		/// Holds string parameters in the order each command reads them; "slideshow shuffle" and
		/// "show global overlay" hand this same list to nested commands.
		/// </summary>
		public ArrayList parameters;
		public string command;

		/// <summary>
		/// Win32 FindWindow: a null class or title is ignored in the match, and zero is returned
		/// when no window matches.
		/// </summary>
		[DllImport("user32.dll",CharSet=CharSet.Auto)]
			public static extern  IntPtr FindWindow([MarshalAs(UnmanagedType.LPTStr)] String lpClassName,[MarshalAs(UnmanagedType.LPTStr)] String lpWindowName);

		/// <summary>
		/// Win32 ShowWindow; Run passes 1 to show a window normally and 0 to hide it.
		/// </summary>
		[DllImport("User32.dll",CharSet=CharSet.Auto)]
		private static extern Int64 ShowWindow(IntPtr hwnd,int nCmdShow);

		/// <summary>
		/// Win32 SendMessage through its ANSI entry point, with wParam and lParam passed as 32-bit
		/// ints.
		/// </summary>
		[DllImport("user32.dll",CharSet=CharSet.Auto)]
		private static extern int SendMessageA(IntPtr hwnd,int wMsg,int wParam,int lParam);


	}
}
