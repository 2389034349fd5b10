using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace VideoOS.LPR.Server.TrayController
{
    /// <summary>
    /// The log view form.
    /// </summary>
    public class LogForm : Form
    {
		private System.Windows.Forms.TextBox textBoxLog;

		/// <summary>
		/// Filled from the LogFilename app setting. The same path is used for the caption and for
		/// the tailed file.
		/// </summary>
		private string LogFileName = "";

		/// <summary>
		/// Upper bound on the characters kept in the text box. The oldest text is dropped first.
		/// </summary>
		private int maxChars = 25000;

		public LogForm()
        {
            InitializeComponent();

			// Must run before CheckLogView, because LogFetch takes the file name when it is
			// constructed.
			BuildLogFileName();

			CheckLogView();
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Taking the defensive approach here.")]
		protected override void OnPaint(PaintEventArgs e)
		{
			// Only OutOfMemoryException is swallowed; other paint errors still propagate.
			try	// IMTest/Nolio error "Out of memory"
			{
				base.OnPaint(e);
			}
			catch (OutOfMemoryException)
			{
			}
		}

		/// <summary>
		/// Read the log file name from the configuration and show it as caption.
		/// </summary>
		private void BuildLogFileName()
        {
			LogFileName = ConfigurationManager.AppSettings["LogFilename"];

			Text = LogFileName;
        }

		#region Windows Form Designer generated code

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogForm));
			this.textBoxLog = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// textBoxLog
			// 
			resources.ApplyResources(this.textBoxLog, "textBoxLog");
			this.textBoxLog.Name = "textBoxLog";
			this.textBoxLog.ReadOnly = true;
			// 
			// LogForm
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.textBoxLog);
			this.Name = "LogForm";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.LogForm_FormClosed);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// Checking if the log viewer is no started before.
		/// If not starting the logfetcher and the viewer.
		/// </summary>
		private void CheckLogView()
		{
			// Tag holds the running LogFetch. A non-null Tag keeps a second call from starting
			// another one.
			if (textBoxLog.Tag == null)
			{
				// Start the FetchLog object calling MoreData function when more text exists in file
				LogFetch logFetch = new LogFetch(LogFileName);

				textBoxLog.Tag = logFetch;

				logFetch.MoreData += MoreData;

				logFetch.Start();
			}

			ResumeLayout();
		}

		/// <summary>
		/// Stop the log fetch object.
		/// </summary>
		private void StopLogCheck()
		{
			if (textBoxLog.Tag != null)
			{
				LogFetch logFetch = (LogFetch) textBoxLog.Tag;
				logFetch.MoreData -= MoreData;
				logFetch.Stop();

				textBoxLog.Tag = null;
			}
		}

		#region MoreData event

		/// <summary>
		/// The delegate to receive MoreData events.
		/// </summary>
		/// <param name="logFetch">The log fetch object that made the callback.</param>
		/// <param name="newData">The new data. That is new information added to the file since last call to "MoreData".</param>
		private delegate bool MoreDataEvent(object logFetch, string newData);

		/// <summary>
		/// Add data to the viewer.
		/// Using Invoke to call the function on the main UI thread.
		/// </summary>
		/// <param name="logFetch">The log fetch object making the callback</param>
		/// <param name="newData">New log data</param>
		/// <returns>OK (allways true)</returns>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Taking the defensive approach here.")]
		private bool MoreData(object logFetch, string newData)
		{
			// InvokeRequired required compares the thread ID of the
			// calling thread to the thread ID of the creating thread.
			// If these thread IDs are different returns true.

			if (InvokeRequired)
			{
				MoreDataEvent me = MoreData;
				// BeginInvoke queues the update without blocking the watcher thread, which still
				// holds the LogFetch lock. The method returns true before the text is shown.
				BeginInvoke(me, logFetch, newData);
				return true;
			}

			try
			{
				// Incoming text is cut to its last maxChars, then the oldest box text is dropped
				// so the sum fits. For example, 24000 existing plus 3000 new removes the first
				// 2000. The four separator characters added below are not counted.
				if (newData.Length > maxChars)
				{
					newData = newData.Remove(0, newData.Length - maxChars);
				}
				int len = textBoxLog.Text.Length + newData.Length;
				if (len > maxChars)
				{
					textBoxLog.Text = textBoxLog.Text.Remove(0, len - maxChars);
				}

				textBoxLog.AppendText("\n\r" + newData + "\n\r");
			}
			catch (Exception) // Taking the defensive approach here.
			{
			}
			return true;
		}

		#endregion MoreData event

		/// <summary>
		/// Closing stops the fetcher so watcher events no longer reach a closed form.
		/// </summary>
		private void LogForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			StopLogCheck();
		}
	}
}
