/*
 * Shows a credits page as a menu screen. Constructing it sets each signed-in gamer's presence to
 * watching credits. LoadContent loads a logo and starts the system music. Draw paints a fixed
 * block of outlined and coloured text and the logo, each centred horizontally on the viewport.
 * Cancelling plays the cancel sound and loads the game menu's backdrop and main menu through the
 * loading screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using BraveFen;

namespace Main
{
	class CreditsMenuBaseScreen : MenuScreen
	{
        protected Texture2D logoTexture;

		//-------------------
		// コンストラクタ
		//-------------------
		public CreditsMenuBaseScreen()
			: base(DorvaBex.Main.Localization.Strings.Credits_Title)
		{
			// The loop runs once per construction over the signed-in gamers; if none are signed
			// in, nothing changes.
			foreach (SignedInGamer gamer in Gamer.SignedInGamers)
			{
                gamer.Presence.PresenceMode = GamerPresenceMode.WatchingCredits;
			}
		}

        //-------------------
        // コンテント読み込み
        //-------------------
        public override void LoadContent()
        {
            base.LoadContent();

            logoTexture = Program.game.Content.Load<Texture2D>("Common/BraroVoLogo");
            // The music starts as content loads, so it plays from the moment the page appears.
            Program.game.BGM_Play("bgm_system");
        }

        //-------------------
        // Cancel
        //-------------------
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            Program.game.SE_PlayCancel();
            // -1 clears the menu selection before this screen is replaced.
            selectedEntry = -1;
            // No player index is passed here, and the Game01 backdrop and menu are loaded in this
            // screen's place.
            LoadingScreen.Load(
                this.ScreenManager,
                false,
                null,
                null,
                new Game01.BackgroundScreen(),			// ゲームメニューの背景
                new Game01.MainMenuScreen());
        }

        //-------------------
        // 描画
        //-------------------
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            Program.game.spriteBatch.Begin();

            // "ALL"
            SpriteFont font = ScreenManager.FontMenu;
            // The origin is half the unscaled size. Because SpriteBatch scales about the origin,
            // the 1.5x text stays centred on the viewport's middle at y = 270.
            Vector2 bl = ScreenManager.FontMenu.MeasureString("ALL") / 2f;
            float scale = 1.5f;
            Vector2 position = new Vector2(Program.game.viewport.Width / 2, 270f);
            Color color = Color.White * TransitionAlpha;
            // Four white copies, offset one pixel left, right, up and down, form an outline. The
            // OrangeRed copy drawn last at the exact centre sits on top of them.
            Program.game.spriteBatch.DrawString(
                font,
                "ALL",
                new Vector2(position.X - 1, position.Y),
                color,
                0f,
                bl, scale, SpriteEffects.None, 0f);
            Program.game.spriteBatch.DrawString(
                font,
                "ALL",
                new Vector2(position.X + 1, position.Y),
                color,
                0f,
                bl, scale, SpriteEffects.None, 0f);
            Program.game.spriteBatch.DrawString(
                font,
                "ALL",
                new Vector2(position.X, position.Y - 1),
                color,
                0f,
                bl, scale, SpriteEffects.None, 0f);
            Program.game.spriteBatch.DrawString(
                font,
                "ALL",
                new Vector2(position.X, position.Y + 1),
                color,
                0f,
                bl, scale, SpriteEffects.None, 0f);
            Program.game.spriteBatch.DrawString(
                font,
                "ALL",
                position,
                Color.OrangeRed * TransitionAlpha,
                0f,
                bl, scale, SpriteEffects.None, 0f);

            // 名前
            font = ScreenManager.FontMenu;
            // The next line is centred at y = 310 at normal scale, with the same half-size origin.
            bl = ScreenManager.FontMenu.MeasureString("Taro Example (example)") / 2f;
            scale = 1.0f;
            position = new Vector2(Program.game.viewport.Width / 2, 310f);
            Program.game.spriteBatch.DrawString(
                font,
                "Taro Example (example)",
                position,
                Color.WhiteSmoke * TransitionAlpha,
                0f,
                bl, scale, SpriteEffects.None, 0f);
            // ロゴ
            Program.game.spriteBatch.Draw(
                logoTexture,
                new Vector2((Program.game.viewport.Width - logoTexture.Width) / 2, 370f),
                Color.White * TransitionAlpha);

            // http://
            font = ScreenManager.FontMenu;
            // The last line is centred at y = 444 in a pale yellow tint.
            bl = ScreenManager.FontMenu.MeasureString("http://maker.example") / 2f;
            scale = 1.0f;
            position = new Vector2(Program.game.viewport.Width / 2, 444f);
            Program.game.spriteBatch.DrawString(
                font,
                "http://maker.example",
                position,
                Color.LightGoldenrodYellow * TransitionAlpha,
                0f,
                bl, scale, SpriteEffects.None, 0f);

            Program.game.spriteBatch.End();
        }
	}

    /// <summary>
    /// Adds no members, so it behaves exactly as CreditsMenuBaseScreen.
    /// </summary>
    class CreditsMenuScreen : CreditsMenuBaseScreen
    {
    }
}
