/*
 * Wraps Unity's high-level networking so one component can act as either a LAN server or a client
 * exchanging DataObject messages. StartServer listens on port and broadcasts that port through
 * discovery. StartClient listens for those broadcasts and connects using the broadcast payload as
 * the port. Connect, disconnect and custom messages go to ConnectEvent, DisconnectEvent and
 * MsgHandler on either side. Stopping either role also removes those listeners, so callers must
 * subscribe again before the next start.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class Network : MonoBehaviour {
    public class MyMsgType {
        /// <summary>
        /// Custom message type placed one above the built-in range so it can't collide with Unity's
        /// own message types.
        /// </summary>
        public static short MsgReceived = MsgType.Highest + 1;
    }

    public MyNetworkDiscovery discovery;
    private NetworkClient myClient;

    public int port = 4444;

    public UnityEvent ConnectEvent;
    public UnityEvent DisconnectEvent;
    public DataObjectMethod MsgHandler;

    public class DataObject : MessageBase {
        /// <summary>
        /// Static counter shared by every DataObject; Send stamps each outgoing message with the
        /// current value and then increments it.
        /// </summary>
        public static int lastID = 0;
        public int messageID = 0;
        public string[] args;
        public byte[] bytes;

        /// <summary>
        /// Write order must match Deserialize: packed ID, then the string array, then the byte
        /// array with its size.
        /// </summary>
        public override void Serialize(NetworkWriter writer) {
            writer.WritePackedUInt32((UInt32)messageID);
            Unity.GeneratedNetworkCode._WriteArrayString_None(writer, args);
            writer.WriteBytesFull(bytes);
        }

        public override void Deserialize(NetworkReader reader) {
            messageID = (int)reader.ReadPackedUInt32();
            args = Unity.GeneratedNetworkCode._ReadArrayString_None(reader);
            bytes = reader.ReadBytesAndSize();
        }
    }

    public delegate void DataObjectMethod(DataObject o);

    public void Send(byte[] bytes, params string[] args) {
        DataObject o = new DataObject();
        o.bytes = bytes;
        o.args = args;

        o.messageID = DataObject.lastID;
        DataObject.lastID++;

        // A connected client sends to its server; otherwise this instance is treated as the host
        // and sends to every connected client.
        if (myClient != null && myClient.isConnected) {
            myClient.Send(MyMsgType.MsgReceived, o);
        } else {
            NetworkServer.SendToAll(MyMsgType.MsgReceived, o);
        }
    }

    public void StartClient() {
        discovery.OnReceived = new MyNetworkDiscovery.NetworkDiscoveredMethod(ClientConnectToServer);
        discovery.Initialize();
        discovery.StartAsClient();
    }

    private void ClientConnectToServer(string address, string port) {
        // Discovery can report the same server again and again; a client is created only while
        // none exists.
        if (myClient != null) {
            return;
        }

        myClient = new NetworkClient();

        myClient.RegisterHandler(MsgType.Connect, OnConnected);
        myClient.RegisterHandler(MsgType.Disconnect, OnDisconnect);
        myClient.RegisterHandler(MyMsgType.MsgReceived, OnMsgReceived);

        myClient.Connect(address, int.Parse(port));
    }

    public void StopClient() {
        if (myClient != null) {
            myClient.Shutdown();
            myClient = null;
        }
        discovery.Stop();
        Clear();
    }

    private void Clear() {
        ConnectEvent.RemoveAllListeners();
        DisconnectEvent.RemoveAllListeners();
        MsgHandler = null;
    }

    public void StartServer() {
        NetworkServer.Listen(port);
        NetworkServer.RegisterHandler(MsgType.Connect, OnConnected);
        NetworkServer.RegisterHandler(MsgType.Disconnect, OnDisconnect);
        NetworkServer.RegisterHandler(MyMsgType.MsgReceived, OnMsgReceived);

        discovery.broadcastData = port.ToString();
        discovery.Initialize();
        discovery.StartAsServer();
    }

    public void StopServer() {
        NetworkServer.Shutdown();
        discovery.Stop();
        Clear();
    }

    private void OnMsgReceived(NetworkMessage netMsg) {
        DataObject o = netMsg.ReadMessage<DataObject>();
        if (MsgHandler != null) {
            MsgHandler(o);
        }
    }

    private void OnConnected(NetworkMessage netMsg) {
        ConnectEvent.Invoke();
    }

    private void OnDisconnect(NetworkMessage netMsg) {
        DisconnectEvent.Invoke();
    }
}
