// Stand-in for UnityOSC's client: sends OSC packets over UDP. Not the library's code; written from the game's calls.
using System.Net;
using System.Net.Sockets;

namespace UnityOSC
{
	public class OSCClient
	{
		readonly IPEndPoint target;
		readonly UdpClient udp;

		public OSCClient(IPAddress address, int port)
		{
			target = new IPEndPoint(address, port);
			udp = new UdpClient(address.AddressFamily);
		}

		// Unconnected sends: no listener at the target is not an error.
		public void Send(OSCPacket packet)
		{
			byte[] bytes = packet.Pack();
			udp.Send(bytes, bytes.Length, target);
		}

		public void Close()
		{
			udp.Close();
		}
	}
}
