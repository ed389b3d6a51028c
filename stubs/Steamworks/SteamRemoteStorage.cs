// Stand-in for Steamworks.NET (Steam): cloud files, kept in SteamStandIn.StorageFolder per account. Not Valve's code; written from the game's calls.
using System;
using System.IO;

namespace Steamworks
{
	public static class SteamRemoteStorage
	{
		/// <summary>The file's path for the signed-in account, or null outside a session or for a bad name.</summary>
		static string PathOf(string pchFile, string call)
		{
			if (!SteamAPI.Ready(call) || string.IsNullOrEmpty(pchFile) || pchFile.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || Path.IsPathRooted(pchFile) || pchFile.Contains(".."))
			{
				return null;
			}
			return Path.Combine(Path.Combine(SteamStandIn.StorageFolder, SteamStandIn.AccountId.ToString()), pchFile);
		}

		public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
		{
			string path = PathOf(pchFile, "FileWrite");
			if (path == null || pvData == null || cubData < 0 || cubData > pvData.Length)
			{
				return false;
			}
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				using (var file = File.Create(path))
				{
					file.Write(pvData, 0, cubData);
				}
				return true;
			}
			catch (SystemException)
			{
				return false;
			}
		}

		/// <summary>Returns the number of bytes read.</summary>
		public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
		{
			string path = PathOf(pchFile, "FileRead");
			if (path == null || pvData == null || !File.Exists(path))
			{
				return 0;
			}
			try
			{
				using (var file = File.OpenRead(path))
				{
					int want = Math.Max(0, Math.Min(cubDataToRead, pvData.Length)), read = 0, n;
					while (read < want && (n = file.Read(pvData, read, want - read)) > 0)
					{
						read += n;
					}
					return read;
				}
			}
			catch (SystemException)
			{
				return 0;
			}
		}

		public static bool FileExists(string pchFile)
		{
			string path = PathOf(pchFile, "FileExists");
			return path != null && File.Exists(path);
		}

		public static int GetFileSize(string pchFile)
		{
			string path = PathOf(pchFile, "GetFileSize");
			return path != null && File.Exists(path) ? (int)new FileInfo(path).Length : 0;
		}
	}
}
