/*
 * Shows a small top-most toolbar window near a target control and records that control's bounds to
 * a temporary WMV file. Start positions and shows the window and starts a timer. The three toolbar
 * commands reach the form through OnCommand, which hands each one to its handler. The start
 * command toggles: the first use creates and starts the recorder, and the second stops it, shows
 * the result dialog, deletes the file and closes. Dispose releases the recorder and timer, and
 * deletes the file if the form was cancelled.
 */
#region Using directives
using System;
using System.Windows.Forms;
using TELTATRO.ScreenRecorderKit;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using System.Drawing;
#endregion

namespace TELTATRO.ScreenRecorderUserInterfaceKit
{
	public class ScreenRecorderForm : CustomForm, IScreenRecorder, IResponder
	{
		/// <summary>
		/// Start sets this from the target control's bounds, and it is handed to the recorder when
		/// capture begins.
		/// </summary>
		Rectangle mRecordingRectangle;
		Timer mTimer;
		IUrl mUrl;
		/// <summary>
		/// This stays null until the first start command, so the handlers test it to tell whether
		/// capture has begun.
		/// </summary>
		ScreenRecorder mVideoRecorder;
		CustomToolStrip mToolstrip = new CustomToolStrip();

		/// <summary>
		/// In the update pass the item is enabled only once a recorder exists, and it shows as
		/// checked while paused. On execution the checked state picks the action: a paused recorder
		/// resumes through TryStart, and a running one pauses.
		/// </summary>
		public bool OnEditPauseCaptureCommand (CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = (mVideoRecorder != null);
				cc.Checked = (mVideoRecorder != null) && (mVideoRecorder.State == ScreenRecorderState.Paused);
				return true;
			}
			if (cc.Checked)
			{
				mVideoRecorder.TryStart();
			}
			else
			{
				mVideoRecorder.TryPause();
			}
			return true;
		}

		/// <summary>
		/// Stops any recording and sets Cancel, so that Dispose deletes the temporary file after
		/// the form closes.
		/// </summary>
		public bool OnFileDialogCancelCommand (CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = true;
				return true;
			}

			if (mVideoRecorder != null)
			{
				mVideoRecorder.TryStop();
			}

			DialogResult = DialogResult.Cancel;

			Close();
			return true;

		}

		public bool OnEditStartCaptureCommand (CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = true;
				if (mVideoRecorder == null)
				{
					cc.Caption = LocalizedStrings.Get(5, "Start capturing video");
				}
				else
				{
					cc.Caption = LocalizedStrings.Get(6, "Stop capturing video");
				}
				return true;
			}

			// On first use, the recording area and output path are set before TryInit and
			// TryStart.
			if (mVideoRecorder == null)
			{
				mVideoRecorder = new ScreenRecorder();

				mUrl = Url.GenerateTemporary("wmv");

				mVideoRecorder.RecordArea = mRecordingRectangle;
				mVideoRecorder.OutputFileName = mUrl.ToFileSystemPath();
				mVideoRecorder.TryInit();
				mVideoRecorder.TryStart();

                // Refreshes the toolbar so the start item's caption switches to the stop text.
                UpdateUI();
			}
			else
			{
				mVideoRecorder.TryStop();
				using (ResultDialog d = new ResultDialog())
				{
					d.Url = mUrl;
					d.Run(this);
				}
				// The temporary file is deleted once the result dialog returns.
				FileSystem.Shared.TryDeleteFile(mUrl);
				Close();
			}

			return true;
		}

		#region IResponder

		public bool OnCommand(CommandContext cc)
		{
			if (cc.Command is FileDialogCancelCommand)
			{
				return OnFileDialogCancelCommand(cc);
			}
			else if (cc.Command is EditStartCaptureCommand)
			{
				return OnEditStartCaptureCommand(cc);
			}
			else if (cc.Command is EditPauseCaptureCommand)
			{
			    return OnEditPauseCaptureCommand (cc);
			}
			// Any other command type returns false.
			return false;
		}

		public virtual IResponder GetFirstResponder()
		{
			return CommandRouter.GetCurrentResponder(this);
		}

		public virtual IResponder GetNextResponder()
		{
			return CommandRouter.FindResponder(Parent);
		}

		public virtual void SelectPrimary()
		{
			Select();
		}

		public virtual void UpdateUI()
		{
			mToolstrip.UpdateUI();
		}

	    #endregion

		public ScreenRecorderForm()
		{
            mToolstrip.Dock = DockStyle.Bottom;
            mToolstrip.Stretch = true;
            mToolstrip.AllowDrop = false;
            mToolstrip.AllowItemReorder = false;
            mToolstrip.AllowMerge = false;
            Controls.Add (mToolstrip);

			CustomToolStripProfessionalRenderer r = new CustomToolStripProfessionalRenderer();
			r.EnableRoundBorder = false;
			r.EnableRenderToolStripBorder = true;
			r.EnableRenderToolStripBackground = true;
			mToolstrip.GripStyle = ToolStripGripStyle.Hidden;
			mToolstrip.Renderer = r;

			new EditStartCaptureCommand().AddTo(this, mToolstrip);
			new EditPauseCaptureCommand().AddTo(this, mToolstrip);
            new FileDialogCancelCommand().AddTo(this, mToolstrip);

			Visible = false;
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			TopLevel = true;
			TopMost = true;
			StartPosition = FormStartPosition.Manual;
			ShowInTaskbar = false;
			Top = 5;
			Left = 5;
			Width = mToolstrip.Width;
			// Adds the title bar and border height, which is the gap between the window bounds and
			// the client size, so the client area fits the toolbar.
			Height = mToolstrip.Height + (Bounds.Height - ClientSize.Height);
			Text = LocalizedStrings.Get(7, "TorbeTra Screen Recorder");

			mTimer = new Timer();
			// Every 100 ms, OnTimerTick brings the window to the foreground while the cursor is
			// over it.
			mTimer.Tick += OnTimerTick;
			mTimer.Interval = 100;
		}

	    protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (mVideoRecorder != null)
				{
					mVideoRecorder.Dispose();
				}
				// The file is removed only for a cancelled form, and only if it exists.
				if (DialogResult == DialogResult.Cancel && mUrl != null && mUrl.DoesFileExist())
				{
					FileSystem.Shared.TryDeleteFile(mUrl);
				}
				mTimer.Dispose();
			}
			base.Dispose(disposing);
		}

		protected void OnTimerTick(object sender, EventArgs e)
		{
			Point p = Cursor.Position;
			if (DesktopBounds.Contains(p))
			{
                Win32Wrapper.ForceSetForegroundWindow (this);
			}
		}

		public void Start (Control c)
		{
			Rectangle r = c.Bounds;

            mRecordingRectangle = r;

			// Places the window 10 pixels above the target. For example, with Y 30 and Height 40,
			// y is -20, so the window moves to 10 pixels below Bottom instead. If that runs past
			// the screen's bottom edge, y becomes 0.
			int y = r.Y - Height - 10;
			if (y < 0)
			{
				y = r.Bottom + 10;
			}

            Screen s = Screen.FromControl (c);
			if (y + Height > s.Bounds.Bottom)
			{
				y = 0;
			}
			DesktopLocation = new Point (r.X, y);
			
            Show();
			mTimer.Start();
		}

	}
}
