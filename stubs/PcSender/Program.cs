using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace AacPc
{
    /// <summary>
    /// The PC sender: offers the picture files on its command line to the app's "from PC" import (ImportLAN), runs until
    /// the app, having answered, disconnects. Options: --port N (its TCP port, default 4444), --broadcast-port N (the app's
    /// discovery port, default 47777).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 4444, broadcastPort = 47777;
            var pictures = new List<(string, byte[])>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--broadcast-port") broadcastPort = int.Parse(args[++i]);
                else if (File.Exists(args[i])) pictures.Add((Path.GetFileNameWithoutExtension(args[i]), File.ReadAllBytes(args[i])));
                else { Console.Error.WriteLine("no such file or option: " + args[i]); return 2; }
            }
            if (pictures.Count == 0) { Console.Error.WriteLine("usage: PcSender [--port N] [--broadcast-port N] picture..."); return 2; }
            bool gone = false;
            using (var sender = new Sender(port, broadcastPort, pictures.ToArray()))
            {
                UnityEngine.Networking.NetworkServer.RegisterHandler(UnityEngine.Networking.MsgType.Disconnect, m =>
                {
                    Console.WriteLine("[pc] app disconnected");
                    gone = sender.Answer != null;
                });
                Console.WriteLine("[pc] waiting for the app on port " + port + " (broadcast on " + broadcastPort + ")");
                while (!gone) StandIn.Frame();
            }
            return 0;
        }
    }
}
