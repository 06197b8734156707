/*
 * Helpers for files and paths: picking a free name by adding a "(rev.N)" suffix, deleting files
 * while only logging failures, turning text into names fit for the file system, copying directory
 * trees and telling directories from files. MakeSaveable is the entry point for name cleaning. It
 * keeps a drive prefix such as "c:\" intact and passes the rest to MakeSaveableString.
 * GetSaveableAccountName first encodes both kinds of slash as marker strings and then hands off to
 * MakeSaveable.
 */
using System;
using System.IO;
using log4net;


namespace ObroTra.Utils
{
	public class FileHelper
	{

		private static readonly ILog logger = LogManager.GetLogger(typeof(FileHelper));
		/// <summary>
		/// Markers that replace '/' and '\' in account names, so the slashes survive cleaning
		/// instead of becoming '-' or '^'; the markers contain no character that MakeSaveableString
		/// alters.
		/// </summary>
		public static string FW_SLASH = "#&#47#&#";
		public static string BW_SLASH = "#&#92#&#";
		/// <summary>
		/// Returns path unchanged when no file or directory has that name. Otherwise it tries
		/// "name(rev.1).ext", then "name(rev.2).ext" and so on until one is free, so report.pdf
		/// becomes report(rev.1).pdf. The loop has no upper bound.
		/// </summary>
		public static string GetAvailableFilename(string path)
		{
			if (!File.Exists(path) && !Directory.Exists(path))
				return path;
			string newPath;
			int i;
			string dirName = Path.GetDirectoryName(path);
			string fileName = Path.GetFileNameWithoutExtension(path);
			string extension = Path.GetExtension(path);
			for (i = 1; ; i++)
			{
				newPath = Path.Combine(dirName, fileName + "(rev." + i + ")" + extension);
				if (!File.Exists(newPath) && !Directory.Exists(newPath))
					return newPath;
			}
		}
		public static void SilentlyDeleteFile(string tempFile)
		{
			if (tempFile != null)
			{

				try
				{
					File.Delete(tempFile);
				}
				catch (Exception ex)
				{
					logger.Warn("Could not delete temporary file: " + tempFile + "; Exception: " + ex.Message);
				}
			}

		}
	
		public static string GetSaveableAccountName(string account)
		{
			account = account.Replace("/", FW_SLASH);
			account = account.Replace("\\", BW_SLASH);
			return MakeSaveable(account, true);
		}


		/// <summary>
		/// Characters that Windows does not allow in names are replaced or dropped. Colon and
		/// separator handling are optional so that callers can keep them in full paths.
		/// </summary>
		private static string MakeSaveableString(string data, bool dirChar, bool colon)
		{

			data = data.Replace('<', '(');
			data = data.Replace('>', ')');
			data = data.Replace('/', '-');
			data = data.Replace("?", String.Empty);
			data = data.Replace("*", String.Empty);
			data = data.Replace("|", String.Empty);
			data = data.Replace("\"", String.Empty);
			data = data.Replace("'", String.Empty);
			if (colon)
				data = data.Replace(':', '_');
			if (dirChar)
				data = data.Replace(Path.DirectorySeparatorChar.ToString(), "^");
			return data.Trim();
		}

		public static string MakeSaveable(string data, bool dirChar)
		{
			return MakeSaveable(data, dirChar, true);
		}

		public static string MakeSaveable(string data, bool dirChar, bool colon)
		{
			data = data.Trim();
			if (dirChar == false)
			{
				// Only the first three characters are kept as they are, so "c:\dir\a?b.doc"
				// becomes "c:\dir\ab.doc". The drive colon survives, but any later colon still
				// becomes '_' when colon is set.
				if (data.IndexOf(Path.DirectorySeparatorChar) != -1)
				{
					if ((data.Length > 2) && (data[1] == ':')) //handle windows drive letters, e.g. c:\foo\blah.doc
					{
						string beg = data.Substring(0, 3);
						string end = data.Length > 3 ? data.Substring(3) : string.Empty;
						end = MakeSaveableString(end, dirChar, colon);
						data = beg + end;
					}
					else
					{
						data = MakeSaveableString(data, dirChar, colon);
					}
				}
				else
				{
					data = MakeSaveableString(data, dirChar, colon);
				}
			}
			else
			{
				data = MakeSaveableString(data, dirChar, colon);
			}
			return data;
		}





		/// <summary>
		/// CopyTo is called with overwrite set to false, so copying onto a tree that already holds
		/// a file of the same name throws part way through and leaves the earlier copies in place.
		/// </summary>
		public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
		{
			// Get the subdirectories for the specified directory.
			DirectoryInfo dir = new DirectoryInfo(sourceDirName);

			if (!dir.Exists)
			{
				throw new DirectoryNotFoundException(
					"Source directory does not exist or could not be found: "
					+ sourceDirName);
			}

			DirectoryInfo[] dirs = dir.GetDirectories();

			// If the destination directory doesn't exist, create it. 
			DirectoryUtils.CreateDirectoryForPath(destDirName, string.Empty);

			// Get the files in the directory and copy them to the new location.
			foreach (FileInfo file in dir.GetFiles())
			{
				string temppath = Path.Combine(destDirName, file.Name);
				file.CopyTo(temppath, false);
			}

			// If copying subdirectories, copy them and their contents to new location. 
			if (copySubDirs)
			{
				foreach (DirectoryInfo subdir in dirs)
				{
					string temppath = Path.Combine(destDirName, subdir.Name);
					DirectoryCopy(subdir.FullName, temppath, copySubDirs);
				}
			}
		}



		public static bool IsDirectory(string path)
		{
			// File.GetAttributes throws when path does not exist, so callers get an exception
			// rather than false.
			FileAttributes attr = File.GetAttributes(path);

			//detect whether its a directory or file
			if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
				return true;
			else
				return false;
		}

	}

}
