/*
 * Implements a multi-section configuration dialog in Windows Forms that works against a host
 * Control object passed to its constructor. The constructor builds the designer layout, points
 * several tree views at control's shared image list, and then runs a fixed sequence of load steps
 * while firsttime is still true. PopulateSelectionTree moves every designer tab page out of
 * tabControl1 into the tabpages list and lists the section names in treeView6. SelectTab later
 * puts back only the page whose title matches a given name, so tabControl1 shows one section at a
 * time. Tab headers are owner-drawn by tabControl1_DrawItem, and ReloadTree1 and GetImportStatus
 * give outside code access to the event tree and the import status.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;

namespace rentevex
{
	public partial class Setup : System.Windows.Forms.Form
	{
		/// <summary>
		/// Declares the Win32 SendMessage call from user32.dll, with the window handle as IntPtr
		/// and the message, wParam and lParam as 32-bit ints. The int it returns is the message's
		/// own result value, whose meaning depends on the message sent.
		/// </summary>
		[DllImport("user32.dll", EntryPoint="SendMessage")]
		private static extern int SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.ListBox listBox2;
		/// <summary>
		/// Host object handed in through the constructor. It supplies imageList and eventGroups,
		/// and it is passed on to ImportStatus and to LoadTree, so it must not be null when the
		/// constructor runs.
		/// </summary>
		private Control control;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Button button6;
		/// <summary>
		/// After construction this control holds at most the one page that SelectTab put back. The
		/// full set of section pages is kept in tabpages instead.
		/// </summary>
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage4;
		/// <summary>
		/// Starts as null, so any code that reads it has to allow for there being no DownloadThread
		/// yet.
		/// </summary>
		private rentevex.DownloadThread download = null;
		private System.Windows.Forms.GroupBox groupBox7;
		private System.Windows.Forms.TextBox textBox8;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.TextBox textBox7;
		private System.Windows.Forms.Label label9;
		private bool restart = false;
		private string lastdirectory = "";
		private System.Windows.Forms.Button button18;
		private System.Windows.Forms.Button button21;
		private System.Windows.Forms.TabPage tabPage7;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.TabPage tabPage8;
		private System.Windows.Forms.ComboBox comboBox3;
		private System.Windows.Forms.Button button26;
		private System.Windows.Forms.Button button12;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.GroupBox groupBox14;
		private System.Windows.Forms.CheckBox checkBox10;
		private System.Windows.Forms.TabPage tabPage3;
		private System.Windows.Forms.ListBox listBox6;
		private System.Windows.Forms.Button button30;
		private System.Windows.Forms.Button button31;
		private System.Windows.Forms.Button button32;
		private System.Windows.Forms.GroupBox groupBox17;
		private System.Windows.Forms.GroupBox groupBox18;
		private System.Windows.Forms.Label label25;
		private System.Windows.Forms.Button button11;
		private System.Windows.Forms.TextBox textBox14;
		private System.Windows.Forms.Label label26;
		private System.Windows.Forms.TextBox textBox15;
		private System.Windows.Forms.GroupBox groupBox16;
		private System.Windows.Forms.ListBox listBox7;
		private System.Windows.Forms.Button button29;
		private System.Windows.Forms.Button button34;
		private System.Windows.Forms.TabPage tabPage6;
		private System.Windows.Forms.GroupBox groupBox24;
		private System.Windows.Forms.ListBox listBox8;
		private System.Windows.Forms.GroupBox groupBox25;
		private System.Windows.Forms.ComboBox comboBox4;
		private System.Windows.Forms.Button button41;
		private System.Windows.Forms.ComboBox comboBox5;
		private System.Windows.Forms.ListBox listBox9;
		private System.Windows.Forms.Label label35;
		private System.Windows.Forms.TextBox textBox18;
		private System.Windows.Forms.TextBox textBox19;
		private System.Windows.Forms.GroupBox groupBox28;
		private System.Windows.Forms.Button button36;
		private System.Windows.Forms.Button button43;
		private System.Windows.Forms.Label label33;
		private System.Windows.Forms.TextBox textBox22;
		private System.Windows.Forms.TabControl tabControl3;
		private System.Windows.Forms.TabPage tabPage14;
		private System.Windows.Forms.TabPage tabPage15;
		private System.Windows.Forms.TextBox textBox23;
		private System.Windows.Forms.TextBox textBox24;
		private System.Windows.Forms.Label label38;
		private System.Windows.Forms.Label label39;
		private System.Windows.Forms.GroupBox groupBox26;
		private System.Windows.Forms.GroupBox groupBox27;
		private System.Windows.Forms.Button button35;
		private System.Windows.Forms.Button button38;
		private System.Windows.Forms.Label label41;
		private System.Windows.Forms.TabPage tabPage18;
		private System.Windows.Forms.TabControl tabControl4;
		private System.Windows.Forms.TabPage tabPage19;
		private System.Windows.Forms.TabPage tabPage20;
		/// <summary>
		/// Filled by ReloadTree1 from control.eventGroups, and it draws its icons from control's
		/// image list, which the constructor assigns.
		/// </summary>
		private System.Windows.Forms.TreeView treeView1;
		private System.Windows.Forms.Button button16;
		private System.Windows.Forms.Label label30;
		private System.Windows.Forms.ComboBox comboBox7;
		private System.Windows.Forms.Label label51;
		private System.Windows.Forms.Label label52;
		private System.Windows.Forms.Label label57;
		private System.Windows.Forms.ComboBox comboBox8;
		private System.Windows.Forms.Button button27;
		private System.Windows.Forms.Button button42;
		private System.Windows.Forms.Label label58;
		private System.Windows.Forms.TextBox textBox31;
		private System.Windows.Forms.TextBox textBox32;
		private System.Windows.Forms.TextBox textBox33;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ListBox listBox1;
		private System.Windows.Forms.Button button4;
		private System.Windows.Forms.Button button5;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox33;
		private System.Windows.Forms.CheckBox checkBox13;
		private System.Windows.Forms.TextBox textBox13;
		private System.Windows.Forms.Label label22;
		private System.Windows.Forms.TextBox textBox34;
		private System.Windows.Forms.Button button44;
		private System.Windows.Forms.Button button47;
		private System.Windows.Forms.Button button45;
		private System.Windows.Forms.Button button59;
		private System.Windows.Forms.TreeView treeView2;
		private System.Windows.Forms.Button button60;
		private System.Windows.Forms.TabControl tabControl6;
		private System.Windows.Forms.TabPage tabPage26;
		private System.Windows.Forms.TabPage tabPage27;
		private System.Windows.Forms.TabControl tabControl7;
		private System.Windows.Forms.TabPage tabPage28;
		private System.Windows.Forms.TabPage tabPage30;
		private System.Windows.Forms.TabPage tabPage31;
		private System.Windows.Forms.Button button63;
		private System.Windows.Forms.TabPage tabPage32;
		private System.Windows.Forms.Label label28;
		private System.Windows.Forms.Label label48;
		private System.Windows.Forms.TextBox textBox25;
		private System.Windows.Forms.TextBox textBox29;
		private System.Windows.Forms.Button button48;
		private System.Windows.Forms.Label label43;
		private System.Windows.Forms.TextBox textBox4;
		private System.Windows.Forms.TextBox textBox26;
		private System.Windows.Forms.Label label44;
		private System.Windows.Forms.TabPage tabPage17;
		private System.Windows.Forms.Button button49;
		private System.Windows.Forms.TreeView treeView3;
		private System.Windows.Forms.Label label20;
		private System.Windows.Forms.TextBox textBox30;
		private System.Windows.Forms.Button button46;
		private System.Windows.Forms.Button button52;
		private System.Windows.Forms.Button button53;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox textBox39;
		private System.Windows.Forms.Button button55;
		private System.Windows.Forms.Button button56;
		private System.Windows.Forms.TextBox parameter2;
		private System.Windows.Forms.Label parameter3Label;
		private System.Windows.Forms.TextBox parameter1;
		private System.Windows.Forms.Label parameter2Label;
		private System.Windows.Forms.Label parameter1Label;
		private System.Windows.Forms.TextBox parameter3;
		private System.Windows.Forms.Label parameter4Label;
		private System.Windows.Forms.TextBox parameter4;
		private System.Windows.Forms.Label parameter5Label;
		private System.Windows.Forms.TextBox parameter5;
		private System.Windows.Forms.Button browse1;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.RadioButton radioButton4;
		private System.Windows.Forms.RadioButton radioButton5;
		private System.Windows.Forms.TextBox textBox28;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Button button19;
		private System.Windows.Forms.Button button20;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.TextBox textBox36;
		private System.Windows.Forms.Button button57;
		private System.Windows.Forms.GroupBox groupBox9;
		private System.Windows.Forms.ComboBox comboBox6;
		private System.Windows.Forms.Label label19;
		private System.Windows.Forms.ComboBox comboBox9;
		private System.Windows.Forms.Label label27;
		private System.Windows.Forms.TextBox textBox37;
		private System.Windows.Forms.Label label29;
		private System.Windows.Forms.ComboBox comboBox11;
		private System.Windows.Forms.Label label45;
		private System.Windows.Forms.Label label47;
		private System.Windows.Forms.RadioButton dvdradio;
		private System.Windows.Forms.RadioButton id3radio;
		private System.Windows.Forms.RadioButton customradio;
		private System.Windows.Forms.RadioButton picturesradio;
		private System.Windows.Forms.RadioButton radioButton1;
		private System.Windows.Forms.TextBox dvdpfolder;
		private System.Windows.Forms.TextBox dvdpxml;
		private System.Windows.Forms.GroupBox groupBox10;
		private System.Windows.Forms.Button button24;
		private System.Windows.Forms.Button button25;
		private System.Windows.Forms.ListBox listBox4;
		private System.Windows.Forms.Button button23;
		private System.Windows.Forms.GroupBox groupBox8;
		private System.Windows.Forms.Button button22;
		private System.Windows.Forms.Button button7;
		private System.Windows.Forms.ListBox listBox3;
		private System.Windows.Forms.Button button15;
		private System.Windows.Forms.RadioButton radioButton2;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button50;
		private System.Windows.Forms.Button button54;
		private System.Windows.Forms.Button button58;
		private System.Windows.Forms.Button button61;
		private System.Windows.Forms.Button button62;
		private System.Windows.Forms.RadioButton radioButton3;
		private System.Windows.Forms.GroupBox groupBox12;
		private System.Windows.Forms.RadioButton radioButton6;
		private System.Windows.Forms.TabPage tabPage5;
		/// <summary>
		/// Public flag that other code can read or set. Nothing in this class changes it.
		/// </summary>
		public  bool open=false;
		/// <summary>
		/// Holds every tab page taken from the designer, in designer order. tabControl1 itself only
		/// ever shows one of them at a time.
		/// </summary>
		private System.Collections.ArrayList tabpages = new ArrayList();
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.TextBox textBox38;
		private System.Windows.Forms.TextBox textBox40;
		private System.Windows.Forms.TextBox textBox41;
		private System.Windows.Forms.Label label42;
		private System.Windows.Forms.Label label59;
		private System.Windows.Forms.Label label61;
		private System.Windows.Forms.Button button65;
		private System.Windows.Forms.GroupBox groupBox20;
		private System.Windows.Forms.Button button66;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.Button button64;
		private System.Windows.Forms.Label label31;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Label label63;
		private System.Windows.Forms.Label label64;
		private System.Windows.Forms.Label label65;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private System.Windows.Forms.ColumnHeader columnHeader6;
		private System.Windows.Forms.ColumnHeader columnHeader7;		
		private System.Windows.Forms.ColumnHeader columnHeader8;
		/// <summary>
		/// Lets code tell calls made during construction apart from later ones made while the form
		/// is already open.
		/// </summary>
		private bool firsttime = true;
        private System.Windows.Forms.CheckBox checkBox2;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.GroupBox groupBox11;
        private System.Windows.Forms.Button button28;
        private System.Windows.Forms.Button button67;
        private System.Windows.Forms.ListBox listBox5;
        private System.Windows.Forms.Button button68;
        private System.Windows.Forms.Button button69;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.TextBox textBox3;
        private System.Windows.Forms.TextBox textBox5;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.ListBox listBox11;
        private System.Windows.Forms.Button button70;
        private System.Windows.Forms.Button button71;
        private System.Windows.Forms.GroupBox groupBox23;
        private System.Windows.Forms.RadioButton radioButton7;
        private System.Windows.Forms.RadioButton radioButton8;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.Button button17;
        private System.Windows.Forms.Button button72;
        private System.Windows.Forms.Button dirbrowse;
        private System.Windows.Forms.CheckBox checkBox3;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.ListView listView2;
        private System.Windows.Forms.ColumnHeader columnHeader9;
        private System.Windows.Forms.ColumnHeader columnHeader10;
        private System.Windows.Forms.Button button9;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.GroupBox groupBox22;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.ColumnHeader columnHeader11;
        private System.Windows.Forms.ColumnHeader columnHeader12;
        private System.Windows.Forms.GroupBox groupBox31;
        private System.Windows.Forms.Button button73;
        private System.Windows.Forms.ListBox listBox12;
        private System.Windows.Forms.Label label32;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.TextBox textBox6;
        private System.Windows.Forms.Label label67;
        private System.Windows.Forms.Button button40;
        private System.Windows.Forms.Label label68;
        private System.Windows.Forms.Button button74;
        private System.Windows.Forms.Label label69;
        private System.Windows.Forms.ComboBox comboBox10;
        private System.Windows.Forms.Button button75;
        private System.Windows.Forms.GroupBox groupBox32;
        private System.Windows.Forms.ListBox listBox13;
        private System.Windows.Forms.GroupBox groupBox35;
        private System.Windows.Forms.TabPage tabPage9;
        private System.Windows.Forms.Label label49;
        private System.Windows.Forms.Button button51;
        private System.Windows.Forms.TextBox textBox35;
        private System.Windows.Forms.Label label40;
        private System.Windows.Forms.Label label50;
        private System.Windows.Forms.TextBox textBox10;
        private System.Windows.Forms.GroupBox groupBox36;
        private System.Windows.Forms.Button button14;
        private System.Windows.Forms.Label label70;
        private System.Windows.Forms.CheckBox checkBox4;
        private System.Windows.Forms.Label label71;
        private System.Windows.Forms.Button button39;
        private System.Windows.Forms.TextBox textBox12;
        private System.Windows.Forms.TextBox textBox16;
        private System.Windows.Forms.Label label72;
        private System.Windows.Forms.Label label73;
        private System.Windows.Forms.Label label74;
        private System.Windows.Forms.Label label75;
        private System.Windows.Forms.TextBox textBox27;
        private System.Windows.Forms.TextBox textBox42;
        private System.Windows.Forms.GroupBox groupBox38;
        private System.Windows.Forms.Button button76;
        private System.Windows.Forms.CheckBox checkBox5;
        private System.Windows.Forms.GroupBox groupBox37;
        private System.Windows.Forms.RadioButton radioButton9;
        private System.Windows.Forms.RadioButton radioButton10;
        private System.Windows.Forms.RadioButton radioButton11;
        private System.Windows.Forms.GroupBox groupBox39;
        private System.Windows.Forms.GroupBox groupBox40;
        private System.Windows.Forms.Label label76;
        private System.Windows.Forms.GroupBox groupBox30;
        private System.Windows.Forms.GroupBox groupBox29;
        private System.Windows.Forms.ProgressBar progressBar2;
        private System.Windows.Forms.Label label36;
        private System.Windows.Forms.Button button13;
        private System.Windows.Forms.Button button37;
        private System.Windows.Forms.TextBox textBox17;
        private System.Windows.Forms.TextBox textBox21;
        private System.Windows.Forms.Label label34;
        private System.Windows.Forms.Label label37;
        private System.Windows.Forms.TextBox textBox20;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label77;
        private System.Windows.Forms.Button button77;
        private System.Windows.Forms.Button button78;
        private System.Windows.Forms.Label label78;
        private System.Windows.Forms.Button button79;
        private System.Windows.Forms.TextBox textBox43;
        private System.Windows.Forms.Label label79;
        private System.Windows.Forms.TabPage tabPage11;
        private System.Windows.Forms.Button button80;
        private System.Windows.Forms.CheckBox checkBox6;
        private System.Windows.Forms.GroupBox groupBox46;
        private System.Windows.Forms.CheckBox checkBox7;
        private System.Windows.Forms.Label label82;
        private System.Windows.Forms.TabControl tabControl2;
        private System.Windows.Forms.TabPage tabPage12;
        private System.Windows.Forms.TabPage tabPage13;
        private System.Windows.Forms.TextBox textBox45;
        private System.Windows.Forms.TabPage tabPage16;
        private System.Windows.Forms.ListBox listBox14;
        private System.Windows.Forms.Label label81;
        private System.Windows.Forms.RadioButton radioButton12;
        private System.Windows.Forms.TabPage tabPage21;
        private System.Windows.Forms.CheckBox checkBox8;
        private System.Windows.Forms.ComboBox comboBox2;
        private System.Windows.Forms.Button button8;
        private System.Windows.Forms.GroupBox groupBox15;
        /// <summary>
        /// Unlike the other controls here, label15 is public, so code outside the form can read or
        /// change it directly.
        /// </summary>
        public System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label85;
        private System.Windows.Forms.Button button85;
        private System.Windows.Forms.TextBox textBox44;
        private System.Windows.Forms.CheckBox checkBox9;
        private System.Windows.Forms.GroupBox groupBox34;
        private System.Windows.Forms.GroupBox groupBox47;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.CheckBox checkBox11;
        private System.Windows.Forms.GroupBox groupBox48;
        private System.Windows.Forms.Label label84;
        private System.Windows.Forms.TreeView treeView4;
        private System.Windows.Forms.Button button88;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button button89;
        private System.Windows.Forms.Button button90;
        private System.Windows.Forms.GroupBox groupBox49;
        private System.Windows.Forms.Label label83;
        private System.Windows.Forms.Button button84;
        private System.Windows.Forms.Button button86;
        private System.Windows.Forms.TreeView treeView5;
        private System.Windows.Forms.GroupBox groupBox41;
        private System.Windows.Forms.Button button33;
        private System.Windows.Forms.Button button81;
        private System.Windows.Forms.Button button82;
        private System.Windows.Forms.CheckBox checkBox12;
        private System.Windows.Forms.CheckBox checkBox14;
        private System.Windows.Forms.GroupBox groupBox42;
        private System.Windows.Forms.Label label62;
        private System.Windows.Forms.Label label80;
        private System.Windows.Forms.TextBox textBox46;
        private System.Windows.Forms.TextBox textBox47;
        private System.Windows.Forms.CheckBox checkBox15;
        private System.Windows.Forms.Label label87;
        private System.Windows.Forms.Button button83;
        private System.Windows.Forms.TextBox textBox48;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox checkBox16;
        private System.Windows.Forms.Label label86;
        private System.Windows.Forms.TextBox textBox49;
        /// <summary>
        /// Section tree that PopulateSelectionTree fills with one top-level node per section name.
        /// It gets no image list in the constructor.
        /// </summary>
        private System.Windows.Forms.TreeView treeView6;
		/// <summary>
		/// Public, so outside code can read it or replace it directly, as well as getting it
		/// through GetImportStatus.
		/// </summary>
		public ImportStatus importStatus;
		private System.Windows.Forms.TabPage tabPage10;


		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label21;
		private System.Windows.Forms.GroupBox groupBox19;
		private System.Windows.Forms.GroupBox groupBox21;
		private System.Windows.Forms.GroupBox groupBox43;
		private System.Windows.Forms.TextBox textBox11;
		private System.Windows.Forms.CheckBox checkBox17;
		private System.Windows.Forms.CheckBox checkBox18;
		private System.Windows.Forms.GroupBox groupBox13;
		private System.Windows.Forms.RadioButton radioButton13;
		private System.Windows.Forms.RadioButton radioButton14;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Order matters in this constructor. control is assigned first because importStatus and
		/// every ImageList assignment read from it. PopulateSelectionTree moves the pages into
		/// tabpages before later steps run.
		/// </summary>
		public Setup(Control c)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// control is needed before the ImportStatus is built, since that status object is
			// constructed from it.
			control=c;
			importStatus = new ImportStatus(control);

			// IMAGES
			treeView1.ImageList=control.imageList;
			// ImageIndex 0 is the default icon for nodes that do not set their own index.
			treeView1.ImageIndex=0;

			// treeView2, treeView3 and treeView5 get the same shared image list and default index
			// as treeView1. treeView4 and treeView6 are not given one here.
			treeView2.ImageList=control.imageList;
			treeView2.ImageIndex=0;

			treeView3.ImageList=control.imageList;
			treeView3.ImageIndex=0;

			treeView5.ImageList=control.imageList;
			treeView5.ImageIndex=0;

			// SELECTIONTREE
			tabControl1.DrawMode = TabDrawMode.OwnerDrawFixed;
			// The handler is attached after DrawMode is set. Under the default Normal mode, the
			// tab control paints its own headers and does not raise DrawItem.
			tabControl1.DrawItem += new DrawItemEventHandler(this.tabControl1_DrawItem);

			// PopulateSelectionTree comes second in this sequence, so every step after it already
			// finds all the section pages held in tabpages and not in tabControl1.
			findIPsThread();
			// From this point tabControl1 is empty until SelectTab adds a page back.
			PopulateSelectionTree();
			CurrentIRPlugin();
			PopulateTrailerFilters();
			PopulateMediaTypes();
			PopulateFileTypes();

			// Runs after the populate calls above, so whatever it reads has already been filled
			// in.
			refreshPanel();

			PopulatePlugins();
			loadBoxes();
			findMonitors();
			findSkins();

			// Loads treeView1 from control.eventGroups. The public ReloadTree1 repeats this so the
			// tree can be refreshed after the form is open.
			ReloadTree1();

			// LoadCommands and LoadIRBoxes run after the event tree is loaded, while firsttime is
			// still true.
			LoadCommands();
			LoadIRBoxes();

			// SetVersion is the last load step before firsttime is cleared.
			SetVersion();
			// firsttime stays true through every setup call above and becomes false only once
			// construction has finished.
			firsttime = false;
		}

		/// <summary>
		/// Shows only the page whose Text matches name, ignoring case, by emptying tabControl1 and
		/// adding that one page back. The full set lives in tabpages, so pages taken out here can
		/// be selected again later.
		/// </summary>
		private void SelectTab(string name)
		{
			// Stays null unless some page matches. The null check below depends on this starting
			// value to leave the display untouched.
			TabPage selecttab = null;
			// Every page is checked with no early exit, so if two pages share a title the later
			// one in tabpages wins.
			for (int i=0;i<tabpages.Count;i++)
			{
				// tabpages is an untyped ArrayList, so each item is cast back to TabPage. Anything
				// else stored in the list would throw InvalidCastException here.
				TabPage page = (TabPage) tabpages[i];
				// Both sides are upper-cased with the current culture, so "ir plugin" matches "IR
				// Plugin". A null name throws NullReferenceException on the first pass through the
				// loop, and an empty tabpages list skips the loop, so nothing is thrown then.
				if (page.Text.ToUpper()==name.ToUpper())
				{
					selecttab=page;
				}
			}
			// If no page matches, nothing changes and the page currently shown stays on screen.
			if (selecttab!=null)
			{
				// Clear only detaches the pages from the control. The TabPage objects are still
				// held in tabpages.
				tabControl1.TabPages.Clear();
				// After this, tabControl1 holds exactly one page, at index 0, so the owner-draw
				// handler only ever sees index 0.
				tabControl1.TabPages.Add(selecttab);
			}
		}

		/// <summary>
		/// Builds the section tree in treeView6 and hands ownership of every designer tab page to
		/// tabpages. This must run before SelectTab can find anything, because tabpages starts
		/// empty.
		/// </summary>
		private void PopulateSelectionTree()
		{
			// The pages must be copied before the Clear below. Clearing first would leave nothing
			// to copy, and no section could ever be shown.
			tabpages.AddRange(tabControl1.TabPages);
			// After this Clear, no section page is visible until a name is passed to SelectTab.
			// The pages themselves survive because tabpages still holds them.
			tabControl1.TabPages.Clear();

			// Each node carries only its text, with no Tag or page reference. The text is
			// therefore the only thing that can tie a node to a page through SelectTab.
			TreeNode general = new TreeNode("General");
			TreeNode basic = new TreeNode("Basic");
			TreeNode misc = new TreeNode("Misc");
			TreeNode skins = new TreeNode("Skins");
			TreeNode databases = new TreeNode("Databases");
			TreeNode irplug = new TreeNode("IR Plugin");
			TreeNode fileplug = new TreeNode("File Types");
			TreeNode events = new TreeNode("Events");
			TreeNode plugins = new TreeNode("Plugins");
			// This local named download hides the download field inside this method. It is only a
			// TreeNode and does not touch the field.
			TreeNode download = new TreeNode("Download");
			TreeNode xnet = new TreeNode("XNet");
			TreeNode about = new TreeNode("About");

			// Nodes appear in the order they are added here. SelectTab finds a page by comparing
			// its Text with a name, ignoring case, so node text and page titles have to line up
			// for that lookup to work.
			treeView6.Nodes.Add(general);
			treeView6.Nodes.Add(basic);
			treeView6.Nodes.Add(misc);
			treeView6.Nodes.Add(skins);
			treeView6.Nodes.Add(databases);
			treeView6.Nodes.Add(irplug);
			treeView6.Nodes.Add(fileplug);
			treeView6.Nodes.Add(events);
			treeView6.Nodes.Add(plugins);
			treeView6.Nodes.Add(download);
			treeView6.Nodes.Add(xnet);
			treeView6.Nodes.Add(about);

			// The tab control is moved up by the same amount the form loses in height. For
			// example, a tab control at Y=40 moves to Y=16 and a 500 px tall form becomes 476 px,
			// so the layout below keeps its spacing.
			int shrink = 24;
			tabControl1.Location = new Point(tabControl1.Location.X,tabControl1.Location.Y-shrink);
			// Height here is the form's own height, so the window loses the same 24 px by which
			// the tab control was moved up.
			Height-=shrink;
		}

		/// <summary>
		/// Returns the same ImportStatus instance that was created in the constructor. It is never
		/// replaced here.
		/// </summary>
		public ImportStatus GetImportStatus()
		{
			return importStatus;
		}

		/// <summary>
		/// Clears nothing itself. Whatever happens to treeView1's existing nodes is up to
		/// eventGroups.LoadTree.
		/// </summary>
		public void ReloadTree1()
		{
			// control.eventGroups must already be set before this runs. Otherwise the member
			// access throws NullReferenceException, both during construction and on later reloads.
			control.eventGroups.LoadTree(treeView1,control);
		}

		/// <summary>
		/// Raised once per tab header because DrawMode is OwnerDrawFixed. e.Index selects the page
		/// whose title is read.
		/// </summary>
		private void tabControl1_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
		{
			// The brushes created in the branches below are disposed at the end of this handler,
			// so none are kept between paints.
			Font tabFont;
			Brush backBrush;
			Brush foreBrush;

			// Both branches choose the same font and colours, so selected and unselected headers
			// get identical styling values.
			if(e.Index == tabControl1.SelectedIndex)
			{
				// e.Font is the tab control's own font, as passed in by the drawing event.
				tabFont = e.Font;
				backBrush = new SolidBrush(SystemColors.Control);
				foreBrush = new SolidBrush(Color.Black);
			}
			else
			{
				tabFont = e.Font;  
				backBrush = new SolidBrush(SystemColors.Control);
				foreBrush = new SolidBrush(Color.Black);
			}

			// e.Index indexes the pages currently in tabControl1, which after SelectTab is only
			// the one page being shown.
			string tabName = tabControl1.TabPages[e.Index].Text;

			// Only horizontal alignment is set on this format. LineAlignment stays at its default
			// of Near, so the text sits at the top of recf, just below the 4 px offset.
			StringFormat sf = new StringFormat();
			Rectangle recf = e.Bounds;      
			// The text box is pushed down 4 px and shortened by 4 px, so its bottom edge stays
			// where it was. For example, bounds of Y=2, Height=20 become Y=6, Height=16.
			recf = new Rectangle(recf.X, recf.Y+4, recf.Width, recf.Height-4);
			// The fill uses the full e.Bounds and not the shifted rectangle, so the whole header,
			// including the top 4 px strip, is painted over before the text goes on.
			e.Graphics.FillRectangle(backBrush, e.Bounds);
			sf.Alignment = StringAlignment.Center;
			// The title is laid out inside recf and centred across its width, using the same font
			// and colour whether or not the tab is selected.
			e.Graphics.DrawString(tabName, tabFont, foreBrush, recf, sf);
			// The StringFormat and both brushes are created again on every draw, and they are
			// released here once the header has been drawn.
			sf.Dispose();
			backBrush.Dispose();
			foreBrush.Dispose();
		}
	}
}
