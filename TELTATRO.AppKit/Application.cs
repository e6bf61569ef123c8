using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
	public enum ReleaseStatus
	{
		Released
	}

	/// <summary>
	/// Looks for a newer version of the program and tells the user.
	/// </summary>
	public interface ICheckForUpdatesController
	{
		void CheckForUpdates(IWin32Window owner);
	}

	/// <summary>
	/// The running program: its names, its start-up, and the window it runs.
	/// </summary>
	public abstract class Application
	{
		private static Application smShared;

		public static Application Shared
		{
			get { return smShared; }
		}

		public abstract string RegistryRoot { get; }

		public abstract string Title { get; }

		/// <summary>A Url text; the image the About box shows.</summary>
		public virtual string AboutImageFile
		{
			get { return null; }
		}

		/// <summary>A Url text; the image shown while the program starts.</summary>
		public virtual string SplashImageFile
		{
			get { return null; }
		}

		public virtual ReleaseStatus ReleaseStatus
		{
			get { return ReleaseStatus.Released; }
		}

		public bool RunSplash { get; set; }

		public ICheckForUpdatesController CheckForUpdatesController { get; set; }

		public IUrl UserForumsUrl { get; set; }

		protected virtual void RegisterFileExtensions()
		{
		}

		protected virtual void InitShared()
		{
		}

		/// <summary>
		/// Makes this the shared application and starts it up, under the splash image when RunSplash.
		/// </summary>
		public void StartUpShared()
		{
			smShared = this;
			GlobalVariables.ProgramTitle = Title;
			Form splash = null;
			if (RunSplash && SplashImageFile != null)
			{
				splash = new Form();
				splash.FormBorderStyle = FormBorderStyle.None;
				splash.StartPosition = FormStartPosition.CenterScreen;
				splash.ShowInTaskbar = false;
				splash.BackgroundImage = Image.FromFile(new Url(SplashImageFile).ToFileSystemPath());
				splash.ClientSize = splash.BackgroundImage.Size;
				splash.Show();
				splash.Refresh();
			}
			InitShared();
			RegisterFileExtensions();
			if (splash != null)
			{
				splash.Close();
				splash.BackgroundImage.Dispose();
				splash.Dispose();
			}
		}

		/// <summary>
		/// Sets the editor up, opens the files named on the command line in it, and runs it until it
		/// closes.
		/// </summary>
		public void RunEditor(Editor editor)
		{
			editor.Init();
			editor.Shown += delegate
			{
				string[] args = Environment.GetCommandLineArgs();
				for (int i = 1; i < args.Length; i++)
					editor.OpenFile(new Url(Path.GetFullPath(args[i])));
			};
			System.Windows.Forms.Application.Run(editor);
		}
	}

	public class ApplicationResources
	{
		private static readonly ApplicationResources smShared = new ApplicationResources();

		public static ApplicationResources Shared
		{
			get { return smShared; }
		}

		/// <summary>
		/// The icon embedded under this name in the type's assembly.
		/// </summary>
		public Icon GetSharedIcon(Type type, string name)
		{
			using (Stream stream = type.Assembly.GetManifestResourceStream(name))
			{
				return new Icon(stream);
			}
		}
	}
}
