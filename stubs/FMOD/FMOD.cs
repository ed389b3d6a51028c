// Stand-in for FMOD's low-level API (namespace FMOD): results, 3D attributes and sounds read from PCM WAV files. Makes no sound. Not FMOD's code; written from the game's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace FMOD
{
	public enum RESULT
	{
		OK,
		ERR_EVENT_NOTFOUND,
		ERR_FILE_NOTFOUND,
		ERR_FORMAT,
		ERR_INVALID_HANDLE,
		ERR_INVALID_PARAM
	}

	public enum MODE : uint
	{
		DEFAULT
	}

	public struct CREATESOUNDEXINFO
	{
	}

	public struct ATTRIBUTES_3D
	{
		public Vector3 position, forward, up;
	}

	/// <summary>The low-level system: makes sounds from files.</summary>
	public class System
	{
		internal System()
		{
		}

		/// <summary>Opens a PCM WAV file and keeps its length; a missing file or another format fails.</summary>
		public RESULT createSound(string name_or_data, MODE mode, ref CREATESOUNDEXINFO exinfo, out Sound sound)
		{
			sound = null;
			if (!File.Exists(name_or_data))
			{
				return RESULT.ERR_FILE_NOTFOUND;
			}
			float length;
			if (!WavLength(name_or_data, out length))
			{
				return RESULT.ERR_FORMAT;
			}
			sound = Sound.Make(length);
			return RESULT.OK;
		}

		static bool WavLength(string path, out float length)
		{
			length = 0f;
			try
			{
				using (BinaryReader r = new BinaryReader(File.OpenRead(path)))
				{
					Stream s = r.BaseStream;
					if (Tag(r) != "RIFF" || r.ReadUInt32() < 4 || Tag(r) != "WAVE")
					{
						return false;
					}
					bool pcm = false;
					uint byteRate = 0;
					while (s.Position + 8 <= s.Length)
					{
						string id = Tag(r);
						long size = Math.Min(r.ReadUInt32(), s.Length - s.Position), next = s.Position + size + (size & 1);
						if (id == "fmt ")
						{
							pcm = r.ReadUInt16() == 1;
							r.ReadBytes(6);
							byteRate = r.ReadUInt32();
						}
						else if (id == "data")
						{
							length = (float)size / byteRate;
							return pcm && byteRate > 0;
						}
						s.Position = next;
					}
				}
			}
			catch (EndOfStreamException)
			{
			}
			return false;
		}

		static string Tag(BinaryReader r) => Encoding.ASCII.GetString(r.ReadBytes(4));
	}

	/// <summary>A handle to a sound made by createSound; its length is kept until release.</summary>
	public class Sound
	{
		static readonly Dictionary<IntPtr, float> lengths = new Dictionary<IntPtr, float>();
		static int next;
		readonly IntPtr raw;

		public Sound(IntPtr raw)
		{
			this.raw = raw;
		}

		internal static Sound Make(float length)
		{
			IntPtr h = new IntPtr(++next);
			lengths[h] = length;
			return new Sound(h);
		}

		/// <summary>Seconds of a live sound, or null.</summary>
		internal static float? LengthOf(IntPtr raw) => lengths.TryGetValue(raw, out float l) ? l : (float?)null;

		public IntPtr getRaw() => raw;

		public RESULT release() => lengths.Remove(raw) ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
	}
}
