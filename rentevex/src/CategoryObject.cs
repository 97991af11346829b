/*
 * Models one node of a media catalogue tree. Each node has a parameter (a path, URL or command),
 * display text, a type string, a settings dictionary that GetStringSetting inherits from ancestors
 * through parent links, optional still images, and children in categoryObjects. Trees are read
 * from XML database files or RSS feeds (RootFromXML, CatObjectFromXML, RootFromRSS), written back
 * by SaveRootToXML and ToXML, and reconciled against imported file lists by RemoveIfNotInList,
 * UpdateObjects and RemoveOfflineMovies. Cover art goes through a per-node MemoryStream guarded by
 * streamKey: LoadStream fills it, and GetCoverImageArea decodes it and fits it to a rectangle.
 * Execute and RealExecute route a selected node to navigation, playlist actions or
 * ExecuteFileTypeParameter, which can mount disc images and write a playlist before starting an
 * external player.
 */
namespace rentevex
{
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using System.Collections;
	using System.Net;
	using System.Xml;
	using System.Diagnostics;
	using System.Text;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.Threading;
	using System.IO;
	using System.Net.Sockets;
	using System.Management;

	using System.Text.RegularExpressions;
	using System.Collections.Specialized;

	using System.Drawing.Drawing2D;
	using Shell32;
	using XPluginSDK;
	using System.Drawing.Imaging;

	/// <summary>
	/// Tree node for a catalogue entry; CompareTo orders nodes by their sorttitle setting when set,
	/// otherwise by display.
	/// </summary>
	public class CategoryObject : IComparable
	{
		/// <summary>
		/// Path strings read from a non-empty paths element of the database file and written back
		/// by SaveRootToXML; stays null when the file has no such element, and then no paths
		/// element is written.
		/// </summary>
		public System.Collections.ArrayList paths;
		/// <summary>
		/// Setting parent is what lets GetStringSetting fall back to this node's settings for the
		/// child, so children should be attached through this method rather than by adding to
		/// categoryObjects directly.
		/// </summary>
		public void AddCategoryObject(CategoryObject co)
		{
			categoryObjects.Add(co);
			co.parent = this;
		}
		/// <summary>
		/// True as soon as the stills list exists, even if it is empty; GetStillsArray and AddStill
		/// create the list lazily, so calling either makes this return true.
		/// </summary>
		public bool HasStills()
		{
			if (stills!=null)
				return true;
			else
				return false;
		}

		private bool spidercoverloaded = false;
		/// <summary>
		/// Runs at most once per node, and only after spiderResults reports everythingloaded. It
		/// replaces imageStream with a JPEG encoding of the spider image and returns true; if
		/// GetImage returns null the new stream stays empty, the node is still marked loaded and
		/// the result is still true.
		/// </summary>
		public bool LoadSpiderCover(Control control)
		{
			bool cover_updated = false;
			if (spiderResults!=null && spiderResults.everythingloaded && spidercoverloaded==false)
			{
				System.Drawing.Image img = spiderResults.GetImage();
				// streamKey is held while imageStream is swapped because GetCoverImageArea and the
				// other stream methods read and replace the same field under this lock.
				Monitor.Enter(streamKey);
				imageStream = new MemoryStream();
				if (img!=null)
				{
					img.Save(imageStream, System.Drawing.Imaging.ImageFormat.Jpeg);
					img.Dispose();
					img=null;
					fakecover = false;
				}
				cover_updated = true;
				spidercoverloaded = true;
				Monitor.Exit(streamKey);
				// Repaint is requested after the lock is released so drawing code that takes
				// streamKey is not blocked by this method.
				control.currentForm.Invalidate();
			}
			return cover_updated;
		}
		public int GetTotalObjects()
		{
			return GetTotalObjects(categoryObjects);
		}
		
		public int GetTotalBranches()
		{
			return GetTotalBranches(categoryObjects);
		}
		
		/// <summary>
		/// Counts leaves only: a node with children contributes the leaf count of its subtree,
		/// never itself. Example: two folders holding 3 and 2 tracks plus one loose track give 3 +
		/// 2 + 1 = 6.
		/// </summary>
		private int GetTotalObjects(ArrayList categoryObjects)
		{
			int count = 0;
			for(int t = 0; t < categoryObjects.Count;t++)
			{
				CategoryObject co = (CategoryObject)categoryObjects[t];
				if (co.categoryObjects.Count!=0)
				{
					count = count + GetTotalObjects(co.categoryObjects);
				}
				else
					count++;
			}
			return count;
		}

		/// <summary>
		/// Counts every node below the given list that has at least one child, at any depth; the
		/// node the walk starts from is not counted. With the example from GetTotalObjects (two
		/// folders and one loose track) the result is 2.
		/// </summary>
		private int GetTotalBranches(ArrayList categoryObjects)
		{
			int count = 0;
			for(int t = 0; t < categoryObjects.Count;t++)
			{
				CategoryObject co = (CategoryObject)categoryObjects[t];
				if (co.categoryObjects.Count!=0)
				{
					count++;
					count = count + GetTotalBranches(co.categoryObjects);
				}
			}
			return count;
		}
		
		/// <summary>
		/// The file deleted is whatever GetCacheFileLocation maps the old coverArtFile to, so the
		/// old path must be read before coverArtFile is replaced; closing the stream afterwards
		/// makes the next cover request reload from the new file.
		/// </summary>
		public void SaveCoverArtFile(string file, Control control)
		{
			string loc = GetCacheFileLocation(coverArtFile);
			if (File.Exists(loc))
				File.Delete(loc);
			coverArtFile = file;
			CloseImageStream();
		}
		
		/// <summary>
		/// Disposes the cached cover bytes under the same lock the readers use; a null stream is
		/// simply left null.
		/// </summary>
		public void CloseImageStream()
		{
			Monitor.Enter(streamKey);
			if (imageStream != null)
			{
				imageStream.Close();
				imageStream=null;
			}
			Monitor.Exit(streamKey);
		}
		/// <summary>
		/// Builds a shallow copy carrying only what is needed to run the node: the same information
		/// dictionary instance and the same parent are shared, while children, cover art, stills
		/// and event fields are left at their defaults.
		/// </summary>
		public CategoryObject CloneExecute()
		{
			CategoryObject cloned = new CategoryObject();
			cloned.parameter = parameter;
			cloned.type = type;
			cloned.offline = offline;
			cloned.display = display;
			cloned.information = information;
			cloned.parent = parent;
			return cloned;
		}
		
		/// <summary>
		/// Appends every descendant of root in depth-first pre-order (a parent before its
		/// children); root itself is not added.
		/// </summary>
		public void GetFlatList(ArrayList list, CategoryObject root)
		{
			for(int t = 0; t < root.categoryObjects.Count;t++)
			{
				CategoryObject co = (CategoryObject) root.categoryObjects[t];
				list.Add(co);
				if (co.categoryObjects.Count > 0)
				{
					GetFlatList(list, co);
				}
			}
		}

		/// <summary>
		/// Builds text from a format whose variables are found by Control.percentRegex. An empty
		/// format returns display unchanged. For each captured group the text with percent signs
		/// removed names the variable: display maps to display, a slash maps to a newline, and
		/// anything else goes through GetStringSetting, so ancestors' settings apply and unknown
		/// names become empty.
		/// </summary>
		public string GetDisplay(string format)
		{
			if (format=="")
				return display;
				
			string ret = format;
			MatchCollection matchs = Control.percentRegex.Matches(format);
			bool foundtracknummber = false;
			for(int t = 0; t < matchs.Count;t++)
			{
				System.Text.RegularExpressions.Match M = matchs[t];
				if (M.Success)
				{
					if (M.Value.Length > 0)
					{
						if (M.Groups.Count > 1)
						{
							for(int r=1; r < M.Groups.Count;r++)
							{
								Group g = M.Groups[r];
								string val = g.Value;
								string cap1 = val;
								string var = val.Replace("%", "");
								string value;
								if (var == "display")
								{
									value = display;
								}
								else if (var=="/")
								{
									value = "\n";
								}
								else
								{
									value = GetStringSetting(var);
									// Track numbers get special handling: 0 or unparsable text
									// becomes empty, 1 to 9 become two spaces plus the number, and
									// 10 or more are written plainly. Example: with tracknumber 7
									// and display Song, a format capturing the tracknumber token,
									// a space and the display token yields two spaces, 7, a space
									// and Song.
									if (value!="" && var == "tracknumber")
									{
										try
										{
											int x = int.Parse(value);
											value ="";
											if (x==0)
												value ="";
											else
											{
												if (x < 10)
												{
													value = "  ";
													// Remembering a padded number stops the final Trim
													// from removing the alignment spaces just added.
													foundtracknummber = true;
												}
												value = value + "" + x;
											}
										}
										catch(Exception e)
										{
											value ="";
										}
									}
								}
								ret = ret.Replace(cap1, value);
							}
						}
					}
				}
			}
			// Trim runs only when no padded track number was produced; a single leading newline,
			// as a slash token at the start of the format produces, is then dropped.
			if (foundtracknummber==false)
				ret = ret.Trim();
			if (ret.StartsWith("\n"))
				ret = ret.Substring(1,ret.Length-1);
			return ret;
		}
		
		/// <summary>
		/// Flattens the whole subtree below this node and drops offline nodes; t is stepped back
		/// after each removal so the element that shifted into position t is not skipped.
		/// </summary>
		public ArrayList GetOnlineFlatList()
		{
			ArrayList list = new ArrayList();
			GetFlatList(list, this);
			for(int t = 0; t < list.Count;t++)
			{
				CategoryObject co = (CategoryObject) list[t];
				if (co.offline == true)
				{
					list.Remove(co);
					t--;
				}
			}
			return list;
		}


		/// <summary>
		/// list holds freshly imported video objects. Those that match an existing node (see the
		/// three-argument overload) are merged into it and removed from list. When loadOffline is
		/// set, each remaining entry becomes a new top-level offline node with parameter
		/// video_ts.ifo and the entry's copied metadata.
		/// </summary>
		public void UpdateObjects(ArrayList list, bool loadOffline)
		{
			ArrayList added = new ArrayList();
			UpdateObjects(list, categoryObjects, added);
			for(int t = 0; t < added.Count;t++)
			{
				CategoryObject co = (CategoryObject) added[t];
				list.Remove(co);
			}
			if (loadOffline)
			{
				for(int t = 0; t < list.Count;t++)
				{
					CategoryObject vf = (CategoryObject) list[t];
					CategoryObject co = new CategoryObject();
					co.offline = true;
					co.parameter = "video_ts.ifo";
					VideoFileToCategoryObject(vf, co);
					categoryObjects.Add(co);
				}
			}
		}

		/// <summary>
		/// Walks the tree depth-first. A node's name is its name setting, or display when that is
		/// empty, and it matches an imported entry whose title is equal after fixName and
		/// upper-casing. If the node has an id that differs from the entry's id the match is
		/// skipped. Every matching entry is merged in list order, so later matches overwrite
		/// earlier values.
		/// </summary>
		public void UpdateObjects(ArrayList list, ArrayList categoryObjects, ArrayList added)
		{
			for(int t = 0; t < categoryObjects.Count;t++)
			{
				CategoryObject co = (CategoryObject) categoryObjects[t];
				bool dltemp = false;
				for(int y=0; y < list.Count;y++)
				{
					CategoryObject vf = (CategoryObject)list[y];
					string name = co.display;
					string namew = co.GetStringSetting("name");
					if (namew!="")
						name = namew;
					if (fixName(name.ToUpper()) == fixName(vf.GetStringSetting("title").ToUpper()))
					{
						string idfromdvd = co.GetStringSetting("id");
						if (idfromdvd!="" && vf.GetStringSetting("id")!=idfromdvd)
						{
							// An id mismatch only skips this entry; the loop keeps looking for
							// another entry with the same title and a matching id.
							continue;
						}
						added.Add(vf);
						VideoFileToCategoryObject(vf, co);
						dltemp = true;
					}
				}
				if (dltemp==false)
				{
					// An unmatched node that carries a collectionNumber setting, possibly
					// inherited, and whose parameter is not an existing file is removed; t is
					// decremented so the next sibling is not skipped.
					if (co.GetStringSetting("collectionNumber")!="")
					{
						if (File.Exists(co.parameter)==false)
						{
							categoryObjects.Remove(co);
							t--;
						}
					}
				}
				if (co.categoryObjects.Count>0)
					UpdateObjects(list, co.categoryObjects, added);
			}
		}

		/// <summary>
		/// Removes offline nodes whose name (the name setting, else display) equals the name of
		/// some online node after fixName and upper-casing. Ids are compared only when both sides
		/// have one, so a missing id never prevents a match. Children are searched only in nodes
		/// that were not removed.
		/// </summary>
		public void RemoveOfflineMovies(ArrayList movies, ArrayList online)
		{
			for(int t = 0; t < movies.Count;t++)
			{
				CategoryObject co = (CategoryObject) movies[t];
				bool found = false;
				if (co.offline==true)
				{
					string name = co.display;
					string namew = co.GetStringSetting("name");
					if (namew!="")
						name = namew;
					for(int y = 0; y < online.Count;y++)
					{
						CategoryObject vf = (CategoryObject) online[y];
						string nameonline = vf.display;
						string namewonline = vf.GetStringSetting("name");
						if (namewonline!="")
							nameonline = namewonline;
						if (fixName(nameonline.ToUpper()) == fixName(name.ToUpper()))
						{
							bool match = true;
							string id = co.GetStringSetting("id");
							string idonline = vf.GetStringSetting("id");
							if (id!="" && idonline!="")
							{
								if (id!=idonline)
								{
									match=false;
								}
							}
							if (match==true)
							{
								found = true;
								movies.Remove(co);
								t--;
								break;
							}
						}
					}
				}
				if (co.categoryObjects.Count>0 && found==false)
				{
					RemoveOfflineMovies(co.categoryObjects, online);
				}
			}
		}

		/// <summary>
		/// Strips spaces and the punctuation listed below but does not change case, so callers
		/// upper-case first. Example: Alien: Resurrection upper-cased becomes ALIENRESURRECTION.
		/// </summary>
		public static string fixName(string name)
		{
			string utitle = name;
			utitle = utitle.Replace(":","");
			utitle = utitle.Replace(" ","");
			utitle = utitle.Replace(".","");
			utitle = utitle.Replace(",","");
			utitle = utitle.Replace("-","");
			utitle = utitle.Replace("*","");
			utitle = utitle.Replace("?","");
			return utitle;
		}

		/// <summary>
		/// Copies each named setting from vf only when vf's value is non-empty, so existing values
		/// on co are never blanked. display is always overwritten, cover art is taken from vf only
		/// when co's cover file does not exist, stills are merged without duplicates, and type is
		/// forced to movie. vf's values come through GetStringSetting, so vf's ancestors can supply
		/// them.
		/// </summary>
		private void VideoFileToCategoryObject(CategoryObject vf, CategoryObject co)
		{
			ArrayList transfer = new ArrayList();

			transfer.Add("director");
			transfer.Add("genre");
			transfer.Add("runtime");
			transfer.Add("title");
			transfer.Add("year");
			transfer.Add("plot");
			transfer.Add("rating");
			transfer.Add("actors");
			transfer.Add("collectionNumber");
			transfer.Add("number");
			transfer.Add("id");
			transfer.Add("sorttitle");
			transfer.Add("description");
			transfer.Add("released");
			transfer.Add("regions");
			transfer.Add("studios");
			transfer.Add("purchaseDate");
			transfer.Add("collectionType");
			transfer.Add("subtitles");
			transfer.Add("location");
			transfer.Add("slot");
			transfer.Add("audioCompression");
			transfer.Add("FormatAspectRatio");
			transfer.Add("FormatVideoStandard");
			transfer.Add("FormatLetterBox");
			transfer.Add("FormatPanAndScan");
			transfer.Add("FormatFullFrame");
			transfer.Add("Format16X9");
			transfer.Add("FormatDualSided");
			transfer.Add("FormatDualLayered");
			transfer.Add("FormatFlipper");
			transfer.Add("upc");
			for(int x = 0; x < transfer.Count;x++)
			{
				string name = (string)transfer[x];
				TransferSetting(vf, co, name);
			}
			co.display = vf.display;
			if (!File.Exists(co.coverArtFile))
				co.coverArtFile = vf.coverArtFile;
			ArrayList vfStills = vf.GetStillsArray();
			for(int x = 0; x < vfStills.Count;x++)
			{
				string st = (string)vfStills[x];
				co.AddStill(st);
			}
			co.type = "movie";
		}

		/// <summary>
		/// Creates the stills list on first use and returns the live list, so callers that add to
		/// it change this node.
		/// </summary>
		public ArrayList GetStillsArray()
		{
			if (stills==null)
				stills = new ArrayList();
			return stills;
		}

		/// <summary>
		/// Duplicates are detected by exact, case-sensitive string equality.
		/// </summary>
		public void AddStill(string still)
		{
			ArrayList stillsarray = GetStillsArray();
			if (stillsarray.IndexOf(still)==-1)
				stillsarray.Add(still);
		}

		private void TransferSetting(CategoryObject vf, CategoryObject co, string setting)
		{
			string val = vf.GetStringSetting(setting);
			if (val!="")
				co.SetSetting(setting, val);
		}
		/// <summary>
		/// True when no direct child has children of its own; a node with no children also returns
		/// true.
		/// </summary>
		public bool AllLeafs()
		{
			bool isAllLeafs = true;
			for(int t = 0; t < categoryObjects.Count;t++)
			{
				CategoryObject co = (CategoryObject) categoryObjects[t];
				if (co.categoryObjects.Count>0)
				{
					isAllLeafs = false;
					break;
				}
			}
			return isAllLeafs;
		}

		public CategoryObject GetCatObjByParameter(string parameter)
		{
			return this.GetCatObjByParameter(parameter, this.categoryObjects);
		}

		/// <summary>
		/// Depth-first search for the first node whose parameter equals the given text exactly and
		/// case-sensitively; the node whose list is passed in is not itself checked. Returns null
		/// when nothing matches.
		/// </summary>
		public CategoryObject GetCatObjByParameter(string parameter, ArrayList catobjs)
		{
			CategoryObject found = null;
			for(int t = 0; t < catobjs.Count;t++)
			{
				CategoryObject co = (CategoryObject)catobjs[t];
				if (co.parameter==parameter)
				{
					found = co;
					break;
				}
				if (co.categoryObjects.Count!=0)
				{
					found = GetCatObjByParameter(parameter, co.categoryObjects);
					if (found!=null)
					{
						break;
					}
				}
			}
			return found;
		}

		/// <summary>
		/// Same search as GetCatObjByParameter, but compares hash against the decimal text of each
		/// node's parameter.GetHashCode(). Different parameters can share a hash code, in which
		/// case the first node in depth-first order is returned.
		/// </summary>
		public CategoryObject GetContainer2(string hash, ArrayList catobjs)
		{
			CategoryObject found = null;
			for(int t = 0; t < catobjs.Count;t++)
			{
				CategoryObject co = (CategoryObject)catobjs[t];
				if (co.parameter.GetHashCode() + ""==hash)
				{
					found = co;
					break;
				}
				if (co.categoryObjects.Count!=0)
				{
					found = GetContainer2(hash,co.categoryObjects);
					if (found!=null)
					{
						break;
					}
				}
			}
			return found;
		}

		/// <summary>
		/// Adds every node in the list and below it to entireList in pre-order; the lists are not
		/// copied, so entireList holds the same node objects.
		/// </summary>
		public void AddToList(ArrayList categoryObjects, ArrayList entireList)
		{
			for(int t = 0; t < categoryObjects.Count;t++)
			{
				CategoryObject co = (CategoryObject)categoryObjects[t];
				entireList.Add(co);
				if (co.categoryObjects.Count!=0)
					AddToList(co.categoryObjects, entireList);
			}
		}


		/// <summary>
		/// Reconciles the tree with a list of file paths and returns the files not yet in the tree.
		/// Each node's parameter is compared case-insensitively; a matched path is removed from
		/// filesToImport and recorded in checkedParameters. Unmatched nodes that are not offline
		/// and not folder or album are deleted. Example: with a node for C:\A.avi and files
		/// c:\a.avi and c:\b.avi, the node stays and the result holds only c:\b.avi.
		/// </summary>
		public ArrayList RemoveIfNotInList(ArrayList filesToImport, ArrayList categoryObjects, ArrayList paths)
		{
			ArrayList delList = new ArrayList();
			ArrayList checkedParameters = new ArrayList();
			ArrayList entireList = new ArrayList();
			AddToList(categoryObjects, entireList);
			for(int t = 0; t < entireList.Count;t++)
			{
				CategoryObject co = (CategoryObject)entireList[t];
				bool exists = false;
				string param = co.parameter;
				string uppercoparam = param.ToUpper();
				for(int x = 0; x < filesToImport.Count;x++)
				{
					string param2 = (string)filesToImport[x];
					if (uppercoparam == param2.ToUpper())
					{
						exists = true;
						filesToImport.Remove(param2);
						x--;
						checkedParameters.Add(param2);
						break;
					}
					// A node with an empty parameter counts as present only when filesToImport
					// still has at least one entry; with an empty list this loop never runs and
					// such a node can be deleted.
					if (param=="")
					{
						exists=true;
					}
				}
				if (exists == false)
				{
					// A second node whose parameter has exactly the same casing as an already
					// consumed path is kept, because that path is in checkedParameters; a
					// case-only difference still leads to deletion.
					if (checkedParameters.IndexOf(param)==-1)
					{
						if (co.offline==false)
							if (co.type!="folder" && co.type!="album")
								delList.Add(co);
					}
				}
			}
			for(int t = 0; t < delList.Count;t++)
			{
				CategoryObject co = (CategoryObject)delList[t];
				RemoveCategoryObject(categoryObjects, co);
			}
			// Deleting leaves can empty folders and albums, so empty containers are pruned
			// afterwards.
			RemoveEmpties(categoryObjects);
			return filesToImport;
		}
		
		/// <summary>
		/// Removes del from the first list that holds it, searching this list before descending
		/// depth-first, and reports whether it was found. Only the first occurrence is removed and
		/// the node's parent field is left as it was.
		/// </summary>
		private static bool RemoveCategoryObject(ArrayList categoryObjects, CategoryObject del)
		{
			bool found = false;
			if (categoryObjects.IndexOf(del)!=-1)
			{
				categoryObjects.Remove(del);
				found = true;
			}
			if (found == false)
			{
				for(int t = 0; t < categoryObjects.Count;t++)
				{
					CategoryObject co = (CategoryObject)categoryObjects[t];
					if (found == false)
					{
						if (co.categoryObjects.Count!=0)
						{
							found = RemoveCategoryObject(co.categoryObjects, del);
							if (found)
							{
								break;
							}
						}
					}
				}
			}
			return found;
		}

		/// <summary>
		/// Prunes folder and album nodes that have no children. Removing a child can empty a parent
		/// that the pre-order list has already passed, so the method calls itself again until a
		/// pass removes nothing.
		/// </summary>
		private void RemoveEmpties(ArrayList categoryObjects)
		{
			ArrayList categories = new ArrayList();
			AddToList(categoryObjects, categories);
			int sizebefore = categories.Count;
			for(int t = 0; t < categories.Count;t++)
			{
				CategoryObject co = (CategoryObject)categories[t];
				if (co.type=="folder" || co.type=="album")
				{
					if (co.categoryObjects.Count==0)
					{
						categories.Remove(co);
						RemoveCategoryObject(categoryObjects, co);
						t--;
					}
				}
			}
			int sizeafter = categories.Count;
			if (sizebefore != sizeafter)
				RemoveEmpties(categoryObjects);
		}
		
		/// <summary>
		/// Returns the 1-based position of input within the sibling list that holds it, searching
		/// depth-first from this node; for example the third of five siblings gives 3 of 5. Returns
		/// an empty string for null or when input is not found.
		/// </summary>
		public string CurrentPosition(CategoryObject input)
		{
			string ret = "";
			if (input!=null)
			{
				for(int t = 0; t < categoryObjects.Count;t++)
				{
					CategoryObject co = (CategoryObject)categoryObjects[t];
					if (co==input)
					{
						ret = (t+1) + " of " + categoryObjects.Count;
						break;
					}
					if (co.categoryObjects.Count > 0)
					{
						ret = co.CurrentPosition(input);
						if (ret!="")
						{
							break;
						}
					}
				}
			}
			return ret;
		}
		
		/// <summary>
		/// Depth-first search for a node whose parameter and display both match co's, ignoring
		/// case.
		/// </summary>
		public bool CategoryObjectExitst(CategoryObject co, ArrayList cobs)
		{
			bool found = false;
			for(int t = 0; t < cobs.Count;t++)
			{
				CategoryObject cobject = (CategoryObject)cobs[t];
				if(cobject.parameter.ToUpper()==co.parameter.ToUpper() && cobject.display.ToUpper()==co.display.ToUpper())
				{
					found=true;
					break;
				}
				if (cobject.categoryObjects.Count>0)
				{
					found = CategoryObjectExitst(co, cobject.categoryObjects);
					if (found)
						break;
				}
			}
			return found;
		}

		public static CategoryObject CatObjectFromXML(XmlReader myReader, Control control)
		{
			CategoryObject newObj = new CategoryObject();
			myReader.Read();
			while (myReader.Name!="item")
			{
				switch(myReader.Name)
				{
					case "parameter":
						newObj.parameter = myReader.ReadString();
						break;
					case "coverart":
						newObj.coverArtFile =  myReader.ReadString();     
						break;
					case "event":
						newObj.eventIDHolder =  myReader.ReadString();     
						// The event id is kept as text as well, so ToXML can still write it when
						// GetEvent finds no matching event.
						newObj.eventHolder = control.eventGroups.GetEvent(newObj.eventIDHolder);
						break;
					case "display":
						newObj.display = myReader.ReadString();     
						break;
					case "offline":
						if (myReader.ReadString().ToUpper()=="TRUE")
							newObj.offline = true;     
						break;
					case "type":
						newObj.type = myReader.ReadString();     
						break;
					case "showhide":
						newObj.showhide = myReader.ReadString();     
						break;
					case "information":
						// Each child element name inside information becomes a setting key, which
						// is how ToXML writes settings back.
						if (!myReader.IsEmptyElement)
						{
							myReader.Read();
							while (myReader.Name!="information")
							{
								string name = myReader.Name;
								string value = myReader.ReadString();
								newObj.SetSetting(name, value);
								myReader.Read();
							}
						}
						break;
					case "stills":
						if (!myReader.IsEmptyElement)
						{
							myReader.Read();
							while (myReader.Name!="stills")
							{
								if (myReader.Name == "still")
								{
									string img = myReader.ReadString();
									newObj.AddStill(img);
								}
								myReader.Read();
							}
						}
						break;
						
					case "subitems":
						if (!myReader.IsEmptyElement)
						{
							myReader.Read();
							while (myReader.Name!="subitems")
							{
								if (myReader.Name=="item")
								{
									CategoryObject subCO = CatObjectFromXML(myReader, control);     
									newObj.AddCategoryObject(subCO);
								}
								myReader.Read();
							}
						}
						break;
				}
				myReader.Read();
			}
			if (newObj.type == "track")
			{
				if (newObj.parameter.StartsWith("http://") ||
					newObj.parameter.StartsWith("rtsp://"))
				{
					newObj.playerwindow = true;
				}
			}

			return newObj;
		}

		/// <summary>
		/// Writes the object graph reachable from this node, which includes parent links and
		/// children, with BinaryFormatter.
		/// </summary>
		public void serializeToBinary(string datfilename)
		{
			// Create the format
			System.IO.FileStream s = System.IO.File.Create(datfilename);
			BinaryFormatter bf = new BinaryFormatter();
			// Store the whole object; the file is closed also when that throws
			try
			{
				bf.Serialize(s , this);
			}
			finally
			{
				s.Close();
			}
		}

		/// <summary>
		/// Reads one object from the file and casts it; the cast fails if the file holds anything
		/// other than a CategoryObject.
		/// </summary>
		public static CategoryObject deserializeFromBinary(string datfilename)
		{
			// Create the format
			System.IO.FileStream s = System.IO.File.Open(datfilename, System.IO.FileMode.Open);
			BinaryFormatter bf = new BinaryFormatter();
			// Open file for reading
			CategoryObject root =  (CategoryObject) bf.Deserialize(s);
			s.Close();
			return root;
		}

		/// <summary>
		/// Loads a database file, looking next in the databases folder under the current directory
		/// when the name as given does not exist. dbfile keeps the name as passed, not the resolved
		/// path. A database element with a url attribute turns the root into an RSS root: fetched
		/// immediately when loadrss is on, otherwise a placeholder with the URL in display. A
		/// missing file yields an empty root.
		/// </summary>
		public static CategoryObject RootFromXML(string file, string name, Control control)
		{
			CategoryObject root = new CategoryObject();
			string filename = file;
			if (!File.Exists(filename))
			{
				filename = Control.GetCurrentDirectory() +"/databases/"+file;
			}
			if (File.Exists(filename))
			{
				FileInfo fi = new FileInfo(filename);
				root.fileLastWriteTime = fi.LastWriteTime;
				root.dbname = name;
				root.dbfile = file;
				XmlTextReader myReader = new XmlTextReader(filename);
				// No resolver is set, so external entities and DTDs referenced by the file are not
				// fetched.
				myReader.XmlResolver = null;
				myReader.WhitespaceHandling = WhitespaceHandling.None;
				while (myReader.Read())
				{
					if (myReader.Name=="database")
					{
						string url = myReader.GetAttribute("url");
						if (url!=null && url!="")
						{
							if (control.xlobbyobj.loadrss)
							{
								root = RootFromRSS(url, name);
								if (root!=null)
									root.dbfile = file;
							}
							else
							{
								root = new CategoryObject();
								root.dbname = name;
								root.display = url;
								root.dbfile = file;
								root.type = "rss";
							}
						}
					}
					else if (myReader.Name=="sortorder")
					{
						root.sortorder = myReader.ReadString();
					}
					else if (myReader.Name=="template")
					{
						root.template = myReader.ReadString();
					}
					else if (myReader.Name=="sortable")
					{
						if (!myReader.IsEmptyElement)
						{
							myReader.Read();
							while (myReader.Name!="sortable")
							{
								if (myReader.Name=="sort")
								{
									// Entries inside sortable are read to move the reader forward,
									// but their values are not stored.
									string sortvalue = myReader.ReadString();
								}
								myReader.Read();
							}
						}
					}
					else if (myReader.Name=="paths")
					{
						if (!myReader.IsEmptyElement)
						{
							root.paths = new ArrayList();
							myReader.Read();
							while (myReader.Name!="paths")
							{
								 if (myReader.Name=="path")
									 root.paths.Add(myReader.ReadString());
								myReader.Read();
							}
						}
					}
					else if (myReader.Name=="item")
					{

						// Top-level items are appended directly without AddCategoryObject, so
						// their parent field stays null and they inherit nothing from the root.
						root.categoryObjects.Add(CatObjectFromXML(myReader, control));
					}
				}
				myReader.Close();
			}
			return root;
		}
		
		/// <summary>
		/// Fetches the feed and turns each item into a child: title becomes display, description
		/// becomes a setting with script blocks and tags stripped and the first img src taken as
		/// cover art when Control.IsPicture accepts it, and link becomes a setting. Text is passed
		/// through Control.ConvertToUnicode and then HTML-decoded. Any failure while reading the
		/// feed makes the method return null.
		/// </summary>
		public static CategoryObject RootFromRSS(string url, string name)
		{
			CategoryObject root = new CategoryObject();
			
			XmlTextReader myReader;
			try
			{
				myReader = new XmlTextReader(url);
				myReader.XmlResolver = null;
				myReader.WhitespaceHandling = WhitespaceHandling.None;
				root.dbname = name;
				root.display = url;
				root.type = "rss";
				while (myReader.Read())
				{
					if (myReader.Name=="item")
					{
						CategoryObject newObj = new CategoryObject();
						root.categoryObjects.Add(newObj);
						myReader.Read();
						while (myReader.Name!="item")
						{
							if (myReader.Name=="title")
							{
								newObj.display = Control.ConvertToUnicode(myReader.ReadString());
								newObj.display = System.Web.HttpUtility.HtmlDecode(newObj.display);
							}
							else if (myReader.Name=="description")
							{
								string settingname = "description";

								string value = Control.ConvertToUnicode(myReader.ReadString());
								value = System.Web.HttpUtility.HtmlDecode(value);
								try
								{
									Regex regex = new Regex("<script.*?/script>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
									value = regex.Replace(value, "");

 									// stuff is the only group in this pattern, so it is numbered
 									// 1; when nothing matches, the group value is empty and no
 									// cover is set.
 									string coverart = new Regex("img.*?src=\"(?<stuff>.*?)\"").Match(value).Groups[1].ToString().Trim();
									if (Control.IsPicture(coverart) && coverart!="")
									{
										newObj.coverArtFile = coverart;
									}
									regex = new Regex("<.*?>", RegexOptions.IgnoreCase | RegexOptions.Multiline);
									value = regex.Replace(value, "");
								}
								catch (Exception e)
								{
									Exception et = e;
								}
								value = value.Trim();
								newObj.SetSetting(settingname, value);
							}
							else if (myReader.Name=="link")
							{
								string value = Control.ConvertToUnicode(myReader.ReadString());
								value = System.Web.HttpUtility.HtmlDecode(value);
								newObj.SetSetting("link", value);
							}
							myReader.Read();
						}
					}
				}
			}
			catch(Exception e)
			{
				Exception essd = e;
				root = null;
			}
			return root;
		}
		
		/// <summary>
		/// Removes only a direct child and clears its parent, undoing AddCategoryObject.
		/// </summary>
		public void RemoveCategoryObject(CategoryObject co)
		{
			categoryObjects.Remove(co);
			co.parent = null;
		}
		
		/// <summary>
		/// Calls Setup.CreateCategoryCachePicture for every node in the subtree that has cover art,
		/// visiting parents before their children.
		/// </summary>
		public void ThumbnailCoverart(ArrayList catobjs, Control control)
		{
			for(int t = 0; t < catobjs.Count;t++)
			{
				CategoryObject crt = (CategoryObject)catobjs[t];
				if (crt.coverArtFile!="")
				{
					Setup.CreateCategoryCachePicture(crt, control, true);
				}
				if (crt.categoryObjects.Count>0)
					ThumbnailCoverart(crt.categoryObjects, control);
			}
		}
		public void CreateThumbails(Control control)
		{
			ThumbnailCoverart(this.categoryObjects, control);
		}

		/// <summary>
		/// Runs SaveRootToXML synchronously on the calling thread.
		/// </summary>
		public void SaveRootToXMLThreaded()
		{
			SaveRootToXML();
		}
		
		/// <summary>
		/// Writes this root back to dbfile. A name with no path separator that does not exist is
		/// placed in the databases folder; newroot allows creating a missing file unless dbfile is
		/// empty. RSS roots write only a database element carrying the URL, so their items are not
		/// stored. Otherwise sortorder, template, paths and every top-level item are written.
		/// </summary>
		public void SaveRootToXML()
		{
			Win32.HiPerfTimer timera = new Win32.HiPerfTimer();
			timera.Start();
			string filename = dbfile;
			bool newroot = false;
			if (!File.Exists(filename))
			{
				if (filename.IndexOfAny(new char[]{'/','\\'})==-1)
					filename = Control.GetCurrentDirectory() +"/databases/" + filename;
				newroot=true;
				if (dbfile=="")
					newroot=false;
			}
			if (type == "rss")
			{
				System.IO.FileStream fs = System.IO.File.Open(filename, System.IO.FileMode.Create);
				StreamWriter w = new StreamWriter(fs, System.Text.Encoding.UTF8);
				w.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
				w.WriteLine("<database url=\"" + System.Security.SecurityElement.Escape(display) + "\">");
				w.WriteLine("</database>");
				w.Close();
				fs.Close();
			}
			else if (File.Exists(filename) || newroot)
			{
				{
					XmlWriterSettings set = new XmlWriterSettings();
					set.Indent = true;
					set.IndentChars = "  ";
					// Character checking is off, so characters not allowed in XML are written as
					// they are instead of causing an exception.
					set.CheckCharacters = false;
					XmlWriter xw = XmlWriter.Create(filename, set);
					xw.WriteStartDocument();
					xw.WriteStartElement("database");
					if (sortorder!="")
					{
						xw.WriteElementString("sortorder", sortorder); 
					}
					if (template!="")
					{
						xw.WriteElementString("template", template); 
					}
					if (paths!=null)
					{
						xw.WriteStartElement("paths"); 
						for(int t = 0; t < paths.Count;t++)
						{
							string path = (string)paths[t];
							xw.WriteElementString("path", path); 
						}
						xw.WriteEndElement();
					}
					for(int t = 0; t < categoryObjects.Count;t++)
					{
						CategoryObject co = (CategoryObject)categoryObjects[t];
						co.ToXML(" ", xw);
					}
					xw.WriteEndDocument();
					xw.Close();
					FileInfo fi = new FileInfo(filename);
					// Recording the write time just produced keeps fileLastWriteTime in step with
					// the file after this save.
					fileLastWriteTime = fi.LastWriteTime;
				}
			}
		}
		
		public string RemoveControlCharacters(string inputString)
		{
			return Control.controlcharRegex.Replace(inputString,"");
		}

		/// <summary>
		/// Writes one item element, emitting each field only when it differs from its default,
		/// which matches CatObjectFromXML leaving missing fields at their defaults. A live
		/// eventHolder wins over the stored event id. Children go into subitems, settings into
		/// information and stills into stills.
		/// </summary>
		public void ToXML(string spacer, System.Xml.XmlWriter xw)
		{
			xw.WriteStartElement("item"); 
			if (parameter!="")
				xw.WriteElementString("parameter", parameter); 
			if (coverArtFile!="")
				xw.WriteElementString("coverart", coverArtFile); 
			if (display!="")
				xw.WriteElementString("display", display); 
			if (type!="")
				xw.WriteElementString("type", type); 
			if (showhide!="")
				xw.WriteElementString("showhide", showhide); 
			if (offline==true)
			{
				xw.WriteElementString("offline", offline.ToString()); 
			}
			if (eventHolder!=null)
			{
				xw.WriteElementString("event", eventHolder.GetEventId()); 
			}
			else if (eventIDHolder!="")
			{
				xw.WriteElementString("event", eventIDHolder); 
			}
			if (categoryObjects!=null && categoryObjects.Count>0)
			{
				xw.WriteStartElement("subitems"); 
				for(int t = 0; t < categoryObjects.Count;t++)
				{
					CategoryObject co = (CategoryObject)categoryObjects[t];
					co.ToXML(spacer + " ", xw);
				}
				xw.WriteEndElement();
			}
			if (information!=null && information.Count>0)
			{
				xw.WriteStartElement("information"); 
				// Setting keys become element names; StringDictionary enumerates keys in lower
				// case, so a key such as collectionNumber is saved and reloaded as
				// collectionnumber, which still finds it because lookups ignore case.
				foreach( DictionaryEntry de in information)
				{
					string name = (string)de.Key;
					string val = (string)de.Value;
					xw.WriteElementString(name,val);
				}
				xw.WriteEndElement();
			}
			if (stills!=null && stills.Count>0)
			{
				xw.WriteStartElement("stills"); 
				for(int t = 0; t < stills.Count;t++)
				{
					string img = (string)stills[t];
					xw.WriteElementString("still", img); 
				}
				xw.WriteEndElement();
			}
			xw.WriteEndElement();
		}
		
		/// <summary>
		/// Uses af.startpos and af.endpos, filled by readID3v1Tags, as the byte range of the
		/// embedded picture; -1 in either means there is none. Returns true only when those bytes
		/// decode as an image, which is disposed at once.
		/// </summary>
		public static bool HasD3V2Cover(string file)
		{
			bool hascover = false;
			System.Drawing.Image cover = null;
			AudioFile af = new AudioFile();
			af.location = file;
			if (File.Exists(af.location))
			{
				af.readID3v1Tags();
				long end = af.endpos;
				long start = af.startpos;
				if (end!=-1 && start!=-1)
				{
					FileStream fin2 = new FileStream(file, FileMode.Open, FileAccess.Read);              
					byte[] myByteArray2 = new byte[end - start];     
					int count = (int)(end - start);
					fin2.Position = start;
					fin2.Read(myByteArray2, 0, count);
					try
					{
						MemoryStream picMemStream = new MemoryStream(myByteArray2);
						cover = Bitmap.FromStream(picMemStream);
						cover.Dispose();
						hascover = true;
					}
					catch(Exception e)
					{
					}
					fin2.Close();
				}
			}
			return hascover;
		}
		
		/// <summary>
		/// Returns the picture decoded from the byte range found by readID3v1Tags, or a 1 by 1
		/// bitmap when the file is missing, the range is absent or decoding fails; no path returns
		/// null.
		/// </summary>
		private static System.Drawing.Image GetID3V2CoverFromFile(string file, MemoryStream imageStream)
		{
			System.Drawing.Image cover = null;
			AudioFile af = new AudioFile();
			af.location = file;
			if (File.Exists(af.location))
			{
				af.readID3v1Tags();
				long end = af.endpos;
				long start = af.startpos;
				if (end==-1 || start==-1)
					return new Bitmap(1,1);
				FileStream fin2 = new FileStream(file, FileMode.Open, FileAccess.Read);              
				byte[] myByteArray2 = new byte[end - start];     
				int count = (int)(end - start);
				fin2.Position = start;
				fin2.Read(myByteArray2, 0, count);
				fin2.Close();
				try
				{
					MemoryStream picMemStream = new MemoryStream(myByteArray2);
					cover = Bitmap.FromStream(picMemStream);
					// picMemStream is not closed because a GDI+ image created by FromStream needs
					// its stream open for the image's whole lifetime.
					imageStream = picMemStream;
				}
				catch(Exception e)
				{
					cover = new Bitmap(1,1);
				}
			}
			else
			{
				cover = new Bitmap(1,1);
			}
			return cover;
		}
		
		/// <summary>
		/// True when cover bytes are already loaded, the cover file exists, or the cover is an
		/// id3v2: reference; for that last case the tag is not checked for an actual picture.
		/// </summary>
		public bool HasImage()
		{
			bool hasimage = false;
			if (imageStream!=null)
				hasimage = true;
			else if (File.Exists(coverArtFile))
				hasimage = true;
			else if (coverArtFile.StartsWith("id3v2:"))
				hasimage = true;
			return hasimage;
		}

		/// <summary>
		/// All three GetNormal overloads go through GetTempCoverImageArea, so they decode a cover
		/// without storing it in imageStream.
		/// </summary>
		public System.Drawing.Image GetNormalImage(Control control, Rectangle r, Category cat)
		{
			ImageArea ia = GetTempCoverImageArea(r, control, cat);
			return ia.image;
		}

		public System.Drawing.Image GetNormalImage(Control control, Rectangle r)
		{
			ImageArea ia = GetTempCoverImageArea(r, control, null);
			return ia.image;
		}

		public ImageArea GetNormalImageArea(Control control, Rectangle r)
		{
			ImageArea ia = GetTempCoverImageArea(r, control, null);
			return ia;
		}

		/// <summary>
		/// Fills the stream only when none is loaded yet, so repeated calls reuse the first result.
		/// </summary>
		public void LoadStreamScratch(Control control, Category cat)
		{
			Monitor.Enter(streamKey);
			if (imageStream==null)
			{
				imageStream = new MemoryStream();
				LoadStream(imageStream, control, cat);
			}
			Monitor.Exit(streamKey);
		}
		
		/// <summary>
		/// Loads a fresh stream even when one exists, for example after the cover file changed.
		/// </summary>
		public void ReloadStream(Control control, Category cat)
		{
			Monitor.Enter(streamKey);
			{
				imageStream = new MemoryStream();
				LoadStream(imageStream, control, cat);
			}
			Monitor.Exit(streamKey);
		}

		/// <summary>
		/// Reads a stream to its end into an exactly sized array, doubling the buffer whenever it
		/// fills. Example with initialLength 4 and a 5-byte stream: 4 bytes fill the buffer,
		/// ReadByte gets the fifth, the buffer grows to 8 and read becomes 5, the next Read returns
		/// 0 and 5 bytes are returned. With exactly 4 bytes, ReadByte returns -1 and the full
		/// buffer is returned as is.
		/// </summary>
		public static byte[] ReadFully (System.IO.Stream stream, int initialLength)
		{
			// If we've been passed an unhelpful initial length, just
			// use 32K.
			if (initialLength < 1)
			{
				initialLength = 32768;
			}

			byte[] buffer = new byte[initialLength];
			int read=0;

			int chunk;
			while ( (chunk = stream.Read(buffer, read, buffer.Length-read)) > 0)
			{
				read += chunk;

				// If we've reached the end of our buffer, check to see if there's
				// any more information
				if (read == buffer.Length)
				{
					int nextByte = stream.ReadByte();

					// End of stream? If so, we're done
					if (nextByte==-1)
					{
						return buffer;
					}

					// Nope. Resize the buffer, put in the byte we've just
					// read, and continue
					byte[] newBuffer = new byte[buffer.Length*2];
					Array.Copy(buffer, newBuffer, buffer.Length);
					newBuffer[read]=(byte)nextByte;
					buffer = newBuffer;
					read++;
				}
			}
			// Buffer is now too big. Shrink it.
			byte[] ret = new byte[read];
			Array.Copy(buffer, ret, read);
			return ret;
		}
		
		/// <summary>
		/// PNG paths and paths already in the cache folder are returned unchanged. Other paths map
		/// to cache/category/&lt;hash&gt;, and the hash includes the file's write time so an edited
		/// image gets a fresh cache entry.
		/// </summary>
		private string GetCacheFileLocation(string path)
		{
			string cache_path = Control.GetCurrentDirectory()+"/cache/";
			string filename = path;
			if (path.EndsWith("png"))
			{
			} 
			else if (path.IndexOf(cache_path)==-1)
			{
				// The hash is taken before the id3v2: prefix is removed, so a tag reference and
				// the plain file path get different cache entries, while the write time still
				// comes from the underlying file. The sum wraps on overflow and can be negative,
				// giving a name such as -12345.
				int hashcodeo = path.GetHashCode();
				path = path.Replace("id3v2:","");
				if (File.Exists(path))
				{
					DateTime writetime = File.GetLastWriteTime(path);
					hashcodeo = hashcodeo + writetime.GetHashCode();
				}
				filename = Control.GetCurrentDirectory()+"/cache/category/";
				filename = filename +hashcodeo;
			}
			return filename;
		}

		/// <summary>
		/// For existing files and id3v2: references, returns the cache location and writes a JPEG
		/// there (quality 90, passed through Control.preserveRatioNoBorder with 500 by 500 bounds)
		/// when it is missing. Other paths come back unchanged. A PNG path maps to itself and
		/// already exists, so no copy is written for it.
		/// </summary>
		private string GetCacheLocation(string path, Control control)
		{
			string filename = path;
			if (File.Exists(path) || path.StartsWith("id3v2:"))
			{
				string filenameo = GetCacheFileLocation(path);
				filename = filenameo;
				if (!File.Exists(filenameo))
				{
					int histsize = 500;
					System.Drawing.Image picture = null;

					if (path.StartsWith("id3v2:"))
					{
						// The picture is read from coverArtFile rather than from the path
						// argument, so this branch assumes path was derived from this node's own
						// cover.
						picture = GetID3V2CoverFromFile(coverArtFile.Replace("id3v2:",""), imageStream);
						if (picture==null)
						{
							picture = new System.Drawing.Bitmap(20,20);
							Graphics gph = Graphics.FromImage(picture);
							gph.FillRectangle(new SolidBrush(Color.Blue),0,0,20,20);
							gph.Dispose();
						}
					}
					if (picture==null)
					{
						try
						{
							picture = control.ImageFromFile(path);
						}
						catch (Exception e)
						{
							picture = new System.Drawing.Bitmap(1,1);
						}
					}
					Image img2 = Control.preserveRatioNoBorder(histsize, histsize, picture, false);
					picture.Dispose();
					picture=null;
					Control.SaveImageToJpg(img2, 90, filenameo);
					img2.Dispose();
					img2 = null;
				}
			}
			return filename;
		}

		/// <summary>
		/// Fills imageStream with cover bytes and sets fakecover. The file is chosen in this order:
		/// the skin-mapped cover, then Setup's category cache file when it exists, otherwise the
		/// GetCacheLocation copy. Without a readable file it tries the ID3v2 tag, then an HTTP
		/// download when httpcoverload is set, and finally the category's no-cover image.
		/// </summary>
		public void LoadStream(MemoryStream imageStream, Control control, Category cat)
		{
			string file = coverArtFile;
			file = control.ImageFromSkin(file);
			if (coverArtFile!="")
			{
				string catfilename = Setup.GetCategoryCacheFilename(this, true);
				if (!File.Exists(catfilename))
				{
					file = control.ImageFromSkin(file);
					file = GetCacheLocation(file, control);
				}
				else
					file = catfilename;
			}
			if (!File.Exists(file))
			{
				// A missing cache copy for a picture node is rebuilt from its own parameter; a
				// node that is not a shell folder gets a generated picture with an empty cover.
				if (type=="picture")
				{
					if (file.IndexOf("cache")!=-1)
					{
						if (File.Exists(this.parameter))
						{
							coverArtFile = this.parameter;
							coverArtFile = Setup.CreateCategoryCachePicture(this, control, false);
						}
					}
				}
				else if (type=="folder" && folder==false)
				{
					if (file.IndexOf("cache")!=-1)
					{
						coverArtFile = "";
						coverArtFile = Setup.CreateCategoryCachePicture(this, control, false);
					}
				}
			}
			byte[] pedro;
			if (File.Exists(file))
			{
				pedro = File.ReadAllBytes(file);
				imageStream.Write(pedro, 0, pedro.Length);
				pedro = null;
				imageStream.Position = 0;
				fakecover=false;
			}
			else if (coverArtFile.StartsWith("id3v2:") )
			{
				System.Drawing.Image imgmp3 = GetID3V2CoverFromFile(coverArtFile.Replace("id3v2:",""), imageStream);
				
				if (imgmp3==null)
				{
					imgmp3 = new System.Drawing.Bitmap(20,20);
					Graphics gph = Graphics.FromImage(imgmp3);
					gph.FillRectangle(new SolidBrush(Color.Blue),0,0,20,20);
					gph.Dispose();
				}
				imgmp3.Save(imageStream, System.Drawing.Imaging.ImageFormat.Jpeg);
				imgmp3.Dispose();
				imgmp3=null;
				fakecover=false;
			}
			else if (coverArtFile.ToUpper().StartsWith("HTTP://") && httpcoverload == true)
			{
				try
				{
					WebClient wb = new WebClient();
					pedro = wb.DownloadData(coverArtFile);
					imageStream.Write(pedro, 0, pedro.Length);
					pedro = null;
					imageStream.Position = 0;
					fakecover=false;
				}
				catch(Exception e)
				{
					fakecover=true;
				}
			}
			else
			{
				fakecover=true;
			}
			// fakecover stays true even when the no-cover image is written, which makes
			// GetCoverImageArea stretch it to the full rectangle instead of letterboxing it.
			if (fakecover==true)
			{
				//no cover could be loaded, fall back to the category's "no cover" image
				if (cat!=null)
				{
					if (cat.nocover.GetFileName()!="")
					{
						string fakex = cat.nocover.GetFileName();
						if (File.Exists(fakex))
						{
							pedro = File.ReadAllBytes(fakex);
							imageStream.Write(pedro, 0, pedro.Length);
							pedro = null;
							imageStream.Position = 0;
						}
					}
				}
			}
		}

		/// <summary>
		/// noload is true, so the cover is decoded into a temporary stream each call unless
		/// imageStream already holds one; nothing is cached.
		/// </summary>
		public ImageArea GetTempCoverImageArea(Rectangle r, Control control, Category cat)
		{
			return GetCoverImageArea(r, control , null, "", true, cat);
		}
		/// <summary>
		/// noload is false, so the first call loads and keeps imageStream for this node; pb
		/// supplies the category used for the no-cover fallback.
		/// </summary>
		public ImageArea SetRealCoverImageArea(Rectangle r, Control control, PicButton pb, string overlay)
		{
			return GetCoverImageArea(r, control, pb, overlay, false, pb.category);
		}
		/// <summary>
		/// Under streamKey it decodes the cached stream, loads and keeps a new one, or, with
		/// noload, decodes a temporary one. After the lock a fake cover is stretched to r while a
		/// real one is fitted by DrawUnscaled2, whose drawn rectangle is returned as the shadow.
		/// fakecover reflects the last LoadStream, so a cached stream reuses that value.
		/// </summary>
		public ImageArea GetCoverImageArea(Rectangle r, Control control, PicButton pb, string overlay, bool noload, Category cat)
		{
			Image cover = null;
			Monitor.Enter(streamKey);
			try
			{
			if (imageStream==null && noload==false)
			{
				imageStream = new MemoryStream();
				LoadStream(imageStream, control, cat);
				if(imageStream!=null)
				{
					imageStream.Position = 0;
					try
					{
						cover = System.Drawing.Image.FromStream(imageStream,true);
					}
					catch(Exception e)
					{
						cover = new System.Drawing.Bitmap(1,1);
					}
				}
			}
			else if (imageStream==null && noload==true)
			{
				//some catobjs use picbuttons which are scratch and are not saved only have global streams availible
				MemoryStream tmp = new MemoryStream();
				try
				{
					LoadStream(tmp, control, cat);
					Image tmpcover = System.Drawing.Image.FromStream(tmp,true);
					// Copying into a new Bitmap frees the decoded image from tmp, which is closed
					// below; an image still tied to a closed stream cannot be used.
					cover = new Bitmap(tmpcover);
					tmpcover.Dispose();
				}
				catch(Exception e)
				{
					cover = new System.Drawing.Bitmap(1,1);
				}
				tmp.Close();
				tmp = null;
			}
			else if (imageStream!=null)
			{
				imageStream.Position = 0;
				try
				{
					cover = System.Drawing.Image.FromStream(imageStream,true);
				}
				catch(Exception e)
				{
					cover = new System.Drawing.Bitmap(1,1);
				}
			}
			}
			finally
			{
				Monitor.Exit(streamKey);
			}

			Bitmap b = null;
			if (cover == null)
				cover = new Bitmap(1,1);
			Rectangle shadow = Rectangle.Empty;
			if (cover!=null)
			{
				if (fakecover)
				{
					b = new Bitmap(cover, r.Width, r.Height);
				}
				else
				{
					b = DrawUnscaled2(r, cover, ref shadow);
				}
				cover.Dispose();
				cover=null;
				cover = b;
			}
			ImageArea ia = new ImageArea( cover, r, coverArtFile);
			
			ia.shadow = shadow;
			return ia;
		}
		/// <summary>
		/// Returns the artist, a newline and the album, both resolved through GetStringSetting and
		/// so possibly inherited; for example artist X and album Y give X, newline, Y. Returns an
		/// empty string when there is no artist.
		/// </summary>
		public string GetArtistAlbumMultiLine()
		{
			string ret = "";
			if (GetStringSetting("artist")!="")
			{
				string artist = GetStringSetting("artist");
				string album = GetStringSetting("albumname");
				if (artist.Length!=0)
					ret = artist+"\n";
				ret+=album;
			}
			return ret;
		}
		/// <summary>
		/// Same as GetArtistAlbumMultiLine but joined with a comma and a space, falling back to the
		/// parent's albumname when this node's lookup is empty.
		/// </summary>
		public string GetArtistAlbum()
		{
			string ret = "";
			if (GetStringSetting("artist")!="")
			{
				string artist = GetStringSetting("artist");
				string album = "";
				if (GetStringSetting("albumname")!="")
					album = GetStringSetting("albumname");
				else
				{
					if (parent!=null)
						album = parent.GetStringSetting("albumname");
				}
				if (artist.Length!=0)
					ret = artist+", ";
				ret+=album;
			}
			return ret;
		}
		
		/// <summary>
		/// Scales the cover by the smaller of the width and height ratios so it fits inside r,
		/// centred, with the rest of the bitmap left untouched. Example: a 400 by 200 cover in a
		/// 100 by 100 rectangle uses ratio 0.25, giving 100 by 50 drawn at y 25. An empty r means
		/// the cover's own size.
		/// </summary>
		public static Bitmap DrawUnscaled(Rectangle r, Image cover)
		{
			if (r==Rectangle.Empty) {
				r = new Rectangle(0,0,cover.Width,cover.Height);
			}
			Bitmap b = new Bitmap(r.Width, r.Height);

			Rectangle src = new Rectangle(0,0,0,0);
			double widthratio = ((double)r.Width) / ((double)cover.Width);
			double heightratio = ((double)r.Height) / ((double)cover.Height);
			if (widthratio < heightratio)
			{
				src.Height = (int)(cover.Height * widthratio);
				src.Width = (int)(cover.Width * widthratio);
			}
			else
			{
				src.Height = (int)(cover.Height * heightratio);
				src.Width = (int)(cover.Width * heightratio);
			}
			int xpos = (r.Width - src.Width)/2;
			int ypos = (r.Height - src.Height)/2;
			src.X = src.X + xpos;
			src.Y = src.Y + ypos;
			Graphics g = Graphics.FromImage(b);
			g.DrawImage(cover, src);
			g.Dispose();
			return b;
		}
		/// <summary>
		/// Same fitting as DrawUnscaled, and also copies the drawn rectangle into shadow so callers
		/// can draw a shadow exactly behind the image.
		/// </summary>
		public static Bitmap DrawUnscaled2(Rectangle r, Image cover, ref Rectangle shadow)
		{
			if (r==Rectangle.Empty) {
				r = new Rectangle(0,0,cover.Width,cover.Height);
			}
			Bitmap b = new Bitmap(r.Width, r.Height);

			Rectangle src = new Rectangle(0,0,0,0);
			double widthratio = ((double)r.Width) / ((double)cover.Width);
			double heightratio = ((double)r.Height) / ((double)cover.Height);
			if (widthratio < heightratio)
			{
				src.Height = (int)(cover.Height * widthratio);
				src.Width = (int)(cover.Width * widthratio);
			}
			else
			{
				src.Height = (int)(cover.Height * heightratio);
				src.Width = (int)(cover.Width * heightratio);
			}
			int xpos = (r.Width - src.Width)/2;
			int ypos = (r.Height - src.Height)/2;
			src.X = src.X + xpos;
			src.Y = src.Y + ypos;
			Graphics g = Graphics.FromImage(b);
			g.DrawImage(cover, src);
			g.Dispose();
			shadow.X = src.X;
			shadow.Y = src.Y;
			shadow.Width = src.Width;
			shadow.Height = src.Height;
			return b;
		}

		/// <summary>
		/// With next set the index advances and wraps; otherwise a random index is picked. From
		/// there it scans forward for the first still that exists on disk, and after a full cycle
		/// without one it uses a 1 by 1 bitmap. With no stills the index ends at 0 and the scan
		/// stops at once on the blank bitmap. The image is then fitted into r like DrawUnscaled.
		/// </summary>
		public ImageArea GetStillCoverImageArea(Rectangle r, bool next, Control control)
		{
			Random rnd = new Random();
			if (next)
			{
				stillposition++;
				if (!(stillposition<GetStillsArray().Count))
					stillposition=0;
			}
			else
				stillposition = rnd.Next(0,GetStillsArray().Count);
			string currentStill = "";

			Image temp = null;
			int initialposition = stillposition;
			while(true)
			{
				if (GetStillsArray().Count>0)
					currentStill = (string)stills[stillposition];
				if (File.Exists(currentStill))
				{
					temp = control.ImageFromFile(currentStill);
					break;
				}
				stillposition++;
				if (!(stillposition<stills.Count))
					stillposition=0;
				if (initialposition==stillposition)
				{
					temp = new System.Drawing.Bitmap(1,1);
					break;
				}
			}

			Bitmap b = new Bitmap(r.Width, r.Height);

			Rectangle src = new Rectangle(0,0,0,0);
			double widthratio = ((double)r.Width) / ((double)temp.Width);
			double heightratio = ((double)r.Height) / ((double)temp.Height);
			if (widthratio < heightratio)
			{
				src.Height = (int)(temp.Height * widthratio);
				src.Width = (int)(temp.Width * widthratio);
			}
			else
			{
				src.Height = (int)(temp.Height * heightratio);
				src.Width = (int)(temp.Width * heightratio);
			}
			int xpos = (r.Width - src.Width)/2;
			int ypos = (r.Height - src.Height)/2;
			src.X = src.X + xpos;
			src.Y = src.Y + ypos;
			Graphics g = Graphics.FromImage(b);
			g.DrawImage(temp, src);
			temp.Dispose();
			temp = null;
			g.Dispose();
			temp = b;
			ImageArea ia = new ImageArea( temp, r, coverArtFile);
			return ia;
		}
		
		/// <summary>
		/// Rebuilds stills from a stills folder: beside the parameter file, or beside the disc
		/// folder when the file sits in VIDEO_TS; inside a parameter folder, or beside it when it
		/// is VIDEO_TS; or, for offline nodes, in the first folder under offline whose name
		/// DatabaseImport.IsMatch pairs with display. Files ending in any listed extension,
		/// ignoring case, are added once each.
		/// </summary>
		public void SetStills(ArrayList coverartExtentions)
		{
			if (HasStills())
				stills.Clear();
			string newhomepath = "";
			if (File.Exists(parameter))
			{
				FileInfo fi = new FileInfo(parameter);
				string fixedFile = fi.DirectoryName;
				if (fi.Directory.Name.ToUpper() == "VIDEO_TS")
					fixedFile = fi.Directory.Parent.FullName;
				newhomepath = fixedFile +"/stills/";
			}
			else if (Directory.Exists(parameter))
			{
				DirectoryInfo dit = new DirectoryInfo(parameter);
				newhomepath = dit.FullName+"/stills/";
				if (dit.Name.ToUpper() == "VIDEO_TS")
					newhomepath = dit.Parent.FullName+"/stills/";
			}
			else if (offline==true)
			{
				string offlineroot = Control.GetCurrentDirectory()+"/offline/";
				if (Directory.Exists(offlineroot))
				{
					DirectoryInfo diofflineroot = new DirectoryInfo(offlineroot);
					DirectoryInfo[] offlineimgpaths = diofflineroot.GetDirectories();
					for(int r = 0; r < offlineimgpaths.Length;r++)
					{
						DirectoryInfo offlinedir = offlineimgpaths[r];
						if (DatabaseImport.IsMatch(offlinedir.Name, display))
						{
							newhomepath = offlinedir.FullName+"/stills/";
							break;
						}
					}
				}
			}
			if (Directory.Exists(newhomepath))
			{
				DirectoryInfo di = new DirectoryInfo(newhomepath);
				FileInfo[] ofiles = di.GetFiles("*"); //getting all files
				for(int r = 0; r < ofiles.Length;r++)
				{
					FileInfo fi2 = ofiles[r];
					string ufilename = fi2.FullName.ToUpper();
					for(int x=0; x<coverartExtentions.Count;x++)
					{
						if (ufilename.EndsWith(((string)coverartExtentions[x]).ToUpper()))
						{
							if (!HasStills())
								GetStillsArray();
							AddStill(fi2.FullName);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Uses string.CompareTo, which is culture-sensitive; a null or non-CategoryObject argument
		/// throws ArgumentException.
		/// </summary>
		public int CompareTo(object o)
		{
			if(o is CategoryObject)
			{
				string display1 = this.display;
				string string1 = this.GetStringSetting("sorttitle");
				if (string1!="")
					display1 = string1;
				string display2 = ((CategoryObject)o).display;
				string string2 = ((CategoryObject)o).GetStringSetting("sorttitle");
				if (string2!="")
					display2 = string2;
				return display1.CompareTo(display2);
			}
			else
			{
				throw new ArgumentException("Object is not of type MyClass");
			}
		}

		/// <summary>
		/// Result of an external lookup; LoadSpiderCover turns its image into the cover once
		/// everythingloaded is set.
		/// </summary>
		public SpiderResults spiderResults = null;
		public Event eventHolder = null;
		/// <summary>
		/// Event id as read from XML, kept so ToXML can write it back when eventHolder could not be
		/// resolved.
		/// </summary>
		public string eventIDHolder = "";
		public string showhide = "";
		public string filtertype = "";
		public bool offline = false;
		public FolderItem folderItem = null;
		/// <summary>
		/// Write time of the database file when it was loaded or last saved by SaveRootToXML.
		/// </summary>
		public DateTime fileLastWriteTime = DateTime.MinValue;
		/// <summary>
		/// Set by LoadStream when no real cover was found; GetCoverImageArea then stretches instead
		/// of letterboxing.
		/// </summary>
		public bool fakecover = false;
		/// <summary>
		/// endEvent and tmpControl are set when a started player has an end event, or for
		/// background playback, and p_Exited clears them after running the event.
		/// </summary>
		private Event endEvent = null;
		private Control tmpControl = null;
		public int sortindex = 0;
		public string sortorder = "display";
		public CategoryObject parent = null;
		/// <summary>
		/// StringDictionary keys ignore case; lookups fall back to ancestors only through
		/// GetStringSetting, not through SettingExists.
		/// </summary>
		private System.Collections.Specialized.StringDictionary information = new System.Collections.Specialized.StringDictionary();
		private ArrayList stills = null;
		public bool httpcoverload=false;
		/// <summary>
		/// Path to launch instead of parameter for an offline node; ExecuteFileTypeParameter uses
		/// it once and clears it.
		/// </summary>
		public string parameterOffline="";
		public string template="";
		public string dbname="";
		public string dbfile="";
		public string parameter="";
		public string coverArtFile="";
		public string originalcover="";
		public string display="";
		public string type="";
		public bool playerwindow=false;
		public bool folder=false;
		private int stillposition = 0;
		private MemoryStream imageStream = null;
		/// <summary>
		/// Lock object for every read or replacement of imageStream.
		/// </summary>
		private object streamKey = new object();
		public int hashcode = 0;
		public ArrayList categoryObjects = new ArrayList();

		public CategoryObject()
		{
		}

		/// <summary>
		/// display becomes the file or folder name when it exists on disk, the path itself for a
		/// missing file, and the literal text for .. and newitem; a missing folder leaves display
		/// empty.
		/// </summary>
		public CategoryObject(string file, bool folder)
		{
			parameter = file;
			this.folder = folder;
			if (folder==false)
			{
				if (File.Exists(file))
				{
					FileInfo fi = new FileInfo(file);
					display = fi.Name;
				}
				else
					display = file;
			}
			else
			{
				if (file=="..")
					display = "..";
				else if (file=="newitem")
					display = "newitem";
				else if (Directory.Exists(file))
				{
					DirectoryInfo di = new DirectoryInfo(file);
					display = di.Name;
				}
			}
		}

		/// <summary>
		/// Wraps a shell item; the path becomes parameter and the item name becomes display, except
		/// for the .. and newitem markers.
		/// </summary>
		public CategoryObject(FolderItem fit, bool folder)
		{
			string path = fit.Path;
			string name = fit.Name;
			folderItem = fit;
			parameter = path;
			this.folder = folder;
			if (path=="..")
				display = "..";
			else if (path=="newitem")
				display = "newitem";
			else
				display = name;
		}

		public void RemoveSetting(string name)
		{
			if (information.ContainsKey(name))
				information.Remove(name);
		}

		/// <summary>
		/// Checks only this node's own dictionary; unlike GetStringSetting it does not look at
		/// ancestors.
		/// </summary>
		public bool SettingExists(string name)
		{
			if (information.ContainsKey(name))
				return true;
			else
				return false;
		}

		/// <summary>
		/// Adds the key or overwrites its value.
		/// </summary>
		public void SetSetting(string name, string val)
		{
			if (information.ContainsKey(name))
			{
				information[name] = val;
			}
			else
			{
				information.Add(name, val);
			}
		}

		public void ClearInformation()
		{
			information.Clear();
		}

		/// <summary>
		/// Returns the live dictionary, so changes made by callers change this node's settings.
		/// </summary>
		public System.Collections.Specialized.StringDictionary GetInformation()
		{
			return information;
		}

		/// <summary>
		/// Looks up this node's dictionary, then ancestors recursively, returning an empty string
		/// when nothing is found. Built-in names then override: parameter, coverart and display
		/// always; offline only when no stored value exists; path and file from the parameter when
		/// it exists on disk. For shell items path, size, name and type come from the FolderItem.
		/// </summary>
		public string GetStringSetting(string name)
		{
			string ret = "";
			if (information.ContainsKey(name))
			{
				ret = information[name];
			}
			else
			{
				if (parent!=null)
					ret = parent.GetStringSetting(name);
			}
			if (name=="parameter")
			{
				ret = parameter;
			}
			else if (name=="coverart")
			{
				ret = coverArtFile;
			}
			else if (name=="offline" && ret=="")
			{
				ret = "" + offline;
			}
			else if (name=="display")
			{
				ret = display;
			}
			else if (name=="path")
			{
				if (File.Exists(parameter))
				{
					FileInfo fi = new FileInfo(parameter);
					ret = fi.DirectoryName;
				}
				else if (Directory.Exists(parameter))
				{
					ret = parameter;
				}
			}
			else if (name=="file")
			{
				if (File.Exists(parameter))
				{
					FileInfo fi = new FileInfo(parameter);
					ret = fi.FullName;
				}
			}
			if (folderItem!=null)
			{
				if (name=="path")
					ret = folderItem.Path;
				else if (name=="size")
				{
					// Integer division truncates, so 2047 bytes shows as 1 KB.
					int size = folderItem.Size / 1024;
					ret = size + " KB";
				}
				else if (name=="name")
					ret = folderItem.Name;
				else if (name=="type")
					ret = folderItem.Type;
			}
			return ret;
		}

		/// <summary>
		/// Replaces each variable captured by Control.percentRegex with GetStringSetting of its
		/// name, without GetDisplay's newline and track-number handling; unknown names become
		/// empty.
		/// </summary>
		public string ReplaceVariables(string args)
		{
			MatchCollection matchs = Control.percentRegex.Matches(args);
			for(int t = 0; t < matchs.Count;t++)
			{
				System.Text.RegularExpressions.Match M = matchs[t];
				if (M.Success)
				{
					if (M.Value.Length > 0)
					{
						if (M.Groups.Count > 1)
						{
							for(int r=1; r < M.Groups.Count;r++)
							{
								string val = M.Groups[r].Value;
								string var = val.Replace("%", "");
								string value = GetStringSetting(var);
								args = args.Replace(val, value);
							}
						}
					}
				}
			}
			return args;
		}

		/// <summary>
		/// Rebuilds the children as a file-explorer listing. A .. entry is added unless this node
		/// is the explorer root. Without a FolderItem the parameter is first tried as a named
		/// special folder through VirtualDirectory and otherwise opened as a path. With a
		/// FolderItem its items are filtered and added with folders before files.
		/// </summary>
		public void CreateFileExplorerObjects(string root)
		{
			categoryObjects.Clear();
			CategoryObject up;
			if (root!=parameter)
			{
				up = new CategoryObject("..", true);
				this.AddCategoryObject(up);
			}
			if (this.folderItem==null)
			{
				Shell shell = new Shell32.Shell();
				string textname = parameter;
				Folder folder = null;
				int id = CategoryObject.VirtualDirectory(parameter);
				if (id == -1)
				{
					folder = shell.NameSpace(textname);
				}
				else
				{
					folder = shell.NameSpace(id);
				}
				AddFolder(folder);
			}
			else
			{
				Shell shell = new Shell32.Shell();
				Folder folder = (Folder) folderItem.GetFolder;
				ArrayList folderList = new ArrayList();
				ArrayList fileList = new ArrayList();
				foreach (FolderItem fit in folder.Items())
				{
					// Keeps items that are file-system items or folders, report IsBrowsable as
					// false, and are not named Control Panel.
					if ((fit.IsFileSystem || fit.IsFolder) && fit.IsBrowsable == false && fit.Name != "Control Panel")
					{
						if (fit.IsFolder)
							folderList.Add(fit);
						else
							fileList.Add(fit);
					}
				}
				foreach (FolderItem fit in folderList)
				{
					CategoryObject co = new CategoryObject(fit, true);
					this.AddCategoryObject(co);
				}
				foreach (FolderItem fit in fileList)
				{
					CategoryObject co = new CategoryObject(fit, false);
					this.AddCategoryObject(co);
				}
			}
		}
		
		/// <summary>
		/// Adds items whose Type ends in Folder first, in shell order, and everything else
		/// afterwards; Control Panel is left out of both groups.
		/// </summary>
		private void AddFolder(Folder folder)
		{
			if (folder!=null)
			{
				ArrayList filelist = new ArrayList();   
				foreach(FolderItem fi in folder.Items())
				{
					CategoryObject co = null;
					if (fi.IsFolder)
						co = new CategoryObject(fi, true);
					else
						co = new CategoryObject(fi, false);
					if (co!=null && co.folder==true && fi.Type.EndsWith("Folder") && fi.Name!="Control Panel")
						AddCategoryObject(co);
					else
					{
						if (fi.Name!="Control Panel")
							filelist.Add(co);
					}
				}
				for(int j=0; j<filelist.Count;j++)
				{
					CategoryObject co = (CategoryObject)filelist[j];
					AddCategoryObject(co);
				}
			}
		}
		
		/// <summary>
		/// Maps a fixed set of names to the numeric ids passed to Shell.NameSpace for special
		/// folders; any other name returns -1, which makes CreateFileExplorerObjects treat the text
		/// as a path.
		/// </summary>
		public static int VirtualDirectory(string name)
		{
			int ret = -1;
			if (name == "Desktop") ret = 0X00;
			else if (name == "MyComputer") ret = 0X11;
			else if (name == "Favorites") ret = 0X06;
			else if (name == "Fonts") ret = 0X14;
			else if (name == "TemporaryInternetFiles") ret = 0X20;
			else if (name == "MyNetworkPlaces") ret = 0X13;
			else if (name == "NetworkNeighborhood") ret = 0X12;
			else if (name == "ProgramFiles") ret = 0X26;
			else if (name == "RecentFiles") ret = 0X08;
			else if (name == "Windows") ret = 0X24;
			else if (name == "Printers") ret = 0X04;
			else if (name == "RecycleBin") ret = 0X0a;
			else if (name == "Cookies") ret = 0X21;
			else if (name == "SendTo") ret = 0X09;
			else if (name == "Drives") ret = 17;
			else if (name == "CDBurn") ret = 59;
			else if (name == "AdminTools") ret = 0X2F;
			else if (name == "Profiles") ret = 0x3E;
			else if (name == "Profile") ret = 0x28;
			else if (name == "System") ret = 0x25;
			else if (name == "ProgramFiles") ret = 0x26;
			return ret;
		}
		
		/// <summary>
		/// For file-explorer categories: .. runs the back command, a folder saves history and
		/// becomes the current object with a fresh listing, and a file is launched with exceptions
		/// ignored. For custom categories: a node counts as tracks when all children are tracks or
		/// it is an album, and playlist flags on c select add or play. Otherwise it navigates into
		/// the node or shows its details.
		/// </summary>
		public void Execute(Category cat, Control c)
		{
			if (cat.type=="fileExplorer")
			{
				if (parameter=="..")
				{
					Command com = new Command("category", "back");
					com.Run(c);
				}
				else if (folderItem!=null)
				{
					if (folderItem.IsFolder)
					{
						History history = new History(cat.currentObject, cat.currentpage, cat.GetSelectedObject());
						cat.AddToHistory(history);
						this.CreateFileExplorerObjects(cat.rootObject.parameter);
						cat.currentObject = this;
						cat.Reset();
						cat.SetGroupRectangle();
					}
					else
					{
						try
						{
							this.ExecuteFileTypeParameter(c, cat);
						}
						catch(Exception e)
						{
							Exception et=e;
						}
					}
				}
			}
			else if (cat.type == "custom")
			{
				bool showobject = true;
				bool are_tracks = false;
				if (ObjectsAreTracks() || this.type=="album")
					are_tracks = true;
				// alltheway ends true only when no child has children and the node is either a
				// track group or has no children at all; only then can globalDetailScreen force
				// the detail view.
				bool alltheway = true;
				for(int t = 0; t < categoryObjects.Count;t++)
				{
					CategoryObject co = (CategoryObject)categoryObjects[t];
					if (co.categoryObjects.Count>0)
					{
						alltheway=false;
						break;
					}
				}
				if (!are_tracks)
				{
					if (this.categoryObjects.Count>0)
						alltheway=false;
				}
				if (are_tracks && c.addplaylist && cat.name=="m3uplaylists")
					AddAlbum(c, this);
				else if (are_tracks && c.playplaylist && cat.name=="m3uplaylists")
					PlayAlbum(c, this);
				else if (are_tracks && c.addalbum)
					AddAlbum(c, this);
				else if (are_tracks && c.playalbum)
					PlayAlbum(c, this);
				else
				{
					bool forcedetail = false;
					if (cat.globalDetailScreen!="" && alltheway==true)
					{
						forcedetail = true;
					}
					if (forcedetail==false && categoryObjects.Count>0 && type!="filter")
					{
						History history = new History(cat.currentObject, cat.currentpage, cat.GetSelectedObject());
						cat.AddToHistory(history);
						cat.SetCurrentObject(this);
						cat.Reset();
						cat.SetGroupRectangle();
						showobject=false;
					}

					if (showobject==true)
					{
						if (cat.globalDetailScreen!="" && type!="filter")
						{
							// The screen name is upper-cased, so an OVERLAY: prefix is matched in
							// any case and the overlay name is passed on in upper case. Example:
							// OVERLAY:info runs show overlay with INFO.
							string forceat = cat.globalDetailScreen.ToUpper();
							if (forceat.StartsWith("OVERLAY:"))
							{
								Command com = new Command("quatevio", "show overlay");
								com.parameters.Add(forceat.Replace("OVERLAY:", ""));
								com.Run(c);
							}
							else
							{
								cat.picButton.exitPicButton(c.currentForm, false);
								c.GotoFormByName(forceat);
							}
						}
						else
						{
							RealExecute(cat, c);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Adds a node to the playlist as one album when all its children are tracks, otherwise
		/// recurses into its children; a null node or one with no children adds nothing.
		/// </summary>
		public static void AddAlbum(Control c, CategoryObject co)
		{
			if (co!=null)
			{
				if (co.ObjectsAreTracks())
				{
					c.playList.addAlbumAt(co);
				}
				else
				{
					for(int t = 0; t < co.categoryObjects.Count;t++)
					{
						CategoryObject co2 = (CategoryObject)co.categoryObjects[t];
						AddAlbum(c, co2);
					}
				}
			}
		}
		
		/// <summary>
		/// Clears the playlist first, so this replaces rather than appends; a node whose dbfile
		/// ends in m3u or pls is also recorded as the playlist's source.
		/// </summary>
		public static void PlayAlbum(Control c, CategoryObject co)
		{
			if (co!=null)
			{
				c.playList.clearPlaylist();
				if (co.dbfile.ToUpper().EndsWith("M3U") || 
					co.dbfile.ToUpper().EndsWith("PLS"))
				{
					c.playList.playlistfilename=co;
				}
				AddAlbum(c, co);
			}
		}
		
		/// <summary>
		/// False for a node with no children; true only when every direct child has type track.
		/// </summary>
		public bool ObjectsAreTracks()
		{
			bool areTracks = true;
			if (categoryObjects.Count==0)
				areTracks = false;
			for(int t = 0; t < categoryObjects.Count;t++)
			{
				CategoryObject co = (CategoryObject)categoryObjects[t];
				if (co.type != "track")
				{
					areTracks = false;
					break;
				}
			}
			return areTracks;
		}
		
		/// <summary>
		/// Same rule as ObjectsAreTracks for type album.
		/// </summary>
		public bool ObjectsAreAlbums()
		{
			bool areAlbums = true;
			if (categoryObjects.Count==0)
				areAlbums = false;
			for(int t = 0; t < categoryObjects.Count;t++)
			{
				CategoryObject co = (CategoryObject)categoryObjects[t];
				if (co.type != "album")
				{
					areAlbums = false;
					break;
				}
			}
			return areAlbums;
		}
		
		/// <summary>
		/// Dispatch in priority order: an attached event, then track and filter handling, then
		/// pictures, then the show&gt; and press&gt; navigation commands, then the file-type
		/// launcher. An empty parameter with no event and no special type does nothing.
		/// </summary>
		public void RealExecute(Category cat, Control c)
		{
			if (this.eventHolder!=null)
			{
				this.eventHolder.Run(c);
			}
			else if (IsSpecialParameter())
			{
				ExecuteSpecialParameter(c, cat);
			}
			else if (Control.IsPicture(parameter))
			{
				c.LoadPicturesClear(cat.currentObject);
				c.ShowPicture(parameter);
			}
			else if (parameter != "")
			{
				if (parameter.StartsWith("show>"))
				{
					string par = parameter.Replace("show>","");
					// One segment after show> opens that category by name; with more segments the
					// whole remainder is used as a display prefix. Example: show>Movies calls
					// CategorySetInput with Movies, while show>A>B searches the overlay category
					// for A>B.
					string[] sr = par.Split('>');
					string catname = parameter.Replace("show>","");
					if (catname!="")
					{
						if (sr.Length==1)
						{
							c.currentForm.CategorySetInput(sr[0], true, cat);
						}
						else
						{
							Category Ccat = c.getCategoryByName(c.abcoverlaycat);
							if (Ccat!=null)
								Ccat.GotoPageDisplayStartsWith(catname,c.currentForm);
						}
					}
				}
				else if (parameter.StartsWith("press>"))
				{
					string catname = parameter.Replace("press>","");
					if (catname!="")
					{
						Category Ccat = c.getCategoryByName(c.abcoverlaycat);
						if (Ccat!=null)
							Ccat.GotoPageDisplayStartsWithSimple(catname,c.currentForm, true);
					}
				}
				else
					ExecuteFileTypeParameter(c, cat);
			}
		}
		
		/// <summary>
		/// Only track and filter nodes go through ExecuteSpecialParameter.
		/// </summary>
		public bool IsSpecialParameter()
		{
			bool ret = false;
			if (type=="track")
				ret = true;
			else if (type=="filter")
				ret = true;
			return ret;
		}
		
		/// <summary>
		/// A filter with exactly one track child adds or plays that track. Otherwise its children
		/// are moved, not copied, into a new object that becomes the current object of the category
		/// named by parameter, leaving this node empty. Either way the global overlay is closed
		/// afterwards.
		/// </summary>
		public void ExecuteSpecialParameter(Control control, Category cat)
		{
			if (type=="filter")
			{
				string pl = parameter;
				bool gen_playlist = true;
				if (this.categoryObjects.Count==1)
				{
					CategoryObject cot = (CategoryObject)categoryObjects[0];
					if (cot.type=="track")
					{
						if (control.addtrack)
						{
							control.playList.addAudioFileAt(cot);
						}
						else
						{
							control.playList.playAudioFileAt(cot);
						}
						gen_playlist = false;
					}
				}
				if (gen_playlist==true)
				{
					Category ccat = control.getCategoryByName(pl);
					CategoryObject newobj = new CategoryObject();
					newobj.categoryObjects.AddRange(categoryObjects);
					this.categoryObjects.Clear();
					ccat.currentObject = newobj;
					ccat.filtervalue = display;
					ccat.Reset();
					ccat.SetOtherCategories();
				}
				Command com = new Command("quatevio", "close global overlay");
				com.Run(control);
			}
			if (type=="track")
			{
				// In the playlist database the control's flags choose play, delete or move; play
				// runs on a separate thread through PlayMultiThreaded, which reads tmpControl.
				if (cat.dbname=="playlist")
				{
					if (control.m3uplay)
					{
						this.tmpControl = control;
						System.Threading.Thread th =  new Thread(new ThreadStart(PlayMultiThreaded));
						th.Start();
					}
					else if (control.m3udelete)
					{
						control.playList.DeleteFromPlaylist(this);
						cat.UpdatePosition();
					}
					else if (control.m3uup)
					{
						control.playList.MoveUpPlaylist(this);
						cat.UpdatePosition();
					}
					else if (control.m3udown)
					{
						control.playList.MoveDownPlaylist(this);
						cat.UpdatePosition();
					}
				}
				else
				{
					if (control.addtrack)
					{
						control.playList.addAudioFileAt(this);
					}
					else
					{
						control.playList.playAudioFileAt(this);
					}
				}
			}
		}
		
		public void PlayMultiThreaded()
		{
			if (tmpControl!=null)
				tmpControl.playList.playAudioFileAt(this);
		}

		/// <summary>
		/// Kills every process whose main module path equals dvdplayer, ignoring case; processes
		/// whose module cannot be read throw and are skipped.
		/// </summary>
		public void PlayerShutdown(string dvdplayer)
		{
			System.Diagnostics.Process[] plist = System.Diagnostics.Process.GetProcesses();
			for(int t = 0; t < plist.Length;t++)
			{
				System.Diagnostics.Process pz = plist[t];
				try
				{
					if (pz.MainModule != null)
					{
						if (pz.MainModule.FileName != "")
						{
							if (dvdplayer.ToUpper() == pz.MainModule.FileName.ToUpper())
								pz.Kill();
						}
					}
				}
				catch(Exception e)
				{
				}
			}
		}

		/// <summary>
		/// Always ends with a separator. Returns an empty string when parameter is neither an
		/// existing file nor a VIDEO_TS folder.
		/// </summary>
		public string GetRootPath()
		{
			string setfile = parameter;
			
			string uppercasefile = setfile.ToUpper();
			
			string rootpath = "";
			// A VIDEO_TS folder resolves to its parent; any existing file, image files included,
			// resolves to its own folder.
			if (Directory.Exists(setfile) && uppercasefile.EndsWith("VIDEO_TS"))
			{
				DirectoryInfo di = new DirectoryInfo(setfile);
				rootpath = di.Parent.FullName;
				if (!rootpath.EndsWith("/"))
					rootpath = rootpath + "/";
			}
			else if(File.Exists(setfile) && setfile.ToUpper().EndsWith(".ISO"))
			{
				FileInfo fi = new FileInfo(setfile);
				rootpath = fi.DirectoryName;
				if (!rootpath.EndsWith("/"))
					rootpath = rootpath + "/";
			}
			else if(File.Exists(setfile))
			{
				FileInfo fi = new FileInfo(setfile);
				rootpath="";
				rootpath = fi.DirectoryName;
				if (!rootpath.EndsWith("/"))
					rootpath = rootpath + "/";
			}
			return rootpath;
		}

		/// <summary>
		/// Writes playlist.m3u in the working directory with one entry per line, replaces
		/// %playlist% with its quoted full path, saves the arguments to commandline.txt and starts
		/// the player. Unless clientmode is set it polls every 500 ms until FindWindow returns the
		/// player's window and then passes input to it.
		/// </summary>
		public Process LaunchZoomPlayer(string program, string args, ArrayList playlist, Control control)
		{
			Process p = new Process();
			ProcessStartInfo pi = new ProcessStartInfo();
			p.StartInfo = pi;
			pi.FileName = program;
			StreamWriter m3ufilew = File.CreateText("playlist.m3u");
			for(int t=0; t < playlist.Count;t++)
			{
				string movie = (string)playlist[t];
				m3ufilew.WriteLine(movie);
			}
			m3ufilew.Close();
			FileInfo fi = new FileInfo("playlist.m3u");
			string fullname = fi.FullName;
			pi.Arguments = args.Replace("%playlist%", "\""+fullname+"\"");
			StreamWriter commandline_file = File.CreateText("commandline.txt");
			commandline_file.Write(pi.Arguments);
			commandline_file.Close();
			p.Start();
			if (control.clientmode==false)
			{
				IntPtr hWnd = Win32Support.FindWindow("TApplication", "Zoom Player");
				if (hWnd==IntPtr.Zero)
				{
					while(hWnd==IntPtr.Zero)
					{
						hWnd = Win32Support.FindWindow("TApplication", "Zoom Player");
						if (hWnd!=IntPtr.Zero)
						{
							break;
						}
						Thread.Sleep(500);
					}
				}
				Control.TransferInput(control.currentscreen.Handle, hWnd);
			}
			return p;
		}

		/// <summary>
		/// Entries ending in VIDEO_TS.IFO become their upper-cased disc folder and fill the
		/// matching 1-based %n% placeholder; all entries, quoted and space-separated, replace
		/// %playlist%. When the marker file exists, each entry's folder is assigned with SUBST to a
		/// letter taken from the end of Control.alphabet, shifted down by deamondrives, and the
		/// first drive root is appended to the arguments.
		/// </summary>
		public Process LaunchTheaterTekPlayer(string program, string args, ArrayList playlist, ArrayList mounted, int deamondrives)
		{
			Process p = new Process();
			ProcessStartInfo pi = new ProcessStartInfo();
			p.StartInfo = pi;
			pi.FileName = program;
			bool isDVD = false;
			if (File.Exists("theatertek.txt"))
			{
				isDVD = true;
			}
			string fileholder = "";
			for(int t=0; t < playlist.Count;t++)
			{
				string movie = (string)playlist[t];
				if (movie.ToUpper().EndsWith("/VIDEO_TS.IFO") || movie.ToUpper().EndsWith(@"\VIDEO_TS.IFO"))
				{
					movie = movie.ToUpper().Replace("/VIDEO_TS.IFO","").Replace(@"\VIDEO_TS.IFO","");
					args = args.Replace("%"+(t+1)+"%", movie);
				}
				fileholder = fileholder + "\"" +movie + "\" ";
			}
			fileholder = fileholder.Trim();
			args = args.Replace("%playlist%", fileholder);
			if (isDVD)
			{
				Control.unmountDriveAll();
				int drivepos = deamondrives;
				string drivespot = "";
				for(int t=0; t < playlist.Count;t++)
				{
					string movie = (string)playlist[t];
					if (movie.ToUpper().EndsWith(@"\VIDEO_TS\VIDEO_TS.IFO"))
					{
						movie = movie.ToUpper().Replace(@"\VIDEO_TS\VIDEO_TS.IFO","");
					}
					// Letter index is alphabet length minus entry count plus t minus deamondrives;
					// with 2 entries and deamondrives 1 the letters are at length minus 3 and
					// length minus 2.
					int realletter = (Control.alphabet.Length - playlist.Count) + t;
					realletter = realletter - drivepos;
					string drive = Control.alphabet[realletter];
					if (t==0)
						drivespot = drive;
					string proc = "SUBST";
					string args2 = movie;
					if (args2.EndsWith(@"\"))
					{
						args2 = args2.Substring(0, args2.Length - 1);
					}
					args2 = drive + @":  " +'"'+args2+'"';
					ProcessStartInfo psi = new ProcessStartInfo(proc, args2);
					psi.WindowStyle = ProcessWindowStyle.Hidden;
					// Entries already mounted as disc images are given a letter but are not passed
					// to SUBST.
					if (mounted.IndexOf((string)playlist[t]) == -1)
					{
						Process P = Process.Start(psi);
					}
				}
				System.Threading.Thread.Sleep(500);
				args = args + " " + drivespot + @":\";
			}
			pi.Arguments = args;
			StreamWriter commandline_file = File.CreateText("commandline.txt");
			commandline_file.Write(pi.Arguments);
			commandline_file.Close();
			p.Start();
			return p;
		}
		
		/// <summary>
		/// Quotes each entry and joins them with @@, so a and b give the quoted a, @@, then the
		/// quoted b, which replaces %playlist%.
		/// </summary>
		public Process LaunchSimpleVideoPlayer(string program, string args, ArrayList playlist)
		{
			Process p = new Process();
			ProcessStartInfo pi = new ProcessStartInfo();
			p.StartInfo = pi;
			pi.FileName = program;
			string fileholder = "";
			for(int t=0; t < playlist.Count;t++)
			{
				string movie = (string)playlist[t];
				fileholder = fileholder + "\"" + movie + "\"";
				if (t<playlist.Count-1)
					fileholder += "@@";
			}
			fileholder = fileholder.Trim();
			pi.Arguments = args.Replace("%playlist%", fileholder);
			p.Start();
			return p;
		}

		/// <summary>
		/// Picks a file type by category name, then by the name without details, then for any
		/// category, and runs its start event. Offline nodes without parameterOffline only run the
		/// offline event and record this node on the control. Otherwise folders are expanded
		/// through DatabaseImport, disc images may be mounted, the list is merged with trailer
		/// entries and the matching launcher starts the program.
		/// </summary>
		public void ExecuteFileTypeParameter(Control control, Category cat)
		{
			control.trailerFilters.SetFilteringObject(this);
			FileType ft = control.fileTypes.GetFileTypeByPath(parameter, cat.name);
			if (ft==null)
			{
				string catname2 = cat.name.Replace("details", "");
				ft = control.fileTypes.GetFileTypeByPath(parameter, catname2);
			}
			if (ft==null)
				ft = control.fileTypes.GetFileTypeByPath(parameter, "");
			if (ft!=null)
			{
				if (ft.startEvent!=null)
				{
					ft.startEvent.Run(control);    
				}
			}
			string setfile = parameter;
			
			if (offline==true && ft!=null && parameterOffline=="")
			{
				if (ft.offlineEvent!=null)
				{
					ft.offlineEvent.Run(control, true);    
					control.offlineCategoryObject = this;
					control.offlineCategory = cat;
				}
			}
			else
			{
				if (ft!=null)
				{
					string program = ft.program;
					string args = ft.GetArguments(this);
					if (offline == true && parameterOffline!="")
					{
						setfile = parameterOffline;
						parameterOffline = "";
					}
					ArrayList ddocs = new ArrayList();
					if (System.IO.Directory.Exists(setfile) && cat!=null)
					{
						ImportTemplate template = control.importTemplates.Get(cat.rootObject.template);
						DatabaseImport d = new DatabaseImport(null, null, template, null, control);
						d.ImportPath(setfile,true);
						ddocs = d.GetFilesToImport();
					}
					else
					{
						ddocs.Add(setfile);
					}

					// hard drive mounting stuff for ISO's 
					ArrayList mounted = new ArrayList();
					int deamondrives = 0;
					if (control.xlobbyobj.deamonlocation!="" && control.xlobbyobj.deamonlocation!="")
					{
						string cmd = control.xlobbyobj.deamonlocation;
						string driveletters = control.xlobbyobj.deamondrive;
						string[] devs = driveletters.Split(',');
						int foundhowmuch = 0;
						deamondrives = devs.Length;
						bool isDVD = false;
						if (File.Exists("theatertek.txt"))
						{
							isDVD = true;
						}
						if (isDVD == true)
						{
							// When the marker file exists, device indexes 0 to 3 are unmounted
							// first.
							for(int r = 0; r < 4;r++)
							{
								string fparameter = cmd;
								string cmdflags = " -unmount " + r;
								Process.Start(fparameter, cmdflags);
							}
						}
						for(int h = 0; h < ddocs.Count;h++)
						{
							string filename = ((string)ddocs[h]).ToUpper();
							// Each image file, judged by suffix, is mounted on the next device
							// index and waited for; at most as many images as configured drive
							// letters are mounted. When the drive then holds
							// video_ts\video_ts.ifo, the entry is replaced by that file.
							if (filename.EndsWith("ISO") ||
								filename.EndsWith("CUE") ||
								filename.EndsWith("IMG") ||
								filename.EndsWith("CCD") ||
								filename.EndsWith("MDS"))
							{
								if (foundhowmuch<devs.Length)
								{
									string drive = devs[foundhowmuch];
									if (!drive.EndsWith(":"))
										drive += ":";
									if (drive!="")
									{
										string fparameter = cmd;
										string cmdflags = " -mount " + foundhowmuch + ",\""+filename+"\"";
										Process proc = Process.Start(fparameter, cmdflags);
										proc.WaitForExit();
										string offlineiso = drive+@"\video_ts\video_ts.ifo";
										if(File.Exists(offlineiso))
											ddocs[h]=offlineiso;
										mounted.Add(offlineiso);
										foundhowmuch++;
									}
								}
							}
						}
					}
					ArrayList plist = control.trailerFilters.GetPlaylist();
					if (ddocs.Count>0)
					{
						string checkforimage = args;
						args = ft.GetArguments(this);
						if (plist.Count==0)
						{
							plist=ddocs;
						}
						else
						{
							// A play video entry in the trailer playlist marks where the main
							// files go; without it they are appended after the trailers.
							int view = plist.IndexOf("play video");
							if (view==-1)
							{
								plist.AddRange(ddocs);
							}
							else
							{
								plist.Remove("play video");
								plist.InsertRange(view, ddocs);
							}
						}
						Process p = null;
						// Running copies of the same program are killed before the new one starts.
						PlayerShutdown(program);
						try
						{
							if (program.ToUpper().EndsWith("ZPLAYER.EXE"))
								p = LaunchZoomPlayer(program, args, plist, control);
							else if (program.ToUpper().EndsWith("THEATERTEK DVD.EXE"))
								p = LaunchTheaterTekPlayer(program, args, plist, mounted, deamondrives);
							else if (program.ToUpper().EndsWith("SIMPLEVIDEO.EXE"))
								p = LaunchSimpleVideoPlayer(program, args, plist);
							else
							{
								args = ft.GetArguments(this);
								args = args.Replace("%playlist%","");
								p = Process.Start(program, args);
							}
							if (p!=null && ft.endEvent!=null)
							{
								this.endEvent = ft.endEvent;
								this.tmpControl = control;
								p.EnableRaisingEvents = true;
								p.Exited += new System.EventHandler(this.p_Exited);
							}
						}
						catch(Exception e)
						{
							Exception ed=e;
						}
					}
					else
					{
						// ddocs is empty only when a folder import found no files; the program is
						// then started without a playlist.
						args = ft.GetArguments(this);
						args = args.Replace("%playlist%","");
						try
						{
							Process p = Process.Start(program, args);
							if (p!=null && ft.endEvent!=null)
							{
								this.endEvent = ft.endEvent;
								this.tmpControl = control;
								p.EnableRaisingEvents = true;
								p.Exited += new System.EventHandler(this.p_Exited);
							}
						}
						catch(Exception e)
						{
							Exception ed=e;
						}
					}
				}
				else
				{
					try
					{
						if (File.Exists(parameter))
						{
							Process p = Process.Start(parameter);
							if (control.clientmode == false)
							{
								p.WaitForInputIdle();
								if (p.Handle!=IntPtr.Zero)
								{
									Control.TransferInput(control.currentscreen.Handle, p.Handle);
								}
							}
						}
					}
					catch(Exception e)
					{
						Exception ed=e;
					}
				}
			}
			// Timestamp set on the control after every launch attempt, including failed ones.
			control.invalCatAt = System.DateTime.Now;
		}
		
		public void SortCategory(string sortstring)
		{
			if (sortstring!=null)
			{
				sortorder = sortstring;
				SortCategoryObjects(sortstring, categoryObjects);
			}
		}
		
		/// <summary>
		/// Splits the sort string on colons into keys for CategoryObjectComparer, for example
		/// year:display, and sorts each level; a child list is sorted only when HasAtLeastOneSort
		/// accepts it.
		/// </summary>
		public void SortCategoryObjects(string sortstring, ArrayList categoryObjects)
		{
			string sorttmp = sortstring;
			string[] sorts = sorttmp.Split(':');
			CategoryObjectComparer comp = new CategoryObjectComparer();
			comp.sorts = sorts;
			categoryObjects.Sort(comp);
			for(int y=0; y < categoryObjects.Count;y++)
			{
				CategoryObject co = (CategoryObject) categoryObjects[y];
				if (co.categoryObjects.Count>0)
				{
					if (HasAtLeastOneSort(sorts, co.categoryObjects))
						SortCategoryObjects(sortstring, co.categoryObjects);
				}
			}
		}
		
		/// <summary>
		/// True when some key is display, in any case, or when every node in the list has that
		/// setting in its own dictionary; inherited values do not count. An empty list passes for
		/// any key.
		/// </summary>
		public bool HasAtLeastOneSort(string[] sorts, ArrayList categoryObjects)
		{
			int isortcount = 0;
			for(int t = 0; t < sorts.Length; t++)
			{
				bool trying = true;
				string compareTo = sorts[t];
				if (compareTo.ToUpper() == "DISPLAY")
					trying = true;
				else
				{
					for(int y=0; y < categoryObjects.Count;y++)
					{
						CategoryObject co = (CategoryObject) categoryObjects[y];
						if (co.SettingExists(compareTo)==false)
						{
							trying = false;
							break;
						}
					}
				}
				if (trying == true)
				{
					isortcount++;
					break;
				}
			}
			if (isortcount>0)
				return true;
			else
				return false;
		}
		
		/// <summary>
		/// Runs the end event once and clears both fields so a repeated Exited notification does
		/// nothing; it runs on the thread that raises Exited, not necessarily the UI thread.
		/// </summary>
		private void p_Exited(System.Object sender, System.EventArgs e)
		{
			if (endEvent!=null && tmpControl!=null)
			{
				endEvent.Run(tmpControl);
				endEvent = null;
				tmpControl = null;
			}
		}

		public static int sizetmp = 0;
	}
}
