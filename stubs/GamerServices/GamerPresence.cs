// Stand-in for XNA 4.0's GamerPresence, GamerPresenceMode and GamerPrivileges
// (Microsoft.Xna.Framework.GamerServices): what a signed-in gamer shows others, and what the
// gamer may do. GamerPresenceMode holds the names the game sets; the game also casts raw numbers.
namespace Microsoft.Xna.Framework.GamerServices
{
	public enum GamerPresenceMode
	{
		AtMenu,
		EditingLevel,
		LocalVersus,
		OnlineVersus,
		VersusComputer,
		WatchingCredits,
	}

	public sealed class GamerPresence
	{
		internal GamerPresence() { }

		public GamerPresenceMode PresenceMode { get; set; }
	}

	/// <summary>Profiles on this machine hold every privilege.</summary>
	public sealed class GamerPrivileges
	{
		internal GamerPrivileges() { }

		public bool AllowOnlineSessions { get { return true; } }

		public bool AllowTradeContent { get { return true; } }
	}
}
