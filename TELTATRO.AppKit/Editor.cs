using System;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
	/// <summary>
	/// The window of a document, and the base of a main window.
	/// </summary>
	public class Editor : CustomForm, IResponder
	{
		private static Editor smLastActive;

		/// <summary>
		/// The editor most recently shown or activated.
		/// </summary>
		public static Editor LastActive
		{
			get { return (smLastActive == null || smLastActive.IsDisposed) ? null : smLastActive; }
		}

		public virtual string RegistryRoot
		{
			get { return (Application.Shared == null) ? GlobalVariables.ProgramTitle : Application.Shared.RegistryRoot; }
		}

		/// <summary>The file the editor shows.</summary>
		public IUrl Url { get; set; }

		public IHelpViewer HelpViewer { get; set; }

		public bool SupportsFind { get; set; }

		/// <summary>Folders searched for the folders matching TestFolderPattern.</summary>
		public StringList TestFolders { get; set; }

		public string TestFolderPattern { get; set; }

		/// <summary>';'-separated patterns of the test files in those folders.</summary>
		public string TestFilePattern { get; set; }

		public virtual void Init()
		{
		}

		/// <summary>
		/// Shows the file in this editor.
		/// </summary>
		public virtual void OpenFile(IUrl url)
		{
			Url = url;
		}

		public void EmailFile(IUrl url)
		{
			EmailFileTo(null, url, null, null);
		}

		/// <summary>
		/// Minimizes the editor and hands the message, with the file attached, to the desktop's mail
		/// client.
		/// </summary>
		public void EmailFileTo(string to, IUrl url, string subject, string body)
		{
			StringBuilder args = new StringBuilder();
			if (subject != null)
				args.Append(" --subject ").Append(UA.Quote(subject));
			if (body != null)
				args.Append(" --body ").Append(UA.Quote(body));
			args.Append(" --attach ").Append(UA.Quote(url.ToFileSystemPath()));
			if (to != null)
				args.Append(' ').Append(UA.Quote(to));
			WindowState = FormWindowState.Minimized;
			try
			{
				Process.Start("xdg-email", args.ToString().Trim());
			}
			catch (Exception ex)
			{
				UA.ReportException(ex.Message);
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			smLastActive = this;
			base.OnLoad(e);
		}

		protected override void OnActivated(EventArgs e)
		{
			smLastActive = this;
			base.OnActivated(e);
		}

		#region IResponder

		public virtual bool OnCommand(CommandContext cc)
		{
			return false;
		}

		public virtual IResponder GetFirstResponder()
		{
			return CommandRouter.GetCurrentResponder(this);
		}

		public virtual IResponder GetNextResponder()
		{
			return (MdiParent as IResponder) ?? CommandRouter.FindResponder(Parent);
		}

		public virtual void SelectPrimary()
		{
			Select();
		}

		public virtual void UpdateUI()
		{
			foreach (Control c in Controls)
			{
				if (c is CustomToolStrip)
					((CustomToolStrip)c).UpdateUI();
			}
		}

		#endregion
	}
}
