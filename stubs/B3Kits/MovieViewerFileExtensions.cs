// Stand-in for the file-type installer kit: it records in the current user's registry that the
// Movie Viewer's file types open with the running program.
using System;
using System.IO;
using Microsoft.Win32;

namespace B3.InstallMovieViewerKit
{
	public static class MovieViewerFileExtensions
	{
		private const string ProgId = "TorbeTra.MovieViewer";

		public static void Install()
		{
			string exe = Path.GetFullPath(Environment.GetCommandLineArgs()[0]);
			using (RegistryKey command = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + ProgId + @"\shell\open\command"))
			{
				command.SetValue("", "\"" + exe + "\" \"%1\"");
			}
			foreach (string ext in new[] { ".mcmv", ".mcmovie", ".mcmoviesys", ".mimov", ".miprj" })
			{
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + ext))
				{
					key.SetValue("", ProgId);
				}
			}
		}
	}
}
