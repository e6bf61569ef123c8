using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
	/// <summary>
	/// User actions: messages to the user and hand-overs to the desktop.
	/// </summary>
	public static class UA
	{
		public static void ReportException(string message)
		{
			MessageBox.Show(message, GlobalVariables.ProgramTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// Hands a file or web address to the desktop's application for it; verb "default" opens it.
		/// </summary>
		public static bool TrySendFile(string verb, IUrl url)
		{
			try
			{
				if (Environment.OSVersion.Platform == PlatformID.Unix)
				{
					Process.Start("xdg-open", Quote(url.ToFileSystemPath()));
					return true;
				}
				ProcessStartInfo info = new ProcessStartInfo(url.ToFileSystemPath());
				info.UseShellExecute = true;
				if (verb != "default")
					info.Verb = verb;
				Process.Start(info);
				return true;
			}
			catch (Exception ex)
			{
				ReportException(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// One command-line argument.
		/// </summary>
		internal static string Quote(string s)
		{
			return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}

		/// <summary>
		/// Copies over any file at the target; reports a failure and returns false.
		/// </summary>
		public static bool TryCopyFile(IUrl from, IUrl to)
		{
			try
			{
				File.Copy(from.ToFileSystemPath(), to.ToFileSystemPath(), true);
				return true;
			}
			catch (Exception ex)
			{
				ReportException(ex.Message);
				return false;
			}
		}
	}
}
