/*
 * Tests check SqlKit's helper functions and reader wrapper with no server involved: mapping a
 * service ID to a server name, deciding whether a name is local, sorting SqlServerInfo, turning
 * wildcards into LIKE patterns, converting values with defaults, building INSERT text and reading
 * null columns through the wrapper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using TELTATRO.SqlKit;
using Xunit;

public class SqlHelpersTests
{
	[Fact]
	public void ServerNameComesFromTheServiceName()
	{
		// The default instance's service maps to ".", and MSSQL$name maps to .\name. Any other
		// service prefix gives null.
		Assert.Equal(".", SqlHelpers.GetServerNameFromSystemID("MSSQLSERVER"));
		Assert.Equal(@".\SQLEXPRESS", SqlHelpers.GetServerNameFromSystemID("MSSQL$SQLEXPRESS"));
		Assert.Null(SqlHelpers.GetServerNameFromSystemID("SQLAgent$SQLEXPRESS"));
	}

	[Fact]
	public void LocalNamesAreTheDotLocalhostLoopbackAndThisMachine()
	{
		Assert.True(SqlHelpers.IsLocal(@".\SQLEXPRESS"));
		Assert.True(SqlHelpers.IsLocal("localhost"));
		Assert.True(SqlHelpers.IsLocal("127.0.0.1"));
		// The machine name matches regardless of case, and the instance suffix after '\' does not
		// affect the result.
		Assert.True(SqlHelpers.IsLocal(Environment.MachineName.ToLower() + @"\SQLEXPRESS"));
		Assert.False(SqlHelpers.IsLocal("dbhost"));
	}

	[Fact]
	public void LocationAndOrderOfServers()
	{
		Assert.Equal(SqlServerLocation.Local, new SqlServerInfo(@"localhost\SQLEXPRESS").ServerLocation);
		Assert.Equal(SqlServerLocation.Network, new SqlServerInfo(@"dbhost\SQLEXPRESS").ServerLocation);
		List<SqlServerInfo> servers = new List<SqlServerInfo> { new SqlServerInfo("b"), new SqlServerInfo("a") };
		// Sort orders the servers by ServerName, so "a" comes before "b".
		servers.Sort();
		Assert.Equal("a", servers[0].ServerName);
	}

	[Fact]
	public void WildcardRunsBecomeOnePercent()
	{
		// Each run of '*' becomes a single '%': "***" turns into one '%' and the trailing '*' into
		// another.
		Assert.Equal("Movie%s%", SqlHelpers.WildcardToSqlLike("Movie***s*"));
	}

	[Fact]
	public void ValueHelpersTurnNullsAndOtherTypesIntoDefaults()
	{
		// decimal and byte values convert to 7, while a long falls back to the default -1.
		Assert.Equal(7, SqlHelpers.GetValueInt(7m, -1));
		Assert.Equal(7, SqlHelpers.GetValueInt((byte)7, -1));
		Assert.Equal(-1, SqlHelpers.GetValueInt(7L, -1));
		// DBNull reads as null, or as the given default when one is passed. "x" gives 3 because a
		// string does not fit the int default. Going the other way, null becomes DBNull when the
		// flag is true and the default 0 otherwise.
		Assert.Null(SqlHelpers.GetSafeDBValue(DBNull.Value));
		Assert.Equal(3, SqlHelpers.GetSafeDBValue(DBNull.Value, 3));
		Assert.Equal(3, SqlHelpers.GetSafeDBValue("x", 3));
		Assert.Equal(DBNull.Value, SqlHelpers.ToSafeDBValue(null, true, 0));
		Assert.Equal(0, SqlHelpers.ToSafeDBValue(null, false, 0));
	}

	[Fact]
	public void InsertCommandNamesEachColumnAndItsParameter()
	{
		DataTable table = new DataTable("Movies");
		table.Columns.Add("Id", typeof(int));
		table.Columns.Add("Title", typeof(string));
		// Newlines are replaced so the spacing can be compared on a single line. Table and column
		// names go in brackets, and each parameter is the column name prefixed with '@'.
		string command = SqlHelpers.CreateInsertCommand(table).Replace(Environment.NewLine, " ");
		Assert.Equal("INSERT INTO [Movies]   (  [Id] ,  [Title]  )   VALUES   (  @Id ,  @Title  )  ", command);
	}

	[Fact]
	public void ReaderWrapperGivesDefaultsForNulls()
	{
		DataTable table = new DataTable();
		table.Columns.Add("Number", typeof(int));
		table.Columns.Add("Text", typeof(string));
		table.Columns.Add("When", typeof(DateTime));
		table.Rows.Add(DBNull.Value, DBNull.Value, DBNull.Value);
		table.Rows.Add(5, "five", new DateTime(2026, 1, 5));
		using (DataTableReader reader = table.CreateDataReader())
		{
			// In the first row every column is null, so the wrapper returns 0 (or the passed
			// default -1), null and DateTime.MinValue. In the second row it returns the stored
			// values.
			DbDataReaderWrapper wrapper = new DbDataReaderWrapper(reader);
			reader.Read();
			Assert.Equal(0, wrapper.GetInt(0));
			Assert.Equal(-1, wrapper.GetInt(0, -1));
			Assert.Null(wrapper.GetString(1));
			Assert.Equal(DateTime.MinValue, wrapper.GetDateTime(2));
			reader.Read();
			Assert.Equal(5, wrapper.GetInt(0));
			Assert.Equal("five", wrapper.GetString(1, null));
			Assert.Equal(new DateTime(2026, 1, 5), wrapper.GetDateTime(2));
		}
	}
}
