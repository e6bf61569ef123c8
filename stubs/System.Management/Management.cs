// Stand-in for WMI (System.Management), which Mono leaves unimplemented: it answers the SQL Server
// SqlServiceAdvancedProperty query with a SKUNAME row (the edition) for each instance the registry
// lists as installed (as the SQL Server stand-in registers it). The namespace ComputerManagement
// serves version 9 instances, ComputerManagement10 version 10 ones; a namespace no installed
// instance has raises ManagementException.
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;

namespace System.Management
{
	public class ManagementException : Exception
	{
		public ManagementException(string message) : base(message)
		{
		}
	}

	public class ManagementScope
	{
		public ManagementScope(string path)
		{
			Path = path;
		}

		public readonly string Path;
	}

	public class ObjectQuery
	{
		public ObjectQuery(string queryString)
		{
			QueryString = queryString;
		}

		public readonly string QueryString;
	}

	public class ManagementObject
	{
		private readonly Dictionary<string, object> mProperties;

		internal ManagementObject(Dictionary<string, object> properties)
		{
			mProperties = properties;
		}

		public object this[string propertyName]
		{
			get { return mProperties[propertyName]; }
		}
	}

	public class ManagementObjectCollection : IEnumerable, IDisposable
	{
		private readonly List<ManagementObject> mObjects;

		internal ManagementObjectCollection(List<ManagementObject> objects)
		{
			mObjects = objects;
		}

		public int Count
		{
			get { return mObjects.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return mObjects.GetEnumerator();
		}

		public void Dispose()
		{
		}
	}

	public class ManagementObjectSearcher : IDisposable
	{
		private const string SqlServerKey = @"SOFTWARE\Microsoft\Microsoft SQL Server";
		private readonly ManagementScope mScope;
		private readonly ObjectQuery mQuery;

		public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
		{
			mScope = scope;
			mQuery = query;
		}

		public ManagementObjectCollection Get()
		{
			// Only the path's ending is checked: a path not ending in ComputerManagement10 counts
			// as version 9, so it succeeds whenever a version 9 instance is registered, where WMI
			// rejects an unknown namespace.
			string major = mScope.Path.EndsWith("ComputerManagement10", StringComparison.OrdinalIgnoreCase) ? "10" : "9";
			bool namespaceFound = false;
			List<ManagementObject> objects = new List<ManagementObject>();
			using (RegistryKey root = Registry.LocalMachine.OpenSubKey(SqlServerKey))
			{
				foreach (string instance in (root == null ? null : root.GetValue("InstalledInstances") as string[]) ?? new string[0])
				{
					using (RegistryKey setup = root.OpenSubKey(instance + @"\Setup"))
					{
						if (setup == null || !((string)setup.GetValue("Version", "")).Split('.')[0].TrimStart('0').Equals(major))
							continue;
						namespaceFound = true;
						// The query text is not parsed as WQL; one naming both words gets the
						// SKUNAME rows, any other gets an empty collection.
						if (mQuery.QueryString.IndexOf("SqlServiceAdvancedProperty", StringComparison.OrdinalIgnoreCase) < 0 || mQuery.QueryString.IndexOf("SKUNAME", StringComparison.OrdinalIgnoreCase) < 0)
							continue;
						Dictionary<string, object> row = new Dictionary<string, object>();
						row["ServiceName"] = instance == "MSSQLSERVER" ? instance : "MSSQL$" + instance;
						row["PropertyName"] = "SKUNAME";
						row["PropertyStrValue"] = setup.GetValue("Edition", "");
						objects.Add(new ManagementObject(row));
					}
				}
			}
			if (!namespaceFound)
				throw new ManagementException("Invalid namespace " + mScope.Path);
			return new ManagementObjectCollection(objects);
		}

		public void Dispose()
		{
		}
	}
}
