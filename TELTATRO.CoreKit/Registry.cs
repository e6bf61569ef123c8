using System;
using Microsoft.Win32;

namespace TELTATRO.CoreKit
{
	/// <summary>
	/// The settings store shared by the kits, kept in the current user's registry. A path such as
	/// "SqlExpress/LocalInstance" names the key SqlExpress and its value LocalInstance.
	/// </summary>
	public class Registry
	{
		private static readonly Registry smShared = new Registry(@"Software\TELTATRO\Shared");

		private readonly string mRoot;

		public Registry(string root)
		{
			mRoot = root;
		}

		public static Registry SharedMadCap
		{
			get { return smShared; }
		}

		public string GetString(string path, string defaultValue)
		{
			string key, name;
			Split(path, out key, out name);
			using (RegistryKey k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(key))
			{
				object value = (k == null) ? null : k.GetValue(name);
				return (value == null) ? defaultValue : value.ToString();
			}
		}

		public void Set(string path, string value)
		{
			string key, name;
			Split(path, out key, out name);
			using (RegistryKey k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(key))
			{
				k.SetValue(name, value);
			}
		}

		private void Split(string path, out string key, out string name)
		{
			int slash = path.LastIndexOf('/');
			key = mRoot + ((slash < 0) ? "" : @"\" + path.Substring(0, slash).Replace('/', '\\'));
			name = path.Substring(slash + 1);
		}
	}
}
