// Part of the SQL Server stand-in: carries out T-SQL on SQLite. The catalog (databases, logins,
// users, role members, configuration) lives in master.mdf; each database is an SQLite file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
	class Engine : IDisposable
	{
		public class Result
		{
			public string[] Columns;
			public Type[] Types;
			public bool[] Wide;
			public List<object[]> Rows = new List<object[]>();
			/// <summary>Rows read or affected; -1 for none.</summary>
			public int Count = -1;
			public string NewDatabase, OldDatabase;
		}

		const string Name = @"(\[(?:[^\]]|\]\])*\]|[\w$#@]+)";
		static readonly string[] Starters = { "USE", "CREATE", "ALTER", "DROP", "EXEC", "EXECUTE", "IF", "INSERT", "SELECT", "UPDATE", "DELETE", "BACKUP", "DBCC", "RECONFIGURE", "SP_CONFIGURE", "BEGIN", "COMMIT", "ROLLBACK" };

		SqliteConnection mConnection;
		readonly Dictionary<string, string> mAliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public string Database;

		static string MasterFile
		{
			get { return Path.Combine(Program.DataFolder, "master.mdf"); }
		}

		/// <summary>The schema holding the catalog.</summary>
		string Cat
		{
			get { return IsMaster(Database) ? "main" : "master"; }
		}

		static bool IsMaster(string name)
		{
			return String.Equals(name, "master", StringComparison.OrdinalIgnoreCase);
		}

		public static void CreateMaster()
		{
			using (SqliteConnection c = new SqliteConnection("Data Source=" + MasterFile))
			{
				c.Open();
				using (SqliteCommand cmd = c.CreateCommand())
				{
					cmd.CommandText = @"
CREATE TABLE IF NOT EXISTS databases (name TEXT COLLATE NOCASE UNIQUE, file TEXT);
CREATE TABLE IF NOT EXISTS logins (name TEXT COLLATE NOCASE UNIQUE);
CREATE TABLE IF NOT EXISTS users (db TEXT COLLATE NOCASE, name TEXT COLLATE NOCASE);
CREATE TABLE IF NOT EXISTS role_members (db TEXT COLLATE NOCASE, role TEXT COLLATE NOCASE, member TEXT COLLATE NOCASE);
CREATE TABLE IF NOT EXISTS configurations (name TEXT COLLATE NOCASE, minimum INT, maximum INT, config_value INT, run_value INT);
INSERT INTO databases SELECT 'master', @file WHERE NOT EXISTS (SELECT 1 FROM databases);
INSERT INTO configurations SELECT 'user instances enabled', 0, 1, 1, 1 WHERE NOT EXISTS (SELECT 1 FROM configurations);";
					cmd.Parameters.AddWithValue("@file", MasterFile);
					cmd.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Starts the session in the login's database, attaching the login's file first.
		/// </summary>
		public void Open(string database, string file)
		{
			Connect(MasterFile);
			Database = "master";
			if (!String.IsNullOrEmpty(file))
			{
				if (String.IsNullOrEmpty(database))
					database = file;
				if (Lookup(database) == null)
					Register(database, file);
			}
			if (!String.IsNullOrEmpty(database))
				Use(database);
		}

		public void Dispose()
		{
			if (mConnection != null)
				mConnection.Dispose();
		}

		void Connect(string file)
		{
			if (mConnection != null)
				mConnection.Dispose();
			mConnection = new SqliteConnection("Data Source=" + file + ";Default Timeout=10");
			mConnection.Open();
			mAliases.Clear();
		}

		void Use(string name)
		{
			string[] found = Require(name);
			Connect(found[1]);
			Database = found[0];
			if (!IsMaster(Database))
				Exec("ATTACH DATABASE @p0 AS master", MasterFile);
		}

		/// <summary>The name and file of a database, or null.</summary>
		string[] Lookup(string name)
		{
			List<object[]> rows = Query("SELECT name, file FROM " + Cat + ".databases WHERE name = @p0", name);
			return rows.Count == 0 ? null : new[] { (string)rows[0][0], (string)rows[0][1] };
		}

		string[] Require(string name)
		{
			string[] found = Lookup(name);
			if (found == null)
				throw new SqlError(911, String.Format("Database '{0}' does not exist. Make sure that the name is entered correctly.", name));
			return found;
		}

		void Register(string name, string file)
		{
			if (Lookup(name) != null)
				throw new SqlError(1801, String.Format("Database '{0}' already exists. Choose a different database name.", name));
			Exec("INSERT INTO " + Cat + ".databases (name, file) VALUES (@p0, @p1)", name, file.Replace('\\', '/'));
		}

		/// <summary>The schema name under which a database is reached in this session.</summary>
		string Alias(string name)
		{
			if (String.Equals(name, Database, StringComparison.OrdinalIgnoreCase))
				return "main";
			if (IsMaster(name))
				return "master";
			string alias;
			if (!mAliases.TryGetValue(name, out alias))
			{
				alias = "db" + (mAliases.Count + 1);
				Exec("ATTACH DATABASE @p0 AS " + alias, Require(name)[1]);
				mAliases[name] = alias;
			}
			return alias;
		}

		#region Plain SQLite

		SqliteCommand Command(string sql, object[] values)
		{
			SqliteCommand cmd = mConnection.CreateCommand();
			cmd.CommandText = sql;
			for (int i = 0; i < values.Length; i++)
				cmd.Parameters.AddWithValue("@p" + i, values[i]);
			return cmd;
		}

		void Exec(string sql, params object[] values)
		{
			using (SqliteCommand cmd = Command(sql, values))
				cmd.ExecuteNonQuery();
		}

		List<object[]> Query(string sql, params object[] values)
		{
			using (SqliteCommand cmd = Command(sql, values))
				return Read(cmd).Rows;
		}

		static Result Read(SqliteCommand cmd)
		{
			Result result = new Result();
			using (SqliteDataReader reader = cmd.ExecuteReader())
			{
				if (reader.FieldCount == 0)
				{
					reader.Close();
					result.Count = reader.RecordsAffected;
					return result;
				}
				int n = reader.FieldCount;
				result.Columns = new string[n];
				result.Types = new Type[n];
				result.Wide = new bool[n];
				for (int i = 0; i < n; i++)
				{
					result.Columns[i] = reader.GetName(i);
					string type = (reader.GetDataTypeName(i) ?? "").ToUpperInvariant();
					result.Wide[i] = type.Contains("BIGINT");
					result.Types[i] = TypeOf(type);
				}
				while (reader.Read())
				{
					object[] row = new object[n];
					reader.GetValues(row);
					result.Rows.Add(row);
				}
				result.Count = result.Rows.Count;
			}
			return result;
		}

		static Type TypeOf(string declared)
		{
			if (declared.Contains("INT")) return declared.Contains("BIGINT") ? typeof(long) : typeof(int);
			if (declared.Contains("BIT")) return typeof(bool);
			if (declared.Contains("CHAR") || declared.Contains("TEXT")) return typeof(string);
			if (declared.Contains("DATE")) return typeof(DateTime);
			if (declared.Contains("FLOAT") || declared.Contains("REAL") || declared.Contains("DOUBLE")) return typeof(double);
			if (declared.Contains("DEC") || declared.Contains("NUM") || declared.Contains("MONEY")) return typeof(decimal);
			if (declared.Contains("UNIQUE") || declared.Contains("GUID")) return typeof(Guid);
			if (declared.Contains("BINARY") || declared.Contains("BLOB") || declared.Contains("IMAGE")) return typeof(byte[]);
			return typeof(string);
		}

		static Result Table(string[] columns, Type[] types, IEnumerable<object[]> rows)
		{
			Result result = new Result { Columns = columns, Types = types, Wide = new bool[columns.Length] };
			result.Rows.AddRange(rows);
			result.Count = result.Rows.Count;
			return result;
		}

		#endregion

		#region Batches

		public List<Result> Execute(string batch, List<KeyValuePair<string, object>> parameters)
		{
			List<Result> results = new List<Result>();
			foreach (string statement in Split(batch))
			{
				try
				{
					results.Add(Run(statement, parameters ?? new List<KeyValuePair<string, object>>()));
				}
				catch (SqliteException e)
				{
					Match table = Regex.Match(e.Message, @"no such table: (?:\w+\.)?(\S+)");
					if (table.Success)
						throw new SqlError(208, String.Format("Invalid object name '{0}'.", table.Groups[1].Value));
					throw new SqlError(102, e.Message.Replace(Environment.NewLine, " "));
				}
			}
			return results;
		}

		/// <summary>
		/// A batch's statements: each starts on a line with a statement keyword outside brackets, or
		/// after a semicolon; an IF runs to its "end" line.
		/// </summary>
		static List<string> Split(string batch)
		{
			List<string> statements = new List<string>();
			StringBuilder current = new StringBuilder();
			int depth = 0;
			bool inIf = false;
			foreach (string line in batch.Replace("\r\n", "\n").Split('\n'))
			{
				string trimmed = line.Trim();
				string first = Regex.Match(trimmed, @"^\w+").Value.ToUpperInvariant();
				if (depth == 0 && !inIf && Starters.Contains(first) && current.ToString().Trim().Length > 0)
				{
					statements.Add(current.ToString());
					current.Clear();
				}
				if (current.ToString().Trim().Length == 0)
					inIf = first == "IF";
				bool quoted = false;
				foreach (char c in line)
				{
					if (c == '\'')
						quoted = !quoted;
					else if (!quoted && c == '(')
						depth++;
					else if (!quoted && c == ')')
						depth--;
					else if (!quoted && c == ';' && depth == 0 && !inIf)
					{
						statements.Add(current.ToString());
						current.Clear();
						continue;
					}
					current.Append(c);
				}
				current.Append('\n');
				if (inIf && trimmed.Equals("end", StringComparison.OrdinalIgnoreCase))
				{
					statements.Add(current.ToString());
					current.Clear();
					inIf = false;
				}
			}
			statements.Add(current.ToString());
			return statements.Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
		}

		static string Unquote(string name)
		{
			return name.StartsWith("[") ? name.Substring(1, name.Length - 2).Replace("]]", "]") : name;
		}

		Result Run(string s, List<KeyValuePair<string, object>> parameters)
		{
			Match m;
			if ((m = Regex.Match(s, @"^USE\s+" + Name + @"$", RegexOptions.IgnoreCase)).Success)
			{
				string old = Database;
				Use(Unquote(m.Groups[1].Value));
				return new Result { NewDatabase = Database, OldDatabase = old };
			}
			if ((m = Regex.Match(s, @"^(BEGIN|COMMIT|ROLLBACK)\s+TRAN(SACTION)?$", RegexOptions.IgnoreCase)).Success)
			{
				Exec(m.Groups[1].Value);
				return new Result();
			}
			// CREATE DATABASE is handled here only when it names an .mdf file. SQL Server also
			// accepts one without a file and places it in its default folder; here such a
			// statement falls through to the generic SQLite path.
			if ((m = Regex.Match(s, @"^CREATE\s+DATABASE\s+" + Name + @".*?FILENAME\s*=\s*N?'([^']*?\.mdf)'", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
			{
				string file = m.Groups[2].Value.Replace("''", "'").Replace('\\', '/');
				Register(Unquote(m.Groups[1].Value), file);
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				using (SqliteConnection c = new SqliteConnection("Data Source=" + file))
				{
					c.Open();
					using (SqliteCommand cmd = new SqliteCommand("PRAGMA user_version = 90", c))
						cmd.ExecuteNonQuery();
				}
				return new Result();
			}
			// ALTER DATABASE only checks that the database exists and changes nothing; SQL Server
			// applies the requested change.
			if ((m = Regex.Match(s, @"^ALTER\s+DATABASE\s+" + Name, RegexOptions.IgnoreCase)).Success)
			{
				Require(Unquote(m.Groups[1].Value));
				return new Result();
			}
			if ((m = Regex.Match(s, @"^DROP\s+DATABASE\s+" + Name + "$", RegexOptions.IgnoreCase)).Success)
			{
				string[] found = Require(Unquote(m.Groups[1].Value));
				Forget(found[0]);
				if (String.Equals(found[0], Database, StringComparison.OrdinalIgnoreCase))
					Use("master");
				Exec("DELETE FROM " + Cat + ".users WHERE db = @p0; DELETE FROM " + Cat + ".role_members WHERE db = @p0", found[0]);
				File.Delete(found[1]);
				return new Result();
			}
			// These statements are accepted and do nothing. In SQL Server, DBCC runs its command
			// and the FULLTEXTSERVICEPROPERTY test is evaluated.
			if (Regex.IsMatch(s, @"^IF\b.*FULLTEXTSERVICEPROPERTY", RegexOptions.IgnoreCase | RegexOptions.Singleline) || Regex.IsMatch(s, @"^DBCC\b", RegexOptions.IgnoreCase))
				return new Result();
			if (Regex.IsMatch(s, @"^RECONFIGURE$", RegexOptions.IgnoreCase))
			{
				Exec("UPDATE " + Cat + ".configurations SET run_value = config_value");
				return new Result();
			}
			// Only the login name is recorded, so any password or other option in the statement is
			// ignored; SQL Server creates the login with them.
			if ((m = Regex.Match(s, @"^CREATE\s+LOGIN\s+" + Name, RegexOptions.IgnoreCase)).Success)
			{
				Exec("INSERT INTO " + Cat + ".logins (name) VALUES (@p0)", Unquote(m.Groups[1].Value));
				return new Result();
			}
			if ((m = Regex.Match(s, @"^CREATE\s+USER\s+" + Name + @"\s+FOR\s+LOGIN\s+" + Name, RegexOptions.IgnoreCase)).Success)
			{
				Exec("INSERT INTO " + Cat + ".users (db, name) VALUES (@p0, @p1)", Database, Unquote(m.Groups[1].Value));
				return new Result();
			}
			if ((m = Regex.Match(s, @"^BACKUP\s+(DATABASE|LOG)\s+" + Name + @"\s+TO\s+DISK\s*=\s*N?'((?:[^']|'')*)'", RegexOptions.IgnoreCase)).Success)
			{
				string file = m.Groups[3].Value.Replace("''", "'");
				// An existing file at the target path is deleted first, whereas SQL Server by
				// default appends a new backup set to it. VACUUM INTO writes an SQLite copy of the
				// whole database, even for BACKUP LOG, where SQL Server backs up only the
				// transaction log.
				File.Delete(file);
				Exec("VACUUM " + Alias(Unquote(m.Groups[2].Value)) + " INTO @p0", file);
				return new Result();
			}
			// The value comes from last_insert_rowid on the current connection, so with no insert
			// there it gives 0, not NULL as SQL Server does.
			if (Regex.IsMatch(s, @"^SELECT\s+@@IDENTITY$", RegexOptions.IgnoreCase))
				return Table(new[] { "" }, new[] { typeof(decimal) }, new[] { new object[] { Convert.ToDecimal(Query("SELECT last_insert_rowid()")[0][0]) } });
			// Any query touching sys.master_files gets a single row holding the data folder,
			// whatever it selects or filters; SQL Server returns a row for each database file.
			if (Regex.IsMatch(s, @"\bFROM\s+sys\.master_files\b", RegexOptions.IgnoreCase))
				return Table(new[] { "Expr1" }, new[] { typeof(string) }, new[] { new object[] { Program.DataFolder + "/" } });
			if ((m = Regex.Match(s, @"^(?:EXEC(?:UTE)?\s+)?(?:" + Name + @"\.)*\[?(sp_\w+)\]?(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
				return Procedure(m.Groups[2].Value.ToLowerInvariant(), m.Groups[3].Value);
			return Generic(s, parameters);
		}

		void Forget(string name)
		{
			string alias;
			if (mAliases.TryGetValue(name, out alias))
			{
				Exec("DETACH DATABASE " + alias);
				mAliases.Remove(name);
			}
			Exec("DELETE FROM " + Cat + ".databases WHERE name = @p0", name);
		}

		Result Procedure(string name, string argumentText)
		{
			List<KeyValuePair<string, string>> args = new List<KeyValuePair<string, string>>();
			foreach (Match a in Regex.Matches(argumentText, @"(?:@(\w+)\s*=\s*)?(N?'(?:[^']|'')*'|[-\w.]+)"))
			{
				string value = a.Groups[2].Value;
				if (value.EndsWith("'"))
					value = value.Substring(value.IndexOf('\'') + 1, value.Length - value.IndexOf('\'') - 2).Replace("''", "'");
				args.Add(new KeyValuePair<string, string>(a.Groups[1].Value.ToLowerInvariant(), value));
			}
			switch (name)
			{
				// Both procedures succeed without effect; SQL Server sets the compatibility level
				// or turns full-text indexing on or off.
				case "sp_dbcmptlevel":
				case "sp_fulltext_database":
					return new Result();
				case "sp_databases":
					// DATABASE_SIZE is 0 for every database, where SQL Server reports each
					// database's size in kilobytes.
					return Table(new[] { "DATABASE_NAME", "DATABASE_SIZE", "REMARKS" }, new[] { typeof(string), typeof(int), typeof(string) },
						Query("SELECT name FROM " + Cat + ".databases ORDER BY name").Select(r => new[] { r[0], 0, null }));
				case "sp_attach_db":
					string mdf = args.Where(a => a.Key.StartsWith("filename")).Select(a => a.Value).First(f => f.EndsWith(".mdf", StringComparison.OrdinalIgnoreCase));
					Register(args.First(a => a.Key == "dbname").Value, mdf);
					return new Result();
				case "sp_detach_db":
					Forget(Require(args.First().Value)[0]);
					return new Result();
				case "sp_addrolemember":
					// The membership is stored without checking that the role or the member
					// exists; SQL Server rejects unknown roles and users.
					Exec("INSERT INTO " + Cat + ".role_members (db, role, member) VALUES (@p0, @p1, @p2)", Database, args[0].Value, args[1].Value);
					return new Result();
				case "sp_configure":
					if (Query("SELECT 1 FROM " + Cat + ".configurations WHERE name = @p0", args[0].Value).Count == 0)
						throw new SqlError(15123, String.Format("The configuration option '{0}' does not exist, or it may be an advanced option.", args[0].Value));
					if (args.Count > 1)
					{
						Exec("UPDATE " + Cat + ".configurations SET config_value = @p1 WHERE name = @p0", args[0].Value, int.Parse(args[1].Value));
						return new Result();
					}
					return Table(new[] { "name", "minimum", "maximum", "config_value", "run_value" }, new[] { typeof(string), typeof(int), typeof(int), typeof(int), typeof(int) },
						Query("SELECT name, minimum, maximum, config_value, run_value FROM " + Cat + ".configurations WHERE name = @p0", args[0].Value)
							.Select(r => new object[] { r[0], Convert.ToInt32(r[1]), Convert.ToInt32(r[2]), Convert.ToInt32(r[3]), Convert.ToInt32(r[4]) }));
				default:
					throw new SqlError(2812, String.Format("Could not find stored procedure '{0}'.", name));
			}
		}

		#endregion

		#region Translation

		Result Generic(string statement, List<KeyValuePair<string, object>> parameters)
		{
			using (SqliteCommand cmd = mConnection.CreateCommand())
			{
				cmd.CommandText = Translate(statement);
				foreach (KeyValuePair<string, object> p in parameters)
					cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
				return Read(cmd);
			}
		}

		/// <summary>
		/// T-SQL to SQLite: brackets, N'' literals, database and schema names, the catalog views,
		/// TOP, IDENTITY, SERVERPROPERTY and db_id.
		/// </summary>
		string Translate(string sql)
		{
			// Only Edition and ProductVersion are answered; every other property name becomes
			// NULL, including ones SQL Server knows.
			sql = Regex.Replace(sql, @"SERVERPROPERTY\s*\(\s*'(\w+)'\s*\)", m =>
				m.Groups[1].Value.Equals("edition", StringComparison.OrdinalIgnoreCase) ? "'" + Program.Edition.Replace("'", "''") + "'" :
				m.Groups[1].Value.Equals("productversion", StringComparison.OrdinalIgnoreCase) ? "'" + Program.Version + "'" : "NULL", RegexOptions.IgnoreCase);
			if (Regex.IsMatch(sql, @"^CREATE\s+TABLE\b", RegexOptions.IgnoreCase))
			{
				Match identity = Regex.Match(sql, @"\bint\s+IDENTITY\s*(\(\s*\d+\s*,\s*\d+\s*\))?", RegexOptions.IgnoreCase);
				if (identity.Success)
				{
					string rest = Regex.Replace(sql.Substring(identity.Index + identity.Length), @"\bPRIMARY\s+KEY(\s+(NON)?CLUSTERED)?(?!\s*\()", "", RegexOptions.IgnoreCase);
					sql = sql.Substring(0, identity.Index) + "INTEGER PRIMARY KEY AUTOINCREMENT" + rest;
				}
				sql = Regex.Replace(sql, @"\(\s*max\s*\)", "", RegexOptions.IgnoreCase);
			}
			StringBuilder o = new StringBuilder();
			string limit = null;
			for (int i = 0; i < sql.Length;)
			{
				char c = sql[i];
				if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\'' && (i == 0 || !IsWord(sql[i - 1]))))
				{
					int start = c == '\'' ? i : i + 1;
					int end = start + 1;
					while (end < sql.Length && (sql[end] != '\'' || (end + 1 < sql.Length && sql[end + 1] == '\'' && ++end > 0)))
						end++;
					o.Append(sql, start, end + 1 - start);
					i = end + 1;
				}
				else if (c == '[' || IsWord(c))
				{
					List<string> parts = new List<string>();
					while (true)
					{
						Match part = Regex.Match(sql.Substring(i), @"^(\[(?:[^\]]|\]\])*\]|[\w$#@]+)");
						parts.Add(part.Value);
						i += part.Length;
						if (i < sql.Length && sql[i] == '.' && i + 1 < sql.Length && (sql[i + 1] == '[' || IsWord(sql[i + 1]) || sql[i + 1] == '.'))
						{
							i++;
							if (sql[i] == '.')
								parts.Add("dbo");
							continue;
						}
						break;
					}
					if (parts.Count == 1 && parts[0].Equals("TOP", StringComparison.OrdinalIgnoreCase))
					{
						Match top = Regex.Match(sql.Substring(i), @"^\s*(\(([^)]*)\)|(\d+))");
						limit = top.Groups[2].Success && top.Groups[2].Length > 0 ? top.Groups[2].Value : top.Groups[3].Value;
						i += top.Length;
					}
					else
					{
						o.Append(Resolve(parts));
					}
				}
				else
				{
					o.Append(c);
					i++;
				}
			}
			string result = Regex.Replace(o.ToString(), @"\bdb_id\s*\(\s*(@\w+|'[^']*')\s*\)", m => "(SELECT rowid FROM " + Cat + ".databases WHERE name = " + m.Groups[1].Value + ")", RegexOptions.IgnoreCase);
			return limit == null ? result : result + " LIMIT " + limit;
		}

		static bool IsWord(char c)
		{
			return char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$';
		}

		static string Quote(string name)
		{
			return "\"" + Unquote(name).Replace("\"", "\"\"") + "\"";
		}

		string Resolve(List<string> parts)
		{
			if (parts.Count == 1)
				return parts[0].StartsWith("[") ? Quote(parts[0]) : parts[0];
			string schema = Unquote(parts[parts.Count - 2]);
			if (parts.Count == 2 && !schema.Equals("dbo", StringComparison.OrdinalIgnoreCase) && !schema.Equals("sys", StringComparison.OrdinalIgnoreCase))
				return String.Join(".", parts.Select(p => p.StartsWith("[") ? Quote(p) : p));
			string database = parts.Count == 3 ? Unquote(parts[0]) : Database;
			string alias = Alias(database);
			switch (Unquote(parts[parts.Count - 1]).ToLowerInvariant())
			{
				case "sysobjects":
					return "(SELECT name, 'U' AS xtype FROM " + alias + ".sqlite_master WHERE type = 'table')";
				case "syslogins":
					return "(SELECT name FROM " + Cat + ".logins)";
				case "sysusers":
					return "(SELECT name FROM " + Cat + ".users WHERE db = '" + database.Replace("'", "''") + "')";
				default:
					return alias + "." + Quote(parts[parts.Count - 1]);
			}
		}

		#endregion
	}
}
