/*
 * Replaces the current screens with new ones. Load asks every existing screen to exit and adds one
 * loading screen. Draw marks it ready once it is active and is the only screen left. The next
 * Update then removes it, adds the queued screens and resets elapsed time. While it waits, it can
 * show a centered message that fades in.
 */
using System;
using Microsoft.Xna.Framework;
using BraveFen;

namespace Main
{
    /// <summary>
    /// 画面の切り替え
    /// 今ある画面をすべて閉じ、閉じ終わったら次の画面を順に追加する。
    /// 時間のかかる読み込み (LoadContentで保存や読み込みをする画面) の間はメッセージを表示しておく。
    /// </summary>
    class LoadingScreen : GameScreen
    {
        bool loadingIsSlow;
        string message;
        GameScreen[] screensToLoad;
        bool otherScreensAreGone;

        private LoadingScreen(bool loadingIsSlow, string message, GameScreen[] screensToLoad)
        {
            this.loadingIsSlow = loadingIsSlow;
            this.message = message;
            this.screensToLoad = screensToLoad;
            // The message color is scaled by TransitionAlpha, so the message fades in over this
            // half second.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
        }

        public static void Load(ScreenManager screenManager, bool loadingIsSlow, string message,
                                PlayerIndex? controllingPlayer, params GameScreen[] screensToLoad)
        {
            // The loading screen is added after this loop, so it is never asked to exit itself.
            foreach (GameScreen screen in screenManager.GetScreens())
                screen.ExitScreen();

            screenManager.AddScreen(new LoadingScreen(loadingIsSlow, message, screensToLoad), controllingPlayer);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Draw has shown this screen alone at least once, so the message is on screen while
            // the next screens block in their LoadContent.
            if (otherScreensAreGone)
            {
                ScreenManager.RemoveScreen(this);

                foreach (GameScreen screen in screensToLoad)
                    ScreenManager.AddScreen(screen, ControllingPlayer);

                // The time spent loading is not counted as one long frame.
                ScreenManager.Game.ResetElapsedTime();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Both tests are needed: Active means its own fade-in has ended, and a count of one
            // means every exited screen is gone.
            if (ScreenState == ScreenState.Active && ScreenManager.GetScreens().Length == 1)
                otherScreensAreGone = true;

            if (loadingIsSlow && message != null)
            {
                Vector2 size = ScreenManager.FontMenu.MeasureString(message);
                // Centers the text: a 200 by 40 message on a 1280 by 720 viewport starts at (540,
                // 340).
                Vector2 position = (new Vector2(Program.game.viewport.Width, Program.game.viewport.Height) - size) / 2;

                Program.game.spriteBatch.Begin();
                Program.game.spriteBatch.DrawString(ScreenManager.FontMenu, message, position, Color.White * TransitionAlpha);
                Program.game.spriteBatch.End();
            }
        }
    }
}
