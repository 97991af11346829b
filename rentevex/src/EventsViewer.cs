/*
 * A fixed-size modal dialog around a tree view whose nodes carry Event or Command objects in Tag.
 * Each selection change enables Select only when GetNodeEvent finds an event for that node.
 * Select, Enter (the AcceptButton) and a double click all go through Choose, which stores the
 * event and closes with OK. Cancel or Escape closes with Cancel and leaves selectedEvent as it
 * was.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace rentevex
{
	/// <summary>
	/// Lets Setup pick one event from the event tree; the caller fills the tree (GetTree) and
	/// reads selectedEvent after ShowDialog, which stays null when nothing was chosen.
	/// </summary>
	public class EventsViewer : System.Windows.Forms.Form
	{
		public Event selectedEvent = null;
		private Control control;
		private Setup setup;
		private System.Windows.Forms.TreeView treeView1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.ComponentModel.Container components = null;

		public EventsViewer(Control c, Setup s)
		{
			control = c;
			setup = s;
			InitializeComponent();
			if(control.Icon != null)
				Icon = control.Icon;
			// Setup is a top-most window: the viewer opens centred over it and above it.
			TopMost = setup.TopMost;
			// Width and Height already hold the size InitializeComponent gave the form. For
			// example, Setup at Left 100 and Width 800 with this form 320 wide gives Left 100 +
			// 240 = 340, and StartPosition Manual keeps that location.
			Location = new Point(setup.Left + (setup.Width - Width) / 2, setup.Top + (setup.Height - Height) / 2);
		}

		public TreeView GetTree()
		{
			return treeView1;
		}

		/// <summary>
		/// An event node gives its event; a command node gives the event it belongs to.
		/// </summary>
		private Event GetNodeEvent(TreeNode node)
		{
			if(node == null)
				return null;
			if(node.Tag is Event)
				return (Event)node.Tag;
			if(node.Tag is Command && node.Parent != null && node.Parent.Tag is Event)
				return (Event)node.Parent.Tag;
			return null;
		}

		private void Choose()
		{
			Event ev = GetNodeEvent(treeView1.SelectedNode);
			if(ev != null)
			{
				selectedEvent = ev;
				// Setting DialogResult closes the modal dialog; a node with no event leaves it
				// open and selectedEvent unchanged.
				DialogResult = DialogResult.OK;
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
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
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// treeView1
			// 
			this.treeView1.HideSelection = false;
			this.treeView1.Location = new System.Drawing.Point(8, 8);
			this.treeView1.Name = "treeView1";
			this.treeView1.Size = new System.Drawing.Size(296, 336);
			this.treeView1.TabIndex = 0;
			this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
			this.treeView1.DoubleClick += new System.EventHandler(this.treeView1_DoubleClick);
			// 
			// button1
			// 
			this.button1.Enabled = false;
			this.button1.Location = new System.Drawing.Point(148, 352);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 1;
			this.button1.Text = "Select";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.Location = new System.Drawing.Point(229, 352);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.TabIndex = 2;
			this.button2.Text = "Cancel";
			// 
			// EventsViewer
			// 
			this.AcceptButton = this.button1;
			this.CancelButton = this.button2;
			this.ClientSize = new System.Drawing.Size(312, 384);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.treeView1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EventsViewer";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Events";
			this.ResumeLayout(false);
		}

		private void treeView1_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			button1.Enabled = GetNodeEvent(e.Node) != null;
		}

		private void treeView1_DoubleClick(object sender, System.EventArgs e)
		{
			Choose();
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			Choose();
		}
	}
}
