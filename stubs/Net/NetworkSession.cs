// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net.NetworkSession: the session service, run in
// this one process. Sessions made by BeginCreate are listed process-wide; BeginFind finds the
// joinable ones of the type and properties asked for, and BeginJoin joins one. Each NetworkSession
// object is one machine: its own gamers are LocalNetworkGamers, the other machines' gamers are
// remote. A test plays a peer by joining a second session, with a gamer of its own, to the game's
// (BeginFind, BeginJoin) and calling its Update. The Begin* calls complete at once; End* does the work.
// GamerJoined is raised, as the game's lobby needs, for every gamer already in the session when a
// handler is added, and on Update for gamers who joined since. Safe to call from several threads.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
	public sealed class NetworkSession : IDisposable
	{
		// One session as the service sees it: the machines in it, the first the host.
		internal sealed class Room
		{
			public NetworkSessionType type;
			public int maxGamers, privateSlots;
			public int?[] properties;
			public NetworkSessionState state = NetworkSessionState.Lobby;
			public NetworkSession host;
			public readonly List<NetworkSession> machines = new List<NetworkSession>();

			public int OpenSlots(bool privateToo)
			{
				int open = maxGamers - (privateToo ? 0 : privateSlots);
				foreach (NetworkSession machine in machines)
					open -= machine.local.Count;
				return open;
			}
		}

		internal static readonly object sync = new object();
		static readonly List<Room> rooms = new List<Room>();
		static Room invitedRoom;

		readonly Room room;
		internal readonly NetworkMachine machine;
		readonly List<LocalNetworkGamer> local = new List<LocalNetworkGamer>();
		readonly List<NetworkGamer> remote = new List<NetworkGamer>();
		readonly List<NetworkGamer> all = new List<NetworkGamer>();
		// How this machine sees each gamer, by the gamer on its own machine (kept after it leaves).
		internal readonly Dictionary<LocalNetworkGamer, NetworkGamer> views = new Dictionary<LocalNetworkGamer, NetworkGamer>();
		// Told by other machines, applied on Update.
		readonly List<LocalNetworkGamer> joining = new List<LocalNetworkGamer>();
		readonly List<LocalNetworkGamer> leaving = new List<LocalNetworkGamer>();
		NetworkSessionEndReason? endReason;
		EventHandler<GamerJoinedEventArgs> gamerJoined;

		NetworkSession(Room room)
		{
			this.room = room;
			machine = new NetworkMachine(this);
			LocalGamers = new GamerCollection<LocalNetworkGamer>(local);
			RemoteGamers = new GamerCollection<NetworkGamer>(remote);
			AllGamers = new GamerCollection<NetworkGamer>(all);
		}

		public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

		public event EventHandler<GamerJoinedEventArgs> GamerJoined
		{
			add
			{
				NetworkGamer[] present;
				lock (sync)
				{
					gamerJoined += value;
					present = all.ToArray();
				}
				foreach (NetworkGamer gamer in present)
					value(this, new GamerJoinedEventArgs(gamer));
			}
			remove { lock (sync) gamerJoined -= value; }
		}

		public event EventHandler<GamerLeftEventArgs> GamerLeft;

		public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

		public GamerCollection<LocalNetworkGamer> LocalGamers { get; private set; }

		public GamerCollection<NetworkGamer> RemoteGamers { get; private set; }

		public GamerCollection<NetworkGamer> AllGamers { get; private set; }

		public bool IsDisposed { get; private set; }

		public bool IsHost { get { return room.host == this; } }

		public NetworkSessionType SessionType { get { return room.type; } }

		public NetworkSessionState SessionState { get { lock (sync) return room.state; } }

		// Packets between sessions of one process are not delayed.
		public TimeSpan SimulatedLatency { get { return TimeSpan.Zero; } }

		public bool IsEveryoneReady
		{
			get
			{
				lock (sync)
					return all.TrueForAll(gamer => gamer.IsReady);
			}
		}

		public static IAsyncResult BeginCreate(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
		{
			List<SignedInGamer> gamers = new List<SignedInGamer>(localGamers);
			return NetResult.Start(() =>
			{
				Room room = new Room { type = sessionType, maxGamers = maxGamers, privateSlots = privateGamerSlots };
				room.properties = (int?[])(sessionProperties ?? new NetworkSessionProperties()).values.Clone();
				lock (sync)
				{
					rooms.Add(room);
					room.host = Enter(room, gamers);
					return room.host;
				}
			}, callback, asyncState);
		}

		public static NetworkSession EndCreate(IAsyncResult result) { return (NetworkSession)((NetResult)result).End(); }

		public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
		{
			List<SignedInGamer> gamers = new List<SignedInGamer>(localGamers);
			return NetResult.Start(() =>
			{
				List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
				lock (sync)
				{
					foreach (Room room in rooms)
					{
						bool match = room.type == sessionType && sessionType != NetworkSessionType.Local
							&& room.state == NetworkSessionState.Lobby && room.OpenSlots(false) > 0;
						for (int i = 0; match && searchProperties != null && i < room.properties.Length; i++)
							match = searchProperties[i] == null || searchProperties[i] == room.properties[i];
						if (match)
							found.Add(new AvailableNetworkSession(room, gamers));
					}
				}
				return new AvailableNetworkSessionCollection(found);
			}, callback, asyncState);
		}

		public static AvailableNetworkSessionCollection EndFind(IAsyncResult result) { return (AvailableNetworkSessionCollection)((NetResult)result).End(); }

		public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
		{
			return NetResult.Start(() => Join(availableSession.room, availableSession.localGamers, false), callback, asyncState);
		}

		public static NetworkSession EndJoin(IAsyncResult result) { return (NetworkSession)((NetResult)result).End(); }

		/// <summary>
		/// Stands in for a gamer accepting, in the Guide, an invite to session: raises InviteAccepted;
		/// BeginJoinInvited then joins that session.
		/// </summary>
		public static void SimulateInviteAccepted(SignedInGamer gamer, NetworkSession session)
		{
			bool current = false;
			lock (sync)
			{
				invitedRoom = session.room;
				foreach (NetworkSession machine in session.room.machines)
					current |= machine.local.Exists(g => g.SignedInGamer == gamer);
			}
			if (InviteAccepted != null)
				InviteAccepted(null, new InviteAcceptedEventArgs(gamer, current));
		}

		public static IAsyncResult BeginJoinInvited(IEnumerable<SignedInGamer> localGamers, AsyncCallback callback, object asyncState)
		{
			List<SignedInGamer> gamers = new List<SignedInGamer>(localGamers);
			return NetResult.Start(() => Join(invitedRoom, gamers, true), callback, asyncState);
		}

		public static NetworkSession EndJoinInvited(IAsyncResult result) { return (NetworkSession)((NetResult)result).End(); }

		static NetworkSession Join(Room room, List<SignedInGamer> gamers, bool privateSlots)
		{
			lock (sync)
			{
				if (room == null || !rooms.Contains(room))
					throw new NetworkSessionJoinException(NetworkSessionJoinError.SessionNotFound);
				if (room.state != NetworkSessionState.Lobby)
					throw new NetworkSessionJoinException(NetworkSessionJoinError.SessionNotJoinable);
				if (gamers.Count > room.OpenSlots(privateSlots))
					throw new NetworkSessionJoinException(NetworkSessionJoinError.SessionFull);
				return Enter(room, gamers);
			}
		}

		// A new machine with these local gamers; it sees the gamers present at once, and the other
		// machines see its gamers on their next Update. Called under the lock.
		static NetworkSession Enter(Room room, List<SignedInGamer> gamers)
		{
			NetworkSession session = new NetworkSession(room);
			foreach (NetworkSession other in room.machines)
				foreach (LocalNetworkGamer gamer in other.local)
					session.AddView(gamer);
			foreach (SignedInGamer signedInGamer in gamers)
			{
				LocalNetworkGamer gamer = new LocalNetworkGamer(session, signedInGamer);
				session.AddView(gamer);
				foreach (NetworkSession other in room.machines)
					other.joining.Add(gamer);
			}
			room.machines.Add(session);
			return session;
		}

		NetworkGamer AddView(LocalNetworkGamer gamer)
		{
			NetworkGamer view = gamer;
			if (gamer.session == this)
				local.Add(gamer);
			else
				remote.Add(view = new NetworkGamer(gamer, gamer.Gamertag));
			all.Add(view);
			views[gamer] = view;
			return view;
		}

		// Sends to one gamer, or to every gamer of the session when to is null.
		internal void Send(LocalNetworkGamer from, LocalNetworkGamer to, byte[] data)
		{
			lock (sync)
			{
				if (!room.machines.Contains(this))
					return;
				foreach (NetworkSession other in room.machines)
					foreach (LocalNetworkGamer gamer in other.local)
						if (to == null || to == gamer)
							gamer.incoming.Enqueue((from, data));
			}
		}

		/// <summary>Applies what the other machines did since the last call and raises its events.</summary>
		public void Update()
		{
			List<NetworkGamer> joined = new List<NetworkGamer>();
			List<NetworkGamer> left = new List<NetworkGamer>();
			NetworkSessionEndReason? ended;
			lock (sync)
			{
				foreach (LocalNetworkGamer gamer in joining)
					joined.Add(AddView(gamer));
				joining.Clear();
				foreach (LocalNetworkGamer gamer in leaving)
				{
					NetworkGamer view = views[gamer];
					remote.Remove(view);
					all.Remove(view);
					view.IsDisposed = true;
					left.Add(view);
				}
				leaving.Clear();
				foreach (LocalNetworkGamer gamer in local)
					while (gamer.incoming.Count > 0)
						gamer.inbox.Enqueue(gamer.incoming.Dequeue());
				ended = endReason;
				endReason = null;
			}
			foreach (NetworkGamer gamer in joined)
				if (gamerJoined != null)
					gamerJoined(this, new GamerJoinedEventArgs(gamer));
			foreach (NetworkGamer gamer in left)
				if (GamerLeft != null)
					GamerLeft(this, new GamerLeftEventArgs(gamer));
			if (ended != null && SessionEnded != null)
				SessionEnded(this, new NetworkSessionEndedEventArgs(ended.Value));
		}

		public void StartGame()
		{
			lock (sync)
				room.state = NetworkSessionState.Playing;
		}

		/// <summary>Back to the lobby; every gamer is not ready again.</summary>
		public void EndGame()
		{
			lock (sync)
			{
				room.state = NetworkSessionState.Lobby;
				foreach (NetworkSession other in room.machines)
					foreach (LocalNetworkGamer gamer in other.local)
						gamer.ready = false;
			}
		}

		// This machine leaves: the others see its gamers leave on their Update; when the host
		// leaves, the session ends for all.
		internal void Leave(NetworkSessionEndReason? reason)
		{
			lock (sync)
			{
				if (!room.machines.Remove(this))
					return;
				endReason = reason;
				foreach (NetworkSession other in room.machines)
				{
					other.leaving.AddRange(local);
					if (room.host == this)
						other.endReason = NetworkSessionEndReason.HostEndedSession;
				}
				if (room.host == this)
					room.machines.Clear();
				if (room.machines.Count == 0)
					rooms.Remove(room);
			}
		}

		public void Dispose()
		{
			Leave(null);
			lock (sync)
			{
				IsDisposed = true;
				foreach (NetworkGamer gamer in all)
					gamer.IsDisposed = true;
			}
		}
	}

	// An IAsyncResult that is complete at once; End does the call's work.
	sealed class NetResult : IAsyncResult
	{
		Func<object> work;

		public static IAsyncResult Start(Func<object> work, AsyncCallback callback, object state)
		{
			NetResult result = new NetResult { work = work, AsyncState = state };
			if (callback != null)
				callback(result);
			return result;
		}

		public object End() { return work(); }

		public object AsyncState { get; private set; }
		public System.Threading.WaitHandle AsyncWaitHandle { get { return new System.Threading.ManualResetEvent(true); } }
		public bool CompletedSynchronously { get { return true; } }
		public bool IsCompleted { get { return true; } }
	}
}
