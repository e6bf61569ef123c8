/*
 * Builds a main window that holds document editors as MDI children, with a standard toolbar and
 * File, Edit, View, Tools and Help menus. Each item is an ActionCommand bound to this window
 * through Command.AddTo. A click, or a menu's drop-down opening, sends the command through
 * CommandRouter, which asks the active child first and then this window. OnCommand answers only
 * the ActionCommands this window owns: during update passes it reports their Enabled and Checked
 * delegates, and on clicks it runs them. Open, Open Test Files and the command line all go through
 * OpenFile, which asks the overridable NewContainedEditor for a child editor.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
	/// <summary>
	/// A main window holding its documents as MDI children, with the standard menus and toolbar.
	/// </summary>
	public class MdiEditor : Editor
	{
		/// <summary>
		/// This is the toolbar whose visibility the View menu's Toolbar command toggles and shows
		/// as checked.
		/// </summary>
		private CustomToolStrip mStandardToolStrip;

		/// <summary>
		/// A command of this window's menus and toolbar, carried out by the window itself.
		/// </summary>
		private class ActionCommand : Command
		{
			private readonly string mTitle;

			/// <summary>
			/// A null enabled delegate means the item is always enabled, and a null check delegate
			/// means it is never checked.
			/// </summary>
			public ActionCommand(MdiEditor owner, string title, Action run, Func<bool> enabled, Func<bool> check)
			{
				Owner = owner;
				mTitle = title;
				Run = run;
				Enabled = enabled;
				Checked = check;
			}

			/// <summary>
			/// OnCommand handles the command only when Owner is this window, so another MdiEditor's
			/// commands pass on to the base.
			/// </summary>
			public readonly MdiEditor Owner;
			public readonly Action Run;
			public readonly Func<bool> Enabled;
			public readonly Func<bool> Checked;

			public override string MenuTitle
			{
				get { return mTitle; }
			}
		}

		/// <summary>
		/// Find, offered to the active document; handled by the editors that can find.
		/// </summary>
		public class EditFindCommand : Command
		{
			public override string MenuTitle
			{
				get { return SharedStrings.Get(20, "&Find..."); }
			}
		}

		public override void Init()
		{
			IsMdiContainer = true;
			Size = new Size(800, 600);
			// The title falls back to GlobalVariables.ProgramTitle when no shared application has
			// been started.
			Text = (Application.Shared == null) ? GlobalVariables.ProgramTitle : Application.Shared.Title;
			BuildToolStrips1();
			MenuStrip menu = new MenuStrip();
			BuildMainMenu(menu);
			MainMenuStrip = menu;
			Controls.Add(menu);
			base.Init();
		}

		/// <summary>
		/// Opens the file in the child editor NewContainedEditor gives for it, titled with the file;
		/// refuses it with a message when there is none.
		/// </summary>
		public override void OpenFile(IUrl url)
		{
			// A null result means no editor supports the file type, and the user gets an error
			// naming the path.
			Editor editor = NewContainedEditor(url);
			if (editor == null)
			{
				UA.ReportException(String.Format(SharedStrings.Get(21, "{0} cannot be opened: its file type is not supported."), url.ToFileSystemPath()));
				return;
			}
			// The child gets its parent, its title, its file and then Init, all before Show, so it
			// first appears inside this window already loaded. For example, the path /docs/a.xml
			// gives the title "a.xml".
			editor.MdiParent = this;
			editor.Text = Path.GetFileName(url.ToFileSystemPath());
			editor.OpenFile(url);
			editor.Init();
			editor.Show();
		}

		/// <summary>
		/// The editor for a file of this type; none in the base.
		/// </summary>
		protected virtual Editor NewContainedEditor(IUrl url)
		{
			return null;
		}

		protected virtual void InitOpenFileDialog(OpenFileDialog dlg)
		{
			dlg.Filter = SharedStrings.Get(22, "All files (*.*)|*.*");
		}

		public override bool OnCommand(CommandContext cc)
		{
			ActionCommand command = cc.Command as ActionCommand;
			if (command == null || command.Owner != this)
				return base.OnCommand(cc);
			// Take an update pass for Close while no child is active: the enabled delegate returns
			// false, so cc.Enabled becomes false and UpdateItems disables the item. Returning true
			// in either branch stops the router from offering the command to anyone else.
			if (cc.InUpdate)
			{
				cc.Enabled = (command.Enabled == null) || command.Enabled();
				cc.Checked = (command.Checked != null) && command.Checked();
			}
			else
			{
				command.Run();
			}
			return true;
		}

		public override IResponder GetFirstResponder()
		{
			// The active MDI child is asked first when it is a responder. Otherwise the responder
			// around the focused control is asked.
			return (ActiveMdiChild as IResponder) ?? base.GetFirstResponder();
		}

		#region Menus

		protected virtual void BuildMainMenu(MenuStrip menu)
		{
			BuildFileMenu(menu);
			BuildEditMenu(menu);
			BuildViewMenu(menu);
			BuildToolsMenu(menu);
			BuildHelpMenu(menu);
		}

		protected ToolStripMenuItem AddMenu(MenuStrip menu, string title)
		{
			ToolStripMenuItem item = new ToolStripMenuItem(title);
			// The menu's items are refreshed each time it opens, so Enabled and Checked reflect
			// the state at that moment.
			item.DropDownOpening += delegate { Command.UpdateItems(item.DropDownItems); };
			menu.Items.Add(item);
			return item;
		}

		private ToolStripItem AddCommand(ToolStrip strip, string title, Action run, Func<bool> enabled, Func<bool> check)
		{
			return new ActionCommand(this, title, run, enabled, check).AddTo(this, strip);
		}

		protected virtual void BuildFileMenu(MenuStrip menu)
		{
			ToolStripMenuItem file = AddMenu(menu, SharedStrings.Get(30, "&File"));
			AddCommand(file.DropDown, SharedStrings.Get(31, "&Open..."), OpenFileWithDialog, null, null);
			// The enabled delegate keeps Close disabled while no child is active.
			AddCommand(file.DropDown, SharedStrings.Get(32, "&Close"), delegate { ActiveMdiChild.Close(); }, delegate { return ActiveMdiChild != null; }, null);
			AddCommand(file.DropDown, SharedStrings.Get(33, "E&xit"), Close, null, null);
		}

		protected virtual void BuildEditMenu(MenuStrip menu)
		{
			ToolStripMenuItem edit = AddMenu(menu, SharedStrings.Get(34, "&Edit"));
			// Find appears only if SupportsFind is set before Init. EditFindCommand is not an
			// ActionCommand, so this window's OnCommand passes it on, and it reaches the active
			// document first.
			if (SupportsFind)
				new EditFindCommand().AddTo(this, edit.DropDown);
		}

		protected virtual void BuildViewMenu(MenuStrip menu)
		{
			BuildViewMenuItems(AddMenu(menu, SharedStrings.Get(35, "&View")));
		}

		protected virtual void BuildViewMenuItems(ToolStripMenuItem menu)
		{
			AddCommand(menu.DropDown, SharedStrings.Get(36, "&Toolbar"), delegate { mStandardToolStrip.Visible = !mStandardToolStrip.Visible; }, null, delegate { return mStandardToolStrip.Visible; });
		}

		protected virtual void BuildToolsMenu(MenuStrip menu)
		{
			BuildToolsMenuItems(AddMenu(menu, SharedStrings.Get(37, "&Tools")));
		}

		protected virtual void BuildToolsMenuItems(ToolStripMenuItem menu)
		{
			AddCommand(menu.DropDown, SharedStrings.Get(38, "Open Test &Files"), OpenTestFiles, null, null);
		}

		protected virtual void BuildHelpMenu(MenuStrip menu)
		{
			ToolStripMenuItem help = AddMenu(menu, SharedStrings.Get(39, "&Help"));
			// Manual, User Forums and Check for Updates are each enabled only while the object
			// they call is set.
			AddCommand(help.DropDown, SharedStrings.Get(40, "&Manual"), delegate { HelpViewer.ShowTopic(null); }, delegate { return HelpViewer != null; }, null);
			AddCommand(help.DropDown, SharedStrings.Get(41, "&User Forums"), delegate { UA.TrySendFile("default", Application.Shared.UserForumsUrl); }, delegate { return Application.Shared != null && Application.Shared.UserForumsUrl != null; }, null);
			AddCommand(help.DropDown, SharedStrings.Get(42, "&Check for Updates..."), delegate { Application.Shared.CheckForUpdatesController.CheckForUpdates(this); }, delegate { return Application.Shared != null && Application.Shared.CheckForUpdatesController != null; }, null);
			AddCommand(help.DropDown, SharedStrings.Get(43, "&About..."), ShowAbout, null, null);
		}

		#endregion

		#region Toolbars

		protected virtual void BuildToolStrips1()
		{
			mStandardToolStrip = new CustomToolStrip();
			mStandardToolStrip.Name = "Standard";
			BuildStandardToolStripItems(mStandardToolStrip);
			Controls.Add(mStandardToolStrip);
		}

		protected virtual void BuildStandardToolStripItems(ToolStrip strip)
		{
			AddCommand(strip, SharedStrings.Get(31, "&Open..."), OpenFileWithDialog, null, null);
			AddNewsDocumentToolStripItems(strip);
		}

		/// <summary>
		/// The News item, which shows the help system's News topic.
		/// </summary>
		protected virtual void AddNewsDocumentToolStripItems(ToolStrip strip)
		{
			AddCommand(strip, SharedStrings.Get(44, "News"), delegate { HelpViewer.ShowTopic("News"); }, delegate { return HelpViewer != null; }, null);
		}

		#endregion

		#region Command actions

		private void OpenFileWithDialog()
		{
			using (OpenFileDialog dlg = new OpenFileDialog())
			{
				// Several files can be picked at once. Each is opened in turn, so each unsupported
				// one is reported separately.
				dlg.Multiselect = true;
				InitOpenFileDialog(dlg);
				if (dlg.ShowDialog(this) != DialogResult.OK)
					return;
				foreach (string file in dlg.FileNames)
					OpenFile(new Url(file));
			}
		}

		/// <summary>
		/// Opens every file matching TestFilePattern in the folders matching TestFolderPattern under
		/// TestFolders.
		/// </summary>
		private void OpenTestFiles()
		{
			// With no folders set, nothing is opened.
			if (TestFolders == null)
				return;
			foreach (string folderName in TestFolders)
			{
				string root = new Url(folderName).ToFileSystemPath();
				if (!Directory.Exists(root))
					continue;
				// GetDirectories returns only subfolders, at any depth, so files lying directly in
				// a root folder are never opened. The folder pattern defaults to "*", which
				// matches every subfolder.
				foreach (string folder in Directory.GetDirectories(root, TestFolderPattern ?? "*", SearchOption.AllDirectories))
				{
					// A file pattern such as "*.htm;*.xml" splits into two patterns, and each is
					// searched in every matching folder. An unset pattern matches all files.
					foreach (string pattern in (TestFilePattern ?? "*").Split(';'))
					{
						foreach (string file in Directory.GetFiles(folder, pattern))
							OpenFile(new Url(file));
					}
				}
			}
		}

		private void ShowAbout()
		{
			// Disposing the dialog also disposes the image it loaded.
			using (AboutDialog about = new AboutDialog())
			{
				about.Run(this);
			}
		}

		#endregion
	}
}
