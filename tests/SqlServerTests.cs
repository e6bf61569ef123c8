/*
 * Integration tests run the SQL kit against the server .\SQLEXPRESS. ServerRawSqlWrapper handles
 * server-level work: creating, listing, attaching, detaching and dropping databases, running
 * scripts, and managing logins, users, roles and settings. DatabaseWrapper covers per-database
 * connections, inserts, XML reads and transactions, and the static SqlHelpers methods work through
 * a connection string or an open connection. Each test makes its own database, named uniquely by
 * CreateDatabase inside a temp folder of its own, so tests share no rows. Connect returns a
 * wrapper that is already connected, and callers dispose it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml;
using TELTATRO.CoreKit;
using TELTATRO.SqlKit;
using Xunit;

/// <summary>
/// The SQL kit against the SQL Server stand-in the test command starts as .\SQLEXPRESS.
/// </summary>
public class SqlServerTests
{
	/// <summary>
	/// Other test classes use this server name too.
	/// </summary>
	public const string Server = @".\SQLEXPRESS";

	/// <summary>
	/// The static constructor sets NTLM_USER_FILE to a file under the test root before any test in
	/// this class connects with integrated security.
	/// </summary>
	static SqlServerTests()
	{
		Environment.SetEnvironmentVariable("NTLM_USER_FILE", Path.Combine(Ui.Root, "stubs", "SqlServer", "ntlm-users"));
	}

	/// <summary>
	/// A new database in a folder of its own, with a Movies table.
	/// </summary>
	public static string CreateDatabase(ServerRawSqlWrapper server, out string folder)
	{
		// The name is "Test" followed by the first 8 hex digits of a new GUID.
		string name = "Test" + Guid.NewGuid().ToString("N").Substring(0, 8);
		folder = Ui.TempFolder();
		server.CreateDatabase(name, new Url(folder));
		// GO lines split the script into batches: switch to the new database, create Movies with
		// an identity Id, then switch back to master so the session no longer uses the new
		// database.
		server.ExecuteSqlNonQuery("USE [" + name + "]\r\nGO\r\nCREATE TABLE [Movies] ([Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY, [Title] nvarchar(100), [Length] int, [Added] datetime)\r\nGO\r\nUSE [master]");
		return name;
	}

	static string NewDatabase()
	{
		using (ServerRawSqlWrapper server = Connect())
		{
			string folder;
			return CreateDatabase(server, out folder);
		}
	}

	static ServerRawSqlWrapper Connect()
	{
		ServerRawSqlWrapper server = new ServerRawSqlWrapper(Server);
		server.Connect();
		return server;
	}

	/// <summary>
	/// The table has no Id column, so the server generates one. Length is the title's character
	/// count (3 for "Ran"), and Added is the same fixed time on every row.
	/// </summary>
	static DataTable Movies(params string[] titles)
	{
		DataTable table = new DataTable("Movies");
		table.Columns.Add("Title", typeof(string));
		table.Columns.Add("Length", typeof(int));
		table.Columns.Add("Added", typeof(DateTime));
		foreach (string title in titles)
			table.Rows.Add(title, title.Length, new DateTime(2026, 12, 18, 10, 30, 0));
		return table;
	}

	/// <summary>
	/// IdentityWrapper only exposes the protected GetLastIdentity through a property.
	/// </summary>
	class IdentityWrapper : DatabaseWrapper
	{
		public IdentityWrapper(string server, string database) : base(server, database)
		{
		}

		public int LastIdentity
		{
			get { return GetLastIdentity(); }
		}
	}

	[Fact]
	public void ServerCreatesListsDetachesAttachesAndDropsDatabases()
	{
		using (ServerRawSqlWrapper server = Connect())
		{
			string folder;
			string name = CreateDatabase(server, out folder);
			string mdf = Path.Combine(folder, name + ".mdf");
			// With a folder given, the .mdf is written there under the database's name. Dropping
			// the database deletes the file, and a later DropDatabaseIfExists on the missing
			// database raises no error.
			Assert.True(File.Exists(mdf));
			Assert.Contains(name, server.GetDatabaseList());
			Assert.True(server.CheckDatabaseExists(name));
			Assert.True(server.CheckTableExists(name, "Movies"));
			Assert.False(server.CheckTableExists(name, "Actors"));

			server.DetachDatabase(name);
			Assert.False(server.CheckDatabaseExists(name));
			server.AttachDatabase(name, new[] { mdf });
			Assert.True(server.CheckTableExists(name, "Movies"));

			server.DropDatabase(name);
			Assert.False(server.CheckDatabaseExists(name));
			Assert.False(File.Exists(mdf));
			server.DropDatabaseIfExists(name);

			string inDataFolder = "Test" + Guid.NewGuid().ToString("N").Substring(0, 8);
			// Passing null as the folder creates the database without a chosen folder.
			server.CreateDatabase(inDataFolder, null);
			Assert.True(server.CheckDatabaseExists(inDataFolder));
			server.DropDatabaseIfExists(inDataFolder);
		}
	}

	[Fact]
	public void ServerRunsScriptsScalarsLoginsUsersAndRoles()
	{
		using (ServerRawSqlWrapper server = Connect())
		{
			string folder;
			string name = CreateDatabase(server, out folder);
			string script = Path.Combine(folder, "script.sql");
			// %%%DATABASE_NAME%%% is replaced with the database name, and the lowercase "go" still
			// separates batches, giving a count of 2.
			File.WriteAllText(script, "USE [%%%DATABASE_NAME%%%]\r\nGO\r\nINSERT INTO Movies (Title) VALUES (N'Heat')\r\ngo\r\nINSERT INTO Movies (Title) VALUES (N'Ran')\r\nGO\r\n");
			server.ExecuteSqlNonQuery(new Url(script), name);
			Assert.Equal(2, server.ExecuteSqlScalar("SELECT COUNT(*) FROM [" + name + "].dbo.Movies"));

			// A random suffix keeps the login unique. Acquiring the login and the user twice shows
			// that a second acquire is harmless.
			string login = @"TELTATRO\viewer" + Guid.NewGuid().ToString("N").Substring(0, 6);
			Assert.False(server.CheckLoginExists(login));
			server.AcquireLogin(login);
			server.AcquireLogin(login);
			Assert.True(server.CheckLoginExists(login));
			server.AcquireUser(name, login);
			server.AcquireUser(name, login);
			Assert.True(server.CheckUserExists(name, login));
			// The user exists only in the database it was added to.
			Assert.False(server.CheckUserExists("master", login));
			server.AddUserToRole(name, login, "db_datareader");
			server.DropDatabase(name);
		}
	}

	[Fact]
	public void UserInstanceSettingIsReadAndWritten()
	{
		using (ServerRawSqlWrapper server = Connect())
		{
			server.UserInstancesEnabled = false;
			Assert.False(server.UserInstancesEnabled);
			server.UserInstancesEnabled = true;
			Assert.True(server.UserInstancesEnabled);
		}
	}

	[Fact]
	public void SqlSignInConnectsAndAMissingServerFailsInTryConnect()
	{
		using (ServerRawSqlWrapper server = new ServerRawSqlWrapper(Server))
		{
			// This connection uses SQL sign-in instead of integrated security. On success
			// LastException stays null.
			server.IntegratedSecurity = false;
			server.Username = "sa";
			server.Password = "secret";
			Assert.True(server.TryConnect());
			Assert.Null(server.ExecContext.LastException);
		}
		using (ServerRawSqlWrapper missing = new ServerRawSqlWrapper(@"127.0.0.1\NOWHERE"))
		{
			// A 2-second timeout makes the unreachable server fail quickly; TryConnect returns
			// false and keeps the SqlException.
			missing.Timeout = 2;
			Assert.False(missing.TryConnect());
			Assert.IsType<SqlException>(missing.ExecContext.LastException);
		}
		using (DatabaseWrapper missing = new DatabaseWrapper(@"127.0.0.1\NOWHERE", "master"))
		{
			missing.Timeout = 2;
			Assert.False(missing.TryConnect());
			Assert.IsType<SqlException>(missing.ExecContext.LastException);
		}
	}

	[Fact]
	public void WrappersRefuseWorkBeforeTheyConnect()
	{
		using (ServerRawSqlWrapper server = new ServerRawSqlWrapper(Server))
		{
			// Both wrappers throw SqlKitException "Not connected" when used before Connect.
			Assert.Equal("Not connected", Assert.Throws<SqlKitException>(() => server.ExecuteSqlScalar("SELECT 1")).Message);
		}
		using (DatabaseWrapper db = new DatabaseWrapper(Server, "master"))
		{
			Assert.Equal("Not connected", Assert.Throws<SqlKitException>(() => db.CheckTableExists("Movies")).Message);
		}
	}

	[Fact]
	public void DatabaseWrapperInsertsReadsAsXmlAndClearsATable()
	{
		string name = NewDatabase();
		using (IdentityWrapper db = new IdentityWrapper(Server, name))
		{
			// ConnectIfNeeded returns true when it opens the connection and false when it is
			// already open.
			Assert.True(db.ConnectIfNeeded());
			Assert.False(db.ConnectIfNeeded());
			Assert.True(db.CheckTableExists("Movies"));
			Assert.False(db.CheckTableExists("Actors"));
			// SqlInsert returns the number of rows inserted. After two rows in a fresh table, the
			// last identity is 2.
			Assert.Equal(2, db.SqlInsert(Movies("Heat", "Ran")));
			Assert.Equal(2, db.LastIdentity);

			// By default the root element is Document, with one element per row and one attribute
			// per column; the three-argument form names the root itself. GetSingleAsXmlDocument
			// returns the first row's element, or null when no row matches.
			XmlDocument all = db.GetAsXmlDocument("SELECT Id, Title FROM Movies ORDER BY Id", "Movie");
			Assert.Equal("<Document><Movie Id=\"1\" Title=\"Heat\" /><Movie Id=\"2\" Title=\"Ran\" /></Document>", all.OuterXml);
			Assert.Equal("Movies", db.GetAsXmlDocument("SELECT Title FROM Movies", "Movies", "Movie").DocumentElement.Name);
			DbCommand cmd = db.CreateCommand("SELECT Title, Length, Added FROM Movies WHERE Title = @title");
			db.AddWithValue(cmd, "@title", "Ran");
			Assert.Equal("<Movie Title=\"Ran\" Length=\"3\" Added=\"12/18/2026 10:30:00\" />", db.GetSingleAsXmlDocument(cmd, "Movie").OuterXml);
			Assert.Equal(2, db.GetAsXmlDocument(db.CreateCommand("SELECT Id FROM Movies"), "Movie").DocumentElement.ChildNodes.Count);
			Assert.Equal("Heat", db.GetSingleAsXmlDocument("SELECT TOP (1) Title FROM Movies ORDER BY Id", "Movie").DocumentElement.GetAttribute("Title"));

			db.ClearTableData("Movies");
			Assert.Null(db.GetSingleAsXmlDocument("SELECT Title FROM Movies", "Movie"));
			// Clearing a table that does not exist throws SqlException.
			Assert.Throws<SqlException>(() => db.ClearTableData("Actors"));
			db.Disconnect();
			Assert.False(db.IsOpen);
		}
	}

	[Fact]
	public void DatabaseWrapperCommitsAndRollsBackTransactions()
	{
		string name = NewDatabase();
		using (DatabaseWrapper db = new DatabaseWrapper(Server, name, "sa", "secret"))
		{
			db.Connect();
			db.BeginTransaction();
			// A second BeginTransaction while one is open throws. The rolled-back insert of Heat
			// is gone, so only the committed Ran remains.
			Assert.Throws<ApplicationException>(() => db.BeginTransaction());
			db.SqlInsert(Movies("Heat"));
			db.RollBackTransaction();
			db.BeginTransaction();
			db.SqlInsert(Movies("Ran"));
			db.CommitTransaction();
			Assert.Equal("<Document><Movie Title=\"Ran\" /></Document>", db.GetAsXmlDocument("SELECT Title FROM Movies", "Movie").OuterXml);
			db.Close();
			Assert.False(db.IsOpen);
		}
	}

	[Fact]
	public void DatabaseWrapperOpensAnMdfFile()
	{
		string mdf;
		using (ServerRawSqlWrapper server = Connect())
		{
			string folder;
			string name = CreateDatabase(server, out folder);
			mdf = Path.Combine(folder, name + ".mdf");
			server.DetachDatabase(name);
		}
		// Given an .mdf Url, the wrapper opens that file, and Name is the full file path.
		using (DatabaseWrapper db = new DatabaseWrapper(Server, new Url(mdf)))
		{
			db.Connect();
			Assert.Equal(mdf, db.Name);
			Assert.True(db.CheckTableExists("Movies"));
		}
	}

	[Fact]
	public void HelpersSelectInsertUpdateAndDelete()
	{
		string name = NewDatabase();
		SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
		builder.DataSource = Server;
		builder.InitialCatalog = name;
		builder.IntegratedSecurity = true;
		string cs = builder.ToString();
		Dictionary<string, object> heat = new Dictionary<string, object> { { "Title", "Heat" }, { "Length", 170 } };
		// The dictionary overload returns 1, which is Heat's Id, while the DataTable overload
		// returns the 2 rows inserted. The update touches only Ran. TOP 1 by Length DESC among
		// Heat (170) and Ran (162) gives Heat, and deleting Alien removes 1 row.
		Assert.Equal(1, SqlHelpers.SqlInsert(cs, "Movies", heat));
		Assert.Equal(2, SqlHelpers.SqlInsert(cs, Movies("Ran", "Alien"), "Movies"));
		Assert.Equal(1, SqlHelpers.SqlUpdate(cs, "Movies", new Dictionary<string, object> { { "Length", 162 } }, null, "Title = @Title", new Dictionary<string, object> { { "Title", "Ran" } }));
		List<Dictionary<string, object>> top = SqlHelpers.SqlSelect(cs, "Movies", "Title, Length", "Length > @Length", new Dictionary<string, object> { { "Length", 100 } }, "1", "Length DESC");
		Assert.Equal("Heat", SqlHelpers.GetValueString(top.Single(), "Title"));
		Assert.Equal(170, SqlHelpers.GetValueInt(top.Single(), "Length", 0));
		Assert.Equal(1, SqlHelpers.SqlDelete(cs, "Movies", null, "Title = @Title", new Dictionary<string, object> { { "Title", "Alien" } }));

		using (SqlConnection conn = new SqlConnection(cs))
		{
			conn.Open();
			// Heat, Ran and Alien took Ids 1 to 3, so Brazil gets Id 4 and the dictionary overload
			// returns that 4. A null value stores a NULL Length.
			Assert.Equal(4, SqlHelpers.SqlInsert(conn, "Movies", new Dictionary<string, object> { { "Title", "Brazil" }, { "Length", null } }));
			SqlHelpers.Insert(Movies("Solaris"), conn);
			Assert.Equal(1, SqlHelpers.SqlInsert(conn, Movies("Stalker"), "Movies"));
			// The FROM clause aliases Movies to itself, and the update sets Brazil's Length to 1.
			Assert.Equal(1, SqlHelpers.SqlUpdate(conn, "Movies", new Dictionary<string, object> { { "Length", 1 } }, "Movies AS m", "Movies.Id = m.Id AND m.Title = @Title", new Dictionary<string, object> { { "Title", "Brazil" } }));
			// Solaris (7), Stalker (7) and Brazil (1) all fall below 8, so 3 rows go and Heat and
			// Ran remain.
			Assert.Equal(3, SqlHelpers.SqlDelete(conn, "Movies", null, "Length < @Length", new Dictionary<string, object> { { "Length", 8 } }));
			Assert.Equal(new[] { "Heat", "Ran" }, SqlHelpers.SqlSelect(conn, "Movies", "Title", null, null).Select(r => r["Title"]));
			using (SqlCommand cmd = new SqlCommand("SELECT Title, Length, Added FROM Movies ORDER BY Id", conn))
			using (SqlDataReader reader = cmd.ExecuteReader())
			{
				SqlDataReaderWrapper wrapper = new SqlDataReaderWrapper(reader);
				reader.Read();
				Assert.Equal(170, wrapper.GetInt(1));
				// Heat was inserted from a dictionary without Added, so its NULL date reads as
				// DateTime.MinValue.
				Assert.Equal(DateTime.MinValue, wrapper.GetDateTime(2));
				reader.Read();
				Assert.Equal("Ran", wrapper.GetString(0));
			}
		}
	}

	[Fact]
	public void ServerEditionAndVersionChecks()
	{
		Assert.True(SqlHelpers.IsSqlExpress(Server));
		// TryIsSqlExpress returns false for an unreachable server instead of throwing.
		Assert.True(SqlHelpers.TryIsSqlExpress(Server));
		Assert.False(SqlHelpers.TryIsSqlExpress(@"127.0.0.1\NOWHERE"));
		Assert.False(SqlHelpers.IsSql2000(Server));
	}

	[Fact]
	public void BackupCopiesTheDatabaseIntoTheBackupFolder()
	{
		string name, folder;
		using (ServerRawSqlWrapper server = Connect())
			name = CreateDatabase(server, out folder);
		// The backup writes name.bak and nameLog.bak into BackupPath. Here the .bak file is copied
		// and attached as a data file, which brings back the Movies table.
		SqlBackupController backup = new SqlBackupController();
		backup.ServerName = Server;
		backup.DatabaseName = name;
		backup.BackupPath = new Url(Path.Combine(folder, "backup"));
		backup.BackupDatabase();
		string restored = Path.Combine(folder, "restored.mdf");
		File.Copy(Path.Combine(folder, "backup", name + ".bak"), restored);
		Assert.True(File.Exists(Path.Combine(folder, "backup", name + "Log.bak")));
		using (ServerRawSqlWrapper server = Connect())
		{
			server.AttachDatabase("Restored" + name, new[] { restored });
			Assert.True(server.CheckTableExists("Restored" + name, "Movies"));
		}
	}
}
