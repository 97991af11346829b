/*
 * Lets the user edit a shared Weather object in place: its forecast list, each forecast's metric
 * flag, page type and map choices, and the update interval. The constructor copies
 * weather.forecasts into the left list. A selection change runs ShowForecast, which loads the
 * selected WeatherForecast into the right-hand controls, and their handlers write every change
 * straight back to that object. Add lists the start regions, a double-click drills into a region
 * or adds a location, and any way of closing the form triggers SaveForecasts.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace XWeather
{
	/// <summary>
	/// Settings dialog: the chosen forecasts, adding one from the site's region lists, metric,
	/// source type and maps of the selected one, and the update interval. Saves on closing.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Edited directly, not copied, so every handler's change is live in the program before
		/// anything is saved.
		/// </summary>
		private Weather weather;
		private System.Windows.Forms.ListBox listBox1;
		private System.Windows.Forms.ListBox listBox2;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.Button button4;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.CheckBox checkBox2;
		private System.Windows.Forms.CheckedListBox checkedListBox1;
		private System.Windows.Forms.NumericUpDown numericUpDown1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.ComponentModel.Container components = null;

		public Form1(Weather weather)
		{
			InitializeComponent();
			this.weather = weather;
			for (int i = 0; i < weather.forecasts.Count; i++)
				listBox1.Items.Add(weather.forecasts[i]);
			// weather.minutes must lie in 0..int.MaxValue, the control's designer range, or this
			// assignment throws.
			numericUpDown1.Value = weather.minutes;
			// Setting SelectedIndex raises SelectedIndexChanged, which runs ShowForecast; with no
			// forecasts it is called directly so the right side starts disabled.
			if (listBox1.Items.Count > 0)
				listBox1.SelectedIndex = 0;
			else
				ShowForecast();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.listBox2 = new System.Windows.Forms.ListBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
			this.button4 = new System.Windows.Forms.Button();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.checkBox2 = new System.Windows.Forms.CheckBox();
			this.checkedListBox1 = new System.Windows.Forms.CheckedListBox();
			this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
			this.SuspendLayout();
			//
			// label1
			//
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(200, 16);
			this.label1.Text = "Forecasts";
			//
			// listBox1
			//
			this.listBox1.Location = new System.Drawing.Point(8, 24);
			this.listBox1.Name = "listBox1";
			this.listBox1.Size = new System.Drawing.Size(200, 160);
			this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
			//
			// button1
			//
			this.button1.Location = new System.Drawing.Point(8, 192);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(96, 23);
			this.button1.Text = "Add...";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			//
			// button2
			//
			this.button2.Location = new System.Drawing.Point(112, 192);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(96, 23);
			this.button2.Text = "Remove";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			//
			// label2
			//
			this.label2.Location = new System.Drawing.Point(8, 224);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(200, 30);
			this.label2.Text = "Double-click a region to open it, a location to add it";
			//
			// listBox2
			//
			this.listBox2.Location = new System.Drawing.Point(8, 256);
			this.listBox2.Name = "listBox2";
			this.listBox2.Size = new System.Drawing.Size(200, 160);
			this.listBox2.DoubleClick += new System.EventHandler(this.listBox2_DoubleClick);
			//
			// checkBox1
			//
			this.checkBox1.Location = new System.Drawing.Point(224, 24);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(200, 20);
			this.checkBox1.Text = "Metric";
			this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
			//
			// checkBox2
			//
			this.checkBox2.Location = new System.Drawing.Point(224, 48);
			this.checkBox2.Name = "checkBox2";
			this.checkBox2.Size = new System.Drawing.Size(200, 20);
			this.checkBox2.Text = "weather.com pages and maps";
			this.checkBox2.CheckedChanged += new System.EventHandler(this.checkBox2_CheckedChanged);
			//
			// label3
			//
			this.label3.Location = new System.Drawing.Point(224, 76);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(200, 16);
			this.label3.Text = "Maps";
			//
			// checkedListBox1
			//
			this.checkedListBox1.CheckOnClick = true;
			this.checkedListBox1.Location = new System.Drawing.Point(224, 92);
			this.checkedListBox1.Name = "checkedListBox1";
			this.checkedListBox1.Size = new System.Drawing.Size(200, 184);
			this.checkedListBox1.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBox1_ItemCheck);
			//
			// button3
			//
			this.button3.Location = new System.Drawing.Point(224, 284);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(96, 23);
			this.button3.Text = "Get maps";
			this.button3.Click += new System.EventHandler(this.button3_Click);
			//
			// label4
			//
			this.label4.Location = new System.Drawing.Point(224, 324);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(200, 30);
			this.label4.Text = "Update every (minutes, 0 = never)";
			//
			// numericUpDown1
			//
			this.numericUpDown1.Location = new System.Drawing.Point(224, 356);
			this.numericUpDown1.Maximum = new decimal(new int[] {2147483647, 0, 0, 0});
			this.numericUpDown1.Name = "numericUpDown1";
			this.numericUpDown1.Size = new System.Drawing.Size(96, 20);
			this.numericUpDown1.ValueChanged += new System.EventHandler(this.numericUpDown1_ValueChanged);
			//
			// button4
			//
			this.button4.Location = new System.Drawing.Point(328, 393);
			this.button4.Name = "button4";
			this.button4.Size = new System.Drawing.Size(96, 23);
			this.button4.Text = "OK";
			this.button4.Click += new System.EventHandler(this.button4_Click);
			//
			// Form1
			//
			this.AcceptButton = this.button4;
			this.ClientSize = new System.Drawing.Size(432, 424);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.listBox1);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.listBox2);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.checkBox2);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.checkedListBox1);
			this.Controls.Add(this.button3);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.numericUpDown1);
			this.Controls.Add(this.button4);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Form1";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "XWeather";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Null when nothing is selected; the cast relies on listBox1 holding only WeatherForecast
		/// items.
		/// </summary>
		private WeatherForecast Selected()
		{
			return (WeatherForecast)listBox1.SelectedItem;
		}

		/// <summary>
		/// Fills the right-hand side from the selected forecast; disabled when none is selected.
		/// </summary>
		private void ShowForecast()
		{
			WeatherForecast f = Selected();
			checkBox1.Enabled = checkBox2.Enabled = checkedListBox1.Enabled = button3.Enabled = button2.Enabled = (f != null);
			checkedListBox1.Items.Clear();
			if (f == null)
				return;
			// Setting Checked may raise the change handler, which writes the same value back to f.
			checkBox1.Checked = f.metric;
			// A type other than "new" shows unchecked; if the box was checked before, its handler
			// then stores "old" in f.
			checkBox2.Checked = (f.type == "new");
			for (int i = 0; i < f.mapurls.Count; i++)
			{
				RegionItem r = (RegionItem)f.mapurls[i];
				checkedListBox1.Items.Add(r, r.enabled);
			}
		}

		private void ShowRegions(string addon)
		{
			Cursor = Cursors.WaitCursor;
			ArrayList items = weather.GetStartRegions(addon);
			Cursor = Cursors.Default;
			listBox2.Items.Clear();
			for (int i = 0; i < items.Count; i++)
				listBox2.Items.Add(items[i]);
		}

		private void listBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			ShowForecast();
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			ShowRegions("/");
		}

		private void listBox2_DoubleClick(object sender, System.EventArgs e)
		{
			RegionItem item = (RegionItem)listBox2.SelectedItem;
			if (item == null)
				return;
			// A region replaces the list with its own sub-list; Add goes back to the start list.
			if (item.region)
			{
				ShowRegions(item.page);
				return;
			}
			// A location link is /forecast/CODE.html (or CODE_c.html), the page Update reads.
			string code = item.page.Replace("/forecast/", "").Replace("_c.html", "").Replace(".html", "");
			WeatherForecast f = new WeatherForecast(code, false);
			f.name = item.name;
			weather.forecasts.Add(f);
			weather.SetNewCurrent();
			listBox1.Items.Add(f);
			listBox1.SelectedItem = f;
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			WeatherForecast f = Selected();
			if (f == null)
				return;
			weather.forecasts.Remove(f);
			if (weather.currentForecast == f)
			{
				weather.currentForecast = null;
				weather.SetNewCurrent();
			}
			listBox1.Items.Remove(f);
			// Called explicitly so the right side is refreshed or disabled even when removal
			// raises no selection change.
			ShowForecast();
		}

		private void checkBox1_CheckedChanged(object sender, System.EventArgs e)
		{
			if (Selected() != null)
				Selected().metric = checkBox1.Checked;
		}

		private void checkBox2_CheckedChanged(object sender, System.EventArgs e)
		{
			if (Selected() != null)
				Selected().type = checkBox2.Checked ? "new" : "old";
		}

		private void button3_Click(object sender, System.EventArgs e)
		{
			// Never null here: button3 is enabled only while a forecast is selected.
			WeatherForecast f = Selected();
			Cursor = Cursors.WaitCursor;
			f.GetAllMaps();
			Cursor = Cursors.Default;
			// As when loading forecasts.xml: chosen maps replace the satellite images of the page.
			f.oldmaps = (f.mapurls.Count == 0);
			ShowForecast();
		}

		private void checkedListBox1_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			// ItemCheck fires before the state changes, so the new state is read from e.NewValue.
			RegionItem r = (RegionItem)checkedListBox1.Items[e.Index];
			r.enabled = (e.NewValue == CheckState.Checked);
		}

		private void numericUpDown1_ValueChanged(object sender, System.EventArgs e)
		{
			weather.minutes = (int)numericUpDown1.Value;
		}

		private void button4_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Runs on every close, by OK or the title bar alike, so edits are always saved.
		/// </summary>
		private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			weather.SaveForecasts();
		}
	}
}
