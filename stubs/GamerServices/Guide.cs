// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.Guide: the host's overlay for
// sign-in, marketplace, gamer cards, invites and the on-screen keyboard. Its panes are worked
// by GamerServicesComponent.Update; IsVisible is true while one is up.
// - ShowSignIn signs in, at the next update, the profile of the pad that asked. The pad that
//   asked is the last pad on which A or Start went down, as the component reads the pads each
//   update (both callers pick their pad by that press); before any press, PlayerIndex.One.
// - ShowMarketplace, ShowGamerCard and ShowGameInvite show their pane for a second. The
//   marketplace sells nothing and invites are sent to no one.
// - The keyboard takes the text typed on this machine's keyboard (GameWindow.TextInput of the
//   game that made the component), starting from the default text. Backspace removes the last
//   character, Enter completes with the text, Escape cancels (EndShowKeyboardInput gives null).
// - IsTrialMode answers SimulateTrialMode, which starts true: only a test's own call sets it.
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
	public static class Guide
	{
		static readonly TimeSpan PaneTime = TimeSpan.FromSeconds(1);

		static bool signInShown;
		static TimeSpan paneTimeLeft;
		static AsyncResult keyboard;
		static StringBuilder keyboardText;

		public static bool SimulateTrialMode { get; set; } = true;

		public static bool IsTrialMode { get { return SimulateTrialMode; } }

		public static bool IsVisible
		{
			get { return signInShown || keyboard != null || paneTimeLeft > TimeSpan.Zero; }
		}

		public static void ShowSignIn(int paneCount, bool onlineOnly)
		{
			signInShown = true;
		}

		/// <summary>Throws GamerPrivilegeException when nobody is signed in on that pad.</summary>
		public static void ShowMarketplace(PlayerIndex player)
		{
			if (Gamer.SignedInGamers[player] == null)
				throw new GamerPrivilegeException();
			paneTimeLeft = PaneTime;
		}

		public static void ShowGamerCard(PlayerIndex player, Gamer gamer)
		{
			paneTimeLeft = PaneTime;
		}

		public static void ShowGameInvite(PlayerIndex player, IEnumerable<Gamer> recipients)
		{
			paneTimeLeft = PaneTime;
		}

		public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText, AsyncCallback callback, object state)
		{
			keyboard = new AsyncResult(callback, state);
			keyboardText = new StringBuilder(defaultText);
			return keyboard;
		}

		/// <summary>The text entered, or null when the keyboard was cancelled.</summary>
		public static string EndShowKeyboardInput(IAsyncResult result)
		{
			return (string)((AsyncResult)result).Result;
		}

		/// <summary>Handler of GameWindow.TextInput.</summary>
		internal static void OnTextInput(object sender, TextInputEventArgs e)
		{
			if (keyboard == null)
				return;
			if (e.Key == Keys.Enter)
				CloseKeyboard(keyboardText.ToString());
			else if (e.Key == Keys.Escape)
				CloseKeyboard(null);
			else if (e.Key == Keys.Back)
			{
				if (keyboardText.Length > 0)
					keyboardText.Length--;
			}
			else if (!char.IsControl(e.Character))
				keyboardText.Append(e.Character);
		}

		static void CloseKeyboard(string text)
		{
			AsyncResult result = keyboard;
			keyboard = null;
			result.Complete(text, false);
		}

		/// <summary>Works the panes that are up; lastPad is the pad that last pressed A or Start.</summary>
		internal static void Update(GameTime gameTime, PlayerIndex lastPad)
		{
			if (signInShown)
			{
				signInShown = false;
				SignedInGamer.SignIn(lastPad);
			}
			if (paneTimeLeft > TimeSpan.Zero)
				paneTimeLeft -= gameTime.ElapsedGameTime;
		}
	}
}
