// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.Gamer: the base of every gamer
// (signed-in profiles here, network gamers in the Net stand-in).
using System;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Microsoft.Xna.Framework.Net")]
[assembly: InternalsVisibleTo("Microsoft.Xna.Framework.Avatar")]

namespace Microsoft.Xna.Framework.GamerServices
{
	public abstract class Gamer
	{
		static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

		GamerProfile profile;

		protected Gamer(string gamertag)
		{
			Gamertag = gamertag;
		}

		public static SignedInGamerCollection SignedInGamers { get { return signedInGamers; } }

		public string Gamertag { get; protected set; }

		public object Tag { get; set; }

		/// <summary>The gamer's profile: one object per gamer.</summary>
		public GamerProfile GetProfile()
		{
			if (profile == null)
				profile = new GamerProfile();
			return profile;
		}

		/// <summary>The profile is at hand, so the request completes at once.</summary>
		public IAsyncResult BeginGetProfile(AsyncCallback callback, object asyncState)
		{
			AsyncResult result = new AsyncResult(callback, asyncState);
			result.Complete(GetProfile(), true);
			return result;
		}

		public GamerProfile EndGetProfile(IAsyncResult result)
		{
			return (GamerProfile)((AsyncResult)result).Result;
		}

		public override string ToString() { return Gamertag; }
	}
}
