using System;
using System.Drawing;
using System.Windows.Forms;

namespace rentevex
{
	/// <summary>
	/// Progress dialog of a database import or download. Created once by Setup and shown with
	/// ShowDialog for every run; the close button only hides it.
	/// </summary>
	public class ImportStatus : System.Windows.Forms.Form
	{
		delegate void TextDelegate(string text);
		delegate void IntDelegate(int value);
		delegate void NoArgDelegate();

		private Control control;
		private string labelText = "";
		// Lives on the UI thread for the whole run: the dialog's own handle is destroyed each
		// time ShowDialog ends, so calls from worker threads are passed through this one.
		private System.Windows.Forms.Control marshal = new System.Windows.Forms.Control();
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Button button1;
		private System.ComponentModel.Container components = null;

		public ImportStatus(Control c)
		{
			control = c;
			InitializeComponent();
			if(control.Icon != null)
				Icon = control.Icon;
			// The handles are made here on the UI thread, so import threads can BeginInvoke
			// (DatabaseImport.SetStatus) before the dialog is first shown.
			marshal.Handle.ToInt32();
			Handle.ToInt32();
		}

		/// <summary>
		/// ShowDialog destroys the handle when the dialog closes; it is made again at once, so the
		/// next import's BeginInvoke on this dialog finds it.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed(e);
			if(!IsDisposed && !Disposing && marshal.IsHandleCreated)
				marshal.BeginInvoke(new NoArgDelegate(KeepHandle));
		}

		private void KeepHandle()
		{
			if(!IsDisposed && !Disposing && !IsHandleCreated)
				Handle.ToInt32();
		}

		/// <summary>
		/// Read by the main loop for the skin's "importstatus" button, so it only reads the field.
		/// </summary>
		public string GetLabelText()
		{
			return labelText;
		}

		public void SetLabelText(string text)
		{
			labelText = text;
			if(marshal.InvokeRequired)
				marshal.BeginInvoke(new TextDelegate(SetLabelText), new object[] {text});
			else
				label1.Text = text;
		}

		public void SetProgressBarMax(int max)
		{
			if(marshal.InvokeRequired)
				marshal.BeginInvoke(new IntDelegate(SetProgressBarMax), new object[] {max});
			else
				progressBar1.Maximum = max;
		}

		public void SetProgressBarValue(int val)
		{
			if(marshal.InvokeRequired)
				marshal.BeginInvoke(new IntDelegate(SetProgressBarValue), new object[] {val});
			else
				progressBar1.Value = Math.Max(progressBar1.Minimum, Math.Min(val, progressBar1.Maximum));
		}

		public void EnableClose()
		{
			if(marshal.InvokeRequired)
				marshal.BeginInvoke(new NoArgDelegate(EnableClose));
			else
				button1.Enabled = true;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				marshal.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.button1 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(400, 64);
			this.label1.TabIndex = 0;
			this.label1.Text = "Status:";
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(12, 80);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(400, 20);
			this.progressBar1.TabIndex = 1;
			// 
			// button1
			// 
			this.button1.Enabled = false;
			this.button1.Location = new System.Drawing.Point(337, 108);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 2;
			this.button1.Text = "Close";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// ImportStatus
			// 
			this.ClientSize = new System.Drawing.Size(424, 141);
			this.ControlBox = false;
			this.Controls.Add(this.button1);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "ImportStatus";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Status";
			this.TopMost = true;
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Ends the modal run; the dialog is kept for the next import with its button disabled
		/// again until that import calls EnableClose.
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
			button1.Enabled = false;
			this.DialogResult = DialogResult.OK;
		}
	}
}
