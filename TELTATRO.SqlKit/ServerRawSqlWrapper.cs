namespace TELTATRO.SqlKit {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.Common;
    using System.IO;
    using System.Management;
    using System.Data.Sql;
    using System.Text;
    using System.Text.RegularExpressions;

    using Microsoft.Win32;

    using TELTATRO.CoreKit;
    using TELTATRO.AppKit;
    using TELTATRO.XmlKit;

    public class ServerRawSqlWrapper : Controller, IDisposable {
        private static readonly string smDummyDatabaseName = "%%%DATABASE_NAME%%%";
        private static readonly string smCreateDatabaseScript =
@"
USE [master]
GO
CREATE DATABASE [{0}] ON  PRIMARY 
( NAME = N'{2}', FILENAME = N'{1}\{2}.mdf' , MAXSIZE = UNLIMITED, FILEGROWTH = 1024KB ), 
 FILEGROUP [SECONDARY] 
( NAME = N'{2}_Data1', FILENAME = N'{1}\{2}_Data1.ndf' , SIZE = 1024KB , MAXSIZE = UNLIMITED, FILEGROWTH = 1024KB ), 
( NAME = N'{2}_Data2', FILENAME = N'{1}\{2}_Data2.ndf' , SIZE = 1024KB , MAXSIZE = UNLIMITED, FILEGROWTH = 1024KB ), 
( NAME = N'{2}_Data3', FILENAME = N'{1}\{2}_Data3.ndf' , SIZE = 1024KB , MAXSIZE = UNLIMITED, FILEGROWTH = 1024KB )
 LOG ON 
( NAME = N'{2}_Log', FILENAME = N'{1}\{2}_Log.ldf' , SIZE = 1024KB , MAXSIZE = 2048GB , FILEGROWTH = 10%)
GO
EXEC dbo.sp_dbcmptlevel @dbname=N'{2}', @new_cmptlevel=90
GO
IF (1 = FULLTEXTSERVICEPROPERTY('IsFullTextInstalled'))
begin
EXEC [{0}].[dbo].[sp_fulltext_database] @action = 'enable'
end
GO
ALTER DATABASE [{0}] SET ANSI_NULL_DEFAULT OFF
GO
ALTER DATABASE [{0}] SET ANSI_NULLS OFF
GO
ALTER DATABASE [{0}] SET ANSI_PADDING OFF
GO
ALTER DATABASE [{0}] SET ANSI_WARNINGS OFF
GO
ALTER DATABASE [{0}] SET ARITHABORT OFF
GO
ALTER DATABASE [{0}] SET AUTO_CLOSE OFF
GO
ALTER DATABASE [{0}] SET AUTO_CREATE_STATISTICS ON
GO
ALTER DATABASE [{0}] SET AUTO_SHRINK OFF
GO
ALTER DATABASE [{0}] SET AUTO_UPDATE_STATISTICS ON
GO
ALTER DATABASE [{0}] SET CURSOR_CLOSE_ON_COMMIT OFF
GO
ALTER DATABASE [{0}] SET CURSOR_DEFAULT  GLOBAL
GO
ALTER DATABASE [{0}] SET CONCAT_NULL_YIELDS_NULL OFF
GO
ALTER DATABASE [{0}] SET NUMERIC_ROUNDABORT OFF
GO
ALTER DATABASE [{0}] SET QUOTED_IDENTIFIER OFF
GO
ALTER DATABASE [{0}] SET RECURSIVE_TRIGGERS OFF
GO
ALTER DATABASE [{0}] SET  DISABLE_BROKER
GO
ALTER DATABASE [{0}] SET AUTO_UPDATE_STATISTICS_ASYNC OFF
GO
ALTER DATABASE [{0}] SET DATE_CORRELATION_OPTIMIZATION OFF
GO
ALTER DATABASE [{0}] SET TRUSTWORTHY OFF
GO
ALTER DATABASE [{0}] SET ALLOW_SNAPSHOT_ISOLATION OFF
GO
ALTER DATABASE [{0}] SET PARAMETERIZATION SIMPLE
GO
ALTER DATABASE [{0}] SET READ_COMMITTED_SNAPSHOT OFF
GO
ALTER DATABASE [{0}] SET  READ_WRITE
GO
ALTER DATABASE [{0}] SET RECOVERY FULL
GO
ALTER DATABASE [{0}] SET  MULTI_USER
GO
ALTER DATABASE [{0}] SET PAGE_VERIFY CHECKSUM
GO
ALTER DATABASE [{0}] SET DB_CHAINING OFF
GO
";

        private static readonly string smCreateLoginScript =
@"
USE [master]
GO
CREATE LOGIN [{0}] FROM WINDOWS WITH DEFAULT_DATABASE=[master]
GO
";
        private static readonly string smCreateUserScript =
@"
USE [{0}]
GO
CREATE USER [{1}] FOR LOGIN [{1}]
GO
";
        private static readonly string smAddUserToRoleScript =
@"
USE [{0}]
GO
EXEC sp_addrolemember N'{2}', N'{1}'
GO
";

        private static readonly string smCheckLoginExistsScript = "SELECT 1 FROM master.dbo.syslogins WHERE name='{0}'";
        private static readonly string smCheckUserExistsScript = "SELECT 1 FROM [{0}].dbo.sysusers WHERE name='{1}'";

        protected SqlConnection mConnection;

        private bool mIntegratedSecurity = true;
        private string mUsername;
        private string mPassword;
        private string mServerName = @".\SQLEXPRESS";
        private int mTimeout = 10;

        private bool mDisposed = false;

        #region Implementation

        /// <summary>
        /// Escapes a value for use inside a bracketed identifier.
        /// </summary>
        private static string EscapeIdentifier(string value) {
            return value == null ? null : value.Replace("]", "]]");
        }

        /// <summary>
        /// Escapes a value for use inside a quoted string literal.
        /// </summary>
        private static string EscapeLiteral(string value) {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Executes a block of SQL in non-SELECT mode (see also: ExecuteSqlScalar)
        /// </summary>
        /// <param name="sqlStatement">The multi-statement T-SQL script to run, its batches separated by GO lines</param>
        /// <returns>The number of rows returned/affected by the operation</returns>
        public int ExecuteSqlNonQuery(string sqlStatement) {
            if(mConnection == null) {
                throw new SqlKitException(Localizer.Get(9, "Not connected"));
            }

            Regex regex = new Regex(@"^\s*GO\s*$", RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.IgnoreCase);
            int ret = -1;
            foreach(string statementText in regex.Split(sqlStatement)) {
                if(statementText.Trim().Length == 0) {
                    continue;
                }
                using(SqlCommand cmd = mConnection.CreateCommand()) {
                    cmd.CommandText = statementText;
                    int count = cmd.ExecuteNonQuery();
                    ret = count < 0 ? ret : Math.Max(ret, 0) + count;
                }
            }
            return ret;
        }
        /// <summary>
        /// Executes the given SQL script on the server and replaces any reference of %%%DATABASE_NAME%%% with the given database name.
        /// </summary>
        /// <param name="script">Script url</param>
        /// <param name="databaseName">Database name</param>
        public void ExecuteSqlNonQuery(IUrl script, string databaseName) {
            using(StreamReader sr = new StreamReader(script.ToFileSystemPath())) {
                string text = sr.ReadToEnd().Replace(smDummyDatabaseName, databaseName);
                ExecuteSqlNonQuery(text);
            }
        }

        /// <summary>
        /// Executes a scalar SQL command, ie a single command that returns a single value as at object.
        /// </summary>
        /// <param name="sqlStatement">The query to run, which should return a single row with a single column.</param>
        public object ExecuteSqlScalar(string sqlStatement) {
            if(mConnection == null) {
                throw new SqlKitException(Localizer.Get(9, "Not connected"));
            }

            string statementText = sqlStatement.Replace("GO\r\n", null);

            using(SqlCommand cmd = mConnection.CreateCommand()) {
                cmd.CommandText = statementText;
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Create a new database on the server.
        /// </summary>
        /// <param name="databaseName">Database name</param>
        /// <param name="folder">Folder for data files.</param>
        public void CreateDatabase(string databaseName, IUrl folder) {
            if(mConnection == null) {
                throw new SqlKitException(Localizer.Get(9, "Not connected"));
            }

            if(folder == null) {
                string rootFolder = (string) ExecuteSqlScalar(
                    @"
SELECT     SUBSTRING(physical_name, 1, CHARINDEX(N'master.mdf', LOWER(physical_name)) - 1) AS Expr1
FROM         sys.master_files
WHERE     (database_id = 1) AND (file_id = 1)
");
                folder = new Url(rootFolder);
            }

            if(SqlHelpers.IsLocal(ServerName) && !folder.DoesDirectoryExist()) {
                FileSystem.Shared.CreateDirectory(folder);
            }

            string path = folder.ToFileSystemPath();
            if((path.Length > 0) && (path[path.Length - 1] == '\\')) {
                path = path.Substring(0, path.Length - 1);
            }

            string script = String.Format(smCreateDatabaseScript, EscapeIdentifier(databaseName), EscapeLiteral(path), EscapeLiteral(databaseName));
            ExecuteSqlNonQuery(script);
        }

        /// <summary>
        /// Get list of databases
        /// </summary>
        public IList<string> GetDatabaseList() {
            StringList ret = new StringList();
            // Populate the list of database names

            using(DbCommand cmd = mConnection.CreateCommand()) {

                cmd.CommandText = "EXEC sp_databases";
                using(DbDataReader rdr = cmd.ExecuteReader()) {
                    bool hasNext = true;
                    while(true) {
                        try {
                            hasNext = rdr.Read();
                            if(hasNext == false) {
                                break;
                            }
                            ret.AddUnique(rdr.GetString(0));
                        } catch(SqlException) {
                            // Explicitly added in order to allow proper processing of databases that are in suspect
                            // mode.
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Tests for the existence of a database on the server
        /// </summary>
        /// <param name="name">Database name</param>
        /// <returns>True if the database exists, false otherwise.</returns>
        public bool CheckDatabaseExists(string name) {
            if(mConnection == null) {
                throw new SqlKitException(Localizer.Get(9, "Not connected"));
            }

            bool exists = false;
            using(SqlCommand cmd = mConnection.CreateCommand()) {
                cmd.CommandText = "SELECT db_id( @name )";
                SqlParameter p = new SqlParameter("@name", name);
                cmd.Parameters.Add(p);

                object result = cmd.ExecuteScalar();
                exists = result != DBNull.Value;
            }
            return exists;
        }

        /// <summary>
        /// Tests for the existence of a table within a database.
        /// </summary>
        /// <param name="databaseName">Name of database to search</param>
        /// <param name="name">Name of the table</param>
        /// <returns>True if the table exists, false otherwise.</returns>
        public bool CheckTableExists(string databaseName, string name) {
            if(mConnection == null) {
                throw new SqlKitException(Localizer.Get(9, "Not connected"));
            }

            bool tableExists = false;

            string oldDatabaseName = mConnection.Database;

            mConnection.ChangeDatabase(databaseName);

            using(SqlCommand cmd = mConnection.CreateCommand()) {
                cmd.CommandText = @"
SELECT     1 AS Expr1
FROM         sys.sysobjects
WHERE     (name = @name) AND (xtype = 'U')
";
                SqlParameter p = new SqlParameter("@name", name);
                cmd.Parameters.Add(p);

                object result = cmd.ExecuteScalar();
                int existsResult = SqlHelpers.GetSafeDBValue(result, -1);
                tableExists = existsResult != -1;
            }

            mConnection.ChangeDatabase(oldDatabaseName);

            return tableExists;
        }

        /// <summary>
        /// Ensures the given login exists, creating it if it does not.
        /// </summary>
        public void AcquireLogin(string login) {
            if(mConnection == null) {
                throw new SqlKitException(Localizer.Get(9, "Not connected"));
            }

            if(!CheckLoginExists(login)) {
                CreateLogin(login);
            }
        }

        /// <summary>
        /// Creates the login for the user
        /// </summary>
        /// <param name="login"></param>
        public void CreateLogin(string login) {
            if(mConnection == null) {
                throw new SqlKitException(Localizer.Get(9, "Not connected"));
            }

            string script = String.Format(smCreateLoginScript, EscapeIdentifier(login));
            ExecuteSqlNonQuery(script);
        }

        public bool CheckLoginExists(string login) {
            if(mConnection == null) {
                throw new SqlKitException(Localizer.Get(9, "Not connected"));
            }

            string script = String.Format(smCheckLoginExistsScript, EscapeLiteral(login));

            return ExecuteSqlScalar(script) != null;
        }

        /// <summary>
        /// Ensures the given user exists on the server. Creates if it does not exist. A login with the same name as the username must already exist.
        /// </summary>
        /// <param name="databaseName">Database name</param>
        /// <param name="username">Username.</param>
        public void AcquireUser(string databaseName, string username) {
            if(mConnection == null) {
                throw new SqlKitException(Localizer.Get(9, "Not connected"));
            }

            if(!CheckUserExists(databaseName, username)) {
                CreateUser(databaseName, username);
            }
        }

        /// <summary>
        /// Tests for the existence of the given user,
        /// </summary>
        /// <param name="databaseName">Database name</param>
        /// <param name="username">Username.</param>
        public bool CheckUserExists(string databaseName, string username) {
            if(mConnection == null) {
                throw new SqlKitException(Localizer.Get(9, "Not connected"));
            }

            string script = String.Format(smCheckUserExistsScript, EscapeIdentifier(databaseName), EscapeLiteral(username));

            return ExecuteSqlScalar(script) != null;
        }

        /// <summary>
        /// Creates the given user, a login must correspond with the user name.
        /// </summary>
        /// <param name="databaseName">Database name</param>
        /// <param name="username">Username.</param>
        public void CreateUser(string databaseName, string username) {
            if(mConnection == null) {
                throw new SqlKitException(Localizer.Get(9, "Not connected"));
            }

            string script = String.Format(smCreateUserScript, EscapeIdentifier(databaseName), EscapeIdentifier(username));
            ExecuteSqlNonQuery(script);
        }

        /// <summary>
        /// Adds an existing user to the existing role.
        /// </summary>
        /// <param name="databaseName">The database name.</param>
        /// <param name="username">The user name.</param>
        /// <param name="roleName">The role name.</param>
        public void AddUserToRole(string databaseName, string username, string roleName) {
            if(mConnection == null) {
                throw new SqlKitException(Localizer.Get(9, "Not connected"));
            }

            string script = String.Format(smAddUserToRoleScript, EscapeIdentifier(databaseName), EscapeLiteral(username), EscapeLiteral(roleName));
            ExecuteSqlNonQuery(script);
        }

        /// <summary>
        /// Drops (deletes) the named database. Caller must ensure nothing is accessing it or this will throw an exception.
        /// </summary>
        /// <param name="name">Name of database</param>
        public void DropDatabase(string name) {
            // Switch the database to single-user mode, rolling back open transactions, then drop it.
            string oldDatabaseName = mConnection.Database;
            mConnection.ChangeDatabase("master");

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("ALTER DATABASE [{0}] SET  SINGLE_USER WITH ROLLBACK IMMEDIATE", EscapeIdentifier(name)); sb.AppendLine();
            sb.AppendFormat("ALTER DATABASE [{0}] SET  SINGLE_USER ", EscapeIdentifier(name)); sb.AppendLine();
            sb.AppendFormat("DROP DATABASE [{0}]", EscapeIdentifier(name));

            using(SqlCommand cmd = mConnection.CreateCommand()) {
                cmd.CommandText = sb.ToString(); cmd.ExecuteNonQuery();
            }

            if(name != oldDatabaseName) {
                mConnection.ChangeDatabase(oldDatabaseName);
            }
        }

        /// <summary>
        /// Attaches a database from the given files
        /// </summary>
        /// <param name="dbName">Database name</param>
        /// <param name="files">The collection of server paths to MDF files</param>
        public void AttachDatabase(string dbName, IEnumerable<string> files) {
            // http://msdn.microsoft.com/en-us/library/ms179877.aspx
            string oldDatabaseName = mConnection.Database;
            mConnection.ChangeDatabase("master");

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("EXEC [master].[dbo].sp_attach_db @dbname = N'{0}'", EscapeLiteral(dbName));
            int i = 1;
            foreach(string f in files) {
                sb.AppendFormat(@", @filename{0} = N'{1}'", i++, EscapeLiteral(f));
            }

            using(SqlCommand cmd = mConnection.CreateCommand()) {
                cmd.CommandText = sb.ToString(); cmd.ExecuteNonQuery();
            }

            if(dbName != oldDatabaseName) {
                mConnection.ChangeDatabase(oldDatabaseName);
            }
        }

        /// <summary>
        /// Detach the specified database.
        /// </summary>
        /// <param name="name">The name of database.</param>
        public void DetachDatabase(string name) {
            string oldDatabaseName = mConnection.Database;
            mConnection.ChangeDatabase("master");

            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("ALTER DATABASE [{0}] SET  SINGLE_USER WITH ROLLBACK IMMEDIATE", EscapeIdentifier(name)); sb.AppendLine();
            sb.AppendFormat("EXEC [master].[dbo].sp_detach_db @dbname = N'{0}'", EscapeLiteral(name));

            using(SqlCommand cmd = mConnection.CreateCommand()) {
                cmd.CommandText = sb.ToString(); cmd.ExecuteNonQuery();
            }

            if(name != oldDatabaseName) {
                mConnection.ChangeDatabase(oldDatabaseName);
            }
        }

        public void DropDatabaseIfExists(string name) {
            if(!CheckDatabaseExists(name)) {
                return;
            }

            DropDatabase(name);
        }

        #endregion

        #region Instance

        public ServerRawSqlWrapper(string serverName) {
            mServerName = serverName;
        }

        /// <summary>
        /// Gets the collection of Sql Servers that can be seen in the available networks.
        /// </summary>
        public static List<SqlServerInfo> GetAllSqlServers() {
            List<SqlServerInfo> ret = new List<SqlServerInfo>();
            SqlDataSourceEnumerator instance = SqlDataSourceEnumerator.Instance;
            DataTable table = instance.GetDataSources();
            foreach(DataRow row in table.Rows) {
                string serverName = (string)SqlHelpers.GetSafeDBValue(row["ServerName"]);
                SqlServerLocation location = SqlServerLocation.Unknown;
                string instanceName = (string)SqlHelpers.GetSafeDBValue(row["InstanceName"]);
                string fullName = serverName;
                if(instanceName != null) {
                    fullName = fullName + @"\" + instanceName;
                }
                if(SqlHelpers.IsLocal(serverName)) {
                    location = SqlServerLocation.Local;
                } else {
                    location = SqlServerLocation.Network;
                }
                SqlServerInfo info = new SqlServerInfo(fullName, location);
                if(!ret.Contains(info)) {
                    ret.Add(info);
                }
            }
            // The network enumeration may miss local installs,
            // so the local registry is checked for installed instances as well.
            using(RegistryKey keyIns = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server")) {
                if(keyIns != null) {
                    string[] instances = (string[])keyIns.GetValue("InstalledInstances");
                    if((instances != null) && (instances.Length > 0)) {
                        foreach(string s in instances) {
                            string sName = null;
                            if(s == "MSSQLSERVER") {
                                sName = Environment.MachineName;
                            } else {
                                sName = Environment.MachineName + @"\" + s;
                            }
                            SqlServerInfo info = new SqlServerInfo(sName, SqlServerLocation.Local);
                            if(!ret.Contains(info)) {
                                ret.Add(info);
                            }
                        }
                    }
                }
            }
            ret.Sort();
            return ret;
        }

        protected virtual void Clear() {
            if(mConnection != null) {
                mConnection.Dispose(); mConnection = null;
            }
        }

        private void Dispose(bool disposing) {
            if(mDisposed) {
                return;
            }
            mDisposed = true;
            if(disposing) {
                // release our managed resources
                Clear();
            }
        }

        /// <summary>
        /// Disposes the object and releases references.
        /// </summary>
        public void Dispose() {
            // cannot be virtual
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Create a new Sql Connection based on the current parameters inc. username/password or active directory.
        /// </summary>
        public void Connect() {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = mServerName;
            builder.ConnectTimeout = mTimeout;
            if(mIntegratedSecurity) {
                builder.IntegratedSecurity = true;
            } else if(mUsername != null) {
                builder.UserID = mUsername;
                builder.Password = mPassword;
            }
            Clear();
            mConnection = new SqlConnection(builder.ToString());
            mConnection.Open();
        }

        /// <summary>
        /// Create a new connection based on the current parameters, inc. username/password or active directory.
        /// </summary>
        /// <returns>True if the connection was opened, false otherwise.</returns>
        public bool TryConnect() {
            try {
                this.Connect();
            } catch(Exception ex) {
                ExecContext.LastException = ex;
                return false;
            }
            return true;
        }

        /// <summary>
        /// True to use integrated security. 
        /// </summary>
        public bool IntegratedSecurity {
            get { return mIntegratedSecurity; }
            set { mIntegratedSecurity = value; }
        }

        /// <summary>
        /// Specify username and password if not using integrated security. Specify null username to clear.
        /// </summary>
        public string Username {
            get { return mUsername; }
            set { mUsername = value; }
        }

        /// <summary>
        /// Password corresponding with Username.
        /// </summary>
        public string Password {
            get { return mPassword; }
            set { mPassword = value; }
        }

        /// <summary>
        /// Connection/command timeout amount.
        /// </summary>
        public int Timeout {
            get { return mTimeout; }
            set { mTimeout = value; }
        }

        /// <summary>
        /// Returns true if user instances are enabled in the current server
        /// </summary>
        public bool UserInstancesEnabled {
            get {
                bool enabled = false;

                if(mConnection == null) {
                    throw new SqlKitException(Localizer.Get(9, "Not connected"));
                }

                using(SqlCommand cmd = mConnection.CreateCommand()) {
                    cmd.CommandText = @"sp_configure 'user instances enabled'";

                    using(SqlDataReader rdr = cmd.ExecuteReader()) {
                        if(rdr.Read()) {
                            for(int i = 0; i < rdr.FieldCount; i++) {
                                if(rdr.GetName(i) == "run_value") {
                                    int value = rdr.GetInt32(i);
                                    enabled = value == 1;
                                }
                            }
                        }
                    }
                }

                return enabled;
            } set {
                if(mConnection == null) {
                    throw new SqlKitException(Localizer.Get(9, "Not connected"));
                }

                using(SqlCommand cmd = mConnection.CreateCommand()) {
                    cmd.CommandText = String.Format(@"sp_configure 'user instances enabled', {0}", value ? "1" : "0");
                    cmd.ExecuteNonQuery();
                }

                using(SqlCommand cmd = mConnection.CreateCommand()) {
                    cmd.CommandText = @"RECONFIGURE";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Get Sql Server Name
        /// </summary>
        public string ServerName {
            get { return mServerName; }
        }

        #endregion
    }}
