// Stand-in for UnityOSC's server: receives and decodes OSC messages over UDP. Not the library's code; written from the game's calls.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityOSC
{
	public class OSCServer
	{
		readonly UdpClient udp;
		readonly Thread thread;
		volatile bool running = true;
		volatile OSCPacket last;
		long lastStamp;

		/// <summary>Raised on the receiving thread for each decoded packet.</summary>
		public event Action<OSCServer, OSCPacket> PacketReceivedEvent;

		/// <summary>Listens on 127.0.0.1:port.</summary>
		public OSCServer(int port)
		{
			udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
			thread = new Thread(Receive) { IsBackground = true, Name = "OSCServer " + port };
			thread.Start();
		}

		public OSCPacket LastReceivedPacket { get { return last; } }

		void Receive()
		{
			IPEndPoint from = null;
			while (running)
			{
				byte[] bytes;
				try
				{
					bytes = udp.Receive(ref from);
				}
				catch (SocketException)
				{
					continue;
				}
				catch (ObjectDisposedException)
				{
					break;
				}
				OSCPacket packet = OSCMessage.Unpack(bytes);
				if (packet == null)
					continue;
				// Kept strictly increasing so two packets never share a stamp.
				lastStamp = Math.Max(DateTime.UtcNow.Ticks, lastStamp + 1);
				packet.TimeStamp = lastStamp;
				last = packet;
				PacketReceivedEvent?.Invoke(this, packet);
			}
		}

		/// <summary>Closes the socket and waits for the receiving thread to end (unless called from it).</summary>
		public void Close()
		{
			running = false;
			udp.Close();
			if (Thread.CurrentThread != thread)
				thread.Join();
		}
	}
}
