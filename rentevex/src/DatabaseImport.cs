/*
 * Scans root directories for files that match an import template and turns each one into a
 * CategoryObject node: a movie, a picture, an ID3-tagged track under an album, or a generic item.
 * These nodes hang in a tree rooted at the given database object. Import drives the run:
 * ImportPath queues candidate paths recursively, ImportFilesToDb builds nodes through
 * ImportFileIntoDB and AddContainerToDB, then the tree is sorted, optionally merged or regrouped,
 * given covers and stills, rendered into a collage and saved. The option flags set in the
 * constructor choose each file's branch. saveDirectoryStructure is shared state that some branches
 * switch on around AddContainerToDB calls.
 */
using System;
using Shell32;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Management;
using System.Runtime.Remoting;
using System.Text.RegularExpressions;
using System.Web.UI;

namespace rentevex
{
public class DatabaseImport
{
	/// <summary>
	/// Matches the signature of SetLabelText so the label update can be posted to the dialog's
	/// thread with BeginInvoke.
	/// </summary>
	public delegate void myMethodDelegate(string text);
	/// <summary>
	/// Stores the text in statusLabelstring and then shows it on the setup dialog. With an
	/// ImportStatus and a visible dialog the update is queued asynchronously, so an import running
	/// on another thread never sets the label itself; otherwise the label is set directly on the
	/// calling thread.
	/// </summary>
	public void SetStatus(string text)
	{
		statusLabelstring = text;
		if(importStatus != null && control.setupDialog.Visible)
		{
			myMethodDelegate d = new myMethodDelegate(control.setupDialog.importStatus.SetLabelText);
			object[] prms = {text};
			control.setupDialog.importStatus.BeginInvoke(d,prms);
		}
		else
		{
			control.setupDialog.importStatus.SetLabelText(text);
		}
	}

	/// <summary>
	/// Returns the list object itself, not a copy; after Import it is the list returned by
	/// RemoveIfNotInList.
	/// </summary>
	public ArrayList GetFilesToImport()
	{
		return filesToImport;
	}
	/// <summary>
	/// Holds the last status text even when no dialog is showing it.
	/// </summary>
	public string statusLabelstring = "";
	private CategoryObject db;
	private ArrayList paths;
	/// <summary>
	/// Full paths queued by ImportPath; an entry may be a file or a whole directory, and each
	/// becomes one FileInfo in ImportFilesToDb.
	/// </summary>
	private ArrayList filesToImport = new ArrayList();
	/// <summary>
	/// Playlist files found during the scan; M3UOrderFix uses them to order the children of each
	/// playlist's folder.
	/// </summary>
	private ArrayList m3ufiles = new ArrayList();
	Control control = null;
	ImportTemplate importTemplate = null;
	public bool multialbumdirectory=false;
	public bool id3tagged = false;
	public bool usedirectorystructure=false;
	/// <summary>
	/// When true, AddContainerToDB builds folder nodes up to a root; when false, nodes go straight
	/// under db.
	/// </summary>
	public bool saveDirectoryStructure=false;
	public bool importpictures=false;
	public bool importmovies=false;
	ImportStatus importStatus=null;
	/// <summary>
	/// Reads the template options. "id3" routes audio through tag parsing, "picture" enables
	/// picture import and directory mirroring, and "movies" enables movie import and sets
	/// folderitem to "item" on the shared template object itself. Other option strings are ignored.
	/// The template must not be null, while db is only checked here before its template name is
	/// set.
	/// </summary>
	public DatabaseImport(CategoryObject db, ArrayList paths, ImportTemplate it, ImportStatus status, Control control)
	{
		this.control = control;
		if(status != null)
		{
			importStatus = status;
		}
		importTemplate = it;
		this.db = db;
		this.paths = paths;
		if(db !=null)
		db.template = it.name;
		ArrayList options = it.GetOptions();
		for(int j = 0; j < options.Count; j++)
		{
			string option = (string)options[j];
			if(option == "id3")
				id3tagged = true;
			else if(option == "picture")
			{
				importpictures = true;
				saveDirectoryStructure = true;
			}
			else if(option == "movies")
			{
				importmovies = true;
				importTemplate.folderitem = "item";
			}
		}
	}
	public void SetTemplate()
	{
	}

	/// <summary>
	/// Runs only the picture cover pass on the existing tree; the control argument is not used, the
	/// stored field is.
	/// </summary>
	public void ImportPicFix(Control control)
	{
		MultiPictureCoverFix();
	}
	/// <summary>
	/// The order of steps matters: every root is scanned before reconciliation, nodes exist before
	/// sorting and regrouping, covers are filled before the collage reads them, and the database is
	/// saved before the UI is reset.
	/// </summary>
	public void Import(Control control)
	{
		// Creating and closing the file truncates debug.txt in the application directory at the
		// start of each run.
		FileStream fs = File.Open(Control.GetCurrentDirectory() + "/debug.txt",FileMode.Create);
		fs.Close();

		for(int i=0;i<paths.Count;i++)
		{
			string temppath = (string)paths[i];
			// Passing false means a folder holding several matching files under folderitem "item"
			// is queued as a single directory entry.
			ImportPath(temppath, false);
		}

		SetStatus("Status: Looking for changes........");

		// The returned list replaces the queue, so only the entries RemoveIfNotInList keeps are
		// imported below.
		filesToImport = db.RemoveIfNotInList(filesToImport,db.categoryObjects,paths);
		// The scan summary is kept so it can be shown at the end instead of the plain completion
		// text.
		string s = ImportFilesToDb(filesToImport);		

		SetStatus("Status: Initializing sort........");
		SetStatus("Status: Sorting........");

		db.SortCategory(db.sortorder);

		// Four parameters carry DVD Profiler settings. param0 "none" skips the merge, and "all"
		// passes true as newdb; parameters 1 to 3 go to LoadDVDProfilerMovies in order. After the
		// merge, RemoveOfflineMovies is given the current online flat list, and the tree is sorted
		// again.
		if(importTemplate.parameters.Count == 4)
		{
			string param0 = (string)importTemplate.parameters[0];
			string param3 = (string)importTemplate.parameters[3];
			string param1 = (string)importTemplate.parameters[1];
			string param2 = (string)importTemplate.parameters[2];
			if(param0 != "none")
			{
				bool newdb = false;
				if(param0 == "all")
					newdb = true;
				SetStatus("Status: DVD Profiler");
				ArrayList dvdlist = control.LoadDVDProfilerMovies(param1,param2,param3);
				db.UpdateObjects(dvdlist,newdb);
				
				ArrayList ol = db.GetOnlineFlatList();
				db.RemoveOfflineMovies(db.categoryObjects,ol);
				SetStatus("Status: Sorting........");
				db.SortCategory(db.sortorder);
			}
		}

		// With ID3 import, a single template parameter chooses a regrouping: "artist:album"
		// rebuilds the top level as one node per artist, "directory" retypes folders as albums,
		// and "genre:artist:album" builds genre, artist and album levels.
		if(importTemplate.parameters.Count == 1 && id3tagged)
		{
			string param0 = (string)importTemplate.parameters[0];

			if(param0 == "artist:album")
			{
				ArrayList oplist = new ArrayList();
				oplist.Add("artist");
				SortOptions sortoptions = new SortOptions(oplist,db);
				// SortOptions is built from db before its children are cleared, and the loop takes
				// the album objects back from the sort category, so these two steps must stay in
				// this order.
				db.categoryObjects.Clear();
				SortCategory arrsort = sortoptions.GetSortCategory("artist");
				for(int amc = 0; amc< arrsort.sortCategoryObjects.Count; amc++)
				{
					SortCategoryObject sorto = (SortCategoryObject)arrsort.sortCategoryObjects[amc];
					CategoryObject newamc =new CategoryObject();
					newamc.display = sorto.val;
					newamc.type="album";
					newamc.SetSetting("artist",sorto.val);
					for(int j=0;j<sorto.categoryObjects.Count;j++)
					{
						CategoryObject co = (CategoryObject)sorto.categoryObjects[j];
						// Albums show their album name under an artist node. Albums whose name
						// contains "Other Albums" are not attached, but they can still supply the
						// artist's cover because the cover check sits outside that test.
						co.display = co.GetStringSetting("albumname");
						if(co.display.IndexOf("Other Albums") == -1 )
							newamc.AddCategoryObject(co);
						if(newamc.coverArtFile == "")
							newamc.coverArtFile = co.coverArtFile;
					}
					// An artist whose albums were all left out gets no node.
					if(newamc.categoryObjects.Count>0)
					db.AddCategoryObject(newamc);
				}
			}
			else if(param0 == "directory")
			{
				FixDirectoryToAlbum(db.categoryObjects);
			}
			else if(param0 == "genre:artist:album")
			{
				ArrayList oplist = new ArrayList();
				oplist.Add("genre");
				oplist.Add("artist");
				SortOptions sortoptions = new SortOptions(oplist,db);
				db.categoryObjects.Clear();
				SortCategory arrsort = sortoptions.GetSortCategory("genre");
				for(int amc = 0; amc< arrsort.sortCategoryObjects.Count; amc++)
				{
					SortCategoryObject sorto = (SortCategoryObject)arrsort.sortCategoryObjects[amc];
					CategoryObject genreco =new CategoryObject();
					genreco.display = sorto.val;
					genreco.type="album";
					genreco.SetSetting("genre",sorto.val);
					// The genre node is added to db before it is filled, so it stays even if no
					// artist is added under it.
					db.AddCategoryObject(genreco);
					// Holds upper-cased artist names already placed under this genre, so each
					// artist appears once per genre regardless of case; "Abba" and "ABBA" share
					// one node.
					ArrayList al = new ArrayList();

					for(int j=0;j<sorto.categoryObjects.Count;j++)
					{
						CategoryObject co = (CategoryObject)sorto.categoryObjects[j];
						string art = co.GetStringSetting("artist");
						CategoryObject artistco=new CategoryObject();
						artistco.display=art;
						artistco.SetSetting("artist",art);
						artistco.type="album";
						if(al.IndexOf(art.ToUpper()) == -1)
						{
							al.Add(art.ToUpper());
							genreco.AddCategoryObject(artistco);
							// For a newly seen artist, every album in the artist grouping with
							// that name is attached, whatever its genre, so an artist found under
							// two genres carries all their albums under both.
							SortCategory artistsort = sortoptions.GetSortCategory("artist");
							for(int p=0;p<artistsort.sortCategoryObjects.Count;p++)
							{
								SortCategoryObject sort2 = (SortCategoryObject)artistsort.sortCategoryObjects[p];
								if(sort2.val.ToUpper() == art.ToUpper())
								{
									for(int k=0;k<sort2.categoryObjects.Count;k++)
									{
										CategoryObject co2 = (CategoryObject)sort2.categoryObjects[k];
										co2.display = co2.GetStringSetting("albumname");
										artistco.AddCategoryObject(co2);
										if(artistco.coverArtFile == "")
											artistco.coverArtFile = co2.coverArtFile;
									}
								}
							}
						}
						// The genre cover comes from the first album in that genre that has one.
						if(genreco.coverArtFile == "")
							genreco.coverArtFile = co.coverArtFile;
					}
				}
			}
		}

		SetStatus("Status: Assigning........");

		// With a main control present the database is handed to it; otherwise each category whose
		// dbname matches receives it.
		if(control.maincontrol != null)
			control.maincontrol.AddDatabase(db);
		else
		{
			for(int c = 0; c<control.categories.Count; c++)
			{
				Category cat = (Category)control.categories[c];
				if(cat.dbname == db.dbname)
					cat.SetDB(db);
			}
		}

		SetStatus("Status: Updating covers........");
		UpdateCovers(db);

		SetStatus("Status: Updating stills........");
		UpdateStills(db);
		// Runs after UpdateCovers so that the coverArtFile values the collage filters on are
		// already set.
		CreateCollage(this.control,db);
		SaveDB();
		if(s != "")
			SetStatus(s);
		else 
			SetStatus("Status: Complete......");
		// Sets the bar to 1 of 1 to show the run as finished.
		if(importStatus != null)
			importStatus.SetProgressBarMax(1);
		if(importStatus != null)
			importStatus.SetProgressBarValue(1);
		
		if(importStatus != null)
		{
			importStatus.EnableClose();
		}

		// Rebuilds the categories for this database and forces a repaint so the new tree is shown.
		control.ResetCategories(db.dbname);
		control.currentForm.Invalidate();

	}

	/// <summary>
	/// Draws four cover images into a 500 by 500 PNG named after the database in the skin's buttons
	/// folder. The tree is flattened and tracks, folders and objects without cover art are dropped.
	/// With more than four left, up to 100 random draws pick distinct objects that have an image;
	/// with exactly four, all are used. Fewer than four chosen objects means nothing is drawn or
	/// saved.
	/// </summary>
	public static void CreateCollage(Control control, CategoryObject db)
	{

		string collagePath = control.skinDir+"buttons/collage-" + db.dbname + ".png";

		{
			ArrayList coList = new ArrayList();
			ArrayList imgUrlList = new ArrayList();
			ArrayList flatList = new ArrayList();
			db.GetFlatList(flatList,db);
			for(int j=0;j<flatList.Count;j++)
			{
				CategoryObject co = (CategoryObject)flatList[j];
				if(co.type == "track" || co.type == "folder" || co.coverArtFile == "")
				{
					// Removing while walking forward shifts the next item into slot j, so j is
					// stepped back to avoid skipping it.
					flatList.Remove(co);
					j--;
				}
			}

			if(flatList.Count > 4)
			{
				Random rnd = new Random();
				int infiniteloop = 0;
				// The cap of 100 draws ends the loop even when few distinct objects have images;
				// the collage is drawn only if four were collected.
				while(coList.Count <4 && infiniteloop<100)
				{
					int randomIndex = rnd.Next(0,flatList.Count-1);
					CategoryObject cor = (CategoryObject)flatList[randomIndex];
					if(cor.HasImage())
					{
						if(coList.IndexOf(cor) == -1)
							coList.Add(cor);
					}
					infiniteloop++;
				}
			}
			else if(flatList.Count == 4)
			{
				coList.AddRange(flatList);
			}
			if(coList.Count == 4)
			{
				// Each image is half the bitmap minus two margins: 500 / 2 = 250, and 250 - 2 * 5
				// = 240, so a 240-pixel image sits in each 250-pixel quadrant.
				int bitsize = 500;
				int size = bitsize/2;
				int boundry = 5;
				size -=(2*boundry);
				Rectangle imageSize = new Rectangle(0,0,size,size);
				Bitmap bmp = new Bitmap(bitsize,bitsize);
				Graphics g = Graphics.FromImage(bmp);
				Random rnd = new Random();

				// Quadrants are drawn in the order top-right, top-left, bottom-right, bottom-left,
				// and later images cover earlier ones where they overlap. Each quadrant index also
				// selects the coList entry with the same index.
				ArrayList drawList = new ArrayList();
				drawList.Add(1);
				drawList.Add(0);
				drawList.Add(3);
				drawList.Add(2);

				// This brush fills the shadow rectangle beneath each image.
				SolidBrush brush2 = new SolidBrush(Menu.HexToColor("96000000"));

				for(int i=0;i<drawList.Count;i++)
				{
					int drawIndex = (int)drawList[i];
					// Every image is shifted toward the others: quadrant 0 moves right by 10% (50
					// px), quadrant 1 moves down, quadrant 2 up and quadrant 3 left, each by 20%
					// (100 px).
					int moveamount = (int)(bitsize*0.20); 
					rnd = new Random();
					if(drawIndex == 0)
					{
						moveamount = (int)(bitsize*0.10); 
						CategoryObject cor = (CategoryObject)coList[0];
						ImageArea ia = cor.GetNormalImageArea(control,imageSize);
						Image corImage = ia.image;
						Rectangle r = new Rectangle(0,0,size,size);
						r.Offset(moveamount,0);
						// The shadow starts at the image rectangle moved by the margin plus the
						// shadow offset from ImageArea, takes the shadow's size, and is painted
						// first so the image lies over it.
						Rectangle shadowRect = new Rectangle(r.X,r.Y,r.Width,r.Height);
						shadowRect.Offset(boundry+ia.shadow.X,boundry+ia.shadow.Y);
						shadowRect.Width = ia.shadow.Width;
						shadowRect.Height = ia.shadow.Height;
						g.FillRectangle(brush2,shadowRect);
						g.DrawImage(corImage,r);
						corImage.Dispose();
						corImage = null;
					}
					else if(drawIndex == 1)
					{
						CategoryObject cor = (CategoryObject)coList[1];
						ImageArea ia = cor.GetNormalImageArea(control,imageSize);
						Image corImage = ia.image;
						Rectangle r = new Rectangle(size,0,size,size);
						r.Offset(0,moveamount);
						Rectangle shadowRect = new Rectangle(r.X,r.Y,r.Width,r.Height);
						shadowRect.Offset(boundry+ia.shadow.X,boundry+ia.shadow.Y);
						shadowRect.Width = ia.shadow.Width;
						shadowRect.Height = ia.shadow.Height;
						g.FillRectangle(brush2,shadowRect);
						g.DrawImage(corImage,r);
						corImage.Dispose();
						corImage = null;
					}
					else if(drawIndex == 2)
					{
						CategoryObject cor = (CategoryObject)coList[2];
						ImageArea ia = cor.GetNormalImageArea(control,imageSize);
						Image corImage = ia.image;
						Rectangle r = new Rectangle(0,size,size,size);
						r.Offset(0,moveamount*-1);
						Rectangle shadowRect = new Rectangle(r.X,r.Y,r.Width,r.Height);
						shadowRect.Offset(boundry+ia.shadow.X,boundry+ia.shadow.Y);
						shadowRect.Width = ia.shadow.Width;
						shadowRect.Height = ia.shadow.Height;
						g.FillRectangle(brush2,shadowRect);
						g.DrawImage(corImage,r);
						corImage.Dispose();
						corImage = null;
					}
					else if(drawIndex == 3)
					{
						CategoryObject cor = (CategoryObject)coList[3];
						ImageArea ia = cor.GetNormalImageArea(control,imageSize);
						Image corImage = ia.image;
						Rectangle r = new Rectangle(size,size,size,size);
						r.Offset(moveamount*-1,0);
						Rectangle shadowRect = new Rectangle(r.X,r.Y,r.Width,r.Height);
						shadowRect.Offset(boundry+ia.shadow.X,boundry+ia.shadow.Y);
						shadowRect.Width = ia.shadow.Width;
						shadowRect.Height = ia.shadow.Height;
						g.FillRectangle(brush2,shadowRect);
						g.DrawImage(corImage,r);
						corImage.Dispose();
						corImage = null;
					}
				}
				g.Dispose();
				// The bitmap is saved before the control is asked to check for image button
				// changes, so the new collage file is already on disk.
				Control.SaveImageToPng(bmp,100,collagePath);
				bmp.Dispose();
				bmp = null;
				control.CheckForImageButtonChanges();
			}
		}
	}
	/// <summary>
	/// Turns every "folder" node into an "album" at all depths, recursing into children of any
	/// type.
	/// </summary>
	void FixDirectoryToAlbum(System.Collections.ArrayList al)
	{
		for(int j=0;j<al.Count;j++)
		{
			CategoryObject subco = (CategoryObject)al[j];
			if(subco.type == "folder")
			{
				subco.type = "album";
			}
			FixDirectoryToAlbum(subco.categoryObjects);

		}

	}
	/// <summary>
	/// Walks the tree depth-first, skipping tracks. An album without a cover takes its first
	/// child's embedded ID3v2 picture, recorded as "id3v2:" plus the path. Other cover-less nodes
	/// search their directory or file location. Childless offline nodes look for a folder under
	/// "offline" whose name matches the display text through IsMatch.
	/// </summary>
	void UpdateCovers(CategoryObject co)
	{
		if(co.type != "track")
		{
			// An album without a cover never reaches the directory search below, because this
			// branch takes it even when the first track has no tag picture.
			if(co.coverArtFile == "" && co.type == "album")
			{
				if(co.categoryObjects.Count >0)
				{
					CategoryObject cotrack = (CategoryObject)co.categoryObjects[0];
					if(CategoryObject.HasD3V2Cover(cotrack.parameter))
					{
						co.coverArtFile = "id3v2:"+cotrack.parameter;
					}
				}

			}
			else if(co.coverArtFile == "" && Directory.Exists(co.parameter))
			{
				// The image stream is closed after the cover changes.
				co.coverArtFile = GetCoverArt(co.parameter);
				co.CloseImageStream();
			}
			else if(co.coverArtFile == "" && File.Exists(co.parameter))
			{
				co.coverArtFile = GetCoverArt(co.parameter);
				co.CloseImageStream();
			}
			else if(co.coverArtFile.IndexOf("cache") != -1)
			{
			}

			if(co.categoryObjects.Count > 0)
			{
				for(int i = 0; i < co.categoryObjects.Count; i++)
				{
					UpdateCovers((CategoryObject)co.categoryObjects[i]);
				}
			}
			else if(co.offline == true)
			{
				string path = Control.GetCurrentDirectory()+"/offline/";
				if(Directory.Exists(path))
				{
					DirectoryInfo di = new DirectoryInfo(path);
					DirectoryInfo[] dis = di.GetDirectories();
					for(int i=0;i<dis.Length;i++)
					{
						DirectoryInfo ditmp = dis[i];
						if(IsMatch(ditmp.Name,co.display) == true)
						{
							co.coverArtFile = GetCoverArt(ditmp.FullName);
							co.CloseImageStream();
							break;
						}
					}
					
				}
			}
		}
	}

	/// <summary>
	/// Compares names ignoring case and punctuation. For example, "Star Wars: Episode I" and
	/// "STAR_WARS-EPISODE.I" both reduce to "STARWARSEPISODEI" and match.
	/// </summary>
	public static bool IsMatch(string name1, string name2)
	{
		name1 = name1.ToUpper();
		name2 = name2.ToUpper();
		if(FixMatch(name1) == FixMatch(name2))
			return true;
		else return false;
	}

	private static string FixMatch(string tmp)
	{
		tmp = tmp.Replace(":","");
		tmp = tmp.Replace(" ","");
		tmp = tmp.Replace(".","");
		tmp = tmp.Replace(",","");
		tmp = tmp.Replace("-","");
		tmp = tmp.Replace("*","");
		tmp = tmp.Replace("?","");
		tmp = tmp.Replace("_","");
		tmp = tmp.Replace(" ","");
		return tmp;
	}
	/// <summary>
	/// Calls SetStills with the cover extension list on each node that is not a picture or a track,
	/// then recurses into its children.
	/// </summary>
	void UpdateStills(CategoryObject co)
	{
		if(co.type != "picture" && co.type != "track")
		{
			co.SetStills(importTemplate.GetCoverartExtentions());
			if(co.categoryObjects.Count > 0)
			{
				for(int i = 0; i < co.categoryObjects.Count; i++)
				{
					UpdateStills((CategoryObject)co.categoryObjects[i]);
				}
			}
		}
	}
	/// <summary>
	/// Sets the progress maximum to the entry count and imports each entry as a FileInfo;
	/// directories are included, and ImportFileIntoDB tells them apart. Ignore masks are tested
	/// only when the template defines any. Playlist ordering and picture covers are fixed only
	/// after all nodes exist.
	/// </summary>
	public string ImportFilesToDb(ArrayList files)
	{
		if(importStatus != null)
			importStatus.SetProgressBarMax(files.Count);

		string temp="";
		DateTime newtime = DateTime.Now;
		bool checkForIgnore = false;
		ArrayList ignoreMasks = importTemplate.GetIgnoreMasks();		
		if(ignoreMasks.Count>0)
			checkForIgnore = true;
		for(int i = 0;i < files.Count ; i++)
		{
			FileInfo fi = new FileInfo((string)files[i]);

			if(importStatus != null)
				importStatus.SetProgressBarValue(i+1);
			SetStatus("Status: Scanning"+temp+"\r\nFile: "+(i+1)+" of "+files.Count+"\r\nName: "+fi.FullName);
			if(checkForIgnore == true)
			{
				if(IgnoreMatch(fi) == false)
					ImportFileIntoDB(fi);
			}
			else
				ImportFileIntoDB(fi);
			// Adds one dot per file and starts over after 41, giving a moving indicator in the
			// status text.
			temp+=".";
			if(temp.Length > 40)
				temp = "";
		}
		M3UOrderFix();
		MultiPictureCoverFix();
		TimeSpan tstemp = DateTime.Now.Subtract(newtime);
		// The count covers every queued entry, including ignored ones; the time shows only the
		// hours, minutes and seconds components of the elapsed span.
		return "Status: Scan Completed\r\nFiles Imported: "+ files.Count+"\r\nTime: ("+tstemp.Hours+"hrs "+tstemp.Minutes+"min "+tstemp.Seconds+"sec)";
	}

	private void MultiPictureCoverFix()
	{
		if(importpictures)
		{
			FixMultiPictureCovers(db.categoryObjects,control);
		}
	}

	/// <summary>
	/// Recurses post-order so children get their covers before their parent. Only nodes that have
	/// children, and whose cover is empty or lies under "/cache/", get a freshly built cache
	/// picture; leaves are not touched.
	/// </summary>
	public static void FixMultiPictureCovers(ArrayList categoryObjects, Control control)
	{
		for(int i = 0; i < categoryObjects.Count; i++)
		{
			CategoryObject tempCO = (CategoryObject)categoryObjects[i];
			if(tempCO.categoryObjects.Count != 0)
			{
				FixMultiPictureCovers(tempCO.categoryObjects,control);
				if(tempCO.coverArtFile == "" || tempCO.coverArtFile.IndexOf("/cache/") != -1)
					tempCO.coverArtFile = Setup.CreateCategoryCachePicture(tempCO,control,false);
			}
		}
	}
	/// <summary>
	/// For each playlist, finds the node for the playlist's folder and resets every child's
	/// sortindex to 0. A child then takes the 1-based position of the first playlist line contained
	/// in its parameter. For example, a second line "02 - b.mp3" gives ".../02 - b.mp3" a sortindex
	/// of 2, and unlisted children stay at 0.
	/// </summary>
	private void M3UOrderFix()
	{
		for(int i = 0; i < m3ufiles.Count; i++)
		{
			string val = (string)m3ufiles[i];
			FileInfo fi = new FileInfo(val);
			ArrayList keys = this.GetM3USort(fi);
			string key = fi.DirectoryName;

			CategoryObject temp = db.GetCatObjByParameter(fi.DirectoryName);
			if(temp != null)
			{
				for(int j = 0; j < temp.categoryObjects.Count; j++)
				{
					CategoryObject child = (CategoryObject)temp.categoryObjects[j];
					child.sortindex = 0;
					for(int k = 0; k < keys.Count; k++)
					{
						string keyval = (string)keys[k];
						if(child.parameter.IndexOf(keyval) != -1)
						{
							child.sortindex = k+1;
							break;
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Returns the playlist lines in file order. A "#EXTM3U" header is skipped only on the first
	/// line, and every "#EXTINF:" line is dropped; any other line, blank ones included, is kept.
	/// </summary>
	public ArrayList GetM3USort(FileInfo fi)
	{
		ArrayList values = new ArrayList();
		StreamReader sr = fi.OpenText();
		string str = sr.ReadLine();
		if(str == "#EXTM3U")
			str = sr.ReadLine();
		while(str != null)
		{
			if(str.StartsWith("#EXTINF:") == false)
			{
				values.Add(str);
			}
			str = sr.ReadLine();
		}
		sr.Close();
		return values;

	}
	/// <summary>
	/// When mirroring, finds the node for the directory. If none exists, it creates a "folder" node
	/// with cover, date and name settings, puts con under it, and repeats with the parent
	/// directory. The chain grows upward until an existing node or a root is reached, since a root
	/// resolves to db. Without mirroring, con goes straight under db.
	/// </summary>
	void AddContainerToDB(CategoryObject con, string parameter)
	{
		if(saveDirectoryStructure)
		{
			DirectoryInfo di = new DirectoryInfo(parameter);
			CategoryObject parent = GetCatObjByParameter(di.FullName);
			if(parent == null)
			{

				parent = new CategoryObject();
				parent.parameter = di.FullName;
				parent.type="folder";
				parent.coverArtFile = GetCoverArt(di.FullName);

				DirectoryInfo newdi = new DirectoryInfo(di.FullName);
				parent.display = newdi.Name;
				parent.SetSetting("date",newdi.CreationTime.ToString("F"));
				parent.SetSetting("name",newdi.Name);
				parent.SetSetting("directory",newdi.Name);
				bool addtodb =true;
				if(id3tagged)
				{
					bool hasDir =false;
					if(importTemplate.parameters.Count == 1)
					{
						if((string)importTemplate.parameters[0] == "directory")
							hasDir = true;
					}
					// In ID3 "directory" mode, an album that already stands for this directory
					// serves as the folder node itself, instead of being wrapped in a second node
					// for the same path.
					if(hasDir && con.parameter == parameter)
					{
						parent = con;
						addtodb = false;
					}

				}
				if(addtodb)
				parent.AddCategoryObject(con);
				AddContainerToDB(parent,di.Parent.FullName);
			}
			else
			{
				parent.AddCategoryObject(con);
			}
		}
		else
		{
			db.AddCategoryObject(con);
		}

	}
	/// <summary>
	/// A path equal to a root, ignoring case, maps to db itself; any other path is looked up in the
	/// tree.
	/// </summary>
	CategoryObject GetCatObjByParameter(string parameter)
	{
		CategoryObject parent = null;
		for(int i=0;i<paths.Count;i++)
		{
			string path = (string)paths[i];
			if(path.ToUpper() == parameter.ToUpper())
			{
				parent = db;
				break;
			}
		}
		if(parent == null)
			parent = db.GetCatObjByParameter(parameter);

		return parent;
	}
	/// <summary>
	/// The path is made relative by removing each configured root and given a leading slash
	/// before the masks run.
	/// </summary>
	void SetMetaInfo(CategoryObject co)
	{
		// Directories get a trailing slash before the roots are removed. Masks are then tried in
		// order with right-to-left, case-insensitive matching, and only the first mask that
		// matches is used. Its groups are copied into settings under their group names, and a
		// group called "name" also sets the display text. For example, "/media/films/Alien" with
		// root "/media/films" becomes "/Alien" before matching.
		string s = co.parameter;
		if(Directory.Exists(s) == true )
		{
			if(s.EndsWith("/") == false)
				s += "/";
		}
		for(int j=0;j<paths.Count;j++)
		{
			string tempPath = (string)paths[j];
			s = s.Replace(tempPath,"");
		}
		if(s.StartsWith("/") == false)
			s = "/" + s;

		ArrayList regularMasks = importTemplate.GetMasks();
		for(int j=0;j<regularMasks.Count;j++)
		{
			string mask = (string)regularMasks[j];
			Regex r = new Regex(mask,System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.RightToLeft);
			Match m = r.Match(s);
			if(m.Success)
			{
				if(m.Value.Length > 0)
				{
					if(m.Groups.Count > 1)
					{
						for(int x=1;x<m.Groups.Count;x++)
						{
							string name = r.GroupNameFromNumber(x);
							string val = m.Groups[x].Value;							
							co.SetSetting(name,val);
							if(name == "name")
							{
								co.display = val;
							}

						}
					}
				}
				break;
			}
		}
	}
	/// <summary>
	/// Normalizes the path the same way SetMetaInfo does. Only the first matching ignore mask
	/// counts, and it excludes the file only when its match is non-empty and the mask has at least
	/// one capture group.
	/// </summary>
	bool IgnoreMatch(FileInfo file)
	{
		bool returnval = false;
		string s = file.FullName;
		if(Directory.Exists(s) == true )
		{
			if(s.EndsWith("/") == false)
				s += "/";
		}
		for(int j=0;j<paths.Count;j++)
		{
			string tempPath = (string)paths[j];
			s = s.Replace(tempPath,"");
		}
		if(s.StartsWith("/") == false)
			s = "/" + s;
		ArrayList regularMasks = importTemplate.GetIgnoreMasks();
		for(int j=0;j<regularMasks.Count;j++)
		{
			string mask = (string)regularMasks[j];
			Regex r = new Regex(mask,System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.RightToLeft);
			Match m = r.Match(s);
			if(m.Success)
			{
				if(m.Value.Length > 0)
				{
					if(m.Groups.Count > 1)
					{
						for(int x=1;x<m.Groups.Count;x++)
						{
							string name = r.GroupNameFromNumber(x);
							string val = m.Groups[x].Value;							
							returnval = true;
						}
					}
				}
				break;
			}
		}
		return returnval;
	}
	/// <summary>
	/// True when the parameter equals a root ignoring case; the comparison is exact, so a trailing
	/// separator counts as a difference.
	/// </summary>
	public bool IsAPath(string parameter)
	{
		bool retval = false;
		for(int i=0;i<paths.Count;i++)
		{
			string path = (string)paths[i];
			if(path.ToUpper() == parameter.ToUpper())
			{
				retval = true;
			}
		}
		return retval;
	}
	/// <summary>
	/// Splits the path at the last '/' or '\' and asks the Windows shell for two detail columns of
	/// the file. Each value is stored, when not empty, as the "dimensions" or "taken" setting. Any
	/// exception from the shell is caught, so the picture is still imported without these settings.
	/// </summary>
	public void ReadFile(CategoryObject picture)
	{
		string f = picture.parameter;
		
		string filename = f.Substring(f.LastIndexOfAny(new char[]{'/','\\'})+1);
		string directory = f.Substring(0,f.LastIndexOfAny(new char[]{'/','\\'}));
		
		Shell32.Shell sh = new Shell32.ShellClass();
		Folder fo = sh.NameSpace(directory);
		FolderItem fi = fo.ParseName(filename);
		if (fi != null)
		{
			try
			{
				string val = fo.GetDetailsOf(fi,26);
				if(val != "")
					picture.SetSetting("dimensions",val);
				val = fo.GetDetailsOf(fi,25);
				if(val != "")
					picture.SetSetting("taken",val);
			}
			catch (Exception)
			{
			}
		}
		fi =null;
		fo = null;
		sh = null;
	}
	/// <summary>
	/// An entry can be a file or a directory, and s is the directory used to search for covers.
	/// Branches are tried in this order: movies, then pictures for existing files, then ID3 tracks,
	/// then generic items placed according to folderitem.
	/// </summary>
	public void ImportFileIntoDB(FileInfo file)
	{

		if(usedirectorystructure)
		{
		}
		string s="";
		// For files the containing folder is used.
		if(Directory.Exists(file.FullName)==false)
			s = file.DirectoryName;
		else 
			s = file.FullName;
		if(importmovies)
		{
			
			CategoryObject co = new CategoryObject();
			co.parameter = file.FullName;

			co.type = "movie";
			// Removing "VIDEO_TS" from the path lets a DVD folder's cover be searched for in the
			// title folder above it.
			co.coverArtFile = GetCoverArt(s.Replace("VIDEO_TS",""));
			SetMetaInfo(co);
			if(co.GetStringSetting("name") != "")
				co.display = co.GetStringSetting("name");
			co.SetSetting("title",co.display);
			string sorttitle = Control.FixTitle(co.display);
			co.SetSetting("sorttitle",sorttitle);
			
			CategoryObject parent = null;
			DirectoryInfo di = null;
			if(file.DirectoryName != null)
				di = new DirectoryInfo(file.DirectoryName.Replace("VIDEO_TS",""));
			else
				di = new DirectoryInfo(file.FullName);
			// The movie stands for its folder di, so it is placed under the node for di's parent,
			// or under db when di is itself a root.
			if(IsAPath(di.FullName))
				parent = db;
			else
			{
				if(di.Parent != null)
					parent = GetCatObjByParameter(di.Parent.FullName);
				else
					parent = db;
			}


			if(parent == null)
			{
				// Mirroring is switched on only for this call, so the missing folder chain is
				// built and later entries are unaffected.
				saveDirectoryStructure = true;
				AddContainerToDB(co,di.Parent.FullName);
				saveDirectoryStructure = false;
			}
			else 
				parent.AddCategoryObject(co);
		}
		else
		{
			if(importpictures && file.Exists)
			{
				CategoryObject co = new CategoryObject();
				co.parameter = file.FullName;
				co.display = file.Name.Replace(file.Extension,"");
				co.coverArtFile = file.FullName;
				co.type = "picture";
				co.SetSetting("date",file.CreationTime.ToString("F"));
				co.SetSetting("name",co.display);
				co.SetSetting("filename",file.Name.Replace(file.Extension,""));

				// A generated cache picture replaces the file path set earlier as the cover.
				co.coverArtFile = Setup.CreateCategoryCachePicture(co,control,false);
				this.ReadFile(co);

				CategoryObject parent = GetCatObjByParameter(file.DirectoryName);
				if(parent == null)
				{
					AddContainerToDB(co,file.DirectoryName);
				}
				else 
					parent.AddCategoryObject(co);


			}
			else if(id3tagged)
			{
				bool hasDir =false;
				if(importTemplate.parameters.Count == 1)
				{
					if((string)importTemplate.parameters[0] == "directory")
					{
						hasDir = true;
					}
				}

				AudioFile track = new AudioFile(file);
				CategoryObject trackco = new CategoryObject(track.title,false);
				
				trackco.parameter = track.location;
				trackco.type= "track";
				trackco.SetSetting("tracknumber",track.GetTrackString());
				trackco.SetSetting("trackname",track.title);
				trackco.SetSetting("trackfilename",track.filename);
				trackco.SetSetting("artist",track.artist);
				if(track.composer != "")
					trackco.SetSetting("composer",track.composer);
				if(track.lyricist != "")
					trackco.SetSetting("lyricist",track.lyricist);
				if(track.albumsort != "")
					trackco.SetSetting("albumsort",track.albumsort);
				if(track.titlesort != "")
					trackco.SetSetting("titlesort",track.titlesort);
				if(track.originalyear != "")
					trackco.SetSetting("originalyear",track.originalyear);
				if(track.performersort != "")
					trackco.SetSetting("performersort",track.performersort);
				if(track.originalartist != "")
					trackco.SetSetting("originalartist",track.originalartist);
				if(track.mood != "")
					trackco.SetSetting("mood",track.mood);
				if(track.comment != "")
					trackco.SetSetting("comments",track.comment);

				CategoryObject parenco =null;

				bool fillco = false;
				// With folderitem "id3folderignore", albums are keyed by the tag text "Artist -
				// Album" instead of the folder. Tracks from different folders with the same tags
				// then share one album, and directory mode is turned off.
				string fillco2 = track.artist +" - "+track.albumName;
				if(importTemplate.folderitem == "id3folderignore")
				{
					fillco = true;
					hasDir = false;
					parenco = db.GetCatObjByParameter(fillco2);
				}
				else
					parenco = db.GetCatObjByParameter(file.DirectoryName);
				if(parenco == null)
				{
					{
						parenco = new CategoryObject();
							parenco.type="album";
						parenco.coverArtFile = "";
						// Tag-keyed albums use the track's embedded picture when startpos is not
						// -1. Folder albums look for an image file first and use the tag picture
						// only as a fallback.
						if(fillco)
						{
							parenco.parameter = fillco2;
							if(track.startpos != -1)
								parenco.coverArtFile = "id3v2:"+track.location;
						}
						else
						{
							parenco.parameter = file.DirectoryName;
							parenco.coverArtFile = GetCoverArt(file.FullName);
							if(parenco.coverArtFile == "")
							{
								if(track.startpos != -1)
									parenco.coverArtFile = "id3v2:"+track.location;
							}

						}
						if(hasDir)
							saveDirectoryStructure = true;
						AddContainerToDB(parenco,parenco.parameter);
						if(hasDir)
							saveDirectoryStructure = false;
					}
				}
				parenco.AddCategoryObject(trackco);
				// The first track sets the album artist; a later track with a different artist,
				// compared ignoring case, changes it to "Various Artists". Album names are
				// compared with case, and the comparison is skipped in directory mode.
				string tempartist = parenco.GetStringSetting("artist");
				if(tempartist != "")
				{
					if(track.artist.ToUpper() != tempartist.ToUpper())
					{
						parenco.SetSetting("artist","Various Artists");
					}
				}
				else
				{
					parenco.SetSetting("artist",track.artist);
				}
				string tempalbum = parenco.GetStringSetting("albumname");
				if(tempalbum != "")
				{
					if(track.albumName != tempalbum && hasDir == false)
					{
						parenco.SetSetting("albumname","Various Albums");
					}
				}
				else
				{
					parenco.SetSetting("albumname",track.albumName);
				}
				string displaystring="";

				// The display becomes "artist / album". Tracks in mixed-artist or mixed-album
				// groups get their own tag cover, and in directory mode the display is only the
				// album name.
				tempartist = parenco.GetStringSetting("artist");
				if(tempartist != "")
				{
					parenco.display = tempartist;
					if(parenco.display == "Various Artists")
					{
						if(track.startpos != -1)
							trackco.coverArtFile = "id3v2:"+track.location;
					}
				}
				tempalbum = parenco.GetStringSetting("albumname");
				if(tempalbum != "")
				{
					if(parenco.display != "")
						parenco.display+=" / ";
					parenco.display +=tempalbum;
					displaystring+=tempalbum;
					if(displaystring == "Various Albums")
					{
						if(track.startpos != -1)
							trackco.coverArtFile = "id3v2:"+track.location;
					}
				}
				if(hasDir)
				{
					parenco.display = displaystring;
				}
				// Genre and year are overwritten by every track, so the last track imported wins.
				// The optional tags are overwritten only when the track has a value.
				parenco.SetSetting("genre",track.genre);
				parenco.SetSetting("year",track.year);
				if(track.composer != "")
					parenco.SetSetting("composer",track.composer);
				if(track.lyricist != "")
					parenco.SetSetting("lyricist",track.lyricist);
				if(track.albumsort != "")
					parenco.SetSetting("albumsort",track.albumsort);
				if(track.titlesort != "")
					parenco.SetSetting("titlesort",track.titlesort);
				if(track.originalyear != "")
					parenco.SetSetting("originalyear",track.originalyear);
				if(track.performersort != "")
					parenco.SetSetting("performersort",track.performersort);
				if(track.originalartist != "")
					parenco.SetSetting("originalartist",track.originalartist);
				if(track.comment != "")
					parenco.SetSetting("comments",track.comment);
				if(track.mood != "")
					parenco.SetSetting("mood",track.mood);
				// Runs last so that mask groups matched against the album's parameter override
				// settings and display set from tags.
				SetMetaInfo(parenco);
			}
			else
			{
				CategoryObject parent = null;
				
				CategoryObject co = new CategoryObject();
				co.parameter = file.FullName;
				DirectoryInfo di = new DirectoryInfo(file.DirectoryName);
				co.coverArtFile = GetCoverArt(file.FullName);
				SetMetaInfo(co);
				if(co.GetStringSetting("name") != "")
					co.display = co.GetStringSetting("name");
				// "item" turns mirroring on and places the entry like a movie, under the node for
				// its folder's parent; "ignore" uses the same placement without turning mirroring
				// on. Both "item" and "container" leave the flag set to true, so later entries in
				// the run also mirror. Any other folderitem value adds nothing.
				if(importTemplate.folderitem == "item" || importTemplate.folderitem == "ignore")
				{
					if(importTemplate.folderitem == "item")
						saveDirectoryStructure = true;
					parent = null;
					if(IsAPath(di.FullName))
						parent = db;
					else
					{
						if(di.Parent != null)
							parent = GetCatObjByParameter(di.Parent.FullName);
						else
							parent = db;
					}

					if(parent == null)
					{
						AddContainerToDB(co,di.Parent.FullName);
					}
					else 
						parent.AddCategoryObject(co);
				}
				else if(importTemplate.folderitem == "container")
				{
					{
						// "container" places the entry under the node for its own folder, creating
						// the folder chain when needed.
						saveDirectoryStructure = true;
						parent = GetCatObjByParameter(file.DirectoryName);
						if(parent == null)
						{
							AddContainerToDB(co,file.DirectoryName);
						}
						else 
							parent.AddCategoryObject(co);
					}
				}
			}
		}
	}
	/// <summary>
	/// Scans the directory, or a file's containing folder, for non-empty files ending in a cover
	/// extension. It keeps the last one seen, but stops early at an image with the same base name
	/// as the file, or at one whose full path contains "COVER". For example, Alien.avi stops at
	/// Alien.JPG. Files in a VIDEO_TS folder with no cover fall back to the folder above. Returns
	/// "" when nothing is found.
	/// </summary>
	public string GetCoverArt(string path)
	{
		string retVal="";
		DirectoryInfo di = null;
		if(Directory.Exists(path))
		{
			di = new DirectoryInfo(path);
		}
		else if(File.Exists(path))
		{
			FileInfo fi1 = new FileInfo(path);
			di = new DirectoryInfo(fi1.DirectoryName);
			retVal = fi1.FullName.Replace(fi1.Extension,"").ToUpper();
		}
		string found =""; 
		if(di != null)
		{
			FileInfo[] fis = di.GetFiles();
			for(int i =0;i<fis.Length;i++)
			{
				FileInfo fi = fis[i];
				string upperName = fi.FullName.ToUpper();
				string baseName = "";
				if(fi.Extension.Length != 0)
					baseName = fi.FullName.Replace(fi.Extension,"").ToUpper();
				bool isImage = false;
				ArrayList exts = importTemplate.GetCoverartExtentions();
				for(int j=0;j<exts.Count;j++)
				{
					if(upperName.EndsWith(((string)exts[j]).ToUpper()))
					{
						isImage = true;
						break;
					}
				}
				if(isImage && fi.Length != 0)
				{
					found = fi.FullName;
					string tempfile = found.ToUpper();
					if(retVal != "" && retVal == baseName)
						break;
					if(tempfile.IndexOf("COVER")!=-1)
						break;
				}				
			}
		}

		if(found == "")
		{
			if(File.Exists(path))
			{
				FileInfo fi = new FileInfo(path);
				string parent = fi.DirectoryName;
				if(parent.ToUpper().EndsWith("VIDEO_TS"))
				{
					parent = parent.Substring(0,parent.Length-"VIDEO_TS".Length);
					if(Directory.Exists(parent))
						found = GetCoverArt(parent);
				}
			}
		}
		return found;
	}
	/// <summary>
	/// Shows a status line before the root is written, since writing the XML can take a while.
	/// </summary>
	public void SaveDB()
	{
		SetStatus("Saving Database...Please wait");
		db.SaveRootToXML();
	}
	/// <summary>
	/// Recurses depth-first into subdirectories that are not hidden before reading this folder's
	/// own files. Each failure is reported in the status and written to debug.txt, and the scan
	/// goes on. Files whose names end in a template extension are collected, and ".m3u" files are
	/// also recorded for playlist ordering.
	/// </summary>
	public void ImportPath(string tempPath, bool nodir)
	{
		if(Directory.Exists(tempPath) == true)
		{
			DirectoryInfo di = new DirectoryInfo(tempPath);
			DirectoryInfo[] dis = null;
			FileInfo[] files = null;
			try
			{
				dis = di.GetDirectories("*");
			}
			catch(Exception e)
			{
				this.SetStatus("Status: "+e.ToString());
				// A relative path and a new StreamWriter overwrite the file each time, so only the
				// latest error remains.
				StreamWriter sw = new StreamWriter("debug.txt");
				sw.WriteLine("1--------");
				sw.WriteLine(tempPath);
				sw.WriteLine("---------");
				sw.WriteLine(e.ToString());
				sw.Close();
			}
			if(dis != null)
			{
				for(int x=0;x<dis.Length;x++)
				{
					DirectoryInfo newdi = dis[x];
					try
					{
						if((newdi.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
							ImportPath(newdi.FullName,nodir);
					}
					catch(Exception e)
					{
						this.SetStatus("Status: "+e.ToString());
						StreamWriter sw = new StreamWriter("debug.txt");
						sw.WriteLine("2--------");
						sw.WriteLine(newdi.FullName);
						sw.WriteLine("---------");
						sw.WriteLine(e.ToString());
						sw.Close();
					}
				}
			}
			try
			{
				files = di.GetFiles();
			}
			catch(Exception e)
			{
				this.SetStatus("Status: "+e.ToString());
				StreamWriter sw = new StreamWriter("debug.txt");
				sw.WriteLine("3--------");
				sw.WriteLine(tempPath);
				sw.WriteLine("---------");
				sw.WriteLine(e.ToString());
				sw.Close();
			}
			if(files != null)
			{
				string gottseroot="";
				ArrayList templist = new ArrayList();
				for(int q=0;q<files.Length;q++)
				{
					FileInfo fi = files[q];
					string val = fi.FullName;
					string testval = fi.FullName.ToUpper();
					ArrayList exts = importTemplate.GetExtentions();
					for(int p=0;p<exts.Count;p++)
					{
						if(testval.EndsWith(((string)exts[p]).ToUpper()))
						{
							templist.Add(val);
							if(((string)exts[p]).ToUpper() == "VIDEO_TS.IFO")
								gottseroot = val;
							break;
						}
					}
					if(testval.EndsWith(".M3U"))
					{
						m3ufiles.Add(val);
					}
				}
				// Under folderitem "item", a folder with several matches is queued as follows: its
				// VIDEO_TS.IFO file alone when present, otherwise the folder path when nodir is
				// false, or each file when nodir is true. A folder with three .avi files and no
				// VIDEO_TS.IFO therefore yields one directory entry.
				if(templist.Count > 1 && importTemplate.folderitem == "item")
				{
					if(gottseroot == "" && nodir==false)
					{
						filesToImport.Add(tempPath);
					}
					else if(gottseroot=="" && nodir==true)
					{
						for(int i=0;i<templist.Count;i++)
						{
							filesToImport.Add(templist[i]);
						}
					}
					else
						filesToImport.Add(gottseroot);
				}
				else
				{
					for(int i=0;i<templist.Count;i++)
					{
						filesToImport.Add(templist[i]);
						SetStatus("Status: Found "+filesToImport.Count+" Files\n"+templist[i]);
					}
				}
				SetStatus("Status: Found "+filesToImport.Count+" Files");
			}
		}
	}
}
}
