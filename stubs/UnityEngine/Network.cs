// Stand-in of Unity's legacy networking (Network, NetworkView RPCs, MasterServer): game instances on one machine connect over TCP on 127.0.0.1; the master server's host list is a folder of files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public enum NetworkConnectionError { NoError = 0, ConnectionFailed = 15, AlreadyConnectedToServer = 16, TooManyConnectedPlayers = 18, CreateSocketOrThreadFailure = -2, IncorrectParameters = -3 }
	public enum RPCMode { Server = 0, Others = 1, All = 2, OthersBuffered = 5, AllBuffered = 6 }
	public enum MasterServerEvent { RegistrationFailedGameName = 0, RegistrationFailedGameType = 1, RegistrationFailedNoServer = 2, RegistrationSucceeded = 3, HostListReceived = 4 }

	public sealed class HostData
	{
		public string gameType { get; set; }
		public string gameName { get; set; }
		public string[] ip { get; set; }
		public int port { get; set; }
		public int playerLimit { get; set; }
	}

	public class NetworkView : Behaviour
	{
		// Arguments may be byte[], string, int, float or bool, as the game sends.
		public void RPC(string name, RPCMode mode, params object[] args)
		{
			// Buffered modes act as their plain ones here: nothing is kept for players who connect
			// later, unlike Unity.
			if (mode == RPCMode.Server ? Network.isServer : mode == RPCMode.All || mode == RPCMode.AllBuffered)
				Network.Dispatch(name, args);
			if (mode != RPCMode.Server || Network.isClient)
				Network.Send(name, args);
		}
	}

	public static class Network
	{
		internal static TcpListener sListener;
		static readonly List<TcpClient> sPeers = new List<TcpClient>();
		static int sMaxConnections;
		internal static string sRegisteredFile;

		public static bool isServer { get; private set; }
		public static bool isClient { get; private set; }
		/// <summary>
		/// Always false in this stub; Unity reports whether the machine has a public IP address.
		/// </summary>
		public static bool HavePublicAddress() { return false; }

		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
		{
			if (isServer || isClient)
				return NetworkConnectionError.AlreadyConnectedToServer;
			try
			{
				// The server listens on the loopback address only and useNat is ignored, so unlike
				// Unity no other machine can connect.
				sListener = new TcpListener(IPAddress.Loopback, listenPort);
				// A server started again at once takes its port back, as Unity's does, while the last run's connections close.
				sListener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				sListener.Start();
			}
			catch (SocketException e)
			{
				Debug.LogError("Failed to initialize network interface: " + e.Message);
				return NetworkConnectionError.CreateSocketOrThreadFailure;
			}
			sMaxConnections = connections;
			isServer = true;
			AppDomain.CurrentDomain.ProcessExit += delegate { Disconnect(); };
			TcpListener listener = sListener;
			new Thread(() => Accept(listener)) { IsBackground = true }.Start();
			Later.Post(() => Engine.Broadcast("OnServerInitialized"));
			return NetworkConnectionError.NoError;
		}

		static void Accept(TcpListener listener)
		{
			try
			{
				while (true)
				{
					TcpClient client = listener.AcceptTcpClient();
					lock (sPeers)
					{
						// A full server just closes the socket, so the client sees a connect and
						// then OnDisconnectedFromServer, not Unity's OnFailedToConnect with
						// TooManyConnectedPlayers.
						if (sPeers.Count >= sMaxConnections)
						{
							client.Close();
							continue;
						}
						// No OnPlayerConnected message is sent when a player joins, unlike Unity.
						sPeers.Add(client);
					}
					new Thread(() => Read(client)) { IsBackground = true }.Start();
				}
			}
			catch (Exception)
			{
				// The listener was stopped.
			}
		}

		public static NetworkConnectionError Connect(HostData hostData) { return Connect(hostData.ip != null && hostData.ip.Length > 0 ? hostData.ip[0] : "127.0.0.1", hostData.port); }
		public static NetworkConnectionError Connect(string IP, int remotePort)
		{
			if (isServer || isClient)
				return NetworkConnectionError.AlreadyConnectedToServer;
			TcpClient client = new TcpClient();
			try
			{
				client.Connect(IP, remotePort);
			}
			catch (SocketException)
			{
				Later.Post(() => Engine.Broadcast("OnFailedToConnect", NetworkConnectionError.ConnectionFailed));
				return NetworkConnectionError.NoError;
			}
			lock (sPeers)
				sPeers.Add(client);
			isClient = true;
			new Thread(() => Read(client)) { IsBackground = true }.Start();
			Later.Post(() => Engine.Broadcast("OnConnectedToServer"));
			return NetworkConnectionError.NoError;
		}

		public static void Disconnect()
		{
			if (sListener != null)
				sListener.Stop();
			sListener = null;
			lock (sPeers)
			{
				foreach (TcpClient peer in sPeers)
					peer.Close();
				sPeers.Clear();
			}
			isServer = isClient = false;
			if (sRegisteredFile != null)
				File.Delete(sRegisteredFile);
			sRegisteredFile = null;
		}

		// One message: the method name, the argument count, then each argument after a type byte.
		internal static void Send(string name, object[] args)
		{
			MemoryStream buffer = new MemoryStream();
			BinaryWriter w = new BinaryWriter(buffer);
			w.Write(name);
			w.Write(args.Length);
			foreach (object a in args)
			{
				if (a is byte[]) { w.Write((byte)0); w.Write(((byte[])a).Length); w.Write((byte[])a); }
				else if (a is int) { w.Write((byte)1); w.Write((int)a); }
				else if (a is float) { w.Write((byte)2); w.Write((float)a); }
				else if (a is bool) { w.Write((byte)3); w.Write((bool)a); }
				else { w.Write((byte)4); w.Write(a == null ? "" : a.ToString()); }
			}
			byte[] message = buffer.ToArray();
			lock (sPeers)
				foreach (TcpClient peer in sPeers)
				{
					try
					{
						NetworkStream s = peer.GetStream();
						s.Write(BitConverter.GetBytes(message.Length), 0, 4);
						s.Write(message, 0, message.Length);
					}
					catch (Exception e) { Debug.LogWarning("RPC " + name + " not sent: " + e.Message); }
				}
		}

		static void Read(TcpClient peer)
		{
			try
			{
				BinaryReader r = new BinaryReader(peer.GetStream());
				while (true)
				{
					BinaryReader m = new BinaryReader(new MemoryStream(r.ReadBytes(r.ReadInt32())));
					string name = m.ReadString();
					object[] args = new object[m.ReadInt32()];
					for (int i = 0; i < args.Length; i++)
					{
						switch (m.ReadByte())
						{
							case 0: args[i] = m.ReadBytes(m.ReadInt32()); break;
							case 1: args[i] = m.ReadInt32(); break;
							case 2: args[i] = m.ReadSingle(); break;
							case 3: args[i] = m.ReadBoolean(); break;
							default: args[i] = m.ReadString(); break;
						}
					}
					Later.PostFromThread(() => Dispatch(name, args));
				}
			}
			catch (Exception)
			{
				lock (sPeers)
					sPeers.Remove(peer);
				Later.PostFromThread(() => Engine.Broadcast(isServer ? "OnPlayerDisconnected" : "OnDisconnectedFromServer"));
			}
		}

		// Calls the [RPC] method of that name on the scripts beside every NetworkView.
		internal static void Dispatch(string name, object[] args)
		{
			// Every NetworkView in the scene gets the call, unlike Unity, which calls only the
			// scripts on the matching NetworkView.
			foreach (NetworkView view in (NetworkView[])Object.FindObjectsOfType(typeof(NetworkView)))
				foreach (MonoBehaviour b in view.GetComponents<MonoBehaviour>())
				{
					MethodInfo method = null;
					for (Type t = b.GetType(); t != null && method == null; t = t.BaseType)
						method = Array.Find(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
							m => m.Name == name && m.GetParameters().Length == args.Length && m.IsDefined(typeof(RPC), false));
					if (method == null)
						continue;
					try { method.Invoke(b, args); }
					catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
				}
		}
	}

	public static class MasterServer
	{
		static HostData[] sHosts = new HostData[0];

		// The stand-in's master server: one file a registered host, named after its port, holding its game name.
		static string Folder(string gameTypeName)
		{
			string folder = Path.Combine(Path.GetTempPath(), "unity-masterserver", gameTypeName);
			Directory.CreateDirectory(folder);
			return folder;
		}

		public static void RegisterHost(string gameTypeName, string gameName)
		{
			if (!Network.isServer)
			{
				Later.Post(() => Engine.Broadcast("OnMasterServerEvent", MasterServerEvent.RegistrationFailedNoServer));
				return;
			}
			Network.sRegisteredFile = Path.Combine(Folder(gameTypeName), ((IPEndPoint)Network.sListener.LocalEndpoint).Port.ToString());
			File.WriteAllText(Network.sRegisteredFile, gameName);
			Later.Post(() => Engine.Broadcast("OnMasterServerEvent", MasterServerEvent.RegistrationSucceeded));
		}

		public static void RequestHostList(string gameTypeName)
		{
			List<HostData> hosts = new List<HostData>();
			foreach (string file in Directory.GetFiles(Folder(gameTypeName)))
			{
				int port;
				if (!int.TryParse(Path.GetFileName(file), out port))
					continue;
				hosts.Add(new HostData { gameType = gameTypeName, gameName = File.ReadAllText(file), ip = new[] { "127.0.0.1" }, port = port, playerLimit = 2 });
			}
			sHosts = hosts.ToArray();
			Later.Post(() => Engine.Broadcast("OnMasterServerEvent", MasterServerEvent.HostListReceived));
		}

		public static HostData[] PollHostList() { return sHosts; }
	}
}
