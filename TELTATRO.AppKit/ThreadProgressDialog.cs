/*
 * Once the dialog is visible, it runs the BackgroundJob handlers on a background thread. When they
 * return or throw, the thread posts back to the UI thread and sets the result to OK unless a
 * result is already set, which closes the dialog. Cancel closes it with Cancel and, if asked to,
 * aborts the thread. While enabled, a timer calls OnUpdateUI until the window closes.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace TELTATRO.AppKit
{
	/// <summary>
	/// Runs BackgroundJob on a background thread under a modal progress window, which closes when
	/// the job ends.
	/// </summary>
	public class ThreadProgressDialog : Dialog
	{
		private readonly ProgressBar mProgress = new ProgressBar();
		private readonly Button mCancel = new Button();
		/// <summary>
		/// A Windows Forms timer ticks on the UI thread. At 250 ms it gives four OnUpdateUI calls a
		/// second.
		/// </summary>
		private readonly System.Windows.Forms.Timer mTimer = new System.Windows.Forms.Timer();
		private Thread mThread;

		public event EventHandler BackgroundJob;

		/// <summary>Cancel aborts the job's thread.</summary>
		public bool AbortBackgroundThreadOnCancel { get; set; }

		/// <summary>While the job runs, a timer keeps calling OnUpdateUI.</summary>
		public bool EnableWhileBackgroundThreadRunningTimer { get; set; }

		public ThreadProgressDialog()
		{
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ClientSize = new Size(360, 80);
			mProgress.Style = ProgressBarStyle.Marquee;
			mProgress.SetBounds(12, 12, 336, 20);
			mCancel.DialogResult = DialogResult.Cancel;
			mCancel.SetBounds(273, 45, 75, 23);
			Controls.Add(mProgress);
			Controls.Add(mCancel);
			CancelButton = mCancel;
			mTimer.Interval = 250;
			mTimer.Tick += delegate { OnUpdateUI(null); };
		}

		public override void InitLocalizedStrings()
		{
			base.InitLocalizedStrings();
			mCancel.Text = SharedStrings.DialogCancel;
		}

		protected override void OnDialogVisible(EventArgs e)
		{
			base.OnDialogVisible(e);
			// The job starts only once the window is shown, so the window handle exists when the
			// finally block calls BeginInvoke.
			mThread = new Thread(delegate ()
			{
				try
				{
					if (BackgroundJob != null)
						BackgroundJob(this, EventArgs.Empty);
				}
				finally
				{
					if (!IsDisposed)
						BeginInvoke((MethodInvoker)delegate
						{
							// This check keeps a Cancel result if the user cancelled before the
							// job ended.
							if (DialogResult == DialogResult.None)
								DialogResult = DialogResult.OK;
						});
				}
			});
			// As a background thread, the job does not keep the process alive once the program
			// exits.
			mThread.IsBackground = true;
			mThread.Start();
			mTimer.Enabled = EnableWhileBackgroundThreadRunningTimer;
		}

		protected override bool OnControlClicked(Control c)
		{
			// Without AbortBackgroundThreadOnCancel, Cancel only closes the dialog and the job
			// keeps running.
			if (c == mCancel && AbortBackgroundThreadOnCancel && mThread != null && mThread.IsAlive)
			{
				mThread.Abort();
			}
			return base.OnControlClicked(c);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// Stopping the timer here ends OnUpdateUI calls once the window has closed.
			mTimer.Stop();
			base.OnFormClosed(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				mTimer.Dispose();
			base.Dispose(disposing);
		}
	}
}
