using System;
using System.IO;

namespace TELTATRO.CoreKit
{
	public enum FileTreeOperation
	{
		/// <summary>The folder and all folders below it.</summary>
		All
	}

	public class FileSystem
	{
		private static readonly FileSystem smShared = new FileSystem();

		public static FileSystem Shared
		{
			get { return smShared; }
		}

		/// <summary>
		/// Deletes the file; false when it could not be deleted.
		/// </summary>
		public bool TryDeleteFile(IUrl file)
		{
			try
			{
				File.Delete(file.ToFileSystemPath());
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public void CreateDirectory(IUrl folder)
		{
			Directory.CreateDirectory(folder.ToFileSystemPath());
		}

		/// <summary>
		/// The files in the folder matching any of the ';'-separated patterns.
		/// </summary>
		public UrlList CollectFiles(IUrl folder, string patterns, FileTreeOperation operation)
		{
			UrlList result = new UrlList();
			foreach (string pattern in patterns.Split(';'))
			{
				foreach (string file in Directory.GetFiles(folder.ToFileSystemPath(), pattern.Trim(), SearchOption.AllDirectories))
					result.Add(new Url(file));
			}
			return result;
		}
	}
}
