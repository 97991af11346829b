using System;
using System.Windows.Forms;
using System.Collections;
using System.Xml;
using System.IO;
using System.Text;

namespace rentevex
{
	/// <summary>
	/// Information about an updateable file
	/// Also checks if the current file is up to date or not
	/// </summary>
	public class XUpdate
	{

		/// <summary>
		/// Does the file need an update
		/// </summary>
		public bool update=false;
		/// <summary>
		/// Used to download correctly and download the correct version
		/// </summary>
		public string section="";
		/// <summary>
		/// Used to download correctly and download the correct version
		/// </summary>
		public string name="";
		/// <summary>
		/// Used to download correctly and download the correct version
		/// </summary>
		public string url="";
		/// <summary>
		/// Used to check the version of the local file
		/// </summary>
		public string date="";
		/// <summary>
		/// This gets displayed on screen when there is an update
		/// </summary>
		public string info="";
		/// <summary>
		/// Used to check the version of the local file
		/// </summary>
		public string file="";
		/// <summary>
		/// A plain update means to always download the file regardless if it's an update or not
		/// </summary>
		public bool plaindownload=false;
		public XUpdate()
		{

        }
		/// <summary>
		/// Maps an update section to its install folder. Sections other than quatevio and plugins
		/// yield an empty string.
		/// </summary>
		public static string GetSectionDirectory(string section)
		{
			string currentDirectory = Control.GetCurrentDirectory();
			string todir = "";
			if (section=="quatevio")
			{
				todir = currentDirectory;
			}
			else if (section=="plugins")
			{
				todir = currentDirectory + "/plugins";
			}
			else if (section=="skins")
			{
				
			}
			return todir;
		}
		/// <summary>
		/// Checks if the file is an update or not
		/// </summary>
		public void SetUpdate()
		{
			// With no file or date there is nothing to compare, so the file is always downloaded.
			if (file=="" | date=="")
			{
				update=true;
				plaindownload=true;
			}
			else
			{
				string path = GetSectionDirectory(section);
				string filename = path + "/" + file;
				if (System.IO.File.Exists(filename))
				{
					FileInfo fi = new FileInfo(filename);
					// DateTime.Parse uses the current culture and throws on text it cannot parse.
					// The result is compared with the local last-write time.
					DateTime dt = DateTime.Parse(date);
					if (dt>fi.LastWriteTime)
					{
						update=true;
					}
				}
				else
				{
					// A missing local file always counts as needing an update.
					update=true;
				}
			}
		}
	}
	/// <summary>
	/// Helper class for reading/writing the main settings to a xml file.
	/// </summary>
	public class QuateVio
	{
		/// <summary>
		/// File locations for the tracks
		/// </summary>
		public ArrayList databases = new ArrayList();
		/// <summary>
		/// Plugins that should be loaded.
		/// </summary>
		public ArrayList audioplayers = new ArrayList();
		/// <summary>
		/// Volume that the pligins last had
		/// </summary>
		public ArrayList volumes = new ArrayList();
		/// <summary>
		/// All current settings... Saved from the options menu
		/// </summary>
		public string skinName = "default";
		public bool loadhttpimages = false;
		public int monitor = 0;
		public string location = "";
		public bool sizeable = false;
		public string username = "";
		public string password = "";
		public string deamonlocation = "";
		public string deamondrive = "";
		public string webserverport = "8002";
		public string webserverpassword = "quatevio123";
		public int xmltvChannelsPerScreen = 12;
		public int xmltvHoursPerScreen = 2;
		public int slideShowSpeed = 5;
		public string startServerAddress = "";
		public bool startWebServer = false;
		public bool startInServerMode = false;
		public bool startInClientMode = false;
		public bool disablegui = false;
		public string connectServerAddress = "";
		public string speed="0";
		public bool popuphelp = true;
		public string uniqueid=""; //used to identify quatevio instance uniquely
		public string startUpScreen = "menu";
		public string offlinedrive = "";
		public bool loadrss = false;
		public bool nowplaying = true;
		public bool playButtonSounds = false;
		public bool increasesmallerresolution = true;
		public string customresolution = "";
		public string irplugin="";
		public int maxdifference=60; //max seconds two intellimarks can diverge when running as async server
		
		public bool hideaudioplayer = false;

		public bool staticmode = false;
		public bool touchscreen = false;
		public bool animations = false;

		public string videoPlayerTransparentColor="16,0,16";
		public string language="none";
		public string skintheme="default";

		public QuateVio()
		{
		}
		private string GenerateUniqueID() {
			Random r=new Random();
			string uid=""; //unique id for quatevio, will be generated after load
			for (int i=0; i<9; i++) {
				// Next's upper bound is exclusive, so each of the 9 characters is a code from 65
				// to 89.
				int num=r.Next(65,90);
				uid=uid+Convert.ToChar(num);
			}
			if (uid!="") uniqueid=uid; //in this case we have generated something, set in our property...
			return uid;
		}
		/// <summary>
		/// Read the settings from the xml file.
		/// </summary>
		public void FromXML()
		{
			// This relative name resolves against the process working directory.
			string filename = "quatevio.xml";
			if (System.IO.File.Exists(filename))
			{
				XmlTextReader textReader = new XmlTextReader (filename);
				// With no resolver, DTDs and external references are not fetched.
				textReader.XmlResolver = null;
				textReader.WhitespaceHandling = WhitespaceHandling.None;
				while (!textReader.EOF)
				{
					textReader.Read();
					
					if(textReader.Name=="skin") 
					{
						skinName = textReader.ReadString();
					}
					else if(textReader.Name=="skintheme") 
					{
						skintheme = textReader.ReadString();
					}
					else if(textReader.Name=="loadhttpimages") 
					{
						if (textReader.ReadString().ToUpper()=="TRUE")
							loadhttpimages=true;
						else
							loadhttpimages=false;
					}
					else if(textReader.Name=="loadrss") 
					{
						if (textReader.ReadString().ToUpper()=="TRUE")
							loadrss=true;
						else
							loadrss=false;
					}
					else if(textReader.Name=="monitor") 
					{
						// Unlike maxdifference, a non-numeric value here throws out of FromXML.
						monitor = int.Parse(textReader.ReadString());
					}
					else if(textReader.Name=="daemonlocation") 
					{
						// Both the "daemon" and "deamon" spellings load into the same fields.
						// ToXML writes only the "daemon" spelling.
						deamonlocation = textReader.ReadString();
					}
					else if(textReader.Name=="daemondrive") 
					{
						deamondrive = textReader.ReadString();
					}
					else if(textReader.Name=="deamonlocation") 
					{
						deamonlocation = textReader.ReadString();
					}
					else if(textReader.Name=="deamondrive") 
					{
						deamondrive = textReader.ReadString();
					}
					else if (textReader.Name=="xmltvChannels")
					{
						xmltvChannelsPerScreen = int.Parse(textReader.ReadString());
					}
					else if (textReader.Name=="xmltvHours")
					{
						xmltvHoursPerScreen = int.Parse(textReader.ReadString());
					}
					else if (textReader.Name=="slideShowSpeed")
					{
						slideShowSpeed = int.Parse(textReader.ReadString());
					}
					else if (textReader.Name=="startServerAddress")
					{
						startServerAddress = textReader.ReadString();
					}
					else if(textReader.Name=="speed") 
					{
						speed = textReader.ReadString();
					}
					else if(textReader.Name=="webserverpassword") 
					{
						webserverpassword = textReader.ReadString();
					}
					else if(textReader.Name=="webserverport") 
					{
						webserverport = textReader.ReadString();
					}
					else if(textReader.Name=="connectServerAddress") 
					{
						connectServerAddress = textReader.ReadString();
					}
					else if(textReader.Name=="startInServerMode") 
					{
						if (textReader.ReadString().ToUpper()=="TRUE")
							startInServerMode=true;
						else
							startInServerMode=false;
					}
					else if(textReader.Name=="disablegui") 
					{
						if (textReader.ReadString().ToUpper()=="TRUE")
							disablegui=true;
						else
							disablegui=false;
					}
					else if(textReader.Name=="startWebServer") 
					{
						if (textReader.ReadString().ToUpper()=="TRUE")
							startWebServer=true;
						else
							startWebServer=false;
					}
					else if(textReader.Name=="startInClientMode") 
					{
						if (textReader.ReadString().ToUpper()=="TRUE")
							startInClientMode=true;
						else
							startInClientMode=false;
					}
					else if(textReader.Name=="popuphelp") 
					{
						if (textReader.ReadString().ToUpper()=="TRUE")
							popuphelp=true;
						else
							popuphelp=false;
					}
					else if(textReader.Name=="nowplaying") 
					{
						if (textReader.ReadString().ToUpper()=="TRUE")
							nowplaying=true;
						else
							nowplaying=false;
					}
					else if(textReader.Name=="sizeable") 
					{
						if (textReader.ReadString().ToUpper()=="TRUE")
							sizeable=true;
						else
							sizeable=false;
					}
					else if(textReader.Name=="startUpScreen") 
					{
						startUpScreen = textReader.ReadString();
					}
					else if(textReader.Name=="username") 
					{
						username = textReader.ReadString();
					}
					else if(textReader.Name=="password") 
					{
						password = textReader.ReadString();
					}
					else if(textReader.Name=="language") 
					{
						this.language = textReader.ReadString();
					}
					else if(textReader.Name=="offlinedrive") 
					{
						offlinedrive = textReader.ReadString();
					}
					else if(textReader.Name=="animations") 
					{
						if (textReader.ReadString().ToUpper()=="TRUE")
							animations=true;
						else
							animations=false;
					}
					else if(textReader.Name=="touchscreen") 
					{
						if (textReader.ReadString().ToUpper()=="TRUE")
							touchscreen=true;
						else
							touchscreen=false;
					}
					else if(textReader.Name=="staticmode") 
					{
						if (textReader.ReadString().ToUpper()=="TRUE")
							staticmode=true;
						else
							staticmode=false;
					}
					else if(textReader.Name=="playButtonSounds") 
					{
						if (textReader.ReadString().ToUpper()=="TRUE")
							playButtonSounds=true;
						else
							playButtonSounds=false;
					}
					else if(textReader.Name=="increasesmallerresolution") 
					{
						if (textReader.ReadString().ToUpper()=="TRUE")
							increasesmallerresolution=true;
						else
							increasesmallerresolution=false;
					}
					else if(textReader.Name=="customresolution") 
					{
						customresolution = textReader.ReadString();
					}
					else if(textReader.Name=="location") 
					{
						location = textReader.ReadString();
					}
					else if(textReader.Name=="irplugin") 
					{
						irplugin = textReader.ReadString();
					}
					else if(textReader.Name=="uniqueid") 
					{
						uniqueid = textReader.ReadString();
					}
					else if(textReader.Name=="maxdifference") 
					{
						// A non-numeric value keeps the current value, 60 unless already changed.
						try
						{
							maxdifference=int.Parse(textReader.ReadString());
						}
						catch(Exception)
						{}
					}
					else if(textReader.Name=="hideaudioplayer") 
					{
						if (textReader.ReadString().ToUpper()=="TRUE")
							hideaudioplayer=true;
						else
							hideaudioplayer=false;
					}
					else if(textReader.Name=="databases") 
					{
						// Reads children until the closing databases tag. Entries are appended, so
						// loading twice duplicates them.
						textReader.Read();
						string db = "";
						//Fill in all database filenames
						while(textReader.Name!="databases") 
						{
							if(textReader.Name=="database")
							{
								db = textReader.ReadString();
								databases.Add(db);
							}
							textReader.Read();
						}
					}
					else if(textReader.Name=="audioplayers") 
					{
						textReader.Read();
						string plugin = "";
						//Fill in all plugins and their volume
						while(textReader.Name!="audioplayers") 
						{
							if(textReader.Name=="audioplayer")
							{
								string volume = textReader.GetAttribute("volume");
								if (volume!=null)
								{
									int iVolume = -1;
									try
									{
										iVolume = int.Parse(volume);
									}
									catch(Exception)
									{}
									// Exactly one volume entry is added per audioplayer, before
									// its name, so volumes[i] stays paired with audioplayers[i]. A
									// missing or non-numeric volume attribute both become -1.
									volumes.Add(iVolume);
								}
								else
								{
									volumes.Add(-1);
								}
								plugin = textReader.ReadString();
								audioplayers.Add(plugin);
							}
							textReader.Read();
						}
					}
				}
				textReader.Close();
				textReader=null;
			}
			// Generated only when the file had no uniqueid. It reaches disk only when ToXML is
			// called.
			if (uniqueid=="") {
				string uid = GenerateUniqueID();
				if (uid!="") uniqueid=uid;
			}
		}
		private static string Esc(object o)
		{
			return o==null ? "" : System.Security.SecurityElement.Escape(o.ToString());
		}
		/// <summary>
		/// Save all the settings to the quatevio.xml
		/// </summary>
		/// <param name="control"></param>
		public void ToXML(Control control)
		{
			string filename = "quatevio.xml";
			//Write main settings to disk
			System.IO.FileStream stream = System.IO.File.Open(Control.GetCurrentDirectory() + "/" + filename, System.IO.FileMode.Create);
			System.IO.StreamWriter writer = new System.IO.StreamWriter(stream,Encoding.UTF8);
				
			writer.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			writer.WriteLine("<quatevio>");
			// "0" is the default, so omitting it still reloads as "0".
			if (speed!="0")
				writer.WriteLine("<speed>" + Esc(speed) + "</speed>");
			writer.WriteLine("<skin>" + Esc(skinName) + "</skin>");
			// The theme is taken from the control's resources, not from the skintheme field.
			writer.WriteLine("<skintheme>" + Esc(control.resources.theme) + "</skintheme>");
			// bool.ToString writes "True" or "False". FromXML compares case-insensitively against
			// "TRUE".
			writer.WriteLine("<disablegui>" + disablegui + "</disablegui>");
			writer.WriteLine("<popuphelp>" + popuphelp + "</popuphelp>");
			writer.WriteLine("<loadhttpimages>" + loadhttpimages + "</loadhttpimages>");
			writer.WriteLine("<loadrss>" + loadrss + "</loadrss>");
			writer.WriteLine("<monitor>" + monitor + "</monitor>");
			writer.WriteLine("<daemonlocation>" + Esc(deamonlocation) + "</daemonlocation>");
			writer.WriteLine("<daemondrive>" + Esc(deamondrive) + "</daemondrive>");
			writer.WriteLine("<xmltvChannels>" + xmltvChannelsPerScreen + "</xmltvChannels>");
			writer.WriteLine("<xmltvHours>" + xmltvHoursPerScreen + "</xmltvHours>");
			writer.WriteLine("<slideShowSpeed>" + slideShowSpeed + "</slideShowSpeed>");
			writer.WriteLine("<startServerAddress>" + Esc(startServerAddress) + "</startServerAddress>");
			writer.WriteLine("<startInServerMode>" + startInServerMode + "</startInServerMode>");
			writer.WriteLine("<startInClientMode>" + startInClientMode + "</startInClientMode>");
			writer.WriteLine("<startWebServer>" + startWebServer + "</startWebServer>");
			writer.WriteLine("<connectServerAddress>" + Esc(connectServerAddress) + "</connectServerAddress>");
			writer.WriteLine("<startUpScreen>" + Esc(startUpScreen) + "</startUpScreen>");
			writer.WriteLine("<offlinedrive>" + Esc(offlinedrive) + "</offlinedrive>");
			writer.WriteLine("<playButtonSounds>" + playButtonSounds + "</playButtonSounds>");
			writer.WriteLine("<increasesmallerresolution>" + increasesmallerresolution + "</increasesmallerresolution>");
			writer.WriteLine("<customresolution>" + Esc(customresolution) + "</customresolution>");
			writer.WriteLine("<location>" + Esc(location) + "</location>");
			writer.WriteLine("<sizeable>" + sizeable + "</sizeable>");
			writer.WriteLine("<irplugin>" + Esc(irplugin) + "</irplugin>");
			writer.WriteLine("<hideaudioplayer>" + hideaudioplayer + "</hideaudioplayer>");

			writer.WriteLine("<animations>" + animations + "</animations>");
			writer.WriteLine("<touchscreen>" + touchscreen + "</touchscreen>");
			writer.WriteLine("<language>" + Esc(this.language) + "</language>");
			// Written only when true. An absent element leaves the default false.
			if (staticmode)
				writer.WriteLine("<staticmode>" + staticmode + "</staticmode>");

			writer.WriteLine("<username>" + Esc(username) + "</username>");
			writer.WriteLine("<password>" + Esc(password) + "</password>");

			writer.WriteLine("<uniqueid>" + Esc(uniqueid) + "</uniqueid>");

			writer.WriteLine("<nowplaying>" + nowplaying + "</nowplaying>");
			writer.WriteLine("<webserverpassword>" + Esc(webserverpassword) + "</webserverpassword>");
			writer.WriteLine("<webserverport>" + Esc(webserverport) + "</webserverport>");
			writer.WriteLine("<databases>");//Write all the track files to disk
			for (int i=0; i<this.databases.Count; i++) 
			{
				string database=(string)this.databases[i];
				writer.WriteLine("  <database>" + Esc(database) + "</database>");
			}
			writer.WriteLine("</databases>");
			writer.WriteLine("<audioplayers>"); //Write all the plugins and their volume to disk
			for (int i=0; i<this.audioplayers.Count; i++) 
			{
				string audioplayer=(string)audioplayers[i];
				int volume = control.GetVolume(audioplayer);
				if (volume==-1)
					writer.WriteLine("  <audioplayer>" + Esc(audioplayer) + "</audioplayer>");
				else
					writer.WriteLine("  <audioplayer volume=\"" + volume + "\">" + Esc(audioplayer) + "</audioplayer>");
			}
			writer.WriteLine("</audioplayers>");
			writer.WriteLine("</quatevio>");
			
			writer.Close();
			stream.Close();
		}
	}

	/// <summary>
	/// Class containing information about nodes available in the options tree view.
	/// </summary>
	public class TreeCommands
	{
		/// <summary>
		/// All available tree nodes
		/// </summary>
		private ArrayList treeCommands;
		/// <summary>
		/// The types available
		/// </summary>
		private ArrayList typesStrings;
		/// <summary>
		/// The nodes that represent the types
		/// </summary>
		private ArrayList types;
		public TreeCommands()
		{
			treeCommands = new ArrayList();
			typesStrings = new ArrayList();
			types = new ArrayList();
		}
		/// <summary>
		/// Add a new tree command
		/// </summary>
		/// <param name="tc"></param>
		/// <param name="control"></param>
		public void AddTreeCommand(TreeCommand tc,Control control)
		{
			treeCommands.Add(tc);
			TreeCommandComparer tcc = new TreeCommandComparer();
			// The whole list is re-sorted on every add. LoadTree walks it in this order and
			// switches parent nodes only when the type changes between neighbours.
			treeCommands.Sort(tcc);
			// Type nodes are created once per distinct type and kept in first-seen order.
			if (typesStrings.IndexOf(tc.type)==-1)
			{
				typesStrings.Add(tc.type);
				TreeNode node = tc.GetTypeNode(control);
				types.Add(node);
			}
		}
		/// <summary>
		/// Load all available commands into the tree view
		/// </summary>
		/// <param name="treeView"></param>
		/// <param name="control"></param>
		public void LoadTree(TreeView treeView,Control control)
		{
			for (int i=0; i<this.types.Count;i++)
			{
				TreeNode node = (TreeNode)types[i];
				treeView.Nodes.Add(node);
			}
			// Placeholder with empty text. It is replaced at the first command whose type is not
			// empty.
			TreeNode currentType = new TreeNode("");
			for (int i=0; i<this.treeCommands.Count; i++)
			{
				TreeCommand tc = (TreeCommand)treeCommands[i];
				// The type node is looked up again only when the type differs from the previous
				// command's. This relies on commands of one type being adjacent after sorting.
				if (tc.type!=currentType.Text)
				{
					currentType = this.GetTypeNode(tc.type);
				}
				TreeNode node = tc.GetNode(control);
				currentType.Nodes.Add(node);
			}
		}
		/// <summary>
		/// Get the node for the type
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public TreeNode GetTypeNode(string type)
		{
			TreeNode selected = null;
			for (int i=0; i<this.types.Count; i++)
			{
				TreeNode node = (TreeNode)types[i];
				if (node.Text==type)
				{
					selected = node;
					break;
				}
			}
			return selected;
		}
	}
	/// <summary>
	/// Comparer to sort the available options tree nodes.
	/// </summary>
	public class TreeCommandComparer: IComparer
	{
		public int Compare(Object x, Object y)
		{
			if (x is TreeCommand && y is TreeCommand)
			{
				TreeCommand tc1 = (TreeCommand)x;
				TreeCommand tc2 = (TreeCommand)y;
				// Orders by the concatenated string type + name with culture-sensitive CompareTo.
				string s1 = tc1.type + tc1.name;
				string s2 = tc2.type + tc2.name;
				return s1.CompareTo(s2);
			} 
			else 
			{ 
				// Any argument that is not a TreeCommand, including null, throws.
				throw new ArgumentException("Object is not of type MyClass"); 
			} 
		}
	}
	/// <summary>
	/// Available options tree node information
	/// </summary>
	public class TreeCommand 
	{
		/// <summary>
		/// Parent type of this option
		/// </summary>
		public string type;
		/// <summary>
		/// Name of this option
		/// </summary>
		public string name;
		public string text1, text2, text3, text4, text5;
		/// <summary>
		/// Has a browse button
		/// </summary>
		public bool browse1=false;
		/// <summary>
		/// Has a directory browse button
		/// </summary>
		public bool dirbrowse=false;
		/// <summary>
		/// Option has a combo box
		/// </summary>
		public bool combo1=false;
		/// <summary>
		/// Option has a secondary combobox
		/// </summary>
		public bool combo2=false;

		public TreeCommand(string type,string name)
		{
			this.type = type;
			this.name = name;
		}
		public TreeCommand(string type,string name,string text1)
		{
			this.type = type;
			this.name = name;
			this.text1 = text1;
		}
		public TreeCommand(string type,string name,string text1,string text2)
		{
			this.type = type;
			this.name = name;
			this.text1 = text1;
			this.text2 = text2;
		}
		public TreeCommand(string type,string name,string text1, string text2, string text3)
		{
			this.type = type;
			this.name = name;
			this.text1 = text1;
			this.text2 = text2;
			this.text3 = text3;
		}
		public TreeCommand(string type,string name,string text1, string text2, string text3, string text4)
		{
			this.type = type;
			this.name = name;
			this.text1 = text1;
			this.text2 = text2;
			this.text3 = text3;
			this.text4 = text4;
		}
		public TreeCommand(string type,string name,string text1, string text2, string text3, string text4 ,string text5)
		{
			this.type = type;
			this.name = name;
			this.text1 = text1;
			this.text2 = text2;
			this.text3 = text3;
			this.text4 = text4;
			this.text5 = text5;
		}
		/// <summary>
		/// Return the node of this option
		/// </summary>
		/// <param name="control"></param>
		/// <returns></returns>
		public TreeNode GetNode(Control control)
		{
			TreeNode node = new TreeNode(this.name);
			node.Tag=this;
			int index = control.GetIndexForImage(this.type);
			node.ImageIndex=index;
			node.SelectedImageIndex=index;
			return node;
		}
		/// <summary>
		/// Return the node of the type for this option
		/// </summary>
		/// <param name="control"></param>
		/// <returns></returns>
		public TreeNode GetTypeNode(Control control)
		{
			TreeNode node = new TreeNode(this.type);
			int index = control.GetIndexForImage(this.type);
			node.ImageIndex=index;
			node.SelectedImageIndex=index;
			return node;
		}
	}
	/// <summary>
	/// Class to manage all available import database templates
	/// </summary>
	public class ImportTemplates
	{
		/// <summary>
		/// All available import templates
		/// </summary>
		public ArrayList importTemplates = new ArrayList();
		/// <summary>
		/// The directory to store the templates
		/// </summary>
		public string templatedir = "";
		public ImportTemplates()
		{
			string currentDirectory = Control.GetCurrentDirectory();
			templatedir = currentDirectory + "/databases/templates/";
			if (System.IO.Directory.Exists(templatedir))
			{
				System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(templatedir);
				System.IO.FileInfo[] files = di.GetFiles();
				for (int i=0; i<files.Length; i++)
				{
					System.IO.FileInfo fi = files[i];
					string s = fi.FullName;
					// Only files ending in .xml, in any case, are loaded. Others in the folder are
					// ignored.
					if (s.ToUpper().EndsWith(".XML"))
					{
						this.AddImportTemplate(s);
					}
				}
			}
		}
		/// <summary>
		/// Save all templates
		/// </summary>
		public void SaveTemplates()
		{
			for (int i=0; i<importTemplates.Count; i++)
			{
				ImportTemplate template = (ImportTemplate)importTemplates[i];
				template.ToXML();
			}
		}
		/// <summary>
		/// Add a import template based on a file location
		/// </summary>
		/// <param name="filename"></param>
		public void AddImportTemplate(string filename)
		{
			// FromXML returns null when the file no longer exists. Such entries are skipped.
			ImportTemplate t = ImportTemplate.FromXML(filename);
			if (t!=null)
				importTemplates.Add(t);
		}
		/// <summary>
		/// Create a new import database template
		/// </summary>
		/// <param name="name"></param>
		public void CreateImportTemplate(string name)
		{
			// A name that already exists is ignored. Matching is case-sensitive.
			if (Get(name)==null)
			{
				// realpath stays empty, so the first ToXML writes a new file without moving one.
				ImportTemplate template = new ImportTemplate(this.templatedir);
				template.name = name;
				template.path = this.templatedir + name + ".xml";
				importTemplates.Add(template);
			}
		}
		/// <summary>
		/// Get a database template based on its name
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public ImportTemplate Get(string name)
		{
			ImportTemplate selected = null;
			for (int i=0; i<importTemplates.Count; i++)
			{
				ImportTemplate it = (ImportTemplate)importTemplates[i];
				if (it.name==name)
				{
					selected=it;
					break;
				}
			}
			return selected;
		}
	}
	/// <summary>
	/// A database template
	/// </summary>
	public class ImportTemplate
	{
		/// <summary>
		/// The file that contains the database information
		/// </summary>
		public string path = "";
		/// <summary>
		/// The name of the database
		/// </summary>
		public string name = "";
		/// <summary>
		/// All wanted file extentions (seperated by commas)
		/// </summary>
		public string extentions = "";
		/// <summary>
		/// Extentions that are used for coverart
		/// </summary>
		public string coverartExtentions = "";
		/// <summary>
		/// What to do with a directory
		/// </summary>
		public string folderitem = "ignore";
		/// <summary>
		/// Activehome format
		/// </summary>
		public string options = "";
		/// <summary>
		/// Masks that extract metadata, one per line
		/// </summary>
		public string masks = "";
		/// <summary>
		/// Masks of entries to ignore, one per line
		/// </summary>
		public string ignoremasks = "";
		public string dir = "";
		public string realpath = "";
		public ArrayList parameters = new ArrayList();
		private string originalFolderitem = "-1";
		private string origianlOptions = "-1";
		public ImportTemplate(string dir)
		{
			this.dir = dir;
		}
		/// <summary>
		/// Set the item for a folder
		/// </summary>
		/// <param name="item"></param>
		public void SetFolderItem(string item)
		{
			// "-1" means no pending change. The first call records the value in effect before it,
			// for DeleteDatabase to compare against.
			if (originalFolderitem=="-1" || originalFolderitem==item)
				originalFolderitem=folderitem;
			this.folderitem=item;
		}
		/// <summary>
		/// Set the active home format
		/// </summary>
		/// <param name="item"></param>
		public void SetOptions(string item)
		{
			// Worked case: options "" then SetOptions("a") records "" and keeps parameters. A
			// following SetOptions("b") finds "" != "b" and clears them.
			if (origianlOptions=="-1" || origianlOptions==item)
				origianlOptions=options;
			else
				this.parameters.Clear();
			this.options=item;
		}
		/// <summary>
		/// Checks if the metadata of the database needs to be verified and completely reimported
		/// </summary>
		/// <returns></returns>
		public bool DeleteDatabase()
		{
			bool del = false;
			if (originalFolderitem!="-1" && originalFolderitem!=folderitem)
				del=true;
			else if (origianlOptions!="-1" && origianlOptions!=options)
				del=true;
			// Both recorded values are reset, so a second call returns false until another Set
			// call.
			originalFolderitem="-1";
			origianlOptions="-1";
			return del;
		}
		public override string ToString()
		{
			return this.name;
		}
		/// <summary>
		/// Set the name of the database template
		/// </summary>
		/// <param name="newname"></param>
		public void SetName(string newname)
		{
			// Only path changes here. realpath keeps the old file name so that ToXML can move it.
			this.path = dir + newname + ".xml";
			this.name = newname;
		}
		/// <summary>
		/// Fill in the database template members based on the values inside the xml file.
		/// </summary>
		/// <param name="filexml"></param>
		/// <returns></returns>
		public static ImportTemplate FromXML(string filexml)
		{
			ImportTemplate template = null;
			if (System.IO.File.Exists(filexml))
			{
				System.IO.FileInfo fi = new System.IO.FileInfo(filexml);
				template = new ImportTemplate(fi.DirectoryName + "/");
				template.path=filexml;
				// realpath records the file as loaded, so a later rename moves this file.
				template.realpath=filexml;
				// Example: "music.xml" gives the name "music".
				template.name=fi.Name.Replace(fi.Extension,"");
				System.IO.FileStream stream = new System.IO.FileStream(filexml,System.IO.FileMode.Open);
				System.Xml.XmlTextReader textReader = new System.Xml.XmlTextReader(stream);
				textReader.XmlResolver = null;
				textReader.WhitespaceHandling = System.Xml.WhitespaceHandling.None;
				while(!textReader.EOF) 
				{
					// Nothing is read before the first check. The first pass sees the empty name
					// of the initial state, and Read at the end of the loop advances.
					if (textReader.Name=="extentions")
					{
						template.extentions = textReader.ReadString();
					}
					else if(textReader.Name=="folderitem") 
					{
						string item = textReader.ReadString();
						// "true" is accepted as "item". Any unrecognised value leaves the default
						// "ignore".
						if (item=="true" || item=="item")
							template.folderitem="item";
						else if (item=="container")
							template.folderitem="container";
						else if (item=="ignore")
							template.folderitem="ignore";
						else if (item=="id3folderignore")
							template.folderitem=item;
						
					}
					else if(textReader.Name=="coverart") 
					{
						template.coverartExtentions = textReader.ReadString();
					}
					else if(textReader.Name=="options") 
					{
						template.options="";
						// The attribute must be read before Read moves off the options element.
						string type = textReader.GetAttribute("type");
						if (type!=null)
						{
							template.options=type;
						}
						textReader.Read();
						// Parameters are collected only when the first child is a parameter
						// element.
						if(textReader.Name=="parameter") 
						{
							while(textReader.Name!="options") 
							{
								if(textReader.Name=="parameter")
								{
									template.parameters.Add(textReader.ReadString());
								}
								textReader.Read();
							}
						}
					}
					else if(textReader.Name=="metamasks") 
					{
						textReader.Read();
						while(textReader.Name!="metamasks") 
						{
							if(textReader.Name=="mask")
							{
								// Each mask gets a trailing CRLF, and GetMasks later drops the
								// resulting empty line.
								template.masks=template.masks + textReader.ReadString() + "\r\n";
							}
							textReader.Read();
						}
					}
					else if(textReader.Name=="ignoremasks") 
					{
						textReader.Read();
						while(textReader.Name!="ignoremasks") 
						{
							if(textReader.Name=="mask")
							{
								template.ignoremasks=template.ignoremasks + textReader.ReadString() + "\r\n";
							}
							textReader.Read();
						}
					}
					textReader.Read();

				}
				stream.Close();
			}
			return template;
		}
		/// <summary>
		/// Get the ArrayList representation of a string
		/// </summary>
		/// <returns></returns>
		public ArrayList GetMasks()
		{
			ArrayList list = new ArrayList();
			// CRLF and bare LF both split lines. Empty lines are dropped, so "a\r\n\r\nb\r\n"
			// yields [a, b].
			string input = masks.Replace("\r\n","\n");
			string[] strings = input.Split(new char[] {'\n'});
			for (int i=0; i<strings.Length; i++)
			{
				string s = strings[i];
				if (s!="")
					list.Add(s);
			}
			return list;
		}
		public ArrayList GetIgnoreMasks()
		{
			ArrayList list = new ArrayList();
			string input = ignoremasks.Replace("\r\n","\n");
			string[] strings = input.Split(new char[] {'\n'});
			for (int i=0; i<strings.Length; i++)
			{
				string s = strings[i];
				if (s!="")
					list.Add(s);
			}
			return list;
		}
		/// <summary>
		/// Get the arraylist representation of a string
		/// </summary>
		/// <returns></returns>
		public ArrayList GetOptions()
		{
			ArrayList list = new ArrayList();
			// Empty entries are kept. "" yields one empty string, and "a,,b" yields [a, "", b].
			string[] strings = options.Split(new char[] {','});
			for (int i=0; i<strings.Length; i++)
			{
				list.Add(strings[i]);
			}
			return list;
		}
		/// <summary>
		/// Get the arraylist representation of a string
		/// </summary>
		/// <returns></returns>
		public ArrayList GetExtentions()
		{
			ArrayList list = new ArrayList();
			// Empty entries are kept, as in GetOptions. "mp3,wav" yields [mp3, wav].
			string[] strings = this.extentions.Split(new char[] {','});
			for (int i=0; i<strings.Length; i++)
			{
				list.Add(strings[i]);
			}
			return list;
		}
		/// <summary>
		/// Get the arraylist representation of a string
		/// </summary>
		/// <returns></returns>
		public ArrayList GetCoverartExtentions()
		{
			ArrayList list = new ArrayList();
			string[] strings = this.coverartExtentions.Split(new char[] {','});
			for (int i=0; i<strings.Length; i++)
			{
				// Unlike GetExtentions, empty entries are dropped here, so "" yields an empty
				// list.
				if (strings[i]!="")
					list.Add(strings[i]);
			}
			return list;
		}
		/// <summary>
		/// Save the database template 
		/// </summary>
		public void ToXML()
		{
			// realpath is the file on disk and path is where it should be, so a rename through
			// SetName is done here by moving the old file. File.Move throws if the target already
			// exists.
			if (System.IO.File.Exists(realpath))
				System.IO.File.Move(realpath,path);
			realpath=path;
			System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
			settings.Indent = true;
			settings.IndentChars = "  ";			
			// Characters that are not valid in XML are written without being checked.
			settings.CheckCharacters =false;
			System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(path, settings);
			writer.WriteStartDocument();
			writer.WriteStartElement("import");
			// Empty fields are left out. FromXML then keeps its defaults, "ignore" for folderitem
			// and "" for the rest.
			if (this.extentions!="")
			{
				writer.WriteElementString("extentions",this.extentions);
			}
			if (this.coverartExtentions!="")
			{
				writer.WriteElementString("coverart",this.coverartExtentions);
			}
			if (this.folderitem!="")
			{
				writer.WriteElementString("folderitem",this.folderitem);
			}
			ArrayList metaDataItems = GetMasks();
			if (metaDataItems.Count!=0)
			{
				writer.WriteStartElement("metamasks");
				for (int i=0; i<metaDataItems.Count; i++)
				{
					string str = (string)metaDataItems[i];
					if (str!="")
						writer.WriteElementString("mask",str);
				}
				writer.WriteEndElement();
			}
			ArrayList ignoreMetaDataItems = GetIgnoreMasks();
			if (ignoreMetaDataItems.Count!=0)
			{
				writer.WriteStartElement("ignoremasks");
				for (int i=0; i<ignoreMetaDataItems.Count; i++)
				{
					string str = (string)ignoreMetaDataItems[i];
					if (str!="")
						writer.WriteElementString("mask",str);
				}
				writer.WriteEndElement();
			}
			// Parameters are saved only with a non-empty options type, as children that FromXML
			// reads back.
			if (this.options!="")
			{
				writer.WriteStartElement("options");
				writer.WriteAttributeString("type",this.options);
				for (int i=0; i<parameters.Count; i++)
				{
					string parameter = (string)parameters[i];
					writer.WriteElementString("parameter",parameter);
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Close();
		}
	}
}
