/*
 * Tests cover how local and network SQL Server instances are found, how availability depends on
 * each instance's edition and on the global disable flags, how local server names are looked up
 * and remembered, how a database opens from XML settings or is attached from its file, and the two
 * server-selection dialogs. WithInstalled rewrites the machine-wide SQL Server registry key to
 * list the given instances and editions, runs the action, and restores the key in a finally block.
 * ForgetLocalNames clears the remembered names in the per-user shared key so the next lookup
 * starts fresh. Without WithInstalled, the tests expect a single Express instance named
 * SQLEXPRESS.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using TELTATRO.CoreKit;
using TELTATRO.SqlKit;
using Xunit;

/// <summary>
/// Finding SQL Servers through the WMI and ODBC stand-ins, and the two dialogs, against the SQL
/// Server stand-in the test command starts.
/// </summary>
public class SqlDiscoveryTests
{
	const string SqlServerKey = @"SOFTWARE\Microsoft\Microsoft SQL Server";

	/// <summary>
	/// Runs the action while the registry lists these instances (name, edition, ...) as installed.
	/// </summary>
	static void WithInstalled(Action action, params string[] instancesAndEditions)
	{
		using (RegistryKey root = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(SqlServerKey))
		{
			// The current instance list is saved here so the finally block can put it back.
			object installed = root.GetValue("InstalledInstances");
			Dictionary<string, object> editions = new Dictionary<string, object>();
			try
			{
				List<string> names = new List<string>();
				// Arguments are read in pairs, a name at each even index followed by its edition,
				// so an odd count reads past the end of the array.
				for (int i = 0; i < instancesAndEditions.Length; i += 2)
				{
					names.Add(instancesAndEditions[i]);
					using (RegistryKey setup = root.CreateSubKey(instancesAndEditions[i] + @"\Setup"))
					{
						// Each instance's earlier Edition is saved before being overwritten; its
						// Version is set to a fixed string.
						editions[instancesAndEditions[i]] = setup.GetValue("Edition");
						setup.SetValue("Edition", instancesAndEditions[i + 1]);
						setup.SetValue("Version", "9.00.5000.00");
					}
				}
				// Only the names passed in are listed; a call with no names, as in
				// LocalNamesAreFoundRememberedAndMissed, lists none.
				root.SetValue("InstalledInstances", names.ToArray(), RegistryValueKind.MultiString);
				action();
			}
			finally
			{
				// Only editions that had a value before the test are written back.
				root.SetValue("InstalledInstances", installed, RegistryValueKind.MultiString);
				foreach (KeyValuePair<string, object> edition in editions.Where(e => e.Value != null))
					using (RegistryKey setup = root.CreateSubKey(edition.Key + @"\Setup"))
						setup.SetValue("Edition", edition.Value);
			}
		}
	}

	static void ForgetLocalNames()
	{
		using (RegistryKey shared = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\TELTATRO\Shared"))
		{
			// Passing false means a missing subkey is ignored instead of throwing.
			shared.DeleteSubKeyTree("SqlExpress", false);
			shared.DeleteSubKeyTree("SqlServer", false);
		}
	}

	[Fact]
	public void LocalAndNetworkInstancesAreFound()
	{
		// The service ID MSSQL$SQLEXPRESS maps to the server name .\SQLEXPRESS. The network list
		// gives the same instance under the machine's name and marks it Local.
		SqlServerSystemInfo local = SqlHelpers.GetSqlServerLocalInstances().Single();
		Assert.Equal("MSSQL$SQLEXPRESS", local.SystemID);
		Assert.Equal(@".\SQLEXPRESS", local.ServerName);
		Assert.Equal(SqlServerSystemInfo.SqlServerEditions.Express, local.Edition);

		SqlServerInfo network = SqlHelpers.GetSqlServerNetworkInstances().Single();
		Assert.Equal(Environment.MachineName + @"\SQLEXPRESS", network.ServerName);
		Assert.Equal(SqlServerLocation.Local, network.ServerLocation);
	}

	[Fact]
	public void AvailabilityFollowsTheEditionAndTheDisableFlags()
	{
		// With only the Express instance present, Express is available and full SQL Server is not.
		// Each disable flag turns Express off, and the test clears the flag again afterwards.
		Assert.True(SqlHelpers.IsSqlServerExpressAvailable());
		Assert.False(SqlHelpers.IsSqlServerAvailable());
		GlobalVariables.DisableAllSQLServers = true;
		Assert.False(SqlHelpers.IsSqlServerExpressAvailable());
		GlobalVariables.DisableAllSQLServers = false;
		GlobalVariables.DisableSQLServerExpress = true;
		Assert.False(SqlHelpers.IsSqlServerExpressAvailable());
		GlobalVariables.DisableSQLServerExpress = false;
		WithInstalled(() =>
		{
			// Relabelling the same instance as Standard flips both answers. When an Express and a
			// Standard instance are both listed, both checks return true.
			Assert.Equal(SqlServerSystemInfo.SqlServerEditions.Standard, SqlHelpers.GetSqlServerLocalInstances().Single().Edition);
			Assert.True(SqlHelpers.IsSqlServerAvailable());
			Assert.False(SqlHelpers.IsSqlServerExpressAvailable());
		}, "SQLEXPRESS", "Standard Edition");
		WithInstalled(() =>
		{
			Assert.True(SqlHelpers.IsSqlServerExpressAvailable());
			Assert.True(SqlHelpers.IsSqlServerAvailable());
		}, "SQLEXPRESS", "Express Edition", "MSSQLSERVER", "Standard Edition");
	}

	[Fact]
	public void LocalNamesAreFoundRememberedAndMissed()
	{
		// With nothing remembered, the Express lookup finds .\SQLEXPRESS and stores it under
		// SqlExpress/LocalInstance.
		ForgetLocalNames();
		Assert.Equal(@".\SQLEXPRESS", SqlHelpers.DetermineLocalExpressName());
		Assert.Equal(@".\SQLEXPRESS", TELTATRO.CoreKit.Registry.SharedMadCap.GetString("SqlExpress/LocalInstance", null));
		ForgetLocalNames();
		// The server lookup also finds .\SQLEXPRESS, both under Standard and with the default
		// Express entry, and it does not write the Express key.
		WithInstalled(() => Assert.Equal(@".\SQLEXPRESS", SqlHelpers.DetermineLocalServerName()), "SQLEXPRESS", "Standard Edition");
		Assert.Equal(@".\SQLEXPRESS", SqlHelpers.DetermineLocalServerName());
		Assert.Null(TELTATRO.CoreKit.Registry.SharedMadCap.GetString("SqlExpress/LocalInstance", null));
		// A remembered name is returned as stored, with no discovery run.
		TELTATRO.CoreKit.Registry.SharedMadCap.Set("SqlExpress/LocalInstance", "remembered");
		Assert.Equal("remembered", SqlHelpers.DetermineLocalExpressName());
		ForgetLocalNames();
		// With no instances listed and nothing remembered, the Express lookup throws
		// ApplicationException.
		WithInstalled(() => Assert.Throws<ApplicationException>(() => SqlHelpers.DetermineLocalExpressName()));
	}

	[Fact]
	public void DatabaseOpensFromXmlSettingsAndAttachesFromItsFiles()
	{
		string folder, name;
		// The database is created and then detached, so its files exist on disk while the server
		// no longer holds it.
		using (ServerRawSqlWrapper server = new ServerRawSqlWrapper(SqlServerTests.Server))
		{
			server.Connect();
			name = SqlServerTests.CreateDatabase(server, out folder);
			server.DetachDatabase(name);
		}
		string settings = Path.Combine(folder, "settings.xml");
		// The Database attribute gives only the file name, yet Name comes back as the full path
		// inside the settings file's folder.
		File.WriteAllText(settings, "<Settings Database=\"" + name + ".mdf\" />");
		XmlDocument doc = new XmlDocument();
		doc.Load(settings);
		using (DatabaseWrapper db = new DatabaseWrapper(doc))
		{
			db.Connect();
			Assert.Equal(Path.Combine(folder, name + ".mdf"), db.Name);
			Assert.True(db.CheckTableExists("Movies"));
		}
		using (DatabaseWrapper db = DatabaseWrapper.Attach("Attached" + name, new Url(Path.Combine(folder, name + ".mdf"))))
		{
			db.Connect();
			Assert.True(db.CheckTableExists("Movies"));
		}
	}

	[Fact]
	public void StartSqlExpressGivesNoneTheOnlyOrTheChosenInstance()
	{
		// With a single Express instance, StartSqlExpress returns it without a dialog, and with
		// only a Standard instance it returns null. With several Express instances, the dialog
		// lists only those (THIRD, a Developer instance, is left out). Choosing index 1 returns
		// SECOND, and cancelling returns null.
		Assert.Equal(@".\SQLEXPRESS", SelectSqlExpressDialog.StartSqlExpress(null).Value.ServerName);
		WithInstalled(() => Assert.Null(SelectSqlExpressDialog.StartSqlExpress(null)), "SQLEXPRESS", "Standard Edition");
		WithInstalled(() =>
		{
			IEnumerable<string> listed = null;
			Ui.WhenShown<SelectSqlExpressDialog>(d =>
			{
				ComboBox servers = d.Controls.OfType<ComboBox>().Single();
				listed = servers.Items.Cast<object>().Select(i => i.ToString()).ToList();
				servers.SelectedIndex = 1;
				d.AcceptButton.PerformClick();
			});
			Assert.Equal("MSSQL$SECOND", SelectSqlExpressDialog.StartSqlExpress(null).Value.SystemID);
			Assert.Equal(new[] { @".\SQLEXPRESS", @".\SECOND" }, listed);
			Ui.WhenShown<SelectSqlExpressDialog>(d => d.CancelButton.PerformClick());
			Assert.Null(SelectSqlExpressDialog.StartSqlExpress(null));
		}, "SQLEXPRESS", "Express Edition", "SECOND", "Express Edition", "THIRD", "Developer Edition");
	}

	[Fact]
	public void ServerDatabaseDialogListsTheTypedServersDatabases()
	{
		using (SelectServerDatabaseDialog dialog = new SelectServerDatabaseDialog())
		{
			dialog.NoteText = "Pick the movie database";
			// The filter holds ';'-separated patterns: "mas*" matches master and "nothing" matches
			// no database.
			dialog.DatabaseFilter = "mas*;nothing";
			List<string> databases = null;
			bool okBefore = true, okAfter = false, noted = false;
			Ui.WhenShown<SelectServerDatabaseDialog>(d =>
			{
				noted = d.Controls.Cast<Control>().Any(c => c.Text == "Pick the movie database");
				ComboBox servers = (ComboBox)d.Controls["mServers"], list = (ComboBox)d.Controls["mDatabases"];
				Button ok = (Button)d.AcceptButton;
				servers.Text = SqlServerTests.Server;
				okBefore = ok.Enabled;
				// Dropping the list down loads the databases of the server typed above.
				list.DroppedDown = true;
				databases = list.Items.Cast<object>().Select(i => i.ToString()).ToList();
				list.DroppedDown = false;
				list.SelectedIndex = 0;
				okAfter = ok.Enabled;
				ok.PerformClick();
			});
			// The dialog reports once that the list of servers is not available, yet Run still
			// returns OK after the accept.
			List<string> messages = Ui.Messages(() => Assert.Equal(DialogResult.OK, dialog.Run(null)));
			Assert.Contains("The list of SQL Servers is not available", messages.Single());
			Assert.True(noted);
			// OK stays disabled until a database is selected.
			Assert.False(okBefore);
			Assert.True(okAfter);
			Assert.Equal(new[] { "master" }, databases);
			Assert.Equal(SqlServerTests.Server, dialog.ServerName);
			Assert.Equal("master", dialog.Database);
		}
	}
}
