/*
 * Tests drive the movie viewer's MDI main window through its own menus and toolbar. Start runs the
 * application's shared start-up, then builds, initialises and shows a fresh editor. Command looks
 * up a top-level menu and then an item in its drop-down, so each test clicks commands the way a
 * user would. The checks cover the window's title, menus, toolbar and per-user file association,
 * which child window each file type opens in, the help commands and the test-files command. Ui
 * helpers collect message boxes, react to dialogs as they appear and wait for lines in the command
 * log.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.MovieViewerApp;
using B3.MoviePlayerKit;
using B3.MovieViewerKit;
using Microsoft.Win32;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using Xunit;

public class MovieViewerTests
{
	/// <summary>
	/// Calls StartUpShared, Init and Show in that order, so every test gets a visible main window;
	/// callers dispose it through using.
	/// </summary>
	private static MovieViewerMdiEditor Start()
	{
		new MovieViewerApplication().StartUpShared();
		MovieViewerMdiEditor editor = new MovieViewerMdiEditor();
		editor.Init();
		editor.Show();
		return editor;
	}

	/// <summary>
	/// Finds the top-level menu by its text, casts it to ToolStripMenuItem and searches its
	/// drop-down for the item; a top-level entry that is not a ToolStripMenuItem throws
	/// InvalidCastException at the cast.
	/// </summary>
	private static ToolStripItem Command(Form editor, string menu, string item)
	{
		return Ui.Find(((ToolStripMenuItem)Ui.Find(editor.MainMenuStrip, menu)).DropDown, item);
	}

	[Fact]
	public void StartShowsTheMainWindowAndRegistersTheFileTypes()
	{
		using (MovieViewerMdiEditor editor = Start())
		{
			Assert.Equal("TorbeTra Movie Viewer V4", editor.Text);
			Assert.Equal("TorbeTra Movie Viewer V4", GlobalVariables.ProgramTitle);
			Assert.NotNull(editor.Icon);
			// The '&' characters are stripped because they mark access keys and are not part of
			// the visible menu text.
			Assert.Equal(new[] { "File", "Edit", "View", "Tools", "Help" }, editor.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text.Replace("&", "")));
			Assert.Empty(((ToolStripMenuItem)Ui.Find(editor.MainMenuStrip, "Edit")).DropDownItems);
			ToolStrip toolbar = editor.Controls.OfType<CustomToolStrip>().Single();
			Assert.Equal(new[] { "Open..." }, toolbar.Items.Cast<ToolStripItem>().Select(i => i.Text.Replace("&", "")));
		}
		// The default value of the .miprj key names a second class key; that key's
		// shell\open\command must pass the opened file as a quoted "%1".
		using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Classes\.miprj"))
		using (RegistryKey command = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + key.GetValue("") + @"\shell\open\command"))
		{
			Assert.Contains("\"%1\"", (string)command.GetValue(""));
		}
	}

	[Fact]
	public void MoviesOpenInTheirWindowsAndOtherFilesAreRefused()
	{
		string folder = Ui.TempFolder();
		using (MovieViewerMdiEditor editor = Start())
		{
			// Of the six extensions only txt is refused. Its refusal message names the file, so
			// the count of messages holding the path is 1 for txt and 0 for each of the other
			// five.
			foreach (string ext in new[] { "mcmv", "mcmovie", "mcmoviesys", "mimov", "miprj", "txt" })
			{
				string file = Path.Combine(folder, "movie." + ext);
				File.WriteAllText(file, "12345");
				Assert.Equal(ext == "txt" ? 1 : 0, Ui.Messages(() => editor.OpenFile(new Url(file))).Count(m => m.Contains(file)));
			}
			// The five accepted files give five children: .mcmv opens in a MovieViewer, and the
			// other four open in MoviePlayers. The viewer's first control shows the name and the
			// 5-byte size of "12345".
			Form[] children = editor.MdiChildren;
			Assert.Equal(5, children.Length);
			Assert.Equal(typeof(MovieViewer), children[0].GetType());
			Assert.All(children.Skip(1), c => Assert.Equal(typeof(MoviePlayer), c.GetType()));
			Assert.Equal("movie.mcmv", children[0].Text);
			Assert.Equal("movie.mcmv\n5 bytes", children[0].Controls[0].Text);

			// File > Close acts on the active child, so activating the last child before the click
			// leaves four. Exit then disposes the editor itself.
			children[4].Activate();
			Command(editor, "File", "Close").PerformClick();
			Assert.Equal(4, editor.MdiChildren.Length);
			Command(editor, "File", "Exit").PerformClick();
			Assert.True(editor.IsDisposed);
		}
	}

	[Fact]
	public void HelpCommandsReachTheManualForumsUpdateFeedAndAbout()
	{
		// The feed file holds "99.0" and is stored as a file URI in the per-user registry, so
		// Check for Updates reports that version as available.
		string feed = Path.Combine(Ui.TempFolder(), "version.txt");
		File.WriteAllText(feed, "99.0");
		using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Movie Viewer\CheckForUpdates"))
			key.SetValue("UpdateFeed", new Uri(feed).AbsoluteUri);
		using (MovieViewerMdiEditor editor = Start())
		{
			Command(editor, "Help", "Manual").PerformClick();
			Command(editor, "Help", "User Forums").PerformClick();
			Assert.Contains("Version 99.0 is available", Ui.Messages(() => Command(editor, "Help", "Check for Updates...").PerformClick()).Single());
			string about = null;
			// The handler is registered before About is clicked. It joins all control texts with
			// '|' and closes the dialog, which lets PerformClick return.
			Ui.WhenShown<AboutDialog>(d =>
			{
				about = string.Join("|", d.Controls.Cast<Control>().Select(c => c.Text));
				d.Close();
			});
			Command(editor, "Help", "About...").PerformClick();
			Assert.Contains("TorbeTra Movie Viewer V4", about);
			Assert.Contains("Released", about);
		}
		// The log checks run after the editor is disposed. They wait for the open command on the
		// bundled manual path and then for the forum address.
		Ui.WaitForLog("xdg-open " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "MovieViewer.mchelpf", "Manual.mchelp") + "\n");
		Ui.WaitForLog("xdg-open http://forums.madcapsoftware.com\n");
	}

	[Fact]
	public void TestFilesCommandOpensTheFilesThePatternsMatch()
	{
		string root = Ui.TempFolder();
		Directory.CreateDirectory(Path.Combine(root, "a.test"));
		Directory.CreateDirectory(Path.Combine(root, "other"));
		File.WriteAllText(Path.Combine(root, "a.test", "one.mcmv"), "1");
		File.WriteAllText(Path.Combine(root, "a.test", "three.mcmovie"), "1");
		File.WriteAllText(Path.Combine(root, "a.test", "four.mcmoviesys"), "1");
		File.WriteAllText(Path.Combine(root, "a.test", "notes.txt"), "1");
		File.WriteAllText(Path.Combine(root, "other", "two.mcmv"), "1");
		using (MovieViewerMdiEditor editor = Start())
		{
			// The root folder is given with '\' in place of '/'. Only the movie files inside the
			// folder whose name ends in .test open, so notes.txt and other/two.mcmv are skipped.
			// The titles are sorted because the test does not check the order in which files open.
			editor.TestFolders = new StringList { root.Replace('/', '\\') };
			Command(editor, "Tools", "Open Test Files").PerformClick();
			Assert.Equal(new[] { "four.mcmoviesys", "one.mcmv", "three.mcmovie" }, editor.MdiChildren.Select(c => c.Text).OrderBy(t => t));
		}
	}
}
