/*
 * Edits a CategoryObject tree in place. The constructor mirrors root's children as TreeView nodes
 * tagged with their objects; a selection runs ShowItem, which loads the item into the controls and
 * makes it current. Apply copies the text fields back, Set and Remove change information values at
 * once, and Get stills adds downloaded stills to the item. Nothing reaches disk until Save writes
 * the whole root and has control reload that database.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace rentevex
{
	/// <summary>
	/// Edits the items of one database (a CategoryObject tree): display name, parameter, cover,
	/// type, offline flag and information values, and fetches an item's stills from its title
	/// page with CoverartDownloader. Save writes the database with SaveRootToXML.
	/// </summary>
	public class CategoryEditor : System.Windows.Forms.Form
	{
		/// <summary>
		/// The tree under edit; every change goes into these objects, not into a copy.
		/// </summary>
		private CategoryObject root;
		private Control control;
		/// <summary>
		/// The item shown; null when none, which disables the item buttons, and each edit handler
		/// returns early on it.
		/// </summary>
		private CategoryObject current = null;
		private System.Windows.Forms.TreeView treeView1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.TextBox textBox2;
		private System.Windows.Forms.TextBox textBox3;
		private System.Windows.Forms.TextBox textBox4;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.TextBox textBox5;
		private System.Windows.Forms.TextBox textBox6;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.ListBox listBox1;
		private System.Windows.Forms.TextBox textBox7;
		private System.Windows.Forms.Button button4;
		private System.Windows.Forms.Button button5;
		private System.Windows.Forms.Button button6;
		private System.Windows.Forms.Button button7;
		private System.ComponentModel.Container components = null;

		public CategoryEditor(CategoryObject db, Control c)
		{
			root = db;
			control = c;
			InitializeComponent();
			if(control.Icon != null)
				Icon = control.Icon;
			Text = "Database: " + root.dbname;
			treeView1.BeginUpdate();
			for(int i=0; i<root.categoryObjects.Count; i++)
				treeView1.Nodes.Add(ToTreeNode((CategoryObject)root.categoryObjects[i]));
			treeView1.EndUpdate();
			// Starts with empty fields and the item buttons disabled.
			ShowItem(null);
		}

		/// <summary>
		/// Where a spider's cover for the item is saved: beside the item's file (same name, .jpg),
		/// as cover.jpg in the item's folder (the parent of a VIDEO_TS folder), or in the item's
		/// offline folder when it is offline or has no file.
		/// </summary>
		public static string GetSaveToPath(CategoryObject co)
		{
			string dir;
			string name = "cover";
			// For a folder ".../Film/VIDEO_TS" this gives ".../Film/cover.jpg"; for a file
			// ".../Films/Film.avi" it gives ".../Films/Film.jpg"; a file inside VIDEO_TS gives
			// cover.jpg in the folder above.
			if(!co.offline && Directory.Exists(co.parameter))
			{
				DirectoryInfo di = new DirectoryInfo(co.parameter);
				// ToUpper makes the name check case-insensitive; at a drive root Parent is null
				// and the folder itself is used.
				if(di.Name.ToUpper() == "VIDEO_TS" && di.Parent != null)
					di = di.Parent;
				dir = di.FullName;
			}
			else if(!co.offline && File.Exists(co.parameter))
			{
				FileInfo fi = new FileInfo(co.parameter);
				dir = fi.DirectoryName;
				if(fi.Directory.Name.ToUpper() == "VIDEO_TS" && fi.Directory.Parent != null)
					dir = fi.Directory.Parent.FullName;
				else
					name = Path.GetFileNameWithoutExtension(fi.Name);
			}
			else
				dir = Control.GetCurrentDirectory() + "/offline/" + Control.FixNameSave(co.display);
			return dir + "/" + name + ".jpg";
		}

		/// <summary>
		/// Recurses through all children; Tag keeps the object so a selected node maps back to it.
		/// </summary>
		private TreeNode ToTreeNode(CategoryObject co)
		{
			TreeNode n = new TreeNode(co.display);
			n.Tag = co;
			for(int i=0; i<co.categoryObjects.Count; i++)
				n.Nodes.Add(ToTreeNode((CategoryObject)co.categoryObjects[i]));
			return n;
		}

		/// <summary>
		/// Overwrites every field from co, so edits not yet applied are lost whenever it runs.
		/// </summary>
		private void ShowItem(CategoryObject co)
		{
			current = co;
			bool has = co != null;
			textBox1.Text = has ? co.display : "";
			textBox2.Text = has ? co.parameter : "";
			textBox3.Text = has ? co.coverArtFile : "";
			textBox4.Text = has ? co.type : "";
			checkBox1.Checked = has && co.offline;
			listView1.Items.Clear();
			listBox1.Items.Clear();
			if(has)
			{
				foreach(System.Collections.DictionaryEntry de in co.GetInformation())
				{
					ListViewItem lvi = new ListViewItem((string)de.Key);
					lvi.SubItems.Add((string)de.Value);
					listView1.Items.Add(lvi);
				}
				if(co.HasStills())
					listBox1.Items.AddRange(co.GetStillsArray().ToArray());
			}
			ShowPicture(has ? co.coverArtFile : "");
			button1.Enabled = button2.Enabled = button3.Enabled = button4.Enabled = has;
		}

		/// <summary>
		/// The old image is taken out of the box and disposed only after the new one is set; a
		/// missing file or a load failure leaves the box empty.
		/// </summary>
		private void ShowPicture(string file)
		{
			Image old = pictureBox1.Image;
			pictureBox1.Image = null;
			if(file != "" && File.Exists(file))
			{
				try
				{
					pictureBox1.Image = control.ImageFromFile(file);
				}
				catch(Exception)
				{
				}
			}
			if(old != null)
				old.Dispose();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Disposed here because images loaded by ShowPicture belong to this form.
				if(pictureBox1.Image != null)
					pictureBox1.Image.Dispose();
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.textBox2 = new System.Windows.Forms.TextBox();
			this.textBox3 = new System.Windows.Forms.TextBox();
			this.textBox4 = new System.Windows.Forms.TextBox();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.button1 = new System.Windows.Forms.Button();
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.textBox5 = new System.Windows.Forms.TextBox();
			this.textBox6 = new System.Windows.Forms.TextBox();
			this.button2 = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.textBox7 = new System.Windows.Forms.TextBox();
			this.button4 = new System.Windows.Forms.Button();
			this.button5 = new System.Windows.Forms.Button();
			this.button6 = new System.Windows.Forms.Button();
			this.button7 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// treeView1
			// 
			this.treeView1.HideSelection = false;
			this.treeView1.Location = new System.Drawing.Point(8, 8);
			this.treeView1.Name = "treeView1";
			this.treeView1.Size = new System.Drawing.Size(240, 456);
			this.treeView1.TabIndex = 0;
			this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(256, 11);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 16);
			this.label1.Text = "Display";
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(320, 8);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(312, 20);
			this.textBox1.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(256, 35);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 16);
			this.label2.Text = "Parameter";
			// 
			// textBox2
			// 
			this.textBox2.Location = new System.Drawing.Point(320, 32);
			this.textBox2.Name = "textBox2";
			this.textBox2.Size = new System.Drawing.Size(312, 20);
			this.textBox2.TabIndex = 2;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(256, 59);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 16);
			this.label3.Text = "Cover";
			// 
			// textBox3
			// 
			this.textBox3.Location = new System.Drawing.Point(320, 56);
			this.textBox3.Name = "textBox3";
			this.textBox3.Size = new System.Drawing.Size(280, 20);
			this.textBox3.TabIndex = 3;
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(604, 55);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(28, 22);
			this.button1.TabIndex = 4;
			this.button1.Text = "...";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(256, 83);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(64, 16);
			this.label4.Text = "Type";
			// 
			// textBox4
			// 
			this.textBox4.Location = new System.Drawing.Point(320, 80);
			this.textBox4.Name = "textBox4";
			this.textBox4.Size = new System.Drawing.Size(150, 20);
			this.textBox4.TabIndex = 5;
			// 
			// checkBox1
			// 
			this.checkBox1.Location = new System.Drawing.Point(480, 80);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(80, 20);
			this.checkBox1.TabIndex = 6;
			this.checkBox1.Text = "Offline";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(256, 108);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(200, 16);
			this.label5.Text = "Information";
			// 
			// listView1
			// 
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {this.columnHeader1, this.columnHeader2});
			this.listView1.FullRowSelect = true;
			this.listView1.HideSelection = false;
			this.listView1.Location = new System.Drawing.Point(256, 126);
			this.listView1.MultiSelect = false;
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(376, 120);
			this.listView1.TabIndex = 7;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Name";
			this.columnHeader1.Width = 120;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Value";
			this.columnHeader2.Width = 250;
			// 
			// textBox5
			// 
			this.textBox5.Location = new System.Drawing.Point(256, 252);
			this.textBox5.Name = "textBox5";
			this.textBox5.Size = new System.Drawing.Size(110, 20);
			this.textBox5.TabIndex = 8;
			// 
			// textBox6
			// 
			this.textBox6.Location = new System.Drawing.Point(372, 252);
			this.textBox6.Name = "textBox6";
			this.textBox6.Size = new System.Drawing.Size(140, 20);
			this.textBox6.TabIndex = 9;
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(518, 251);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(54, 22);
			this.button2.TabIndex = 10;
			this.button2.Text = "Set";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// button3
			// 
			this.button3.Location = new System.Drawing.Point(576, 251);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(56, 22);
			this.button3.TabIndex = 11;
			this.button3.Text = "Remove";
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// pictureBox1
			// 
			this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pictureBox1.Location = new System.Drawing.Point(256, 282);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(180, 150);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox1.TabIndex = 12;
			this.pictureBox1.TabStop = false;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(444, 282);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(188, 16);
			this.label6.Text = "Stills (title page address)";
			// 
			// textBox7
			// 
			this.textBox7.Location = new System.Drawing.Point(444, 300);
			this.textBox7.Name = "textBox7";
			this.textBox7.Size = new System.Drawing.Size(188, 20);
			this.textBox7.TabIndex = 13;
			// 
			// button4
			// 
			this.button4.Location = new System.Drawing.Point(444, 324);
			this.button4.Name = "button4";
			this.button4.Size = new System.Drawing.Size(90, 22);
			this.button4.TabIndex = 14;
			this.button4.Text = "Get stills";
			this.button4.Click += new System.EventHandler(this.button4_Click);
			// 
			// listBox1
			// 
			this.listBox1.HorizontalScrollbar = true;
			this.listBox1.Location = new System.Drawing.Point(444, 350);
			this.listBox1.Name = "listBox1";
			this.listBox1.Size = new System.Drawing.Size(188, 82);
			this.listBox1.TabIndex = 15;
			this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
			// 
			// button5
			// 
			this.button5.Location = new System.Drawing.Point(400, 441);
			this.button5.Name = "button5";
			this.button5.Size = new System.Drawing.Size(75, 23);
			this.button5.TabIndex = 16;
			this.button5.Text = "Apply";
			this.button5.Click += new System.EventHandler(this.button5_Click);
			// 
			// button6
			// 
			this.button6.Location = new System.Drawing.Point(479, 441);
			this.button6.Name = "button6";
			this.button6.Size = new System.Drawing.Size(75, 23);
			this.button6.TabIndex = 17;
			this.button6.Text = "Save";
			this.button6.Click += new System.EventHandler(this.button6_Click);
			// 
			// button7
			// 
			this.button7.Location = new System.Drawing.Point(558, 441);
			this.button7.Name = "button7";
			this.button7.Size = new System.Drawing.Size(75, 23);
			this.button7.TabIndex = 18;
			this.button7.Text = "Close";
			this.button7.Click += new System.EventHandler(this.button7_Click);
			// 
			// CategoryEditor
			// 
			this.ClientSize = new System.Drawing.Size(640, 472);
			this.Controls.Add(this.treeView1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.textBox2);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.textBox3);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.textBox4);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.listView1);
			this.Controls.Add(this.textBox5);
			this.Controls.Add(this.textBox6);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button3);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.textBox7);
			this.Controls.Add(this.button4);
			this.Controls.Add(this.listBox1);
			this.Controls.Add(this.button5);
			this.Controls.Add(this.button6);
			this.Controls.Add(this.button7);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "CategoryEditor";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.TopMost = true;
			this.Text = "Database";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void treeView1_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			ShowItem((CategoryObject)e.Node.Tag);
		}

		/// <summary>
		/// Only the cover field and the preview change; the item gets the path on Apply.
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = "Images|*.jpg;*.jpeg;*.png;*.gif;*.bmp|All files|*.*";
			if(ofd.ShowDialog(this) == DialogResult.OK)
			{
				textBox3.Text = ofd.FileName;
				ShowPicture(ofd.FileName);
			}
		}

		/// <summary>
		/// Writes the fields to the selected item; a new cover goes through SaveCoverArtFile so the
		/// cached picture is dropped.
		/// </summary>
		private void button5_Click(object sender, System.EventArgs e)
		{
			if(current == null)
				return;
			current.display = textBox1.Text;
			current.parameter = textBox2.Text;
			current.type = textBox4.Text;
			current.offline = checkBox1.Checked;
			// Called only when the path differs from the stored one.
			if(textBox3.Text != current.coverArtFile)
				current.SaveCoverArtFile(textBox3.Text, control);
			// Keeps the tree label in step with the new display name.
			if(treeView1.SelectedNode != null)
				treeView1.SelectedNode.Text = current.display;
		}

		private void listView1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(listView1.SelectedItems.Count > 0)
			{
				textBox5.Text = listView1.SelectedItems[0].Text;
				textBox6.Text = listView1.SelectedItems[0].SubItems[1].Text;
			}
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			if(current == null || textBox5.Text == "")
				return;
			// Each name is written as an element name by ToXML.
			try
			{
				// Throws XmlException for a name such as "2 discs", which starts with a digit and
				// contains a space.
				XmlConvert.VerifyName(textBox5.Text);
			}
			catch(XmlException)
			{
				MessageBox.Show(this, "\"" + textBox5.Text + "\" cannot be used as a name.");
				return;
			}
			current.SetSetting(textBox5.Text, textBox6.Text);
			// Reloads the list; this also resets the other fields, so unapplied edits there are
			// lost.
			ShowItem(current);
		}

		private void button3_Click(object sender, System.EventArgs e)
		{
			if(current == null || listView1.SelectedItems.Count == 0)
				return;
			current.RemoveSetting(listView1.SelectedItems[0].Text);
			ShowItem(current);
		}

		private void listBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Still items are file paths; choosing one previews it while the cover field stays
			// unchanged.
			if(listBox1.SelectedItem != null)
				ShowPicture((string)listBox1.SelectedItem);
		}

		/// <summary>
		/// Downloads the stills of the selected item from its title page; CoverartDownloader shows
		/// each one in the picture box as it arrives and adds it to the item.
		/// </summary>
		private void button4_Click(object sender, System.EventArgs e)
		{
			if(current == null || textBox7.Text == "")
				return;
			CoverartDownloader cd = new CoverartDownloader(control);
			cd.co = current;
			cd.IMDbTitleCode = textBox7.Text;
			cd.search = current.display;
			cd.picbox = pictureBox1;
			Cursor = Cursors.WaitCursor;
			try
			{
				// Blocks the UI thread until the download ends; any exception is reported instead
				// of propagated.
				cd.setImdbMovieInformation();
			}
			catch(Exception ex)
			{
				MessageBox.Show(this, "Stills download failed: " + ex.Message);
			}
			// Reached after success or failure, since every exception is caught above.
			Cursor = Cursors.Default;
			// Reloaded from current rather than kept, so the list shows what the item now holds.
			listBox1.Items.Clear();
			if(current.HasStills())
				listBox1.Items.AddRange(current.GetStillsArray().ToArray());
		}

		private void button6_Click(object sender, System.EventArgs e)
		{
			// Writes the whole database, whichever item is selected; field edits not yet applied
			// are not included.
			root.SaveRootToXML();
			// Then the loaded categories of this database are reset and the visible form is
			// redrawn.
			control.ResetCategories(root.dbname);
			if(control.currentForm != null)
				control.currentForm.Invalidate();
		}

		private void button7_Click(object sender, System.EventArgs e)
		{
			Close();
		}
	}
}
