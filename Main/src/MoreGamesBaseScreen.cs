/*
 * Base for popup screens that show one game's package image, a small video and descriptive text;
 * left and right hand off to the neighbouring entry through the parent MoreGamesMenuBaseScreen.
 * LoadContent zeroes the play clock, and Draw advances it while the video plays and grabs the
 * current frame. UnloadContent waits until at least half a second has been counted before stopping
 * and disposing the player. The texture, text, video and player fields are assigned outside this
 * class.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using BraveFen;

namespace Main
{
    using VideoStandIn;
    /// <summary>
    /// MoreGames紹介画面用ベース画面
    /// </summary>
    abstract class MoreGamesBaseScreen : MenuScreen
    {
        protected Texture2D packageTexture;
        protected string packageText;
        protected Video video;
        protected VideoPlayer player;
        protected Texture2D videoTexture;
        protected TimeSpan playTime;

        /// <summary>
        /// Constructor.
        /// </summary>
        public MoreGamesBaseScreen()
            : base("")
        {
            // A popup with no transition time, so it appears over the menu at once and leaves at
            // once.
            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.0);
            TransitionOffTime = TimeSpan.FromSeconds(0.0);
            this.EnableFrame = false;
        }

        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();
            // The play clock restarts at zero on each load; it counts only frames drawn while the
            // video is not stopped.
            playTime = TimeSpan.Zero;
        }

        /// <summary>
        /// Unload graphics content and stop the video.
        /// </summary>
        public override void UnloadContent()
        {
            base.UnloadContent();
            videoTexture = null;

            // Blocks the calling thread in 100 ms sleeps, each counted as 100 ms, until the clock
            // reaches half a second; a clock at 0.2 s adds three sleeps.
            while (playTime.TotalSeconds < 0.5)
            {
                playTime += TimeSpan.FromMilliseconds(100);
                System.Threading.Thread.Sleep((int)TimeSpan.FromMilliseconds(100).TotalMilliseconds);
            }

            if (player.State != MediaState.Stopped)
            {
                player.Stop();
            }
            player.Dispose();
        }

        /// <summary>
        /// Responds to user input, changing the currently selected entry.
        /// </summary>
        public override void HandleInput(BraveFen.AsPad[] input)
        {
            // At most one action fires per call, because every branch returns. Priority is A, X,
            // Y, B, then up, down, left, right, and a later pad is read only if earlier ones
            // matched nothing; buttons use the trig mask, directions the repeat mask.
            foreach (BraveFen.AsPad pad in input)
            {
                PlayerIndex playerIndex = pad.index;

                // A
                if ((pad.trig & 32u) > 0)
                {
                    OnSelectEntry(selectedEntry, playerIndex);
                    return;
                }

                // X
                if ((pad.trig & 64u) > 0)
                {
                    OnSelectEntryX(selectedEntry, playerIndex);
                    return;
                }

                // Y
                if ((pad.trig & 16u) > 0)
                {
                    OnSelectEntryY(selectedEntry, playerIndex);
                    return;
                }

                // B
                if ((pad.trig & 128u) > 0)
                {
                    OnCancel(playerIndex);
                    return;
                }

                // 上
                if ((pad.repeat & 1u) > 0)
                {
                    // Wraps around: moving up from entry 0 selects the last entry, and moving down
                    // from the last selects 0.
                    selectedEntry--;
                    if (selectedEntry < 0)
                        selectedEntry = menuEntries.Count - 1;

                    Program.game.SE_PlayCursor();
                    return;
                }

                // 下
                if ((pad.repeat & 2u) > 0)
                {
                    selectedEntry++;
                    if (selectedEntry >= menuEntries.Count)
                        selectedEntry = 0;

                    Program.game.SE_PlayCursor();
                    return;
                }

                //左
                if ((pad.repeat & 4u) > 0)
                {
                    Prev();
                    Program.game.SE_PlayCursor();
                    return;
                }

                //右
                if ((pad.repeat & 8u) > 0)
                {
                    Next();
                    Program.game.SE_PlayCursor();
                    return;
                }
            }
        }

        /// <summary>
        /// When the user cancels, it returns to the main menu.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            Program.game.SE_PlayCancel();
            // Leaves no entry selected before the screen stack is replaced by the background and
            // main menu screens.
            selectedEntry = -1;

            LoadingScreen.Load(ScreenManager, false, null, null,
                    new Main.Game01.BackgroundScreen(),
                    new Main.Game01.MainMenuScreen());
        }

        public void Next()
        {
            // This screen exits first, then the parent menu switches to the adjacent entry.
            ExitScreen();

            GetParentScreen().Next();
        }

        public void Prev()
        {
            ExitScreen();

            GetParentScreen().Prev();
        }

        /// <summary>
        /// Draws the package image, the video and the package text.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            // The video frame and the play clock update only while the video is not stopped; the
            // last fetched frame stays on screen afterwards.
            if (player.State != MediaState.Stopped)
            {
                videoTexture = player.GetTexture();
                playTime = playTime.Add(gameTime.ElapsedGameTime);
            }

            Program.game.spriteBatch.Begin();

            Program.game.spriteBatch.Draw(packageTexture, new Vector2(360, 300), Color.White * TransitionAlpha);

            if (videoTexture != null)
            {
                // The video frame is scaled into a 292x164 box to the right of the package image;
                // the text starts 28 pixels below that box.
                Rectangle rect = new Rectangle(632, 300, 292, 164);
                Program.game.spriteBatch.Draw(videoTexture, rect, Color.White * TransitionAlpha);
            }
                
            Program.game.spriteBatch.DrawString(ScreenManager.FontMenu, packageText, new Vector2(632, 492), Color.LightGoldenrodYellow * TransitionAlpha);

            Program.game.spriteBatch.End();
        }

        /// <summary>
        /// Finds the parent menu screen.
        /// </summary>
        protected MoreGamesMenuBaseScreen GetParentScreen()
        {
            // Returns the first screen in the manager's order that is a MoreGamesMenuBaseScreen,
            // or null when there is none.
            MoreGamesMenuBaseScreen result = null;

            GameScreen[] base_screens = ScreenManager.GetScreens();
            for (int i = 0; i < base_screens.Length; i++)
            {
                if (base_screens[i] is MoreGamesMenuBaseScreen)
                {
                    result = base_screens[i] as MoreGamesMenuBaseScreen;
                    break;
                }
            }
            return result;
        }
    }
}
