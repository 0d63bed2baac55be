// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.SignedInGamer and its
// SignedIn/SignedOut events: a local profile of this machine signed in on one pad.
// Each pad has one profile, made at its first sign-in and kept for the program's life, so a
// gamer who signs out and in again is the same object. Its gamertag is this machine's user name
// and the pad's number. It is not a guest, and it is signed in to Live, whose part the Net
// stand-in plays.
// Events are raised from GamerServicesComponent.Update on the game's thread. A handler added to
// SignedIn hears, at the next update, of every gamer already signed in.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
	public sealed class SignedInGamer : Gamer
	{
		static readonly SignedInGamer[] profiles = new SignedInGamer[4];
		static EventHandler<SignedInEventArgs> signedIn;
		static readonly List<EventHandler<SignedInEventArgs>> untoldHandlers = new List<EventHandler<SignedInEventArgs>>();

		SignedInGamer(PlayerIndex playerIndex)
			: base(Environment.UserName + ((int)playerIndex + 1))
		{
			PlayerIndex = playerIndex;
			Presence = new GamerPresence();
			Privileges = new GamerPrivileges();
		}

		public PlayerIndex PlayerIndex { get; private set; }

		public bool IsGuest { get { return false; } }

		public bool IsSignedInToLive { get { return true; } }

		public GamerPresence Presence { get; private set; }

		public GamerPrivileges Privileges { get; private set; }

		public static event EventHandler<SignedInEventArgs> SignedIn
		{
			add { signedIn += value; untoldHandlers.Add(value); }
			remove { signedIn -= value; untoldHandlers.Remove(value); }
		}

		public static event EventHandler<SignedOutEventArgs> SignedOut;

		/// <summary>Tells handlers added since the last update of the gamers already signed in.</summary>
		internal static void TellNewHandlers()
		{
			EventHandler<SignedInEventArgs>[] handlers = untoldHandlers.ToArray();
			untoldHandlers.Clear();
			foreach (EventHandler<SignedInEventArgs> handler in handlers)
				foreach (SignedInGamer gamer in new List<SignedInGamer>(SignedInGamers))
					handler(null, new SignedInEventArgs(gamer));
		}

		/// <summary>Signs the pad's profile in, unless someone is signed in on that pad already.</summary>
		internal static void SignIn(PlayerIndex playerIndex)
		{
			if (SignedInGamers[playerIndex] != null)
				return;
			if (profiles[(int)playerIndex] == null)
				profiles[(int)playerIndex] = new SignedInGamer(playerIndex);
			SignedInGamer gamer = profiles[(int)playerIndex];
			SignedInGamers.Add(gamer);
			if (signedIn != null)
				signedIn(null, new SignedInEventArgs(gamer));
		}

		internal static void SignOut(SignedInGamer gamer)
		{
			SignedInGamers.Remove(gamer);
			if (SignedOut != null)
				SignedOut(null, new SignedOutEventArgs(gamer));
		}
	}

	public class SignedInEventArgs : EventArgs
	{
		public SignedInEventArgs(SignedInGamer gamer) { Gamer = gamer; }

		public SignedInGamer Gamer { get; private set; }
	}

	public class SignedOutEventArgs : EventArgs
	{
		public SignedOutEventArgs(SignedInGamer gamer) { Gamer = gamer; }

		public SignedInGamer Gamer { get; private set; }
	}
}
