/*
 * Exercises an OSC handler over loopback UDP. A server on port 9001 receives what the handler's
 * clients send, starting with the "/test/alive/" announcement that Init emits. The tests read
 * packets back from the server's last packet, its log and a packet event. Received packets reach
 * the logs only through UpdateLogs, so every log assertion follows explicit calls to it. WaitFor
 * bridges the receiver thread, and every test ends in Application.Quit, which the first test also
 * checks closes the client, frees the port and replaces the singleton.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityOSC;
using WelneNo;
using Xunit;

/// <summary>
/// OSCHandler is a static singleton holding sockets: each test ends with Application.Quit, whose
/// OnApplicationQuit closes them and drops the instance, so the next test gets a fresh handler.
/// </summary>
public class LightsTests : World
{
	// UDP arrives on the server's thread: poll, for at most two seconds.
	static bool WaitFor(Func<bool> condition)
	{
		// Checks the condition first and times out only after more than 2000 ms, so a condition
		// that is already true returns without sleeping.
		Stopwatch watch = Stopwatch.StartNew();
		while (!condition())
		{
			if (watch.ElapsedMilliseconds > 2000)
			{
				return false;
			}
			Thread.Sleep(2);
		}
		return true;
	}

	// Mono binds its sockets with SO_REUSEADDR; a socket without it cannot bind a port still open.
	static bool PortFree(int port)
	{
		using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
		{
			socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
			try
			{
				// Binding succeeds only if nothing holds the port; the using block closes this
				// probe, so the probe never holds the port itself afterwards.
				socket.Bind(new IPEndPoint(IPAddress.Loopback, port));
				return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}
	}

	[Fact]
	public void HandlerAnnouncesItselfSendsLogsAndClosesOnQuit()
	{
		try
		{
			OSCHandler osc = OSCHandler.Instance;
			osc.CreateServer("In", 9001);
			OSCServer server = osc.Servers["In"].server;
			osc.Init();
			Assert.True(WaitFor(() => server.LastReceivedPacket != null));
			Assert.Equal("/test/alive/", server.LastReceivedPacket.Address);
			Assert.Equal(new object[] { "127.0.0.1", 9001, "OK" }, server.LastReceivedPacket.Data);
			// Called twice on purpose: the server log still has one entry, so a packet that is
			// already logged is not logged again.
			osc.UpdateLogs();
			osc.UpdateLogs();
			Assert.Single(osc.Servers["In"].log);
			Assert.Contains("/test/alive/ 127.0.0.1 9001 OK", osc.Servers["In"].log[0]);

			osc.SendMessageToClient("Out", "/lj/osc/5", 7);
			// Index 1 because the client log already holds an entry written during Init; it is
			// checked without waiting, so the client logs at send time.
			Assert.Contains("/lj/osc/5 7 ", osc.Clients["Out"].log[1]);
			Assert.True(WaitFor(() => server.LastReceivedPacket.Address == "/lj/osc/5"));
			Assert.Equal(new object[] { 7 }, server.LastReceivedPacket.Data);
			osc.UpdateLogs();
			osc.UpdateLogs();
			Assert.Equal(2, osc.Servers["In"].log.Count);
			Assert.Contains("/lj/osc/5 7 ", osc.Servers["In"].log[1]);

			OSCClient client = osc.Clients["Out"].client;
			Application.Quit();
			// After Quit the client's socket is disposed, the port can be bound without address
			// reuse, and Instance builds a new handler.
			Assert.Throws<ObjectDisposedException>(() => client.Send(new OSCMessage("/closed")));
			Assert.True(PortFree(9001));
			Assert.NotSame(osc, OSCHandler.Instance);
		}
		finally
		{
			// Quit runs here as well, so a failed assertion still releases port 9001 for the next
			// test.
			Application.Quit();
		}
	}

	[Fact]
	public void ClientLogKeepsTheLast25AndAnUnknownClientOnlyLogsAnError()
	{
		try
		{
			OSCHandler osc = OSCHandler.Instance;
			osc.Init();
			// Thirty sends against a cap of 25: the oldest five, values 0 to 4, are dropped
			// together with any earlier entry, so index 0 holds 5 and the last message holds 29.
			for (int i = 0; i < 30; i++)
			{
				osc.SendMessageToClient("Out", "/n", i);
			}
			OSCHandler.ClientLog log = osc.Clients["Out"];
			Assert.Equal(25, log.log.Count);
			Assert.Equal(25, log.messages.Count);
			Assert.Contains("/n 5 ", log.log[0]);
			Assert.Equal(new object[] { 29 }, log.messages[24].Data);

			// An unknown name reports an error that mentions it, creates no entry and leaves the
			// existing "Out" log untouched.
			osc.SendMessageToClient("Nobody", "/n", 30);
			Assert.Contains(errors, e => e.Contains("Nobody"));
			Assert.False(osc.Clients.ContainsKey("Nobody"));
			Assert.Contains("/n 29 ", log.log[24]);
		}
		finally
		{
			Application.Quit();
		}
	}

	[Fact]
	public void LightsControllerSendsBothLightsEveryFrame()
	{
		try
		{
			Dictionary<string, object> received = new Dictionary<string, object>();
			OSCHandler.Instance.CreateServer("Lights", 9001);
			OSCHandler.Instance.Servers["Lights"].server.PacketReceivedEvent += (server, packet) =>
			{
				lock (received)
				{
					// Runs on the server's thread, hence the lock; only the first argument of the
					// latest packet is kept for each address.
					received[packet.Address] = packet.Data[0];
				}
			};
			LightsController lights = Make<LightsController>("Lights");
			lights.light1_intensity = 0.5f;
			lights.light1_color = new Color(0.1f, 0.2f, 0.3f, 1f);
			lights.light2_intensity = 0.25f;
			lights.light2_color = new Color(0.7f, 0.8f, 0.9f, 1f);
			Frames(1);
			// Nine addresses: the announcement, then intensity, red, green and blue for each light
			// at 0–3 and 6–9; alpha is not among them.
			Dictionary<string, object> expected = new Dictionary<string, object>
			{
				{ "/test/alive/", "127.0.0.1" },
				{ "/lj/osc/0", 0.5f }, { "/lj/osc/1", 0.1f }, { "/lj/osc/2", 0.2f }, { "/lj/osc/3", 0.3f },
				{ "/lj/osc/6", 0.25f }, { "/lj/osc/7", 0.7f }, { "/lj/osc/8", 0.8f }, { "/lj/osc/9", 0.9f },
			};
			Assert.True(WaitFor(() => { lock (received) { return received.Count == expected.Count; } }));
			lock (received)
			{
				Assert.Equal(expected, received);
			}

			// Only the value changes and nothing else is called, so the arrival of 1f proves that
			// the controller sends again on the next frame.
			lights.light2_intensity = 1f;
			Frames(1);
			Assert.True(WaitFor(() => { lock (received) { return received["/lj/osc/6"].Equals(1f); } }));
		}
		finally
		{
			Application.Quit();
		}
	}
}
