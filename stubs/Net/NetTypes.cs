// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net enums, exceptions, event args, session
// properties and search results (AvailableNetworkSession, AvailableNetworkSessionCollection,
// QualityOfService), as the game uses them. Sessions all live in this one process.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
	public enum NetworkSessionType { Local, SystemLink, PlayerMatch }

	public enum NetworkSessionState { Creating, Lobby, Playing }

	public enum SendDataOptions { Reliable, InOrder, ReliableInOrder }

	public enum NetworkSessionJoinError { SessionFull, SessionNotFound, SessionNotJoinable }

	public enum NetworkSessionEndReason { HostEndedSession, RemovedByHost }

	public class NetworkException : Exception
	{
		public NetworkException(string message) : base(message) { }
	}

	public class NetworkNotAvailableException : NetworkException
	{
		public NetworkNotAvailableException(string message) : base(message) { }
	}

	public class NetworkSessionJoinException : NetworkException
	{
		public NetworkSessionJoinException(NetworkSessionJoinError joinError) : base(joinError.ToString()) { JoinError = joinError; }

		public NetworkSessionJoinError JoinError { get; private set; }
	}

	public class GamerJoinedEventArgs : EventArgs
	{
		public GamerJoinedEventArgs(NetworkGamer gamer) { Gamer = gamer; }

		public NetworkGamer Gamer { get; private set; }
	}

	public class GamerLeftEventArgs : EventArgs
	{
		public GamerLeftEventArgs(NetworkGamer gamer) { Gamer = gamer; }

		public NetworkGamer Gamer { get; private set; }
	}

	public class NetworkSessionEndedEventArgs : EventArgs
	{
		public NetworkSessionEndedEventArgs(NetworkSessionEndReason endReason) { EndReason = endReason; }

		public NetworkSessionEndReason EndReason { get; private set; }
	}

	public class InviteAcceptedEventArgs : EventArgs
	{
		public InviteAcceptedEventArgs(SignedInGamer gamer, bool isCurrentSession) { Gamer = gamer; IsCurrentSession = isCurrentSession; }

		public SignedInGamer Gamer { get; private set; }

		/// <summary>True when the gamer is already in the invited session.</summary>
		public bool IsCurrentSession { get; private set; }
	}

	/// <summary>Up to eight integers that describe a session; Find matches the ones set.</summary>
	public class NetworkSessionProperties
	{
		internal readonly int?[] values = new int?[8];

		public int? this[int index]
		{
			get { return values[index]; }
			set { values[index] = value; }
		}
	}

	/// <summary>Sessions here are in the same process: always measured, with no delay.</summary>
	public class QualityOfService
	{
		/// <summary>
		/// Unlike XNA, where this stays false until the quality-of-service measurements started by
		/// a find have finished, this stub never makes a caller wait before reading the values
		/// below.
		/// </summary>
		public bool IsAvailable { get { return true; } }

		/// <summary>
		/// XNA reports the measured average round trip to the host; this stub returns zero for
		/// every session.
		/// </summary>
		public TimeSpan AverageRoundtripTime { get { return TimeSpan.Zero; } }
	}

	public class AvailableNetworkSession
	{
		internal readonly NetworkSession.Room room;
		internal readonly List<SignedInGamer> localGamers;

		internal AvailableNetworkSession(NetworkSession.Room room, List<SignedInGamer> localGamers)
		{
			this.room = room;
			this.localGamers = localGamers;
			QualityOfService = new QualityOfService();
		}

		public int OpenPublicGamerSlots { get { lock (NetworkSession.sync) return room.OpenSlots(false); } }

		public QualityOfService QualityOfService { get; private set; }
	}

	public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
	{
		internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> list) : base(list) { }

		public void Dispose() { }
	}
}
