// Stands in for the PC program of the app's LAN import (ImportLAN): the PC's side, spoken with the engine's UNet types
// (the engine stand-in's UDP discovery and TCP server) as the app expects it: it broadcasts its port, asks the connected
// app with the number of pictures, and on "yes" sends each as ["data", name] + image bytes. It prints what it does.
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace AacPc
{
    public sealed class Sender : IDisposable
    {
        readonly GameObject go = new GameObject("PC");
        public string Answer;

        /// <summary>Listens on port and broadcasts it on broadcastPort (the app's discovery port); runs as the frames run.</summary>
        public Sender(int port, int broadcastPort, params (string name, byte[] image)[] pictures)
        {
            NetworkServer.Listen(port);
            NetworkServer.RegisterHandler(MsgType.Connect, m =>
            {
                Console.WriteLine("[pc] app connected; asking to import " + pictures.Length + " picture(s)");
                Send("Ask", pictures.Length.ToString());
            });
            NetworkServer.RegisterHandler(Network.MyMsgType.MsgReceived, m =>
            {
                Answer = m.ReadMessage<Network.DataObject>().args[0];
                Console.WriteLine("[pc] app answered: " + Answer);
                if (Answer == "yes")
                    foreach (var p in pictures)
                    {
                        Send(p.image, "data", p.name);
                        Console.WriteLine("[pc] sent " + p.name + " (" + p.image.Length + " bytes)");
                    }
            });
            var discovery = go.AddComponent<NetworkDiscovery>();
            discovery.broadcastPort = broadcastPort;
            discovery.broadcastData = port.ToString();
            discovery.Initialize();
            discovery.StartAsServer();
        }

        static void Send(params string[] args) { Send(null, args); }

        static void Send(byte[] bytes, params string[] args)
        {
            NetworkServer.SendToAll(Network.MyMsgType.MsgReceived, new Network.DataObject { args = args, bytes = bytes });
        }

        public void Dispose()
        {
            NetworkServer.Shutdown();
            UnityEngine.Object.Destroy(go);
        }
    }
}
