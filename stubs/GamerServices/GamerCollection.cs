// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.GamerCollection<T> and
// SignedInGamerCollection: read-only lists of gamers.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
	public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
	{
		/// <summary>Wraps the list, which its owner keeps changing.</summary>
		internal GamerCollection(IList<T> list) : base(list) { }
	}

	public class SignedInGamerCollection : GamerCollection<SignedInGamer>
	{
		internal SignedInGamerCollection() : base(new List<SignedInGamer>()) { }

		/// <summary>The gamer signed in on that pad, or null.</summary>
		public SignedInGamer this[PlayerIndex index]
		{
			get
			{
				foreach (SignedInGamer gamer in this)
					if (gamer.PlayerIndex == index)
						return gamer;
				return null;
			}
		}

		internal void Add(SignedInGamer gamer) { Items.Add(gamer); }

		internal void Remove(SignedInGamer gamer) { Items.Remove(gamer); }
	}
}
