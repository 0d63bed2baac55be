// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net.NetworkGamer, LocalNetworkGamer and
// NetworkMachine. A gamer is a LocalNetworkGamer on its own machine (the NetworkSession object it
// was created or joined through); every other machine in the session sees it through a
// NetworkGamer of its own, so Tag is kept per machine. Sent packets wait in the receiver until its
// session's Update, then ReceiveData reads them in the order sent.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
	public class NetworkGamer : Gamer
	{
		// The gamer on its own machine; itself for a LocalNetworkGamer.
		internal readonly LocalNetworkGamer origin;

		internal NetworkGamer(LocalNetworkGamer origin, string gamertag)
			: base(gamertag)
		{
			this.origin = origin ?? (LocalNetworkGamer)this;
		}

		public bool IsDisposed { get; internal set; }

		public bool IsReady { get { return origin.ready; } }

		public bool IsHost { get { return origin.session.IsHost; } }

		public NetworkMachine Machine { get { return origin.session.machine; } }

		// No voice chat, and no wire between gamers of one process.
		public bool HasVoice { get { return false; } }

		public bool IsTalking { get { return false; } }

		public bool IsMutedByLocalUser { get { return false; } }

		public TimeSpan RoundtripTime { get { return TimeSpan.Zero; } }
	}

	public sealed class LocalNetworkGamer : NetworkGamer
	{
		internal readonly NetworkSession session;
		internal volatile bool ready;
		// Packets sent to this gamer, moved to inbox by its session's Update.
		internal readonly Queue<(LocalNetworkGamer from, byte[] data)> incoming = new Queue<(LocalNetworkGamer, byte[])>();
		internal readonly Queue<(LocalNetworkGamer from, byte[] data)> inbox = new Queue<(LocalNetworkGamer, byte[])>();

		internal LocalNetworkGamer(NetworkSession session, SignedInGamer signedInGamer)
			: base(null, signedInGamer.Gamertag)
		{
			this.session = session;
			SignedInGamer = signedInGamer;
		}

		public SignedInGamer SignedInGamer { get; private set; }

		public new bool IsReady
		{
			get { return ready; }
			set { ready = value; }
		}

		public bool IsDataAvailable { get { lock (NetworkSession.sync) return inbox.Count > 0; } }

		/// <summary>Sends to every gamer in the session, this one and the other local ones included.</summary>
		public void SendData(PacketWriter data, SendDataOptions options)
		{
			session.Send(this, null, data.TakeData());
		}

		public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
		{
			session.Send(this, recipient.origin, data.TakeData());
		}

		public void ReceiveData(PacketReader data, out NetworkGamer sender)
		{
			lock (NetworkSession.sync)
			{
				(LocalNetworkGamer from, byte[] bytes) packet = inbox.Dequeue();
				data.SetData(packet.bytes);
				sender = session.views[packet.from];
			}
		}
	}

	public sealed class NetworkMachine
	{
		readonly NetworkSession session;

		internal NetworkMachine(NetworkSession session) { this.session = session; }

		/// <summary>Puts this machine out of the session; it is told on its next Update (SessionEnded).</summary>
		public void RemoveFromSession() { session.Leave(NetworkSessionEndReason.RemovedByHost); }
	}
}
