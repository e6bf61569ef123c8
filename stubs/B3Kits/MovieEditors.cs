// Stand-ins for the movie renderers of the MovieViewer and MoviePlayer kits: editors that open the
// file they are given and show its name and size.
using System.IO;
using System.Windows.Forms;
using TELTATRO.AppKit;

namespace B3.MoviePlayerKit
{
	/// <summary>
	/// The kit's resources; its assembly holds the Application.Icon placeholder.
	/// </summary>
	public class Resources
	{
	}

	public class MoviePlayer : Editor
	{
		private readonly Label mInfo = new Label();

		public override void Init()
		{
			FileInfo file = new FileInfo(Url.ToFileSystemPath());
			mInfo.Dock = DockStyle.Fill;
			mInfo.Text = string.Format("{0}\n{1} bytes", file.Name, file.Length);
			Controls.Add(mInfo);
		}
	}
}

namespace B3.MovieViewerKit
{
	public class MovieViewer : B3.MoviePlayerKit.MoviePlayer
	{
	}
}
