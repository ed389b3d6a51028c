// Stand-in for UnityOSC (OSC 1.0 messages): int/float/string arguments, encoding and decoding. Not the library's code; written from the game's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityOSC
{
	public abstract class OSCPacket
	{
		protected OSCPacket(string address)
		{
			Address = address;
		}

		public string Address { get; }
		public List<object> Data { get; } = new List<object>();
		/// <summary>Receive time in DateTime.UtcNow ticks (0 for packets built locally).</summary>
		public long TimeStamp { get; internal set; }

		internal abstract byte[] Pack();
	}

	public class OSCMessage : OSCPacket
	{
		public OSCMessage(string address) : base(address)
		{
		}

		public OSCMessage(string address, object value) : base(address)
		{
			Append(value);
		}

		/// <summary>Adds an argument; its runtime type (int, float or string) picks the OSC type.</summary>
		public void Append<T>(T value)
		{
			Tag(value);
			Data.Add(value);
		}

		static char Tag(object value)
		{
			if (value is int)
				return 'i';
			if (value is float)
				return 'f';
			if (value is string)
				return 's';
			throw new ArgumentException("OSC argument must be int, float or string: " + (value?.GetType().Name ?? "null"));
		}

		internal override byte[] Pack()
		{
			MemoryStream s = new MemoryStream();
			StringBuilder tags = new StringBuilder(",");
			foreach (object v in Data)
				tags.Append(Tag(v));
			WriteString(s, Address);
			WriteString(s, tags.ToString());
			foreach (object v in Data)
			{
				if (v is int n)
					WriteInt(s, n);
				else if (v is float f)
					WriteInt(s, BitConverter.ToInt32(BitConverter.GetBytes(f), 0));
				else
					WriteString(s, (string)v);
			}
			return s.ToArray();
		}

		/// <summary>Decodes one OSC message; null if the bytes are not a well-formed message (bundles included).</summary>
		internal static OSCMessage Unpack(byte[] b)
		{
			int i = 0;
			string address = ReadString(b, ref i);
			string tags = ReadString(b, ref i);
			if (address == null || !address.StartsWith("/") || tags == null || !tags.StartsWith(","))
				return null;
			OSCMessage m = new OSCMessage(address);
			for (int t = 1; t < tags.Length; t++)
			{
				if (tags[t] == 's')
				{
					string v = ReadString(b, ref i);
					if (v == null)
						return null;
					m.Data.Add(v);
					continue;
				}
				if (i + 4 > b.Length)
					return null;
				int n = b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];
				i += 4;
				if (tags[t] == 'i')
					m.Data.Add(n);
				else if (tags[t] == 'f')
					m.Data.Add(BitConverter.ToSingle(BitConverter.GetBytes(n), 0));
				else
					return null;
			}
			return m;
		}

		static void WriteInt(Stream s, int n)
		{
			s.WriteByte((byte)(n >> 24));
			s.WriteByte((byte)(n >> 16));
			s.WriteByte((byte)(n >> 8));
			s.WriteByte((byte)n);
		}

		// NUL-terminated, padded with NULs to a multiple of 4 bytes.
		static void WriteString(Stream s, string v)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(v);
			s.Write(bytes, 0, bytes.Length);
			do
				s.WriteByte(0);
			while (s.Length % 4 != 0);
		}

		static string ReadString(byte[] b, ref int i)
		{
			int end = i < b.Length ? Array.IndexOf(b, (byte)0, i) : -1;
			if (end < 0)
				return null;
			string v = Encoding.UTF8.GetString(b, i, end - i);
			i = (end + 4) & ~3;
			return v;
		}
	}
}
