using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Management;
using System.Runtime.InteropServices;
using TELTATRO.CoreKit;

namespace TELTATRO.SqlKit
{
    public class SqlHelpers
    {
        private const short SQL_HANDLE_ENV = 1;
        private const short SQL_HANDLE_DBC = 2;
        private const int SQL_ATTR_ODBC_VERSION = 200;
        private const int SQL_OV_ODBC3 = 3;

        private const short SQL_SUCCESS = 0;
        private const short SQL_NEED_DATA = 99;

        private const short DEFAULT_RESULT_SIZE = 1024;
        private const string SQL_DRIVER_STR = "DRIVER=SQL SERVER";
        
        #region Win32 API

        [DllImport("odbc32.dll")]
        private static extern short SQLAllocHandle(short hType, IntPtr inputHandle, out IntPtr outputHandle);

        [DllImport("odbc32.dll")]
        private static extern short SQLSetEnvAttr(IntPtr henv, Int32 attribute, IntPtr valuePtr, Int32 strLength);

        [DllImport("odbc32.dll")]
        private static extern short SQLFreeHandle(short hType, IntPtr handle);

        [DllImport("odbc32.dll", CharSet = CharSet.Ansi)]
        private static extern short SQLBrowseConnect(
            IntPtr hconn,
            System.Text.StringBuilder inString,
            short inStringLength,
            System.Text.StringBuilder outString,
            short outStringLength,
            out short outLengthNeeded);

        #endregion Win32 API

        #region SQL Server Server Enrolment

        public static string GetServerNameFromSystemID(string sqlSystemID)
        {
            string serverName = null;

            if (sqlSystemID == "MSSQLSERVER")
            {
                serverName = ".";
            }
            else if (sqlSystemID.StartsWith("MSSQL$"))
            {
                serverName = ".\\" + sqlSystemID.Substring("MSSQL$".Length);
            }

            return serverName;
        }

        public static IList<SqlServerInfo> GetSqlServerNetworkInstances()
        {
            List<SqlServerInfo> ret = new List<SqlServerInfo>();

            string buffer = string.Empty;

            /* Allocate and initialize an SQLHANDLE for the environment */
            IntPtr henv = IntPtr.Zero;
            IntPtr hdbc = IntPtr.Zero;

            StringBuilder inString = new StringBuilder(SQL_DRIVER_STR);
            StringBuilder outString = new StringBuilder(DEFAULT_RESULT_SIZE);
            short inStringLength = (Int16)inString.Length;
            short neededOutStringLength = 0;

            try
            {
                if (SQLAllocHandle(SQL_HANDLE_ENV, henv, out henv) == SQL_SUCCESS &&
                    SQLSetEnvAttr(henv, SQL_ATTR_ODBC_VERSION, (IntPtr)SQL_OV_ODBC3, 0) == SQL_SUCCESS &&
                    /* Allocate an SQLHANDLE for a database connection */
                    SQLAllocHandle(SQL_HANDLE_DBC, henv, out hdbc) == SQL_SUCCESS &&
                    SQL_NEED_DATA == SQLBrowseConnect(
                            hdbc,
                            inString,
                            inStringLength,
                            outString,
                            DEFAULT_RESULT_SIZE, // outStringLength
                            out neededOutStringLength
                            )
                    )
                {

                    if (DEFAULT_RESULT_SIZE < neededOutStringLength)
                    {
                        outString.Capacity = neededOutStringLength;
                        if (SQL_NEED_DATA != SQLBrowseConnect(
                            hdbc,
                            inString,
                            inStringLength,
                            outString,
                            neededOutStringLength,
                            out neededOutStringLength))
                        {
                            throw new ApplicationException("Unabled to aquire SQL Servers from ODBC driver.");
                        }
                    }

                    buffer = outString.ToString();

                    int startDelim = buffer.IndexOf("{") + 1;
                    int endDelim = buffer.IndexOf("}") - startDelim;
                    if (startDelim > 0 && endDelim > 0)
                    {
                        buffer = buffer.Substring(startDelim, endDelim);
                    }
                    else
                    {
                        buffer = string.Empty;
                    }
                }
            }
            catch (Exception)
            {
                // don't fail, that's ok.
            }
            finally
            {
                if (hdbc != IntPtr.Zero)
                {
                    SQLFreeHandle(SQL_HANDLE_DBC, hdbc);
                }
                if (henv != IntPtr.Zero)
                {
                    SQLFreeHandle(SQL_HANDLE_ENV, henv);
                }
            }

            string[] servers = buffer.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string server in servers)
            {
						if (server.Equals(System.Environment.MachineName, StringComparison.InvariantCultureIgnoreCase) || server.StartsWith(System.Environment.MachineName + "\\"))
						{
                    ret.Add(new SqlServerInfo(server, SqlServerLocation.Local));
						}
						else
						{
							ret.Add(new SqlServerInfo(server, SqlServerLocation.Network));                    
						}
			}
            return ret;
        }

        
        public static IList<SqlServerSystemInfo> GetSqlServerLocalInstances()
    {
            
            List<SqlServerSystemInfo> sqlservers = new List<SqlServerSystemInfo>();

            // There are 2 possible locations on Vista. On boxes where SQL 2005 is the only version of
            // SQL installed, this value is ComputerManagement only. On machines where SQL 2008 has
            // been installed, those boxes also get ComputerManagement10 but only for the 2008 boxes.
            // Iterate through the two locations because we have to iterate through all SQL servers installed
            // and if they are 2005 a ManagementException is thrown trying to open the ComputerManagement10
            // WMI namespace.
            var possibilities = new[] { @"\\.\root\Microsoft\SqlServer\ComputerManagement", @"\\.\root\Microsoft\SqlServer\ComputerManagement10" };
            foreach (var wmins in possibilities)
            {
            ManagementScope serverScope = new ManagementScope(wmins);
			ObjectQuery serverQuery = new ObjectQuery("select * from SqlServiceAdvancedProperty where SQLServiceType = 1 and (ServiceName = 'MSSQLServer' OR ServiceName like 'MSSQL$%') and (PropertyName = 'SKUNAME')");
            using (ManagementObjectSearcher serverSearcher = new ManagementObjectSearcher(serverScope, serverQuery))
                    {
                        try
            {
                                using (var managementObjects = serverSearcher.Get())
                    {
                                    if (managementObjects.Count == 0)
                        {
                                        continue;
                                    }

                                    foreach (ManagementObject info in managementObjects)
                        {
                            string systemName = info["ServiceName"].ToString();
                            string serverName = GetServerNameFromSystemID(systemName);
                                        SqlServerSystemInfo.SqlServerEditions edition = SqlServerSystemInfo.SqlServerEditions.Unknown;
                            if (info["PropertyName"].ToString() == "SKUNAME")
                            {
                                var value = info["PropertyStrValue"].ToString();
								if (value.Contains("Express Edition"))
								{
										edition = SqlServerSystemInfo.SqlServerEditions.Express;
								}
								else if (value.Contains("Standard Edition") || value.Contains("Enterprise Edition") || value.Contains("Developer Edition"))
								{
										edition = SqlServerSystemInfo.SqlServerEditions.Standard;
								}
							}

                                        SqlServerSystemInfo sqlServerInfo = new SqlServerSystemInfo(systemName, serverName, edition);
                            if (!sqlservers.Contains(sqlServerInfo))
                            {
                                            sqlservers.Add(sqlServerInfo);
                            }
                        }
                    }
                }
                        catch (ManagementException)
                        {
                            // Managementscope throws this exception if the given WMI namespace doesn't exist. We'll keep iterating 
                            // through the possible values if this happens.
                            continue;
                        }
            }
        }

            return sqlservers;
    }

        #endregion SQL Server Server Enrolment

        #region SQL Server Name Detection

        public static string DetermineLocalExpressName()
        {
            string name = Registry.SharedMadCap.GetString("SqlExpress/LocalInstance", null);
            if (!string.IsNullOrEmpty(name))
                return name;

            IList<SqlServerSystemInfo> serverSystemInfos = SqlHelpers.GetSqlServerLocalInstances();
            if (serverSystemInfos.Count < 1)
                throw new ApplicationException("No instances of SQL Server could be found");

            foreach (SqlServerSystemInfo serverSystemInfo in serverSystemInfos)
            {
                if (serverSystemInfo.Edition == SqlServerSystemInfo.SqlServerEditions.Express)
                {
                    Registry.SharedMadCap.Set("SqlExpress/LocalInstance", serverSystemInfo.ServerName);
                    return serverSystemInfo.ServerName;
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Attempts to determine which local SQL instance to use.  If there is a local SQL Server database with a ServerName registry
        /// key then that will be used.  If not then the first one found in GetSqlServerLocalInstances is used.  (Either way, the Registry
        /// will be updated with the name of the returned instance).  
        /// </summary>
        /// <returns>the local server name/instance name</returns>
        public static string DetermineLocalServerName()
        {
            string name = Registry.SharedMadCap.GetString("SqlExpress/LocalInstance", Registry.SharedMadCap.GetString("SqlServer/LocalInstance", null));
            if (!String.IsNullOrEmpty(name))
                return name;

            IList<SqlServerSystemInfo> serverSystemInfos = SqlHelpers.GetSqlServerLocalInstances();
            if (serverSystemInfos.Count < 1)
                throw new ApplicationException("No instances of SQL Server could be found");

            SqlServerSystemInfo serverSystemInfo = serverSystemInfos[0];
            if (serverSystemInfo.Edition == SqlServerSystemInfo.SqlServerEditions.Express)
            {
                Registry.SharedMadCap.Set("SqlExpress/LocalInstance", serverSystemInfo.ServerName);
            }
            else
            {
                Registry.SharedMadCap.Set("SqlServer/LocalInstance", serverSystemInfo.ServerName);
            }

            return serverSystemInfo.ServerName;
        }


        /// <summary>
        /// Does a full connection and query against the target server to determine if the edition is SQL Server Express
        /// </summary>
        /// <param name="server">The sql server to test</param>
        /// <returns>true if Sql server express</returns>
        /// <exception cref="SqlException">This function will bubble up any SqlException thrown by connection attempts</exception>
        public static bool IsSqlExpress(string server)
        {
            bool isSqlExpress = false;
            
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = server;
            builder.IntegratedSecurity = true;
            using (SqlConnection conn = new SqlConnection(builder.ToString()))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.Connection = conn;
                    cmd.CommandText = "SELECT SERVERPROPERTY ('edition')";
                    string edition = cmd.ExecuteScalar() as string;
                    if (edition.Contains("Express Edition"))
                    {
                        isSqlExpress = true;
                    }
                }
            }
            return isSqlExpress;
        }

        /// <summary>
        /// Determines if a server is targeting a SQL Server Express instance with no chance of exception.
        /// </summary>
        /// <param name="server">The sql server to test</param>
        /// <returns>true if sql server express</returns>
        public static bool TryIsSqlExpress(string server)
        {
            bool isSqlExpress = false;

            // since do this we're hitting an unknown server and identifying the version.
            // exceptions are expected. If there is a failure we don't want _our_ exceptions to 
            // propagate up into the existing exception handling code.
            try
            {
                isSqlExpress = IsSqlExpress(server);
            }
            catch (Exception)
            {
            }

            return isSqlExpress;
        }

        public static bool IsLocal(string serverName)
        {
            string machineName = Environment.MachineName;

            Regex localhostRegex = new Regex(string.Format(@"^(\.|{0}(\.[\d\w]+\.?)*|localhost|127\.0\.0\.1)($|\\)", machineName),
                                             RegexOptions.IgnoreCase | RegexOptions.Compiled);
            Match regexResult = localhostRegex.Match(serverName);

            return regexResult.Success;
        }

        /// <summary>
        /// Does a full connection and query against the target server to determine if the edition is MS SQL Server 2000
        /// </summary>
        /// <param name="server">
        /// The sql server to test
        /// </param>
        /// <returns>
        /// true if the server is running sql 2000, false if its not (could also be executed on an unsupported DB)
        /// </returns>
        /// <exception cref="SqlException">
        /// This function will bubble up any SqlException thrown by connection attempts
        /// </exception>
        public static bool IsSql2000(string server)
        {
            bool isSql2000 = false;

            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = server;
            builder.IntegratedSecurity = true;
            using (SqlConnection conn = new SqlConnection(builder.ToString()))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.Connection = conn;
                    cmd.CommandText = "SELECT SERVERPROPERTY('productversion')";
                    object versionText = cmd.ExecuteScalar();

                    Version version = new Version(versionText as string);
                    if (version.Major == 8)
                    {
                        isSql2000 = true;
                    }
                }
            }
            return isSql2000;
        }

        #endregion SQL Server Name Detection

        #region SQL Machine Editions

        public static bool IsSqlServerExpressAvailable()
        {
            return CheckSqlServerAvailable("Express Edition");
        }

        public static bool IsSqlServerAvailable()
        {
		return CheckSqlServerAvailable("Standard Edition") || CheckSqlServerAvailable("Enterprise Edition") || CheckSqlServerAvailable("Developer Edition");
        }

        private static bool CheckSqlServerAvailable(string edition)
        {
		if ((edition == "Express Edition" && TELTATRO.CoreKit.GlobalVariables.DisableSQLServerExpress) || TELTATRO.CoreKit.GlobalVariables.DisableAllSQLServers)
			{
				return false;
			}

			if (CheckSqlServerWithNamespace(edition, @"\\.\root\Microsoft\SqlServer\ComputerManagement10"))
					{
				return true;
			}

			return CheckSqlServerWithNamespace(edition, @"\\.\root\Microsoft\SqlServer\ComputerManagement");
		}

		private static bool CheckSqlServerWithNamespace(string edition, string wmins)
		{
             bool foundEdition = false;

            ManagementScope serverScope = new ManagementScope(wmins);
            ObjectQuery serverQuery = new ObjectQuery("select * from SqlServiceAdvancedProperty where SQLServiceType = 1 and (ServiceName = 'MSSQLServer' OR ServiceName like 'MSSQL$%') and (PropertyName = 'SKUNAME')");
            using (ManagementObjectSearcher serverSearcher = new ManagementObjectSearcher(serverScope, serverQuery))
            {
                  try
				{
                        using (var managementObjects = serverSearcher.Get())
                  {
                        if (managementObjects.Count == 0)
                        {
                            return false;
                  }

                        foreach (ManagementObject info in serverSearcher.Get())
						  {
                            string name = info["PropertyName"].ToString();
                            switch (name)
                                {
                                    case "SKUNAME":
                                    foundEdition |= info["PropertyStrValue"].ToString().Contains(edition);
                                    break;
						  }
                            }
                            if (foundEdition)
                    {
                            return true;
							}
						  }
					  }
                  catch (ManagementException)
						{
                    return false;
						}
					}
            return false;
				}

        #endregion Sql Machine Editions

        #region SQL Helper Methods

        /// <summary>
        /// Select rows from the database.
        /// </summary>
        /// <param name="connectionString">Database connection string</param>
        /// <param name="tableName">Table from which to select</param>
        /// <param name="columnsToSelect">Comma-delimited list of columns to select</param>
        /// <param name="whereClause">WHERE clause for select statement (e.g. 'ParameterID = @ParameterID AND StudyID = @StudyID')</param>
        /// <param name="whereMap">WHERE clause column-to-value map</param>
        /// <returns>List of dictionarys with values for each row selected (dictionary key is the column name)</returns>
        public static List<Dictionary<string, object>> SqlSelect(string connectionString, string tableName, string columnsToSelect, string whereClause, Dictionary<string, object> whereMap)
        {
            return SqlSelect(connectionString, tableName, columnsToSelect, whereClause, whereMap, null, null);
        }

        /// <summary>
        /// Select rows from the database.
        /// </summary>
        /// <param name="conn">Database connection</param>
        /// <param name="tableName">Table from which to select</param>
        /// <param name="columnsToSelect">Comma-delimited list of columns to select</param>
        /// <param name="whereClause">WHERE clause for select statement (e.g. 'ParameterID = @ParameterID AND StudyID = @StudyID')</param>
        /// <param name="whereMap">WHERE clause column-to-value map</param>
        /// <returns>List of dictionarys with values for each row selected (dictionary key is the column name)</returns>
        public static List<Dictionary<string, object>> SqlSelect(DbConnection conn, string tableName, string columnsToSelect, string whereClause, Dictionary<string, object> whereMap)
        {
            return SqlSelect(conn, tableName, columnsToSelect, whereClause, whereMap, null, null);
        }

        public static List<Dictionary<string, object>> SqlSelect(string connectionString, string tableName, string columnsToSelect, string whereClause, Dictionary<string, object> whereMap, string topExpression, string orderByColumnName)
        {
            List<Dictionary<string, object>> recordsReturned = new List<Dictionary<string, object>>();

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (DbCommand command = new SqlCommand())
                {
                    conn.Open();

                    command.Connection = conn;
                    command.CommandType = CommandType.Text;

                    StringBuilder commandText = new StringBuilder();
                    commandText.Append("SELECT");
                    if (topExpression != null)
                    {
                        commandText.AppendFormat(" TOP ({0})", topExpression);
                    }
                    commandText.AppendFormat(" {0} FROM {1}", columnsToSelect, tableName);

                    if (whereClause != null)
                    {
                        commandText.AppendFormat(" WHERE {0}", whereClause);

                        foreach (KeyValuePair<string, object> entry in whereMap)
                        {
                            DbParameter whereParameter = new SqlParameter("@" + entry.Key, entry.Value);
                            command.Parameters.Add(whereParameter);
                        }
                    }

                    if (orderByColumnName != null)
                    {
                        commandText.AppendFormat(" ORDER BY {0}", orderByColumnName);
                    }

                    command.CommandText = commandText.ToString();

                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Dictionary<string, object> values = new Dictionary<string, object>();

                            for (int i = 0; i < reader.FieldCount; ++i)
                            {
                                string name = reader.GetName(i);
                                object value = reader.GetValue(i);

                                values.Add(name, value);
                            }

                            recordsReturned.Add(values);
                        }
                    }
                }
            }

            return recordsReturned;
        }

        /// <summary>
        /// Select rows from the database.
        /// </summary>
        /// <param name="conn">Database connection</param>
        /// <param name="tableName">Table from which to select</param>
        /// <param name="columnsToSelect">Comma-delimited list of columns to select</param>
        /// <param name="whereClause">WHERE clause for select statement (e.g. 'ParameterID = @ParameterID AND StudyID = @StudyID')</param>
        /// <param name="whereMap">WHERE clause column-to-value map</param>
        /// <returns>List of dictionarys with values for each row selected (dictionary key is the column name)</returns>
        public static List<Dictionary<string, object>> SqlSelect(DbConnection conn, string tableName, string columnsToSelect, string whereClause, Dictionary<string, object> whereMap, string topExpression, string orderByColumnName)
        {
            List<Dictionary<string, object>> recordsReturned = new List<Dictionary<string, object>>();
            using (SqlCommand command = new SqlCommand())
            {
                command.Connection = (SqlConnection)conn;
                command.CommandType = CommandType.Text;

                StringBuilder commandText = new StringBuilder();
                commandText.Append("SELECT");
                if (topExpression != null)
                {
                    commandText.AppendFormat(" TOP ({0})", topExpression);
                }
                commandText.AppendFormat(" {0} FROM {1}", columnsToSelect, tableName);

                if (whereClause != null)
                {
                    commandText.AppendFormat(" WHERE {0}", whereClause);

                    foreach (KeyValuePair<string, object> entry in whereMap)
                    {
                        DbParameter whereParameter = new SqlParameter("@" + entry.Key, entry.Value);
                        command.Parameters.Add(whereParameter);
                    }
                }

                if (orderByColumnName != null)
                {
                    commandText.AppendFormat(" ORDER BY {0}", orderByColumnName);
                }

                command.CommandText = commandText.ToString();

                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Dictionary<string, object> values = new Dictionary<string, object>();

                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            string name = reader.GetName(i);
                            Object value = reader.GetValue(i);

                            values.Add(name, value);
                        }

                        recordsReturned.Add(values);
                    }
                }

                return recordsReturned;
            }
        }

        /// <summary>
        /// Insert a row into the database.
        /// </summary>
        /// <param name="connectionString">Database connection string</param>
        /// <param name="tableName">Table into which to insert row</param>
        /// <param name="columnToValueMap">Map of all columns and values for the insert</param>
        /// <returns>Returns primary key value for inserted row (0 if primary key is not an identity)</returns>
        public static int SqlInsert(string connectionString, string tableName, Dictionary<string, object> columnToValueMap)
        {
            int primaryKeyValue = 0;

            // Create and open a connection to the database
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();

                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = conn;
                    command.CommandType = CommandType.Text;

                    // Generate INSERT statement
                    StringBuilder commandText = new StringBuilder();
                    commandText.AppendFormat("INSERT INTO {0} (", tableName);
                    bool first = true;
                    foreach (string key in columnToValueMap.Keys)
                    {
                        if ( columnToValueMap[key] != null)
                        {
                            if (first)
                            {
                                first = false;
                                commandText.AppendFormat("{0}", key);
                            }
                            else
                            {
                                commandText.AppendFormat(", {0}", key);
                            }
                        }
                    }
                    commandText.Append(") VALUES (");
                    first = true;
                    foreach (KeyValuePair<string, object> entry in columnToValueMap)
                    {
                        if ( entry.Value != null)
                        {
                            if (first)
                            {
                                first = false;
                                commandText.AppendFormat("@{0}", entry.Key);
                            }
                            else
                            {
                                commandText.AppendFormat(", @{0}", entry.Key);
                            }
                            DbParameter parameter = new SqlParameter("@" + entry.Key, entry.Value);
                            command.Parameters.Add(parameter);
                        }
                    }
                    commandText.Append(")");
                    command.CommandText = commandText.ToString();


                    // Execute INSERT statement
                    command.ExecuteNonQuery();
                }

                // If the insert succeeded, get the primary key value using the database connection variable '@@IDENTITY'
                // Note: This only works if the primary key is an identity column in the target table
                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = conn;
                    command.CommandType = CommandType.Text;
                    command.CommandText = "SELECT @@IDENTITY";

                    primaryKeyValue = GetValueInt(command.ExecuteScalar(), 0);
                }
            }

            return primaryKeyValue;
        }

        /// <summary>
        /// Insert a row into the database.
        /// </summary>
        /// <param name="conn">Database connection</param>
        /// <param name="tableName">Table into which to insert row</param>
        /// <param name="columnToValueMap">Map of all columns and values for the insert</param>
        /// <returns>Returns primary key value for inserted row (0 if primary key is not an identity)</returns>
        public static int SqlInsert(DbConnection conn, string tableName, Dictionary<string, object> columnToValueMap)
        {
            int primaryKeyValue = 0;

            using (SqlCommand command = new SqlCommand())
            {
                command.Connection = (SqlConnection)conn;
                command.CommandType = CommandType.Text;

                // Generate INSERT statement
                StringBuilder commandText = new StringBuilder();
                commandText.AppendFormat("INSERT INTO {0} (", tableName);
                bool first = true;
                foreach (string key in columnToValueMap.Keys)
                {
                    if ( columnToValueMap[key] != null)
                    {
                        if (first)
                        {
                            first = false;
                            commandText.AppendFormat("{0}", key);
                        }
                        else
                        {
                            commandText.AppendFormat(", {0}", key);
                        }
                    }
                }
                commandText.Append(") VALUES (");
                first = true;
                foreach (KeyValuePair<string, object> entry in columnToValueMap)
                {
                    if ( entry.Value != null)
                    {
                        if (first)
                        {
                            first = false;
                            commandText.AppendFormat("@{0}", entry.Key);
                        }
                        else
                        {
                            commandText.AppendFormat(", @{0}", entry.Key);
                        }
                        DbParameter parameter = new SqlParameter("@" + entry.Key, entry.Value);
                        command.Parameters.Add(parameter);
                    }
                }
                commandText.Append(")");
                command.CommandText = commandText.ToString();


                // Execute INSERT statement
                command.ExecuteNonQuery();
            }

            // If the insert succeeded, get the primary key value using the database connection variable '@@IDENTITY'
            // Note: This only works if the primary key is an identity column in the target table
            using (SqlCommand command = new SqlCommand())
            {
                command.Connection = (SqlConnection)conn;
                command.CommandType = CommandType.Text;
                command.CommandText = "SELECT @@IDENTITY";

                primaryKeyValue = GetValueInt(command.ExecuteScalar(), 0);
            }
            return primaryKeyValue;
        }

        /// <summary>
        /// Inserts the given data table into the database.
        /// </summary>
        /// <param name="connectionString">Database connection string</param>
        /// <param name="dataTable">Table of data to insert into the database</param>
        /// <param name="tableName">Name of the table to insert into</param>
        /// <returns></returns>
        public static int SqlInsert(string connectionString, DataTable dataTable, string tableName)
        {
            List<string> columns = new List<string>();
            foreach (DataColumn column in dataTable.Columns)
            {
                columns.Add(column.ColumnName);
            }

            return SqlInsert(connectionString, dataTable, tableName, columns.ToArray());
        }

        /// <summary>
        /// Inserts the given data table into the database.
        /// </summary>
        /// <param name="conn">Database connection</param>
        /// <param name="dataTable">Table of data to insert into the database</param>
        /// <param name="tableName">Name of the table to insert into</param>
        /// <returns></returns>
        public static int SqlInsert(DbConnection conn, DataTable dataTable, string tableName)
        {
            List<string> columns = new List<string>();
            foreach (DataColumn column in dataTable.Columns)
            {
                columns.Add(column.ColumnName);
            }

            return SqlInsert(conn, dataTable, tableName, columns.ToArray());
        }

        /// <summary>
        /// Inserts the given data table into the database.
        /// </summary>
        /// <param name="conn">Database connection</param>
        /// <param name="dataTable">Table of data to insert into the database</param>
        /// <param name="tableName">Name of the table to insert into</param>
        /// <param name="columns">List of columns from the data table to insert into the database table</param>
        /// <returns></returns>
        public static int SqlInsert(DbConnection conn, DataTable dataTable, string tableName, string[] columns)
        {
            int ret = 0;

            using (SqlDataAdapter dataAdapter = new SqlDataAdapter())
            using (SqlCommand command = new SqlCommand())
            {
                // Generate table mapping
                DataTableMapping mapping = new DataTableMapping();
                mapping.SourceTable = "Table";
                mapping.DataSetTable = tableName;
                dataAdapter.TableMappings.Add(mapping);

                // Assign command to data adapter
                dataAdapter.InsertCommand = command;


                // Generate INSERT statement
                dataAdapter.InsertCommand.Connection = (SqlConnection)conn;
                dataAdapter.InsertCommand.CommandType = CommandType.Text;

                StringBuilder commandText = new StringBuilder();
                commandText.AppendFormat("INSERT INTO [{0}] (", mapping.DataSetTable);

                bool first = true;
                foreach (string column in columns)
                {
                    if (first)
                    {
                        first = false;
                        commandText.AppendFormat("[{0}]", column);
                    }
                    else
                    {
                        commandText.AppendFormat(", [{0}]", column);
                    }

                    mapping.ColumnMappings.Add(column, column);

                    DbParameter parameter = new SqlParameter();
                    parameter.ParameterName = "@" + column;
                    parameter.SourceColumn = column;

                    dataAdapter.InsertCommand.Parameters.Add(parameter);
                }

                commandText.Append(") VALUES (");

                first = true;
                foreach (string column in columns)
                {
                    if (first)
                    {
                        first = false;
                        commandText.AppendFormat("@{0}", column);
                    }
                    else
                    {
                        commandText.AppendFormat(", @{0}", column);
                    }
                }

                commandText.Append(")");

                dataAdapter.InsertCommand.CommandText = commandText.ToString();

                // Insert the data into the database
                ret = dataAdapter.Update(dataTable);
            }

            return ret;
        }

        public static int SqlInsert(string connectionString, DataTable dataTable, string tableName, string[] columns)
        {
            int ret = 0;

            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlDataAdapter dataAdapter = new SqlDataAdapter())
            using (SqlCommand command = new SqlCommand())
            {
                // Generate table mapping
                DataTableMapping mapping = new DataTableMapping();
                mapping.SourceTable = "Table";
                mapping.DataSetTable = tableName;
                dataAdapter.TableMappings.Add(mapping);

                // Assign command to data adapter
                dataAdapter.InsertCommand = command;


                // Generate INSERT statement
                dataAdapter.InsertCommand.Connection = conn;
                dataAdapter.InsertCommand.CommandType = CommandType.Text;

                StringBuilder commandText = new StringBuilder();
                commandText.AppendFormat("INSERT INTO [{0}] (", mapping.DataSetTable);

                bool first = true;
                foreach (string column in columns)
                {
                    if (first)
                    {
                        first = false;
                        commandText.AppendFormat("[{0}]", column);
                    }
                    else
                    {
                        commandText.AppendFormat(", [{0}]", column);
                    }

                    mapping.ColumnMappings.Add(column, column);

                    DbParameter parameter = new SqlParameter();
                    parameter.ParameterName = "@" + column;
                    parameter.SourceColumn = column;

                    dataAdapter.InsertCommand.Parameters.Add(parameter);
                }

                commandText.Append(") VALUES (");

                first = true;
                foreach (string column in columns)
                {
                    if (first)
                    {
                        first = false;
                        commandText.AppendFormat("@{0}", column);
                    }
                    else
                    {
                        commandText.AppendFormat(", @{0}", column);
                    }
                }

                commandText.Append(")");

                dataAdapter.InsertCommand.CommandText = commandText.ToString();

                // Insert the data into the database
                ret = dataAdapter.Update(dataTable);
            }

            return ret;
        }

        /// <summary>
        /// Update a row(s) in the database.
        /// </summary>
        /// <param name="connectionString">Database connection string</param>
        /// <param name="tableName">Table to be updated</param>
        /// <param name="columnToValueMap">Map of column names and values to update</param>
        /// <param name="fromClause">Optional FROM clause for update statement (or null)</param>
        /// <param name="whereClause">WHERE clause for update statement (e.g. 'ParameterID = @ParameterID AND StudyID = @StudyID')</param>
        /// <param name="whereMap">WHERE clause column-to-value map</param>
        /// <returns>Number of rows updated</returns>
        public static int SqlUpdate(string connectionString, string tableName, Dictionary<string, object> columnToValueMap, string fromClause, string whereClause, Dictionary<string, object> whereMap)
        {
            // Update the rows
            int recordsAffected = 0;
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand command = new SqlCommand())
            {
                conn.Open();

                command.Connection = conn;
                command.CommandType = CommandType.Text;

                StringBuilder commandText = new StringBuilder();
                commandText.AppendFormat("UPDATE {0} SET", tableName);

                bool first = true;
                foreach (KeyValuePair<string, object> entry in columnToValueMap)
                {
                    if ( entry.Value != null)
                    {
                        if (first)
                        {
                            first = false;
                            commandText.AppendFormat(" {0} = @{1}", entry.Key, entry.Key);
                        }
                        else
                        {
                            commandText.AppendFormat(", {0} = @{1}", entry.Key, entry.Key);
                        }
                    }
                }
                foreach (KeyValuePair<string, object> entry in columnToValueMap)
                {
                    if ( entry.Value != null)
                    {
                        DbParameter parameter = new SqlParameter("@" + entry.Key, entry.Value);
                        command.Parameters.Add(parameter);
                    }
                }
                if (fromClause != null)
                {
                    commandText.AppendFormat(" FROM {0}", fromClause);
                }
                if (whereClause != null)
                {
                    commandText.AppendFormat(" WHERE {0}", whereClause);

                    foreach (KeyValuePair<string, object> entry in whereMap)
                    {
                        DbParameter parameter = new SqlParameter("@" + entry.Key, entry.Value);
                        command.Parameters.Add(parameter);
                    }
                }

                command.CommandText = commandText.ToString();

                recordsAffected = command.ExecuteNonQuery();
            }

            return recordsAffected;
        }

        /// <summary>
        /// Update a row(s) in the database.
        /// </summary>
        /// <param name="conn">Database connection</param>
        /// <param name="tableName">Table to be updated</param>
        /// <param name="columnToValueMap">Map of column names and values to update</param>
        /// <param name="fromClause">Optional FROM clause for update statement (or null)</param>
        /// <param name="whereClause">WHERE clause for update statement (e.g. 'ParameterID = @ParameterID AND StudyID = @StudyID')</param>
        /// <param name="whereMap">WHERE clause column-to-value map</param>
        /// <returns>Number of rows updated</returns>
        public static int SqlUpdate(DbConnection conn, string tableName, Dictionary<string, object> columnToValueMap, string fromClause, string whereClause, Dictionary<string, object> whereMap)
        {
            // Update the rows
            int recordsAffected = 0;
            using (SqlCommand command = new SqlCommand())
            {
                command.Connection = (SqlConnection)conn;
                command.CommandType = CommandType.Text;

                StringBuilder commandText = new StringBuilder();
                commandText.AppendFormat("UPDATE {0} SET", tableName);

                bool first = true;
                foreach (KeyValuePair<string, object> entry in columnToValueMap)
                {
                    if ( entry.Value != null)
                    {
                        if (first)
                        {
                            first = false;
                            commandText.AppendFormat(" {0} = @{1}", entry.Key, entry.Key);
                        }
                        else
                        {
                            commandText.AppendFormat(", {0} = @{1}", entry.Key, entry.Key);
                        }
                    }
                }
                foreach (KeyValuePair<string, object> entry in columnToValueMap)
                {
                    if ( entry.Value != null)
                    {
                        DbParameter parameter = new SqlParameter("@" + entry.Key, entry.Value);
                        command.Parameters.Add(parameter);
                    }
                }
                if (fromClause != null)
                {
                    commandText.AppendFormat(" FROM {0}", fromClause);
                }
                if (whereClause != null)
                {
                    commandText.AppendFormat(" WHERE {0}", whereClause);

                    foreach (KeyValuePair<string, object> entry in whereMap)
                    {
                        DbParameter parameter = new SqlParameter("@" + entry.Key, entry.Value);
                        command.Parameters.Add(parameter);
                    }
                }

                command.CommandText = commandText.ToString();

                recordsAffected = command.ExecuteNonQuery();
            }

            return recordsAffected;
        }

        public static int SqlUpdate(string connectionString, string tableName, DataTable table, string fromClause, string whereClause, Dictionary<string, object> whereMap, string[] columns)
        {
            int ret = 0;

            foreach (DataRow row in table.Rows)
            {
                row.AcceptChanges();
                row.SetModified();
            }

            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand command = new SqlCommand())
            using (SqlDataAdapter dataAdapter = new SqlDataAdapter())
            {
                conn.Open();

                command.Connection = conn;

                // Generate table mapping
                DataTableMapping mapping = new DataTableMapping();
                mapping.SourceTable = "Table";
                mapping.DataSetTable = tableName;
                dataAdapter.TableMappings.Add(mapping);

                // Assign command to data adapter
                dataAdapter.UpdateCommand = command;

                // Generate UPDATE statement
                StringBuilder commandText = new StringBuilder();
                commandText.AppendFormat("UPDATE {0} SET", tableName);

                bool first = true;
                foreach (string column in columns)
                {
                    if (table.Columns.Contains(column))
                    {
                        if (!first)
                        {
                            commandText.Append(", ");
                        }
                        first = false;

                        commandText.AppendFormat(" {0} = @{1}", column, column);

                        mapping.ColumnMappings.Add(column, column);

                        DbParameter parameter = new SqlParameter();
                        parameter.ParameterName = "@" + column;
                        parameter.SourceColumn = column;

                        command.Parameters.Add(parameter);
                    }
                }

                if (fromClause != null)
                {
                    commandText.AppendFormat(" FROM {0}", fromClause);
                }
                if (whereClause != null)
                {
                    commandText.AppendFormat(" WHERE {0}", whereClause);

                    foreach (KeyValuePair<string, object> entry in whereMap)
                    {
                        if (!mapping.ColumnMappings.Contains(entry.Key))
                        {
                            mapping.ColumnMappings.Add(entry.Key, entry.Key);
                        }

                        DbParameter parameter = new SqlParameter("@" + entry.Key, entry.Value);
                        command.Parameters.Add(parameter);
                    }
                }

                command.CommandText = commandText.ToString();

                // Update the rows
                ret = dataAdapter.Update(table);
            }

            return ret;
        }

        /// <summary>
        /// Delete row(s) in the database.
        /// </summary>
        /// <param name="connectionString">Database connection string</param>
        /// <param name="tableName">Table from which to delete the row(s)</param>
        /// <param name="fromClause">Optional FROM clause for delete statement (or null) - note that DELETE FROM <tableName> FROM, is the only syntax supported for DELETE statements</param>
        /// <param name="whereClause">WHERE clause for delete statement (e.g. 'ParameterID = @ParameterID AND StudyID = @StudyID')</param>
        /// <param name="whereMap">WHERE clause column-to-value map</param>
        /// <returns>Number of rows deleted</returns>
        public static int SqlDelete(string connectionString, string tableName, string fromClause, string whereClause, Dictionary<string, object> whereMap)
        {
            int rowsDeleted = 0;

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand())
                {
                    conn.Open();

                    command.Connection = conn;
                    command.CommandType = CommandType.Text;

                    StringBuilder commandText = new StringBuilder();
                    commandText.AppendFormat("DELETE FROM {0}", tableName);
                    if (fromClause != null)
                    {
                        commandText.AppendFormat(" FROM {0}", fromClause);
                    }
                    if (whereClause != null)
                    {
                        commandText.AppendFormat(" WHERE {0}", whereClause);

                        foreach (KeyValuePair<string, object> entry in whereMap)
                        {
                            DbParameter parameter = new SqlParameter("@" + entry.Key, entry.Value);
                            command.Parameters.Add(parameter);
                        }
                    }

                    command.CommandText = commandText.ToString();

                    // Delete the rows
                    rowsDeleted = command.ExecuteNonQuery();
                }
            }

            return rowsDeleted;
        }

        /// <summary>
        /// Delete row(s) in the database.
        /// </summary>
        /// <param name="conn">Database connection</param>
        /// <param name="tableName">Table from which to delete the row(s)</param>
        /// <param name="fromClause">Optional FROM clause for delete statement (or null) - note that DELETE FROM <tableName> FROM, is the only syntax supported for DELETE statements</param>
        /// <param name="whereClause">WHERE clause for delete statement (e.g. 'ParameterID = @ParameterID AND StudyID = @StudyID')</param>
        /// <param name="whereMap">WHERE clause column-to-value map</param>
        /// <returns>Number of rows deleted</returns>
        public static int SqlDelete(DbConnection conn, string tableName, string fromClause, string whereClause, Dictionary<string, object> whereMap)
        {
            int rowsDeleted = 0;

            using (SqlCommand command = new SqlCommand())
            {
                command.Connection = (SqlConnection)conn;
                command.CommandType = CommandType.Text;

                StringBuilder commandText = new StringBuilder();
                commandText.AppendFormat("DELETE FROM {0}", tableName);
                if (fromClause != null)
                {
                    commandText.AppendFormat(" FROM {0}", fromClause);
                }
                if (whereClause != null)
                {
                    commandText.AppendFormat(" WHERE {0}", whereClause);

                    foreach (KeyValuePair<string, object> entry in whereMap)
                    {
                        DbParameter parameter = new SqlParameter("@" + entry.Key, entry.Value);
                        command.Parameters.Add(parameter);
                    }
                }

                command.CommandText = commandText.ToString();

                // Delete the rows
                rowsDeleted = command.ExecuteNonQuery();
            }

            return rowsDeleted;
        }

        /// <summary>
        /// Retrieves the string value from the column name in a result map
        /// </summary>
        /// <param name="resultMap"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static string GetValueString(Dictionary<string, object> resultMap, string columnName)
        {
            string ret = null;

            object value = resultMap[columnName];
            if (value is string)
            {
                ret = value as string;
            }

            return ret;
        }

        /// <summary>
        /// Retrieves the bool value from the column name in a result map
        /// </summary>
        /// <param name="resultMap"></param>
        /// <param name="columnName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static bool GetValueBool(Dictionary<string, object> resultMap, string columnName, bool defaultValue)
        {
            bool ret = defaultValue;

            object value = resultMap[columnName];
            if (value is bool)
            {
                ret = (bool)value;
            }

            return ret;
        }

        /// <summary>
        /// Retrieves the int value from the column name in a result map
        /// </summary>
        /// <param name="resultMap"></param>
        /// <param name="columnName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static int GetValueInt(Dictionary<string, object> resultMap, string columnName, int defaultValue)
        {
            object value = resultMap[columnName];

            return GetValueInt(value, defaultValue);
        }

        public static int GetValueInt(object value, int defaultValue)
        {
            int ret = defaultValue;

            if (value is int)
            {
                ret = (int)value;
            }
            else if (value is decimal)
            {
                ret = (int)((decimal)value);
            }
            else if (value is byte)
            {
                ret = (byte)value;
            }

            return ret;
        }

        /// <summary>
        /// Retrieves the double value from the column name in a result map
        /// </summary>
        /// <param name="resultMap"></param>
        /// <param name="columnName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static double GetValueDouble(Dictionary<string, object> resultMap, string columnName, double defaultValue)
        {
            double ret = defaultValue;

            object value = resultMap[columnName];
            if (value is double)
            {
                ret = (double)value;
            }

            return ret;
        }

        /// <summary>
        /// Retrieves the DateTime value from the column name in a result map
        /// </summary>
        /// <param name="resultMap"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static DateTime GetValueDateTime(Dictionary<string, object> resultMap, string columnName)
        {
            DateTime ret = DateTime.MinValue;

            object value = resultMap[columnName];
            if (value is DateTime)
            {
                ret = (DateTime)value;
            }

            return ret;
        }

        /// <summary>
        /// Retrieves the Guid value from the column name in a result map
        /// </summary>
        /// <param name="resultMap"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static Guid GetValueGuid(Dictionary<string, object> resultMap, string columnName)
        {
            Guid ret = Guid.Empty;

            object value = resultMap[columnName];
            if (value is Guid)
            {
                ret = (Guid)value;
            }

            return ret;
        }

        /// <summary>
        /// Create an insert command from a data table.
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public static string CreateInsertCommand(DataTable table)
        {
            StringBuilder command = new StringBuilder();
            command.AppendFormat("INSERT INTO [{0}] ", table.TableName);
            command.AppendLine();
            command.Append(" ( ");

            foreach (DataColumn column in table.Columns)
            {
                if (column != table.Columns[0])
                {
                    command.Append(", ");
                }
                command.AppendFormat(" [{0}] ", column.ColumnName);
            }

            command.AppendLine(" ) ");
            command.AppendLine(" VALUES ");
            command.Append(" ( ");

            foreach (DataColumn column in table.Columns)
            {
                if (column != table.Columns[0])
                {
                    command.Append(", ");
                }
                command.AppendFormat(" @{0} ", column.ColumnName);
            }

            command.AppendLine(" ) ");

            return command.ToString();
        }

        public static void Insert(DataTable table, DbConnection conn)
        {
            string command = CreateInsertCommand(table);

            using (DbCommand exec = conn.CreateCommand())
            {
                exec.CommandText = command;
                foreach (DataRow row in table.Rows)
                {
                    exec.Parameters.Clear();

                    foreach (DataColumn column in table.Columns)
                    {
                        object value = row[column];
                        DbParameter parameter = exec.CreateParameter();
                        parameter.ParameterName = column.ColumnName;
                        if (value != null)
                        {
                            parameter.Value = value;
                        }
                        exec.Parameters.Add(parameter);
                    }

                    exec.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Convert value to a value that can be used safely on columns in queries.
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="allowNull">Whether to return null or a value of null value</param>
        /// <param name="nullValue">Return value when value is null and allowNull is false</param>
        /// <returns></returns>
        public static object ToSafeDBValue(object value, bool allowNull, object nullValue)
        {
            object ret;

            if (value == null)
            {
                ret = allowNull ? DBNull.Value : nullValue;
            }
            else
            {
                ret = value;
            }

            return ret;
        }

        /// <summary>
        /// Convert value from database to value that can be used more easily in the code.
        /// </summary>
        /// <param name="value">Value from database to convert</param>
        /// <returns></returns>
        public static object GetSafeDBValue(object value)
        {
            if (value is System.DBNull)
            {
                return null;
            }
            else
            {
                return value;
            }
        }

        public static T GetSafeDBValue<T>(object value, T defaultValue)
        {
            if (value == null || value is DBNull)
            {
                return defaultValue;
            }
            else if (value is T)
            {
                return (T)value;
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Transforms a wildcard notation (runs of asterisks) to the SQL LIKE operator
        /// </summary>
        /// <param name="wildcard"></param>
        /// <returns></returns>
        public static string WildcardToSqlLike(string wildcard)
        {
            Regex consecutiveAsterisks = new Regex(@"\*+", RegexOptions.Compiled);

            return consecutiveAsterisks.Replace(wildcard, "%");
        }

        #endregion SQL Helper Methods
    }
}
