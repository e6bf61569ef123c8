/*
 * Tests cover the screen recorder, its floating toolbar form and the result dialog shown after a
 * capture. The recorder is configured with a RecordArea and an OutputFileName, then TryInit,
 * TryStart, TryPause and TryStop move it between Running, Paused and Stopped; afterwards the test
 * reads the output file's header and decodes its first frame. The form tests click toolbar
 * buttons: stopping hands the temporary recording to a ResultDialog, and cancelling deletes it.
 * The dialog tests click its buttons, check the mail and open commands in the log, and check that
 * a save remembers its folder in the shared registry.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.ScreenRecorderKit;
using TELTATRO.ScreenRecorderUserInterfaceKit;
using Xunit;

public class ScreenRecorderTests
{
	[Fact]
	public void RecordingWritesTheGrabbedFramesAndKeepsItsDuration()
	{
		string file = Path.Combine(Ui.TempFolder(), "capture.wmv");
		using (ScreenRecorder recorder = new ScreenRecorder())
		{
			// Half of the area lies past the screen's right edge.
			recorder.RecordArea = new Rectangle(SystemInformation.VirtualScreen.Right - 32, 0, 64, 48);
			recorder.OutputFileName = file;
			Assert.True(recorder.TryInit());
			Assert.True(recorder.TryStart());
			Assert.Equal(ScreenRecorderState.Running, recorder.State);
			Thread.Sleep(400);
			Assert.True(recorder.TryPause());
			Assert.Equal(ScreenRecorderState.Paused, recorder.State);
			Thread.Sleep(300);
			Assert.True(recorder.TryStart());
			Thread.Sleep(200);
			Assert.True(recorder.TryStop());
			Assert.Equal(ScreenRecorderState.Stopped, recorder.State);
			// The recorder runs for 400 ms, pauses for 300 ms, then runs for 200 ms, about 600 ms
			// of running time in all. The 500 to 900 ms range allows for timer slack around that
			// figure.
			Assert.InRange(recorder.Duration, 500, 900);
		}
		// The test reads this layout: four ASCII marker bytes, a positive int at offset 20, and at
		// offset 24 an int giving the length of the first frame's image data, which starts at
		// offset 28.
		byte[] data = File.ReadAllBytes(file);
		Assert.Equal("WMES", Encoding.ASCII.GetString(data, 0, 4));
		Assert.True(BitConverter.ToInt32(data, 20) > 0);
		using (Bitmap frame = new Bitmap(new MemoryStream(data, 28, BitConverter.ToInt32(data, 24))))
		{
			Assert.Equal(new Size(64, 48), frame.Size);
			// The bottom-right pixel lies past the screen's right edge, so it must come out black
			// and hold no screen content.
			Assert.Equal(Color.Black.ToArgb(), frame.GetPixel(63, 47).ToArgb());
		}
	}

	[Fact]
	public void RecordAreaRoundsOddSizesUp()
	{
		using (ScreenRecorder recorder = new ScreenRecorder())
		{
			// An odd width or height is rounded up to the next even number, so 641×481 becomes
			// 642×482 and the location stays the same. A negative width such as -3 is left as it
			// was.
			recorder.RecordArea = new Rectangle(5, 5, 641, 481);
			Assert.Equal(new Rectangle(5, 5, 642, 482), recorder.RecordArea);
			recorder.RecordArea = new Rectangle(0, 0, -3, 4);
			Assert.Equal(-3, recorder.RecordArea.Width);
		}
	}

	[Fact]
	public void RecorderIsRefusedWhileTheEncoderIsNotWorking()
	{
		// The flag is a process-wide static, so the finally block restores it and later tests can
		// still build recorders.
		GlobalVariables.IsWindowsMediaEncoderWorking = false;
		try
		{
			Assert.Throws<Exception>(() => new ScreenRecorder());
		}
		finally
		{
			GlobalVariables.IsWindowsMediaEncoderWorking = true;
		}
	}

	[Fact]
	public void TryMethodsReturnFalseWhenTheEncoderFails()
	{
		// With no output file set, each Try method returns false instead of throwing. TryInit
		// still fails here after a file name is set, and the state stays Stopped.
		using (ScreenRecorder recorder = new ScreenRecorder())
		{
			Assert.False(recorder.TryStart());
			Assert.False(recorder.TryPause());
			Assert.False(recorder.TryStop());
			recorder.OutputFileName = Path.Combine(Ui.TempFolder(), "x.wmv");
			Assert.False(recorder.TryInit());
			Assert.Equal(ScreenRecorderState.Stopped, recorder.State);
		}
	}

	/// <summary>
	/// The main window is placed by hand at (100, 300) with size 400×200, so the toolbar form's
	/// position can be checked against known numbers.
	/// </summary>
	private static Editor ShowMainWindow()
	{
		Editor main = new Editor();
		main.StartPosition = FormStartPosition.Manual;
		main.SetBounds(100, 300, 400, 200);
		main.Show();
		return main;
	}

	[Fact]
	public void ToolbarRecordsPausesAndHandsTheFileToTheResultDialog()
	{
		using (Editor main = ShowMainWindow())
		{
			ScreenRecorderForm form = new ScreenRecorderForm();
			form.Start(main);
			Assert.True(form.Visible && form.TopMost);
			// The form lines up with the main window's left edge and sits 10 px above its top: its
			// y is 300 minus the form's height minus 10.
			Assert.Equal(new Point(100, 300 - form.Height - 10), form.DesktopLocation);

			ToolStrip strip = form.Controls.OfType<ToolStrip>().Single();
			ToolStripItem start = Ui.Find(strip, "Start capturing video");
			ToolStripButton pause = (ToolStripButton)Ui.Find(strip, "Pause");
			Assert.False(pause.Enabled);
			// All items must stay on the main strip and none may spill into overflow, both before
			// and after Start changes its text to the longer "Stop capturing video".
			Assert.All(strip.Items.Cast<ToolStripItem>(), i => Assert.Equal(ToolStripItemPlacement.Main, i.Placement));

			start.PerformClick();
			Assert.Equal("Stop capturing video", start.Text);
			Assert.All(strip.Items.Cast<ToolStripItem>(), i => Assert.Equal(ToolStripItemPlacement.Main, i.Placement));
			pause.PerformClick();
			Assert.True(pause.Checked);
			pause.PerformClick();
			Assert.False(pause.Checked);

			string shown = null;
			long length = 0;
			// The handler is registered before the stop click and reads the file path and size
			// while the dialog is open. Once the dialog closes, the temporary file is deleted and
			// the form is disposed.
			Ui.WhenShown<ResultDialog>(d =>
			{
				shown = d.Url.ToFileSystemPath();
				length = new FileInfo(shown).Length;
				d.Close();
			});
			start.PerformClick();
			Assert.Equal("wmv", new Url(shown).Extension);
			Assert.True(length > 0);
			Assert.False(File.Exists(shown));
			Assert.True(form.IsDisposed);
		}
	}

	[Fact]
	public void CancelStopsAndRemovesTheRecording()
	{
		using (Editor main = ShowMainWindow())
		{
			// Listing the temp folder's .wmv files before Start lets the test find the new
			// recording as the single added file.
			string[] before = Directory.GetFiles(Path.GetTempPath(), "*.wmv");
			ScreenRecorderForm form = new ScreenRecorderForm();
			form.Start(main);
			ToolStrip strip = form.Controls.OfType<ToolStrip>().Single();
			Ui.Find(strip, "Start capturing video").PerformClick();
			string recording = Directory.GetFiles(Path.GetTempPath(), "*.wmv").Except(before).Single();

			Ui.Find(strip, "Cancel").PerformClick();
			Assert.True(form.IsDisposed);
			Assert.False(File.Exists(recording));
		}
	}

	/// <summary>
	/// The result dialog only passes the file path along, so a small text file with a .wmv name
	/// serves as the recording.
	/// </summary>
	private static string Recording()
	{
		string file = Path.Combine(Ui.TempFolder(), "recording.wmv");
		File.WriteAllText(file, "frames");
		return file;
	}

	[Fact]
	public void ResultDialogMailsAndShowsTheFile()
	{
		string file = Recording();
		using (Editor main = ShowMainWindow())
		using (ResultDialog dialog = new ResultDialog())
		{
			dialog.Url = new Url(file);
			Ui.WhenShown<ResultDialog>(d =>
			{
				// The buttons are clicked in this order inside the shown handler; Close comes last
				// so that Run returns.
				foreach (string button in new[] { "Email", "Email TorbeTra's Tech Support", "Email TorbeTra's Documentation Team", "View", "Close" })
					((Button)Ui.Find(d, button)).PerformClick();
			});
			dialog.Run(main);
		}
		// The plain Email command only attaches the file. The support mail adds a subject and a
		// body made of the program title and version lines, then the attachment and the recipient.
		// The documentation mail ends with the file followed by its recipient.
		string log = Ui.WaitForLog("xdg-open " + file + "\n");
		string body = "Application = " + GlobalVariables.ProgramTitle + "\nVersion = " + GlobalVariables.ProgramVersion + "\n";
		Assert.Contains("xdg-email\n  --attach\n  " + file + "\n", log);
		Assert.Contains("xdg-email\n  --subject\n  Captured Video\n  --body\n  " + body + "\n  --attach\n  " + file + "\n  techsupport@vendor.example\n", log);
		Assert.Contains("  " + file + "\n  docteam@vendor.example\n", log);
	}

	[Fact]
	public void ResultDialogSavesToTheRememberedFolder()
	{
		string file = Recording();
		string folder = Ui.TempFolder();
		// The folder and file name are preset under FileDialogs/CapturedFile, so the save dialog
		// opens there and accepting it writes saved.wmv.
		Registry.SharedMadCap.Set("FileDialogs/CapturedFile/Folder", folder);
		Registry.SharedMadCap.Set("FileDialogs/CapturedFile/FileName", "saved.wmv");
		string saved = Path.Combine(folder, "saved.wmv");
		string label = null;
		using (Editor main = ShowMainWindow())
		using (ResultDialog dialog = new ResultDialog())
		{
			dialog.Url = new Url(file);
			Ui.WhenShown<ResultDialog>(d =>
			{
				// Saved, then cancelled: the cancel keeps the remembered folder.
				foreach (bool accept in new[] { true, false })
				{
					// The file dialog is matched by a type name containing "CommonDialog". The
					// first pass clicks its accept button and the second clicks cancel.
					Ui.WhenShown(f => f.GetType().FullName.Contains("CommonDialog"), f => ((IButtonControl)(accept ? f.AcceptButton : f.CancelButton)).PerformClick());
					((Button)Ui.Find(d, "Save to disk...")).PerformClick();
				}
				// The label text must be exactly "Saved to: " plus the path, and only the accepted
				// save produces it.
				label = Ui.Find(d, "Saved to: " + saved).Text;
				d.Close();
			});
			dialog.Run(main);
		}
		Assert.Equal("frames", File.ReadAllText(saved));
		// The cancelled second save leaves the remembered folder at its preset value.
		Assert.Equal(folder, Registry.SharedMadCap.GetString("FileDialogs/CapturedFile/Folder", null));
	}
}
