using System;
using System.Collections.Generic;
using System.IO;

namespace TELTATRO.CoreKit
{
	/// <summary>
	/// A file path or a web address.
	/// </summary>
	public interface IUrl
	{
		/// <summary>The extension without its dot.</summary>
		string Extension { get; }
		string NameWithoutExtension { get; }
		bool IsLocalFile { get; }
		string ToFileSystemPath();
		bool DoesFileExist();
		bool DoesDirectoryExist();
		IUrl AddFile(string name);
		IUrl ToFolder();
		/// <summary>Is the extension one of the ';'-separated list, ignoring case?</summary>
		bool HasExtensionIn(string extensions);
	}

	public class UrlList : List<IUrl>
	{
	}

	public class Url : IUrl
	{
		private const string ResourcesScheme = "resources:";

		private readonly string mAddress;

		/// <summary>
		/// A path, a file: URI, a web address, or resources:Path, which points into the Resources
		/// folder beside the running program.
		/// </summary>
		public Url(string address)
		{
			if (address.StartsWith(ResourcesScheme, StringComparison.OrdinalIgnoreCase))
			{
				address = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources"), address.Substring(ResourcesScheme.Length));
			}
			else if (address.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
			{
				address = new Uri(address).LocalPath;
			}
			mAddress = IsWebAddress(address) ? address : address.Replace('\\', Path.DirectorySeparatorChar);
		}

		public Url(IUrl folder, string file) : this(Path.Combine(folder.ToFileSystemPath(), file))
		{
		}

		/// <summary>
		/// A new, unique, empty file in the temporary folder.
		/// </summary>
		public static Url GenerateTemporary(string extension)
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "." + extension);
			File.WriteAllBytes(path, new byte[0]);
			return new Url(path);
		}

		private static bool IsWebAddress(string address)
		{
			int colon = address.IndexOf("://", StringComparison.Ordinal);
			return colon > 1 || address.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase);
		}

		public string Extension
		{
			get { return Path.GetExtension(mAddress).TrimStart('.'); }
		}

		public string NameWithoutExtension
		{
			get { return Path.GetFileNameWithoutExtension(mAddress); }
		}

		public bool IsLocalFile
		{
			get { return !IsWebAddress(mAddress); }
		}

		public string ToFileSystemPath()
		{
			return mAddress;
		}

		public bool DoesFileExist()
		{
			return IsLocalFile && File.Exists(mAddress);
		}

		public bool DoesDirectoryExist()
		{
			return IsLocalFile && Directory.Exists(mAddress);
		}

		public IUrl AddFile(string name)
		{
			return new Url(this, name);
		}

		public IUrl ToFolder()
		{
			return new Url(Path.GetDirectoryName(mAddress));
		}

		public bool HasExtensionIn(string extensions)
		{
			foreach (string ext in extensions.Split(';'))
			{
				if (String.Equals(ext.Trim().TrimStart('.'), Extension, StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}

		public override string ToString()
		{
			return mAddress;
		}
	}
}
