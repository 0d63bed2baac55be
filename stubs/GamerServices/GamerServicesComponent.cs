// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.GamerServicesComponent: the
// game component that runs the gamer services each update. It reads the four pads (for the
// pad that asks to sign in, and the Guide button, which signs that pad's gamer out), raises the
// SignedIn events and works the Guide's panes. It hands the Guide the text typed into its
// game's window.
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
	public class GamerServicesComponent : GameComponent
	{
		readonly GamePadState[] previous = new GamePadState[4];
		PlayerIndex lastPad = PlayerIndex.One;

		public GamerServicesComponent(Game game)
			: base(game)
		{
			game.Window.TextInput += Guide.OnTextInput;
		}

		public override void Update(GameTime gameTime)
		{
			SignedInGamer.TellNewHandlers();
			for (int i = 0; i < previous.Length; i++)
			{
				PlayerIndex pad = (PlayerIndex)i;
				GamePadState state = GamePad.GetState(pad);
				if (Pressed(state, i, Buttons.A) || Pressed(state, i, Buttons.Start))
					lastPad = pad;
				if (Pressed(state, i, Buttons.BigButton) && Gamer.SignedInGamers[pad] != null)
					SignedInGamer.SignOut(Gamer.SignedInGamers[pad]);
				previous[i] = state;
			}
			Guide.Update(gameTime, lastPad);
			base.Update(gameTime);
		}

		bool Pressed(GamePadState state, int pad, Buttons button)
		{
			return state.IsButtonDown(button) && previous[pad].IsButtonUp(button);
		}
	}
}
