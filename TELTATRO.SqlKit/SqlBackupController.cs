/*
 * Backs up a database and its log to .bak files in a chosen folder over a Windows-authenticated
 * connection, then shrinks the log file. BackupDatabase builds a single script from the
 * DatabaseName, ServerName and BackupPath properties and runs it as one batch.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Data.Common;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.SqlKit
{
	public class SqlBackupController : Controller
	{
		string		mDatabaseName;
		string		mServerName;
		IUrl		mBackupPath;

		#region Construction
		public SqlBackupController()
		{
		}
		#endregion

		#region Public properties
		public string DatabaseName
		{
			get
			{
				return mDatabaseName;
			}
			set
			{
				mDatabaseName = value;
			}
		}
		public string ServerName
		{
			get
			{
				return mServerName;
			}
			set
			{
				mServerName = value;
			}
		}
		public IUrl BackupPath
		{
			get
			{
				return mBackupPath;
			}
			set
			{
				mBackupPath = value;
			}
		}
		#endregion

		#region Public methods
		public void BackupDatabase()
		{
			if (!BackupPath.DoesDirectoryExist())
				FileSystem.Shared.CreateDirectory(BackupPath);

			string	dbName = DatabaseName;
			// A name ending in .mdf is reduced to its file name without extension for the backup
			// and log file names.
			if (DatabaseName.ToLower().EndsWith(".mdf"))
				dbName = new Url(DatabaseName).NameWithoutExtension;

			// Create back up paths..
			IUrl	mainFile = BackupPath.AddFile(dbName + ".bak");
			IUrl	logFile = BackupPath.AddFile(dbName + "Log.bak");

			// ] is doubled for bracketed identifiers and ' is doubled for N'...' string literals.
			string	quotedName = DatabaseName.Replace("]", "]]");
			string	literalName = DatabaseName.Replace("'", "''");

			// Create SQL script file...
			StringBuilder buffer = new StringBuilder();
			
			// Backup the data..
			buffer.AppendFormat("BACKUP DATABASE [{0}] TO" +
				"  DISK = N'{1}' WITH NOFORMAT, NOINIT," +
				"  NAME = N'{2}-Full Database Backup', SKIP, NOREWIND, NOUNLOAD," +
				"  STATS = 10", quotedName, mainFile.ToFileSystemPath().Replace("'", "''"), literalName);
			buffer.AppendLine();
			// Backup the logs...
			buffer.AppendFormat("BACKUP LOG [{0}] TO" +
				"  DISK = N'{1}' WITH NOFORMAT, NOINIT," +
				"  NAME = N'{2}-Transaction Log  Backup', SKIP, NOREWIND, NOUNLOAD," +
				"  STATS = 10", quotedName, logFile.ToFileSystemPath().Replace("'", "''"), literalName);
			buffer.AppendLine();
			// Shrink the log files..
			buffer.AppendFormat("USE [{0}]", quotedName);
			buffer.AppendLine();
			// The log file's logical name is assumed to be the base name followed by _Log.
			buffer.AppendFormat("DBCC SHRINKFILE (N'{0}_Log' , 0, TRUNCATEONLY)", dbName.Replace("'", "''"));

			string script = buffer.ToString();

			var builder = new SqlConnectionStringBuilder();
			builder.DataSource = ServerName;
			builder.InitialCatalog = DatabaseName;
			// Integrated security is always used, and the connection opens on the database being
			// backed up.
			builder.IntegratedSecurity = true;

			// Execute SQL Script...
			using (SqlConnection connection = new SqlConnection(builder.ToString()))
			{
				connection.Open();
				using (SqlCommand cmd = new SqlCommand(script, connection))
				{
					cmd.ExecuteNonQuery();
				}
			}
		}
		#endregion
	}
}
