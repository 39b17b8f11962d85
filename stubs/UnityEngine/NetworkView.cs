// Stand-in for Unity's legacy networking (NetworkView, NetworkViewID, NetworkPlayer, NetworkMessageInfo): RPCs run on this process only.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public struct NetworkPlayer
	{
		internal int index;

		internal NetworkPlayer(int index) { this.index = index; }

		public string ipAddress { get { return Network.LocalAddress; } }
		public string externalIP { get { return Network.LocalAddress; } }

		public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a.index == b.index; }
		public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a.index != b.index; }
		public override bool Equals(object other) { return other is NetworkPlayer && ((NetworkPlayer)other).index == index; }
		public override int GetHashCode() { return index.GetHashCode(); }
		public override string ToString() { return index.ToString(); }
	}

	public struct NetworkViewID
	{
		int id;
		NetworkPlayer creator;

		internal NetworkViewID(int id, NetworkPlayer owner) { this.id = id; creator = owner; }

		public static NetworkViewID unassigned { get { return default(NetworkViewID); } }
		public bool isMine { get { return creator == Network.player; } }
		public NetworkPlayer owner { get { return creator; } }

		public static bool operator ==(NetworkViewID a, NetworkViewID b) { return a.id == b.id; }
		public static bool operator !=(NetworkViewID a, NetworkViewID b) { return a.id != b.id; }
		public override bool Equals(object other) { return other is NetworkViewID && ((NetworkViewID)other).id == id; }
		public override int GetHashCode() { return id; }
		public override string ToString() { return id == 0 ? "Unassigned" : "AllocatedID: " + id; }
	}

	public struct NetworkMessageInfo
	{
		NetworkPlayer from;
		double stamp;

		internal NetworkMessageInfo(NetworkPlayer sender, double timestamp)
		{
			from = sender; stamp = timestamp;
		}

		public NetworkPlayer sender { get { return from; } }
		public double timestamp { get { return stamp; } }
	}

	public partial class NetworkView
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

		public NetworkViewID viewID { get; set; }
		public int group { get; set; }
		public NetworkStateSynchronization stateSynchronization { get; set; }
		public bool isMine { get { return viewID.isMine; } }

		public static NetworkView Find(NetworkViewID viewID)
		{
			foreach (Object found in Object.FindObjectsOfType(typeof(NetworkView)))
			{
				NetworkView view = (NetworkView)found;
				if (view.viewID == viewID)
					return view;
			}
			return null;
		}

		// Runs the call here when this process is among the receivers; calls meant for other machines are dropped.
		public void RPC(string name, RPCMode mode, params object[] args)
		{
			if (Network.peerType == NetworkPeerType.Disconnected || Network.peerType == NetworkPeerType.Connecting)
			{
				Debug.LogError("Can't send RPC function since no connection was started.");
				return;
			}
			if (!Network.IsSendingEnabled(group))
				return;
			if (mode != RPCMode.Server ? Network.connections.Length > 0 : !Network.isServer)
				Network.SentAway(default(NetworkPlayer), mode, name, args);
			if (mode == RPCMode.All || mode == RPCMode.AllBuffered || (mode == RPCMode.Server && Network.isServer))
				Call(name, args);
		}

		public void RPC(string name, NetworkPlayer target, params object[] args)
		{
			if (Network.peerType == NetworkPeerType.Disconnected || Network.peerType == NetworkPeerType.Connecting)
			{
				Debug.LogError("Can't send RPC function since no connection was started.");
				return;
			}
			if (Network.IsSendingEnabled(group) && target == Network.player)
				Call(name, args);
			else if (Network.IsSendingEnabled(target, group) && Array.IndexOf(Network.connections, target) >= 0)
				Network.SentAway(target, null, name, args);
		}

		internal void Receive(NetworkPlayer sender, string name, object[] args) { Call(name, args, sender); }

		void Call(string name, object[] args) { Call(name, args, Network.player); }

		void Call(string name, object[] args, NetworkPlayer sender)
		{
			NetworkMessageInfo info = new NetworkMessageInfo(sender, Network.time);
			bool found = false;
			foreach (MonoBehaviour behaviour in gameObject.GetComponents<MonoBehaviour>())
			{
				MethodInfo method = FindMethod(behaviour.GetType(), name);
				if (method == null)
					continue;
				found = true;
				ParameterInfo[] parameters = method.GetParameters();
				object[] callArgs = args ?? new object[0];
				if (parameters.Length == callArgs.Length + 1 && parameters[parameters.Length - 1].ParameterType == typeof(NetworkMessageInfo))
				{
					callArgs = new object[callArgs.Length + 1];
					Array.Copy(args, callArgs, args.Length);
					callArgs[args.Length] = info;
				}
				Run(method, behaviour, callArgs);
			}
			if (!found)
				Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to '" + gameObject.name + "'");
		}

		static MethodInfo FindMethod(Type type, string name)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
			MethodInfo method;
			if (methods.TryGetValue(key, out method))
				return method;
			for (Type t = type; t != null && method == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Flags | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name)
					{
						method = m;
						break;
					}
				}
			}
			methods[key] = method;
			return method;
		}

		// Calls a Unity message on one behaviour: with the arguments, or with none when the method takes none.
		internal static void Invoke(MonoBehaviour behaviour, string name, object[] args)
		{
			if (behaviour == null)
				return;
			MethodInfo method = FindMethod(behaviour.GetType(), name);
			if (method == null)
				return;
			int count = method.GetParameters().Length;
			if (count == args.Length)
				Run(method, behaviour, args);
			else if (count == 0)
				Run(method, behaviour, null);
		}

		static void Run(MethodInfo method, object target, object[] args)
		{
			try
			{
				method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}
	}
}
