// Stand-in for the check-for-updates kit: it reads the newest version from an update feed, a text
// file holding one version number, whose location is the setting UpdateFeed under
// HKCU\Software\<registry root>\CheckForUpdates, by default a server on this machine.
using System;
using System.Net;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace B3.CheckForUpdatesKit
{
	public class CheckForUpdatesController : ICheckForUpdatesController
	{
		private readonly string mRegistryRoot;

		public CheckForUpdatesController(string registryRoot)
		{
			mRegistryRoot = registryRoot;
		}

		/// <summary>
		/// Tells the user whether a newer version than the running one is out.
		/// </summary>
		public void CheckForUpdates(IWin32Window owner)
		{
			string feed = new Registry(@"Software\" + mRegistryRoot).GetString("CheckForUpdates/UpdateFeed", "http://localhost:8631/version.txt");
			Version newest;
			try
			{
				using (WebClient client = new WebClient())
				{
					newest = new Version(client.DownloadString(feed).Trim());
				}
			}
			catch (Exception ex)
			{
				UA.ReportException("Could not check for updates: " + ex.Message);
				return;
			}
			string message = (newest > new Version(GlobalVariables.ProgramVersion))
				? String.Format("Version {0} is available; you have {1}.", newest, GlobalVariables.ProgramVersion)
				: String.Format("Your version {0} is the newest.", GlobalVariables.ProgramVersion);
			MessageBox.Show(owner, message, GlobalVariables.ProgramTitle);
		}
	}
}
