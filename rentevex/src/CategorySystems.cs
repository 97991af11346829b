/*
 * Groups category objects into buckets keyed by the value of one setting. SortCategory reads the
 * setting named by its name from each object passed to AddToSortCategory and files the object into
 * SortCategoryObject entries, matched case-insensitively. Slash-separated values, and
 * comma-separated actors or directors, are split so one object can land in several entries.
 * Objects whose parent holds a various-artists value go into a generated "Other Albums" album
 * inside their entry instead. Categories sort by name and entries by value.
 */
using System;
using System.Collections;

namespace rentevex
{
	public class SortCategory : System.IComparable
	{
		public string			name						= "";
		public ArrayList		sortCategoryObjects			= new ArrayList();

		public SortCategory(string name)
		{
			this.name			= name;
		}

		public void AddToSortCategory(CategoryObject co)
		{
			// An empty value means the object has nothing for this category, so it is skipped
			// entirely.
			string val = co.GetStringSetting(name);
			if(val != "")
			{
				if(name == "actors" || name == "director")
				{
					// Commas become slashes so the split in AddToSortCategoryObjects turns "A, B"
					// into entries "A" and "B".
					string v = val.Replace(",", "/");
					AddToSortCategoryObjects(v, co);
				}
				else
				{
					bool add = true;
					bool addVarious = false;
					
					CategoryObject parent = co.parent;
					

					if(co.parent != null)
					{
						String s = parent.GetStringSetting(name);
						
						// An object whose parent already carries the same value is left out, so
						// the parent represents it.
						if(s == val)
						{
							add = false;
						}
						else if(s == "Various Artists" || s == "Various Albums")
						{
							// A parent valued "Various Artists" or "Various Albums" sends the
							// object to the Other Albums group of its own value instead of a
							// direct entry.
							add = false;
							addVarious = true;
							if(s == "Various Albums")
								Console.WriteLine("Sdsd");
						}

						// This check runs last, so an album parent with an empty parameter
						// overrides both cases above and the object is added directly.
						if(parent.parameter == "" && parent.type == "album")
						{
							add = true;
							addVarious = false;
						}
                    
					}

					// Track names skip the lookup: every call creates a new entry, so two equal
					// track names give two separate entries.
					if(name == "trackname")
					{
						if(parent != null)
						{
							SortCategoryObject sco = new SortCategoryObject(val, parent.coverArtFile);
							sco.Add(co);
							sortCategoryObjects.Add(sco);
						}
						else
						{
							SortCategoryObject sco = new SortCategoryObject(val, "");
							sco.Add(co);
							sortCategoryObjects.Add(sco);
						}
					}
					else
					{
						if(add)
							AddToSortCategoryObjects(val, co);

						if(addVarious)
						{
							AddToVariousAlbumsStorage(val, co);
						}
					}
				}
			}
		}

		private void AddToVariousAlbumsStorage(String val, CategoryObject co)
		{
			// The entry for val is reused when present; otherwise it is created with this object's
			// cover.
			SortCategoryObject vf = GetSortCategoryObjectByVal(val);
			if(vf == null)
			{
				vf = new SortCategoryObject(val, co.coverArtFile);
				sortCategoryObjects.Add(vf);
			}

			CategoryObject alb = null;
			for(int i=0; i<vf.categoryObjects.Count; i++)
			{
				CategoryObject co2 = (CategoryObject)vf.categoryObjects[i];
				if(co2.display == "Other Albums")
				{
					alb = co2;
					break;
				}
			}
			if(alb == null)
			{
				alb = new CategoryObject();
				alb.display = "Other Albums";
				alb.type = "album";
				alb.SetSetting("artist", val);
				alb.SetSetting("albumname", "Other Albums");
				vf.categoryObjects.Add(alb);
			}

			if(alb != null)
			{
				// The IndexOf guard keeps repeated calls from adding the same object twice.
				if(alb.categoryObjects.IndexOf(co) == -1)
				{
					alb.categoryObjects.Add(co);
					vf.categoryObjects.Sort();
				}
			}
		}

		private void AddToSortCategoryObjects(string val, CategoryObject co)
		{
			if(val.Trim() != "")
			{
				// Each trimmed part is filed separately, so "Rock / Pop" lands in the entries
				// "Rock" and "Pop".
				if(val.IndexOf("/") != -1)
				{
					String[] sp = val.Split('/');
					for(int i=0; i<sp.Length; i++)
					{
						val = sp[i].Trim();
						SortCategoryObject sco = GetSortCategoryObjectByVal(val);
						if(sco == null)
						{
							sco = new SortCategoryObject(val, co.coverArtFile);
							sortCategoryObjects.Add(sco);
						}
						if(sco.categoryObjects.IndexOf(co) == -1)
						{
							sco.Add(co);
							// Only this split path resorts after an insertion; the single-value
							// path keeps insertion order.
							sco.categoryObjects.Sort();
						}
					}
				}
				else
				{
					SortCategoryObject sco = GetSortCategoryObjectByVal(val);
					if(sco == null)
					{
						sco = new SortCategoryObject(val, co.coverArtFile);
						sortCategoryObjects.Add(sco);
					}
					if(sco.categoryObjects.IndexOf(co) == -1)
					{
						sco.Add(co);
					}
				}
			}	
		}

		private SortCategoryObject GetSortCategoryObjectByVal(string val)
		{
			// Matching is by hash of the upper-cased value, so "rock" finds an entry created as
			// "Rock"; the first match in list order wins, and null means none.
			int hash = val.ToUpper().GetHashCode();
			SortCategoryObject sco = null;
			for(int i=0; i<sortCategoryObjects.Count; i++)
			{
				SortCategoryObject tmp = (SortCategoryObject)sortCategoryObjects[i];
				if(hash == tmp.hash)
				{
					sco = tmp;
					break;
				}
			}
			return sco;
		}
		#region IComparable Members

		public int CompareTo(object o)
		{
			if (o is SortCategory)
			{
				return name.CompareTo(((SortCategory)o).name);
			}
			else
			{
				// Comparing with any other type throws.
				throw new ArgumentException("Object is not of type MyClass");
			}
		}

		#endregion
	}

	public class SortCategoryObject : System.IComparable
	{
		public string				coverArtFile		= "";
		public string				val					= "";
		public ArrayList			categoryObjects		= new ArrayList();
		/// <summary>
		/// Computed once in the constructor; SortCategory finds entries by this number rather than
		/// by val.
		/// </summary>
		public int					hash				= 0;
		
		public SortCategoryObject(string val, string cover)
		{
			this.val			= val;
			coverArtFile		= cover;
			hash				= val.ToUpper().GetHashCode();
		
		}
		public void Add(CategoryObject co)
		{
			categoryObjects.Add(co);
		}

		#region IComparable Members

		public int CompareTo(object o)
		{
			if (o is SortCategoryObject)
			{
				return val.CompareTo(((SortCategoryObject)o).val);
			}
			else
			{
				throw new ArgumentException("Object is not of type MyClass");
			}
		}

		#endregion
	}
}
