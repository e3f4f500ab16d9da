// Stand-in for the engine's legacy UNet high-level client and server (UnityEngine.Networking.NetworkClient,
// NetworkServer): real TCP; each message is framed as [int32 length][int16 msgType][payload]. Sockets are read
// on background tasks and every handler (Connect, Disconnect, messages) runs on the main thread through
// StandIn.Post, as the engine dispatches them from its frame loop.

namespace UnityEngine.Networking
{
	using System;
	using System.Collections.Generic;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading.Tasks;

	/// <summary>One TCP connection of the stand-in: background reading, framed sending.</summary>
	internal class NetLink
	{
		private readonly TcpClient tcp;
		private readonly NetworkStream stream;
		private readonly object sendLock = new object();
		private volatile bool closed;

		internal NetLink(TcpClient tcp)
		{
			this.tcp = tcp;
			tcp.NoDelay = true;
			stream = tcp.GetStream();
		}

		/// <summary>Reads frames until the connection ends; both callbacks run on the main thread.</summary>
		internal void Start(Action<short, byte[]> onMessage, Action onClosed)
		{
			Task.Run(async () =>
			{
				try
				{
					byte[] head = new byte[4];
					while (!closed)
					{
						if (!await ReadExact(head, 4))
							break;
						int length = BitConverter.ToInt32(head, 0);
						if (length < 2)
							break;
						byte[] frame = new byte[length];
						if (!await ReadExact(frame, length))
							break;
						short type = BitConverter.ToInt16(frame, 0);
						byte[] payload = new byte[length - 2];
						Buffer.BlockCopy(frame, 2, payload, 0, payload.Length);
						StandIn.Post(() => { if (!closed) onMessage(type, payload); });
					}
				}
				catch (Exception)
				{
				}
				StandIn.Post(() =>
				{
					if (closed)
						return;
					Close();
					onClosed();
				});
			});
		}

		private async Task<bool> ReadExact(byte[] buffer, int count)
		{
			int read = 0;
			while (read < count)
			{
				int n = await stream.ReadAsync(buffer, read, count - read);
				if (n <= 0)
					return false;
				read += n;
			}
			return true;
		}

		internal bool Send(short msgType, MessageBase msg)
		{
			NetworkWriter writer = new NetworkWriter();
			msg.Serialize(writer);
			byte[] payload = writer.ToArray();
			byte[] frame = new byte[6 + payload.Length];
			BitConverter.GetBytes(payload.Length + 2).CopyTo(frame, 0);
			BitConverter.GetBytes(msgType).CopyTo(frame, 4);
			Buffer.BlockCopy(payload, 0, frame, 6, payload.Length);
			lock (sendLock)
			{
				if (closed)
					return false;
				try
				{
					stream.Write(frame, 0, frame.Length);
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}
		}

		internal void Close()
		{
			closed = true;
			try
			{
				tcp.Close();
			}
			catch (Exception)
			{
			}
		}

		internal static void Invoke(Dictionary<short, NetworkMessageDelegate> handlers, short msgType, byte[] payload)
		{
			NetworkMessageDelegate handler;
			if (!handlers.TryGetValue(msgType, out handler))
			{
				if (msgType != MsgType.Connect && msgType != MsgType.Disconnect)
					Debug.LogError("Unknown message ID " + msgType);
				return;
			}
			// The message carries no connection object, so a server handler cannot tell which
			// client sent it and can only answer through SendToAll; in UNet the message's conn
			// identifies the sender.
			NetworkMessage msg = new NetworkMessage();
			msg.msgType = msgType;
			msg.reader = new NetworkReader(payload);
			handler(msg);
		}
	}

	public class NetworkClient
	{
		private readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
		private NetLink link;
		private object attempt;
		private bool connected;

		public bool isConnected
		{
			get { return connected; }
		}

		public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
		{
			handlers[msgType] = handler;
		}

		public void Connect(string serverIp, int serverPort)
		{
			object current = new object();
			attempt = current;
			Task.Run(async () =>
			{
				TcpClient tcp = new TcpClient();
				try
				{
					await tcp.ConnectAsync(serverIp, serverPort);
				}
				catch (Exception)
				{
					tcp.Close();
					// As the engine: a failed connect is reported as a disconnect.
					StandIn.Post(() =>
					{
						if (attempt == current)
							NetLink.Invoke(handlers, MsgType.Disconnect, null);
					});
					return;
				}
				StandIn.Post(() =>
				{
					if (attempt != current)
					{
						tcp.Close();
						return;
					}
					NetLink l = new NetLink(tcp);
					link = l;
					connected = true;
					NetLink.Invoke(handlers, MsgType.Connect, null);
					l.Start((type, payload) => NetLink.Invoke(handlers, type, payload), () =>
					{
						if (link != l)
							return;
						connected = false;
						link = null;
						NetLink.Invoke(handlers, MsgType.Disconnect, null);
					});
				});
			});
		}

		public bool Send(short msgType, MessageBase msg)
		{
			if (!connected || link == null)
			{
				Debug.LogError("NetworkClient Send when not connected to a server");
				return false;
			}
			return link.Send(msgType, msg);
		}

		public void Shutdown()
		{
			attempt = null;
			connected = false;
			if (link != null)
			{
				link.Close();
				link = null;
			}
		}
	}

	public sealed class NetworkServer
	{
		private static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
		private static readonly List<NetLink> connections = new List<NetLink>();
		private static TcpListener listener;

		private NetworkServer()
		{
		}

		public static bool Listen(int serverPort)
		{
			StopListening();
			TcpListener l = new TcpListener(IPAddress.Any, serverPort);
			try
			{
				l.Start();
			}
			catch (SocketException)
			{
				Debug.LogError("StartServer listen failed.");
				return false;
			}
			listener = l;
			Task.Run(async () =>
			{
				while (true)
				{
					TcpClient tcp;
					try
					{
						tcp = await l.AcceptTcpClientAsync();
					}
					catch (Exception)
					{
						return;
					}
					StandIn.Post(() =>
					{
						if (listener != l)
						{
							tcp.Close();
							return;
						}
						NetLink link = new NetLink(tcp);
						connections.Add(link);
						NetLink.Invoke(handlers, MsgType.Connect, null);
						link.Start((type, payload) => NetLink.Invoke(handlers, type, payload), () =>
						{
							if (!connections.Remove(link))
								return;
							NetLink.Invoke(handlers, MsgType.Disconnect, null);
						});
					});
				}
			});
			return true;
		}

		public static void RegisterHandler(short msgType, NetworkMessageDelegate handler)
		{
			handlers[msgType] = handler;
		}

		public static bool SendToAll(short msgType, MessageBase msg)
		{
			bool result = true;
			foreach (NetLink link in connections.ToArray())
				result &= link.Send(msgType, msg);
			return result;
		}

		public static void Shutdown()
		{
			StopListening();
			foreach (NetLink link in connections)
				link.Close();
			connections.Clear();
			handlers.Clear();
		}

		private static void StopListening()
		{
			if (listener != null)
			{
				listener.Stop();
				listener = null;
			}
		}
	}
}
