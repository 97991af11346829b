/*
 * Groups the objects of a category tree by the values of each sortable column and turns those
 * groups into filter menus or lookup results. The constructor registers each column through
 * AddSortable. AddSortable creates a SortCategory, feeds it every object in the tree through the
 * recursive AddSortCategory, and then sorts both that category's entries and the list of
 * categories. GetFilter wraps the stored groups as new CategoryObject trees of type "filter".
 * GetCustomSearch returns the objects of the one entry whose hash matches a value. Column and
 * category names are compared case-insensitively by upper-casing both sides.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace rentevex
{
	public class SortOptions
	{
		/// <summary>
		/// One SortCategory per registered column, re-sorted with ArrayList.Sort after each
		/// addition, so SortCategory has to be comparable.
		/// </summary>
		ArrayList sortCategories = new ArrayList();
		/// <summary>
		/// Column names registered so far; IsSortable scans this list to keep names unique
		/// regardless of case.
		/// </summary>
		public ArrayList sortable = new ArrayList();
		CategoryObject catObj = null;

		public SortOptions(ArrayList sort, CategoryObject cob)
		{
			catObj = cob;
			for(int i=0;i<sort.Count;i++)
			{
				string column = (string)sort[i];
				AddSortable(column, cob);
			}
		}

		/// <summary>
		/// Scans the whole list without stopping early and compares upper-cased names, so "Genre"
		/// counts as already present when "GENRE" is stored.
		/// </summary>
		public bool IsSortable(string name)
		{
			bool retb = false;
			for(int i=0;i<sortable.Count;i++)
			{
				string cursort = (string)sortable[i];
				if(cursort.ToUpper() == name.ToUpper())
					retb = true;
			}
			return retb;
		}

		/// <summary>
		/// A duplicate name changes nothing; a new name gets its own category, which is built from
		/// co's children and then sorted.
		/// </summary>
		public void AddSortable(string name, CategoryObject co)
		{
			if(!IsSortable(name))
			{
				sortable.Add(name);
				SortCategory sc = CreateNewSortCategory(name);
				// The walk starts at co.categoryObjects, so co itself is never grouped, only its
				// descendants.
				AddSortCategory(sc, co.categoryObjects);
				sc.sortCategoryObjects.Sort();
				sortCategories.Sort();
			}
		}

		/// <summary>
		/// Removes only the first case-insensitive match together with its category; an unknown
		/// name leaves everything unchanged.
		/// </summary>
		public void RemoveSortable(string name)
		{
			for(int i=0;i<sortable.Count;i++)
			{
				string cursort = (string)sortable[i];
				if(cursort.ToUpper() == name.ToUpper())
				{
					sortable.RemoveAt(i);
					RemoveSortCategory(name);
					return;
				}
			}
		}

		/// <summary>
		/// The name "root" gives a two-level tree, with one node per category labelled with the
		/// category name and one filter node under it for each distinct value. Any other name gives
		/// a flat list of filter nodes for the matching category. Each filter node carries
		/// catrealname as its parameter.
		/// </summary>
		public CategoryObject GetFilter(string name, string catrealname, bool root)
		{
			CategoryObject co = new CategoryObject();

			if(name == "root")
			{	
				for(int i=0;i<sortCategories.Count;i++)
				{
					SortCategory sc = (SortCategory)sortCategories[i];
					CategoryObject cos = new CategoryObject();
					cos.display = sc.name;
					for(int j=0;j<sc.sortCategoryObjects.Count;j++)
					{
						SortCategoryObject sco = (SortCategoryObject)sc.sortCategoryObjects[j];
						CategoryObject csco = new CategoryObject();
						csco.coverArtFile = sco.coverArtFile;
						csco.display = sco.val;
						csco.type = "filter";
						csco.parameter = catrealname;
						// AddRange copies the references into a new list, so the filter node
						// shares the grouped objects rather than cloning them.
						csco.categoryObjects.AddRange(sco.categoryObjects);
						cos.categoryObjects.Add(csco);
					}
					// Categories with no values are left out of the root menu entirely.
					if(sc.sortCategoryObjects.Count > 0)
						co.categoryObjects.Add(cos);
				}
			}
			else
			{
				for(int i=0;i<sortCategories.Count;i++)
				{
					SortCategory sc = (SortCategory)sortCategories[i];
					if(sc.name.ToUpper() == name.ToUpper())
					{
						for(int j=0;j<sc.sortCategoryObjects.Count;j++)
						{
							SortCategoryObject sco = (SortCategoryObject)sc.sortCategoryObjects[j];
							CategoryObject csco = new CategoryObject();
							csco.display = sco.val;
							csco.coverArtFile = sco.coverArtFile;
							csco.type = "filter";
							csco.parameter = catrealname;
							csco.categoryObjects.AddRange(sco.categoryObjects);
							co.categoryObjects.Add(csco);
						}
					}
				}
			}
			return co;
		}

		/// <summary>
		/// Returns null when no category has this name or no entry matches. Otherwise it returns a
		/// new object holding the objects of the first entry whose stored hash equals the hash of
		/// the upper-cased value. A match depends on sco.hash having been computed the same way.
		/// </summary>
		public CategoryObject GetCustomSearch(string name, string val)
		{
			CategoryObject retCo = null;

			int hashVal = val.ToUpper().GetHashCode();
			
			for(int i=0;i<sortCategories.Count;i++)
			{
				SortCategory sc = (SortCategory)sortCategories[i];
				if(sc.name.ToUpper() == name.ToUpper())
				{					
					for(int j=0;j<sc.sortCategoryObjects.Count;j++)
					{
						SortCategoryObject sco = (SortCategoryObject)sc.sortCategoryObjects[j];
						
						if(sco.hash == hashVal)
						{
							retCo = new CategoryObject();
							retCo.categoryObjects.AddRange(sco.categoryObjects);
							break;
						}
					}

					// Stops at the first category that produced a match, so a later category with
					// the same name is not searched.
					if(retCo != null)
						break;
				}
			}

			return retCo;
		}

		public SortCategory CreateNewSortCategory(string name)
		{
			SortCategory sc = new SortCategory(name);
			sortCategories.Add(sc);
			return sc;
		}

		/// <summary>
		/// Depth-first over the whole tree. An object of type "album" with an empty parameter is
		/// not added itself, but its children are still visited and may be added.
		/// </summary>
		public void AddSortCategory(SortCategory sc, ArrayList categoryObjects)
		{
			for(int i=0;i<categoryObjects.Count;i++)
			{
				CategoryObject current = (CategoryObject)categoryObjects[i];

				if(current.parameter == "" && current.type == "album")
				{
				}
				else
				{
					sc.AddToSortCategory(current);
				}
				
				if(current.categoryObjects.Count > 0)
				{
					AddSortCategory(sc, current.categoryObjects);
				}
			}
		}

		public void RemoveSortCategory(string name)
		{
			for(int i=0;i<sortCategories.Count;i++)
			{
				SortCategory sc = (SortCategory)sortCategories[i];
				if(sc.name.ToUpper() == name.ToUpper())
				{
					sortCategories.RemoveAt(i);
					// The removed category's entry list is set to null, so any caller still
					// holding that SortCategory sees no entries.
					sc.sortCategoryObjects = null;
				}
			}
		}

		/// <summary>
		/// Returns the first category whose name matches case-insensitively, or null when none
		/// does.
		/// </summary>
		public SortCategory GetSortCategory(string name)
		{
			SortCategory retsc = null;
			for(int i=0;i<sortCategories.Count;i++)
			{
				SortCategory sc = (SortCategory)sortCategories[i];
				if(sc.name.ToUpper() == name.ToUpper())
				{
					retsc = sc;
					break;
				}
			}
			return retsc;
		}
	}
}
