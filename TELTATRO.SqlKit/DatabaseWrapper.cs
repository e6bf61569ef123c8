/*
 * Wraps one SQL Server connection, built from either an attachable file URL or a server and
 * database name, and runs parameterised commands, bulk inserts, XML queries and transactions over
 * it. A caller picks a constructor and then calls Connect, ConnectIfNeeded or OpenConnection,
 * which build the connection through CreateConnection. Most helpers take their commands from
 * CreateCommand, so each command shares the wrapper's connection, its current Transaction and its
 * command timeout. Query helpers lock on the connection object. Close disposes the commands listed
 * in mCommandsToDispose and closes the connection, and Dispose also disposes any pending
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Threading;
using System.Xml;
using TELTATRO.XmlKit;
using TELTATRO.CoreKit;

namespace TELTATRO.SqlKit
{
	/// <summary>
	/// Encapsulate connetion to a SQL databse
	/// </summary>
	public class DatabaseWrapper : Controller, IDatabaseWrapper, IDisposable
	{
		/// <summary>
		/// Created lazily by Connect, or replaced each time OpenConnection runs; null until then
		/// and again after a successful Close.
		/// </summary>
		protected DbConnection					mConnection;
		protected List<DbCommand>				CommandsToDispose { get { return mCommandsToDispose; } }

		/// <summary>
		/// Close disposes every command in this list.
		/// </summary>
		protected List<DbCommand>				mCommandsToDispose = new List<DbCommand>();

		IUrl									mSourceUrl;
		string									mDatabaseName;

		bool									mLoginSecure = true;

		bool									mLogEvents;

		string									mPassword;
		/// <summary>
		/// Used as the data source unless a constructor or the ServerName setter replaces it.
		/// </summary>
		string									mServerName = ".\\SQLEXPRESS";
		/// <summary>
		/// Connect timeout in seconds; CreateConnection applies it only when it builds from server
		/// and database name, not for a file URL.
		/// </summary>
		int										mTimeout = 5;
		string									mUser;

		DbTransaction							mTransaction;

		bool									mUserInstance = true;

		bool									mMultipleActiveResultSets;

		bool									mComputeFullCount;
		int										mLastFullCount;
		int										mMaxSearchCount = 50;
		
		bool									mPooling;
		/// <summary>
		/// Seconds; the CreateCommand overloads copy it only onto SqlCommand instances.
		/// </summary>
		int										mCommandTimeout = 100;

		bool									mDisposed;

		private static readonly string 	smCheckTableExistsScript = "SELECT 1 FROM [{0}].dbo.sysobjects WHERE name=@name AND xtype = 'U'";

		public DatabaseWrapper(string server, IUrl mdb)
		{
			mSourceUrl = mdb;
			mTransaction = null;
			mServerName = server;
		}

		public DatabaseWrapper(IUrl mdb)
		{
			mSourceUrl = mdb;
			mTransaction = null;
		}

		/// <summary>
		/// Reads the Database attribute of the root element as a file path relative to the
		/// document's folder and stores its file-system path as the name. It then takes the first
		/// local SQL Server instance and throws when there is none.
		/// </summary>
		public DatabaseWrapper(XmlDocument doc)
		{
			String file = XmlNodeWrapper.GetAttributeString(doc.DocumentElement, "Database", null);
			Url url = new Url(doc.BaseURI);
			if (file != null)
			{
				mSourceUrl = new Url(url.ToFolder(), file);
				mDatabaseName  = mSourceUrl.ToFileSystemPath();
			}

			IList<SqlServerSystemInfo>	serverList = SqlHelpers.GetSqlServerLocalInstances();
			if(serverList.Count < 1)
			{
				throw new ApplicationException(Localizer.Get(2, "No SQL Express instances were found on this computer."));
			}
			mServerName = serverList[0].ServerName;
			mTransaction = null;
		}

		public DatabaseWrapper(String sname, String dbname)
		{
			mServerName = sname;
			mDatabaseName = dbname;
			mTransaction = null;
		}

		/// <summary>
		/// SQL logins are used only when both username and password are non-empty; otherwise
		/// LoginSecure stays true and the credentials are not sent.
		/// </summary>
		public DatabaseWrapper(String sname, String dbname, String username, String password)
		{
			mServerName = sname;
			mDatabaseName = dbname;

			mUser = username;
            mPassword = password;

			if (!String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(password))
				mLoginSecure = false;

			mTransaction = null;
		}


        public DatabaseWrapper(ExecContext context, String sname, String dbname)
        {
            ExecContext = context;

            mServerName = sname;
            mDatabaseName = dbname;
            mTransaction = null;
        }

		/// <summary>
		/// Dispose(false) returns at once, so the finalizer releases nothing.
		/// </summary>
		~DatabaseWrapper()
		{
			Dispose(false);
		}

		public bool LoginSecure
		{
			get
			{
				return mLoginSecure;
			}
			set
			{
				mLoginSecure = value;
			}
		}

		public bool ComputeFullCount
		{
			get
			{
				return mComputeFullCount;
			}
			set
			{
				mComputeFullCount = value;
			}
		}

		public int LastFullCount
		{
			get
			{
				return mLastFullCount;
			}
			set
			{
				mLastFullCount = value;
			}
		}

		public bool UserInstance
		{
			get
			{
				return mUserInstance;
			}
			set
			{
				mUserInstance = value;
			}
		}

		public bool MultipleActiveResultSets
		{
			get
			{
				return mMultipleActiveResultSets;
			}
			set
			{
				mMultipleActiveResultSets = value;
			}
		}

		public bool LogEvents
		{
			get
			{
				return mLogEvents;
			}
			set
			{
				mLogEvents = value;
			}
		}

		public int MaxSearchCount
		{
			get
			{
				return mMaxSearchCount;
			}
			set
			{
				mMaxSearchCount = value;
			}
		}

		public virtual string Name
		{
			get
			{
				if (String.IsNullOrEmpty(mDatabaseName))
					mDatabaseName = (SourceUrl == null) ? DateTime.Now.ToString() : SourceUrl.ToFileSystemPath();
				return mDatabaseName;
			}
			set
			{
				mDatabaseName = value;
			}
		}

		public string Password
		{
			get
			{
				return mPassword;
			}
			set
			{
				mPassword = value;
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

		public IUrl SourceUrl
		{
			get
			{
				return mSourceUrl;
			}
		}

		public int Timeout
		{
			get
			{
				return mTimeout;
			}
			set
			{
				mTimeout = value;
			}
		}

		public string User
		{
			get
			{
				return mUser;
			}
			set
			{
				mUser = value;
			}
		}

		public bool Pooling
		{
			get 
			{ 
				return mPooling; 
			}
			set 
			{ 
				mPooling = value; 
			}
		}

		protected int CommandTimeout
		{
			get 
			{ 
				return mCommandTimeout; 
			}
			set 
			{ 
				mCommandTimeout = value; 
			}
		}
		public DbTransaction Transaction
		{
			get 
			{ 
				return mTransaction; 
			}
			set 
			{ 
				mTransaction = value; 
			}
		}

		public bool IsOpen
		{
			get
			{
				return mConnection != null && mConnection.State == ConnectionState.Open;
			}
		}

		public DbConnection Connection
		{
			get
			{
				return mConnection;
			}
		}

		public object SafeUpdateValue(object x)
		{
			if (x == null)
				return DBNull.Value;
			return x;
		}

		protected int GetLastIdentity()
		{
			int    result = -1;
			// Needs an open connection; locking on a null Connection throws. @@IDENTITY is the
			// last identity value this session produced, in any scope.
			lock (Connection)
			{
				using (DbCommand cmd = CreateCommand())
				{
					cmd.Connection  = mConnection;
					cmd.CommandType = CommandType.Text;
					cmd.CommandText = "SELECT @@IDENTITY";
					result = SqlHelpers.GetValueInt(cmd.ExecuteScalar(), 0);
				}
			}
			return result;
		}

		public override string ToString()
		{
			return String.Format("{0} on {1}", Name, ServerName);
		}

		/// <summary>
		/// Does any table exist with the passed name?
		/// </summary>
		/// <param name="tableName"></param>
		/// <returns></returns>
		public bool CheckTableExists(string tableName)
		{				
			if (!IsOpen)
				throw new SqlKitException(Localizer.Get(9, "Not connected"));

			bool result = false;
			using(DbCommand cmd = CreateCommand())
			{
				// Only the database name is formatted into the text, with ] doubled; for example a
				// name of a]b becomes [a]b]].
				cmd.CommandText = String.Format(smCheckTableExistsScript, Name.Replace("]", "]]"));
				AddWithValue(cmd, "@name", tableName);

				object obj = cmd.ExecuteScalar();
				// ExecuteScalar gives null when no row matches, so any returned value means the
				// table exists.
				result = obj != null;
			}
			return result;
		}

		/// <summary>
		/// Writes all updates in data table to SQL backend, returns number of rows updated.
		/// </summary>
		/// <param name="dataTable"></param>
		/// <returns></returns>
		public int SqlInsert(DataTable dataTable)
		{
			// Builds an INSERT from the table's column names and lets the adapter run it for the
			// table's rows. For columns Id and Name in table People the text is INSERT INTO
			// [People] ([Id], [Name]) VALUES (@p0, @p1).
			List<string> colnames = new List<string>();
			foreach(DataColumn col in dataTable.Columns)
			{
				colnames.Add(col.ColumnName);
			}

			int result = 0;
			using(DbDataAdapter adapter = CreateAdapter())
			{
				DataTableMapping map = new DataTableMapping();
				// "Table" is the adapter's default source table name, mapped here onto the
				// DataTable's own name.
				map.SourceTable		= "Table";
				map.DataSetTable	= dataTable.TableName;
				lock (mConnection)
				{
					adapter.TableMappings.Add(map);
					adapter.InsertCommand				= CreateCommand();
					adapter.InsertCommand.Connection	= mConnection;
					adapter.InsertCommand.CommandType  = CommandType.Text;
				
					StringBuilder buffer = new StringBuilder();

					buffer.AppendFormat("INSERT INTO [{0}] (", map.DataSetTable.Replace("]", "]]"));
					bool comma = true;
					foreach(string colname in colnames)
					{
						if (comma)
						{
							comma = false;
							buffer.AppendFormat("[{0}]", colname.Replace("]", "]]"));
						}
						else
						{
							buffer.AppendFormat(", [{0}]", colname.Replace("]", "]]"));
						}
						map.ColumnMappings.Add(colname, colname);

						DbParameter par = adapter.InsertCommand.CreateParameter();
						// Parameter names come from the column's position, so @p0 belongs to the
						// first column; SourceColumn makes the adapter copy that column's value
						// from each row.
						par.ParameterName	= "@p" + colnames.IndexOf(colname);
						par.SourceColumn	= colname;

						adapter.InsertCommand.Parameters.Add(par);
					}
					buffer.Append(") VALUES (");

					comma = true;
					foreach (string colname in colnames)
					{
						if (comma)
						{
							comma = false;
							buffer.AppendFormat("@p{0}", colnames.IndexOf(colname));
						}
						else
						{
							buffer.AppendFormat(", @p{0}", colnames.IndexOf(colname));
						}
					}
					buffer.Append(")");

					adapter.InsertCommand.CommandText = buffer.ToString();

					//  updates...
					result = adapter.Update(dataTable);
				}
			}
			return result;
		}

		public virtual void Close()
		{
			// The list is not emptied here, so disposed commands stay in it.
			foreach(DbCommand cmd in mCommandsToDispose)
			{
				cmd.Dispose();
			}

			if (mConnection != null)
			{
				// Any exception from Close is discarded; mConnection is then left set because the
				// null assignment is skipped.
				try
				{
					mConnection.Close();
					mConnection = null;
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Attaches the database from the mdf's folder to the first local SQL Server instance
		/// unless a database called dbName is already listed there. Every .ldf, .mdf and .ndf file
		/// found by CollectFiles in that folder is passed to AttachDatabase. The returned wrapper
		/// uses the server and database name, not the file URL.
		/// </summary>
		public static DatabaseWrapper Attach(String dbName, IUrl mdf)
		{
			if (!mdf.IsLocalFile)
				throw new ArgumentOutOfRangeException("mdf", String.Format(Localizer.Get(4, "Attempt to attach non-local file {0} failed."), mdf.ToFileSystemPath()));

			IList<SqlServerSystemInfo>	servers =  SqlHelpers.GetSqlServerLocalInstances();
			if (servers.Count < 1)
				throw new ApplicationException(Localizer.Get(3, "No instances of SQL Server could be found for attaching the database"));
			SqlServerSystemInfo ss = servers[0];
			ServerRawSqlWrapper server = new ServerRawSqlWrapper(ss.ServerName);
			server.Connect();
			IList<string> dblist = server.GetDatabaseList();
			
			if (!dblist.Contains(dbName))
			{
				UrlList files = FileSystem.Shared.CollectFiles(mdf.ToFolder(), "*.ldf;*.mdf;*.ndf", FileTreeOperation.All);
				StringList  fs = new StringList();
				foreach (IUrl f in files)
					fs.Add(f.ToFileSystemPath());

				server.AttachDatabase(dbName, fs);
			}

			return new DatabaseWrapper(server.ServerName, dbName);
		}
			
		/// <summary>
		/// Opens the current database instance used by the wrapper
		/// </summary>
		public bool ConnectIfNeeded()
		{
			// Returns true only when this call opened the connection.
			if (IsOpen)
				return false;

			Connect();
			return true;
		}

		public virtual void Connect()
		{
			// An existing connection object is reused; only one in the Closed state is opened,
			// other states are left as they are.
			if (IsOpen)
				return;
			if (mConnection == null)
			{
				mConnection = CreateConnection();
			}

			if (mConnection.State == ConnectionState.Closed)
			{
                mConnection.Open();
			}
		}

		public virtual void Disconnect()
		{
			// Keeps the connection object so a later Connect can reopen it.
			if (mConnection != null && mConnection.State == ConnectionState.Open)
			{
				mConnection.Close();
			}
		}

		/// <summary>
		/// Create the Sql Connection to our database based on whether we are using MDB or LDF, 
		/// trusted connection type (integrated security) as well as a Specific user/password account.
		/// Called by Connect().
		/// </summary>
		/// <returns></returns>
		public virtual DbConnection CreateConnection()
		{
			// With a URL ending in mdf the connection attaches that file to ServerName, with user
			// instance, pooling and MARS settings from this wrapper. Any other URL extension puts
			// the file path itself into DataSource.
			if (SourceUrl != null) 
			{
				var builder = new SqlConnectionStringBuilder();

				if (SourceUrl.HasExtensionIn("mdf"))
				{
					// Sql Express style attached databases

					builder.DataSource = ServerName;
					builder.IntegratedSecurity = LoginSecure;
					builder.UserInstance = UserInstance;
					builder.AttachDBFilename = SourceUrl.ToFileSystemPath();
					builder.Pooling = mPooling;
					builder.MultipleActiveResultSets = MultipleActiveResultSets;
					builder.InitialCatalog = "";

					if (!mLoginSecure)
					{
						builder.UserID = mUser;
						builder.Password = mPassword;
					}
				}
				else
				{
					// Micrsoft SQL Compact Edition style databases..
					builder.DataSource = SourceUrl.ToFileSystemPath();
				}

				return new SqlConnection(builder.ToString());
			}

			// Without a source URL the connection names the server and catalog directly and
			// carries the connect timeout.
			var db_builder = new SqlConnectionStringBuilder();

			db_builder.DataSource       = mServerName;
			db_builder.InitialCatalog   = mDatabaseName;
			db_builder.IntegratedSecurity = mLoginSecure;
			db_builder.Pooling	          = mPooling;

			if (!mLoginSecure)
			{
				db_builder.UserID   = mUser;
				db_builder.Password = mPassword;
			}

			db_builder.ConnectTimeout = mTimeout;

			return new SqlConnection(db_builder.ToString());
		}

		public DbConnection OpenConnection()
		{
			// Always discards the previous connection object and opens a new one.
			if (mConnection != null)
				mConnection.Dispose();
			mConnection = CreateConnection();
			mConnection.Open();
			return mConnection;
		}

		public bool TryConnect()
		{
			try
			{
				Connect();
			}
			catch (Exception ex)
			{
				// Stores the exception in the execution context instead of throwing.
				this.ExecContext.LastException = ex;
				return false;
			}
			return true;
		}

		public DbConnection TryOpenConnection()
		{
			try
			{
				return OpenConnection();
			}
			catch (Exception ex)
			{
				this.ExecContext.LastException = ex;
				return null;
			}
		}

		public virtual void AddWithValue(DbCommand cmd, string param, object val)
		{
			// For SqlCommand the parameter type is inferred from the value; for other providers a
			// null value leaves Value unset.
			if (cmd is SqlCommand)
			{
				((SqlCommand)cmd).Parameters.AddWithValue(param, val);
				return;
			}
			DbParameter p = cmd.CreateParameter();
			p.ParameterName = param;
			if (val != null)
				p.Value = val;
			cmd.Parameters.Add(p);
		}

		public virtual void AddWithValue(DbCommand cmd, string param, object val, SqlDbType sqlDbType)
		{
			// Sets the explicit SqlDbType only on the SqlCommand path; the other path ignores
			// sqlDbType.
			if (cmd is SqlCommand)
			{
				SqlParameter p = new SqlParameter(param, val);
				p.SqlDbType = sqlDbType;
				((SqlCommand)cmd).Parameters.Add(p);
				return;
			}
			DbParameter dbp = cmd.CreateParameter();
			dbp.ParameterName = param;
			if (val != null)
				dbp.Value = val;
			cmd.Parameters.Add(dbp);
		}

		public DbCommand CreateCommand()
		{
			// Requires mConnection; call Connect first. Commands pick up whatever transaction is
			// pending at creation, so those made before BeginTransaction have none.
			DbCommand result	= mConnection.CreateCommand();
			result.Transaction	= this.Transaction;
			if (result is SqlCommand)
				result.CommandTimeout = CommandTimeout;
			return result;
		}

		public DbCommand CreateCommand(string commandText)
		{
			DbCommand result	  = this.CreateCommand();
			result.CommandText	= commandText;
			result.Connection	  = mConnection;
			result.Transaction	= this.Transaction;
			return result;
		}

		public DbCommand CreateCommand(string commandText, DbConnection connection)
		{
			DbCommand result = connection.CreateCommand();
			result.CommandText = commandText;
			result.Transaction = this.Transaction;
			if (result is SqlCommand)
				result.CommandTimeout = CommandTimeout;
			return result;
		}

		public virtual DbDataAdapter CreateAdapter()
		{
			return CreateAdapter(null);
		}
		
		/// <summary>
		/// Null gives an empty SqlDataAdapter for the caller to fill in; a non-SQL command throws
		/// NotSupportedException.
		/// </summary>
		public virtual DbDataAdapter CreateAdapter(DbCommand cmd)
		{
			if (cmd == null)
				return new SqlDataAdapter();
			if (!(cmd is SqlCommand))
				throw new NotSupportedException();
			return new SqlDataAdapter((SqlCommand)cmd);
		}

		/// <summary>
		/// Runs the query text and returns the first row as an XML document.
		/// </summary>
		/// <param name="cmdtext"></param>
		/// <param name="tableName"></param>
		/// <returns></returns>
		public XmlDocument GetSingleAsXmlDocument(string cmdtext, string tableName)
		{
			XmlDocument xml = null;

			// Needs an open connection. The overload called below locks the same object again;
			// Monitor locks are re-entrant, so the same thread does not block.
			lock (Connection)
			{
				using(DbCommand cmd = CreateCommand(cmdtext, mConnection))
				{
					xml = GetSingleAsXmlDocument(cmd, tableName);
				}
			}
			return xml;
		}
 
		/// <summary>
		/// This function fills a DataTable with the data and returns its first row as an XML document.
		/// </summary>
		/// <param name="cmd"></param>
		/// <param name="tableName"></param>
		/// <returns></returns>
		public XmlDocument GetSingleAsXmlDocument(DbCommand cmd, string tableName)
		{
			XmlDocument xml = null;
			lock (Connection)
			{
				// Fill opens and closes the connection itself when it is closed, and leaves an
				// open one open.
				using (DbDataAdapter adapter = CreateAdapter(cmd))
				{
					DataTable table = new DataTable(tableName);
					adapter.Fill(table);

					xml = XmlDocumentWrapper.LoadSingleFromTable(table);
				}
			}
			return xml;
		}
 		/// <summary>
		/// Runs the query text and returns the result as an XML document.
		/// </summary>
		/// <param name="cmdtext"></param>
		/// <param name="tableName"></param>
		/// <returns></returns>
		public XmlDocument GetAsXmlDocument(string cmdtext, string tableName)
		{
			XmlDocument xml = null;
			
			lock (Connection)
			{
				using(DbCommand cmd = CreateCommand(cmdtext, mConnection))
				{
					xml = GetAsXmlDocument(cmd, tableName);
				}
			}
			return xml;
		}
 
		/// <summary>
		/// This function fills a DataTable with the data and returns it as an XML document.
		/// </summary>
		/// <param name="cmd"></param>
		/// <param name="tableName"></param>
		/// <returns></returns>
		public XmlDocument GetAsXmlDocument(DbCommand cmd, string tableName)
		{
			XmlDocument xml = null;
			lock (Connection)
			{
				using (DbDataAdapter adapter = CreateAdapter(cmd))
				{
					DataTable table = new DataTable(tableName);
					adapter.Fill(table);

					xml = XmlDocumentWrapper.LoadFromTable(table);
				}
			}
			return xml;
		}
 		/// <summary>
		/// Runs the query text and returns the result as an XML document.
		/// </summary>
		/// <param name="cmdtext"></param>
		/// <param name="documentName"></param>
		/// <param name="rowName"></param>
		/// <returns></returns>
		public XmlDocument GetAsXmlDocument(string cmdtext, string documentName, string rowName)
		{
			XmlDocument xml = null;
			
			lock (Connection)
			{
				using(DbCommand cmd = CreateCommand(cmdtext, mConnection))
				{
					xml = GetAsXmlDocument(cmd, documentName, rowName);
				}
			}
			return xml;
		}
 
		/// <summary>
		/// This function fills a DataTable with the data and returns it as an XML document.
		/// </summary>
		/// <param name="cmd"></param>
		/// <param name="documentName"></param>
		/// <param name="rowName"></param>
		/// <returns></returns>
		public XmlDocument GetAsXmlDocument(DbCommand cmd, string documentName, string rowName)
		{
			XmlDocument xml = null;
			lock (Connection)
			{
				using (DbDataAdapter adapter = CreateAdapter(cmd))
				{
					// The DataTable is named after rowName, and documentName is passed to
					// LoadFromTable separately.
					DataTable table = new DataTable(rowName);
					adapter.Fill(table);

					xml = XmlDocumentWrapper.LoadFromTable(table, documentName);
				}
			}
			return xml;
		}

		#region Transaction commands..
		public virtual DbTransaction BeginTransaction()
		{
			// Returns null without a connection; only one transaction may be pending at a time.
			if (Connection == null)
				return null;
			if (Transaction != null)
				throw new ApplicationException(Localizer.Get(1, "Attempt to begin a second transaction."));

			Transaction = Connection.BeginTransaction();
			return Transaction;
		}

		public virtual void CommitTransaction()
		{
			// Clearing Transaction after Commit or Rollback lets BeginTransaction start a new one.
			if (Transaction == null)
				return;
			Transaction.Commit();
			Transaction = null;
		}

		public virtual void RollBackTransaction()
		{
			if (Transaction == null)
				return;
			Transaction.Rollback();
			Transaction = null;
		}
		#endregion

		#region callperdatabase
		/// <summary>
		/// Deletes all rows from the passed table.
		/// </summary>
		/// <param name="tableName"></param>
		public virtual void ClearTableData(string tableName)
		{
			lock (Connection)
			{
				using(DbCommand dbc = CreateCommand())
				{
					dbc.Connection  = Connection;
					dbc.CommandType = CommandType.Text;
					// The table name is bracket-quoted with ] doubled, and every row is deleted
					// with no WHERE clause.
					dbc.CommandText = String.Format("DELETE FROM [{0}]", tableName.Replace("]", "]]"));
					dbc.ExecuteNonQuery();
				}
			}
		}
		#endregion

		public bool IsDisposed { get { return mDisposed; } }
		private void Dispose(bool   disposing)
		{
			// Runs its body once; later calls and the finalizer path do nothing.
			if (mDisposed || !disposing)
				return;

			mDisposed = true;
			Close();
			// Close does not touch the transaction, so a pending one is disposed here.
			if (mTransaction != null)
			{
				mTransaction.Dispose();
				mTransaction = null;
			}
		}

		public void  Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
