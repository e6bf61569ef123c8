using System.Reflection;

namespace TELTATRO.CoreKit
{
	public static class GlobalVariables
	{
		private static string smProgramTitle;
		private static string smProgramVersion;

		static GlobalVariables()
		{
			IsWindowsMediaEncoderWorking = true;
		}

		/// <summary>
		/// The running program's title, unless the application sets it.
		/// </summary>
		public static string ProgramTitle
		{
			get { return smProgramTitle ?? EntryAssembly.GetName().Name; }
			set { smProgramTitle = value; }
		}

		/// <summary>
		/// The running program's version, unless the application sets it.
		/// </summary>
		public static string ProgramVersion
		{
			get { return smProgramVersion ?? EntryAssembly.GetName().Version.ToString(); }
			set { smProgramVersion = value; }
		}

		public static bool IsWindowsMediaEncoderWorking { get; set; }

		public static bool DisableSQLServerExpress { get; set; }

		public static bool DisableAllSQLServers { get; set; }

		private static Assembly EntryAssembly
		{
			get { return Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly(); }
		}
	}
}
