using System;
using System.Data;
using TELTATRO.SqlKit;
using Xunit;

public class SqlHelpersTests
{
	[Fact]
	public void ServerNameComesFromTheServiceName()
	{
		Assert.Equal(@".\MSSQLSERVER", SqlHelpers.GetServerNameFromSystemID("MSSQLSERVER"));
		Assert.Equal(@".\SQLEXPRESS", SqlHelpers.GetServerNameFromSystemID("MSSQL$SQLEXPRESS"));
		Assert.Null(SqlHelpers.GetServerNameFromSystemID("SQLAgent$SQLEXPRESS"));
	}
}
