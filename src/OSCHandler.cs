/*
 * Keeps a registry of named OSC clients and servers behind a lazily created singleton, pairing
 * each with a rolling text log and the matching messages or packets. Callers reach it through
 * Instance and call Init to open the "Out" client. SendMessageToClient then finds a client by id,
 * records the message and transmits it, while UpdateLogs polls each server's last received packet.
 * Each log and its message or packet list stay in step, index for index, and are capped at 25
 * entries.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityOSC;
using System;
using System.Net;

public class OSCHandler : MonoBehaviour
{
    private const int _loglength = 25;
    private static OSCHandler _instance;

    // Serializable clients and servers container
    private Dictionary<string, ClientLog> _clients = new Dictionary<string, ClientLog>();
    private Dictionary<string, ServerLog> _servers = new Dictionary<string, ServerLog>();

    private OSCHandler() { }

    /// <summary>
    /// Builds a new GameObject carrying this component on first access, or after OnApplicationQuit
    /// has cleared the field, so the getter never returns null.
    /// </summary>
    public static OSCHandler Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("OSCHandler");
                _instance = go.AddComponent<OSCHandler>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Opens the "Out" client to the loopback address on port 9001; a second call on the same
    /// instance throws, because CreateClient registers the id with Dictionary.Add.
    /// </summary>
    public void Init()
    {
        CreateClient("Out", IPAddress.Parse("127.0.0.1"), 9001);
        Debug.Log("OSCHandler initialized.");
    }

    public Dictionary<string, ClientLog> Clients { get { return _clients; } }
    public Dictionary<string, ServerLog> Servers { get { return _servers; } }

    void OnApplicationQuit()
    {
        // Close communications withy every clients and servers
        foreach (KeyValuePair<string, ClientLog> client in _clients)
            _clients[client.Key].client.Close();

        foreach (KeyValuePair<string, ServerLog> server in _servers)
            _servers[server.Key].server.Close();

        _instance = null;
    }

    // Create an OSC client
    public void CreateClient(string clientId, IPAddress destination, int port)
    {
        // A duplicate clientId makes _clients.Add throw, so each id can be registered only once.
        ClientLog log = new ClientLog();
        log.client = new OSCClient(destination, port);
        log.log = new List<string>();
        log.messages = new List<OSCMessage>();
        _clients.Add(clientId, log);

        // Send init OSC message
        const string address = "/test/alive/";
        OSCMessage message = new OSCMessage(address, destination.ToString()); // Send client IP as test value
        message.Append<int>(port);
        message.Append<string>("OK");
        _clients[clientId].log.Add(DateTime.UtcNow.ToString() + "." + FormatMilliseconds(DateTime.Now.Millisecond) + " : " + address + " " + DataToString(message.Data));
        _clients[clientId].messages.Add(message);
        _clients[clientId].client.Send(message);
    }

    // Create an OSC server
    public void CreateServer(string serverId, int port)
    {
        OSCServer server = new OSCServer(port);
        // Received packets are logged separately: UpdateLogs polls LastReceivedPacket rather than
        // relying on this handler.
        server.PacketReceivedEvent += OnPacketReceived;

        ServerLog log = new ServerLog();
        log.server = server;
        log.log = new List<string>();
        log.packets = new List<OSCPacket>();
        _servers.Add(serverId, log);
    }

    void OnPacketReceived(OSCServer server, OSCPacket packet)
    {
    }

    // Send a message to the given OSC client
    public void SendMessageToClient<T>(string clientId, string address, T value)
    {
        // Wraps the single value in a List<object> and forwards it, so the list overload runs with
        // T as object.
        List<object> values = new List<object>();
        values.Add(value);
        SendMessageToClient<object>(clientId, address, values);
    }
    public void SendMessageToClient<T>(string clientId, string address, List<T> values)
    {
        if (_clients.ContainsKey(clientId))
        {
            // Create OSC message
            OSCMessage message = new OSCMessage(address);
            foreach (T value in values)
                message.Append<T>(value);

            // Maintain log of 25 elements max
            if (_clients[clientId].log.Count < _loglength)
            {
                _clients[clientId].log.Add(DateTime.UtcNow.ToString() + "." + FormatMilliseconds(DateTime.Now.Millisecond) + " : " + address + " " + DataToString(message.Data));
                _clients[clientId].messages.Add(message);
            }
            else
            {
                // At the cap the oldest entry of both lists is dropped first, so after the 26th
                // send, entries 2 to 26 remain.
                _clients[clientId].log.RemoveAt(0);
                _clients[clientId].messages.RemoveAt(0);
                _clients[clientId].log.Add(DateTime.UtcNow.ToString() + "." + FormatMilliseconds(DateTime.Now.Millisecond) + " : " + address + " " + DataToString(message.Data));
                _clients[clientId].messages.Add(message);
            }

            // Send OSC message
            _clients[clientId].client.Send(message);
        }
        else
        {
            Debug.LogError(String.Format("Can't send OSC messages to {0}. Client doesn't exist.", clientId));
        }
    }

    // Update OSC logs
    public void UpdateLogs()
    {
        // Servers that have not yet received anything are skipped.
        foreach (KeyValuePair<string, ServerLog> pair in _servers)
        {
            if (_servers[pair.Key].server.LastReceivedPacket != null)
            {
                // The first packet seen for a server is stored without a timestamp check, and the
                // break then ends this whole pass, so the remaining servers wait for the next
                // call.
                if (_servers[pair.Key].log.Count == 0)
                {
                    _servers[pair.Key].packets.Add(_servers[pair.Key].server.LastReceivedPacket);
                    _servers[pair.Key].log.Add(DateTime.UtcNow.ToString() + "." + FormatMilliseconds(DateTime.Now.Millisecond) + " : " + _servers[pair.Key].server.LastReceivedPacket.Address + " " + DataToString(_servers[pair.Key].server.LastReceivedPacket.Data));
                    break;
                }
                // A packet counts as new only if its TimeStamp differs from that of the last
                // stored packet, so polling the same packet again adds nothing.
                if (_servers[pair.Key].server.LastReceivedPacket.TimeStamp != _servers[pair.Key].packets[_servers[pair.Key].packets.Count - 1].TimeStamp)
                {
                    // A count above 24 means the lists hold 25, so the oldest pair is removed
                    // before appending.
                    if (_servers[pair.Key].log.Count > _loglength-1)
                    {
                        _servers[pair.Key].log.RemoveAt(0);
                        _servers[pair.Key].packets.RemoveAt(0);
                    }
                    _servers[pair.Key].packets.Add(_servers[pair.Key].server.LastReceivedPacket);
                    _servers[pair.Key].log.Add(DateTime.UtcNow.ToString() + "." + FormatMilliseconds(DateTime.Now.Millisecond) + " : " + _servers[pair.Key].server.LastReceivedPacket.Address + " " + DataToString(_servers[pair.Key].server.LastReceivedPacket.Data));
                }
            }
        }
    }

    /// <summary>
    /// The dictionary indexer returns a copy of this struct, but the copy shares the same lists, so
    /// Add and RemoveAt through it change the stored logs.
    /// </summary>
    [Serializable]
    public struct ClientLog
    {
        public OSCClient client;
        public List<string> log;
        public List<OSCMessage> messages;
    }

    [Serializable]
    public struct ServerLog
    {
        public OSCServer server;
        public List<string> log;
        public List<OSCPacket> packets;
    }

    // Convert a list of OSC elements into a readable string
    string DataToString(List<object> data)
    {
        // Joins each item's ToString with a trailing space and ends with a newline, e.g. [9001,
        // "OK"] gives "9001 OK \n".
        string str = string.Empty;
        for (int i = 0; i < data.Count; i++)
        {
            str += data[i].ToString() + " ";
        }
        return str + "\n";
    }

    // Convert and format millisecond values to string
    private string FormatMilliseconds(int milliseconds)
    {
        // Left-pads to three digits: 7 becomes "007", 45 becomes "045", 123 stays "123".
        if (milliseconds < 100)
        {
            if (milliseconds < 10)
            {
                return "00" + milliseconds.ToString();
            }
            return "0" + milliseconds.ToString();
        }
        return milliseconds.ToString();
    }
}
