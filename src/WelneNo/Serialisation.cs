using System.IO;
using System.Xml.Serialization;
using Steamworks;

namespace WelneNo
{
	/// <summary>
	/// Reads and writes SavedData as XML, on disk or in Steam's remote storage.
	/// </summary>
	public static class Serialisation
	{
		private static readonly XmlSerializer serializer = new XmlSerializer(typeof(SavedData));

		/// <summary>A missing file gives a fresh SavedData.</summary>
		public static SavedData LoadDataFromDisk(string path)
		{
			if (!File.Exists(path))
			{
				return new SavedData();
			}
			using (FileStream stream = File.OpenRead(path))
			{
				return (SavedData)serializer.Deserialize(stream);
			}
		}

		public static void SaveDataToDisk(SavedData data, string path)
		{
			using (FileStream stream = File.Create(path))
			{
				serializer.Serialize(stream, data);
			}
		}

		/// <summary>read tells whether the cloud held the file; without it a fresh SavedData is returned.</summary>
		public static SavedData LoadDataFromSteamCloud(string fileName, out bool read)
		{
			read = false;
			if (!SteamRemoteStorage.FileExists(fileName))
			{
				return new SavedData();
			}
			byte[] data = new byte[SteamRemoteStorage.GetFileSize(fileName)];
			read = SteamRemoteStorage.FileRead(fileName, data, data.Length) == data.Length;
			if (!read)
			{
				return new SavedData();
			}
			using (MemoryStream stream = new MemoryStream(data))
			{
				return (SavedData)serializer.Deserialize(stream);
			}
		}

		public static bool SaveDataToSteamCloud(SavedData data, string fileName)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				serializer.Serialize(stream, data);
				byte[] bytes = stream.ToArray();
				return SteamRemoteStorage.FileWrite(fileName, bytes, bytes.Length);
			}
		}
	}
}
