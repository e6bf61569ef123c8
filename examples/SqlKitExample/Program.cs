using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using TELTATRO.CoreKit;
using TELTATRO.SqlKit;

namespace SqlKitExample
{
	/// <summary>
	/// Creates a database in a folder, fills a table through DatabaseWrapper, prints it as XML,
	/// backs it up and lists the server's databases. Without a server the user picks one, and one
	/// of its databases, first; .\SQLEXPRESS when the choice is cancelled.
	/// Usage: SqlKitExample.exe folder [server]
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			string folder = Path.GetFullPath(args[0]);
			string server = args.Length > 1 ? args[1] : PickServer();
			string name = "Example" + DateTime.Now.ToString("yyyyMMddHHmmss");

			using (ServerRawSqlWrapper wrapper = new ServerRawSqlWrapper(server))
			{
				wrapper.Connect();
				wrapper.CreateDatabase(name, new Url(folder));
				wrapper.ExecuteSqlNonQuery("USE [" + name + "]\nCREATE TABLE [Movies] ([Id] int IDENTITY(1,1) PRIMARY KEY, [Title] nvarchar(100), [Year] int)");
				Console.WriteLine("Created database {0} in {1}", name, folder);
			}

			DataTable movies = new DataTable("Movies");
			movies.Columns.Add("Title", typeof(string));
			movies.Columns.Add("Year", typeof(int));
			movies.Rows.Add("Metropolis", 1927);
			movies.Rows.Add("Stalker", 1979);
			using (DatabaseWrapper db = new DatabaseWrapper(server, name))
			{
				db.Connect();
				Console.WriteLine("Inserted {0} rows", db.SqlInsert(movies));
				Console.WriteLine(db.GetAsXmlDocument("SELECT * FROM Movies ORDER BY Id", "Movies", "Movie").OuterXml);
			}

			SqlBackupController backup = new SqlBackupController();
			backup.ServerName = server;
			backup.DatabaseName = name;
			backup.BackupPath = new Url(Path.Combine(folder, "Backup"));
			backup.BackupDatabase();
			Console.WriteLine("Backed up to {0}", backup.BackupPath.AddFile(name + ".bak").ToFileSystemPath());

			using (ServerRawSqlWrapper wrapper = new ServerRawSqlWrapper(server))
			{
				wrapper.Connect();
				Console.WriteLine("Databases on {0}: {1}", server, String.Join(", ", wrapper.GetDatabaseList()));
			}
		}

		static string PickServer()
		{
			using (SelectServerDatabaseDialog dialog = new SelectServerDatabaseDialog())
			{
				dialog.NoteText = "Pick the SQL Server to create the example database on, and one of its databases.";
				if (dialog.Run(null) != DialogResult.OK)
					return @".\SQLEXPRESS";
				Console.WriteLine("Picked database {0} on {1}", dialog.Database, dialog.ServerName);
				return dialog.ServerName;
			}
		}
	}
}
