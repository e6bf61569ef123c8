// Stand-in for the help viewer kit: it shows the loaded manual through the desktop.
using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace B3.HelpViewerKit
{
	public class HelpSystem : IHelpViewer
	{
		private IUrl mManual;

		public void Load(IUrl url)
		{
			mManual = url;
		}

		public void ShowTopic(string topic)
		{
			UA.TrySendFile("default", mManual);
		}
	}
}
