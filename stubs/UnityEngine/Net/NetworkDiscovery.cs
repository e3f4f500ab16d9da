// Stand-in for the engine's legacy UNet LAN discovery component (UnityEngine.Networking.NetworkDiscovery):
// real UDP. The server sends broadcastData every broadcastInterval ms to the broadcast address on broadcastPort
// (to 127.0.0.1 when the host has no broadcast route); the client listens on broadcastPort and gets
// OnReceivedBroadcast(senderAddress, data) on the main thread (StandIn.Post). A datagram is
// [int32 key][int32 version][int32 subversion][data as UTF-16], and clients ignore other keys/versions.

namespace UnityEngine.Networking
{
	using System;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using System.Threading;
	using System.Threading.Tasks;

	public class NetworkDiscovery : MonoBehaviour
	{
		private const int MaxBroadcastMsgSize = 1024;

		[SerializeField] private int m_BroadcastPort = 47777;
		[SerializeField] private int m_BroadcastKey = 2222;
		[SerializeField] private int m_BroadcastVersion = 1;
		[SerializeField] private int m_BroadcastSubVersion = 1;
		[SerializeField] private int m_BroadcastInterval = 1000;
		[SerializeField] private string m_BroadcastData = "HELLO";

		private byte[] msgOut;
		private bool initialized;
		private bool running;
		private UdpClient socket;
		private CancellationTokenSource stop;

		public int broadcastPort
		{
			get { return m_BroadcastPort; }
			set { m_BroadcastPort = value; }
		}

		public string broadcastData
		{
			get { return m_BroadcastData; }
			set
			{
				m_BroadcastData = value;
				msgOut = Encoding.Unicode.GetBytes(m_BroadcastData ?? string.Empty);
			}
		}

		public bool Initialize()
		{
			if ((m_BroadcastData ?? string.Empty).Length >= MaxBroadcastMsgSize)
			{
				Debug.LogError("NetworkDiscovery Initialize - data too large. max is " + MaxBroadcastMsgSize);
				return false;
			}
			msgOut = Encoding.Unicode.GetBytes(m_BroadcastData ?? string.Empty);
			initialized = true;
			DontDestroyOnLoad(gameObject);
			return true;
		}

		public bool StartAsClient()
		{
			if (running)
			{
				Debug.LogWarning("NetworkDiscovery StartAsClient already started");
				return false;
			}
			if (!initialized)
			{
				Debug.LogError("NetworkDiscovery StartAsClient, NetworkDiscovery is not initialized");
				return false;
			}
			UdpClient udp;
			try
			{
				udp = new UdpClient();
				udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				udp.EnableBroadcast = true;
				udp.Client.Bind(new IPEndPoint(IPAddress.Any, m_BroadcastPort));
			}
			catch (SocketException)
			{
				Debug.LogError("NetworkDiscovery StartAsClient - addHost failed");
				return false;
			}
			Begin(udp);
			int key = m_BroadcastKey, version = m_BroadcastVersion, subVersion = m_BroadcastSubVersion;
			CancellationToken token = stop.Token;
			Task.Run(async () =>
			{
				while (!token.IsCancellationRequested)
				{
					UdpReceiveResult r;
					try
					{
						r = await udp.ReceiveAsync(token);
					}
					catch (Exception)
					{
						return;
					}
					byte[] b = r.Buffer;
					if (b.Length < 12 || BitConverter.ToInt32(b, 0) != key || BitConverter.ToInt32(b, 4) != version
						|| BitConverter.ToInt32(b, 8) != subVersion)
						continue;
					string from = r.RemoteEndPoint.Address.ToString();
					string data = Encoding.Unicode.GetString(b, 12, b.Length - 12);
					StandIn.Post(() =>
					{
						if (socket == udp && this != null)
							OnReceivedBroadcast(from, data);
					});
				}
			});
			return true;
		}

		public bool StartAsServer()
		{
			if (running)
			{
				Debug.LogWarning("NetworkDiscovery StartAsServer already started");
				return false;
			}
			if (!initialized)
			{
				Debug.LogError("NetworkDiscovery StartAsServer, NetworkDiscovery is not initialized");
				return false;
			}
			UdpClient udp = new UdpClient();
			udp.EnableBroadcast = true;
			Begin(udp);
			byte[] packet = new byte[12 + msgOut.Length];
			BitConverter.GetBytes(m_BroadcastKey).CopyTo(packet, 0);
			BitConverter.GetBytes(m_BroadcastVersion).CopyTo(packet, 4);
			BitConverter.GetBytes(m_BroadcastSubVersion).CopyTo(packet, 8);
			msgOut.CopyTo(packet, 12);
			int port = m_BroadcastPort;
			int interval = Math.Max(1, m_BroadcastInterval);
			CancellationToken token = stop.Token;
			Task.Run(async () =>
			{
				while (!token.IsCancellationRequested)
				{
					try
					{
						udp.Send(packet, packet.Length, new IPEndPoint(IPAddress.Broadcast, port));
					}
					catch (SocketException)
					{
						try
						{
							udp.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, port));
						}
						catch (Exception)
						{
						}
					}
					catch (Exception)
					{
						return;
					}
					try
					{
						await Task.Delay(interval, token);
					}
					catch (Exception)
					{
						return;
					}
				}
			});
			return true;
		}

		private void Begin(UdpClient udp)
		{
			socket = udp;
			stop = new CancellationTokenSource();
			running = true;
		}

		public void StopBroadcast()
		{
			if (!initialized)
			{
				Debug.LogError("NetworkDiscovery StopBroadcast not initialized");
				return;
			}
			if (!running)
			{
				Debug.LogWarning("NetworkDiscovery StopBroadcast not started");
				return;
			}
			Release();
		}

		private void Release()
		{
			running = false;
			if (stop != null)
				stop.Cancel();
			if (socket != null)
				socket.Close();
			socket = null;
		}

		private void OnDestroy()
		{
			if (running)
				Release();
		}

		public virtual void OnReceivedBroadcast(string fromAddress, string data)
		{
		}
	}
}
