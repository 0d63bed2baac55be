#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace BraveFen {
    /// <summary>
    /// The last screen in screens is the top one. Update walks from the top down, while Draw walks
    /// from the bottom up.
    /// </summary>
    public class ScreenManager : DrawableGameComponent {
        private SpriteFont fontMenu;
        private SpriteFont fontTitle;
        private SpriteFont fontKeyInfoText;
        public SpriteFont FontMenu {
            get { return fontMenu; }
        }
        public SpriteFont FontTitle {
            get { return fontTitle; }
        }
        public SpriteFont FontKeyInfoText {
            get { return fontKeyInfoText; }
        }

        private List<GameScreen> screens = new List<GameScreen>();
        private List<GameScreen> screensToUpdate = new List<GameScreen>();
        private Texture2D blankTexture;
        private bool isInitialized;
        private bool traceEnabled;

        // ブルーム
        public BloomComponent bloom;
        public bool TraceEnabled {
            get { return traceEnabled; }
            set { traceEnabled = value; }
        }
        /// <summary>
        /// Constructs a new screen manager component.
        /// </summary>
        public ScreenManager(Game game)
            : base(game) {
        }

        public override void Initialize() {
            base.Initialize();
            isInitialized = true;
        }
        //ブルーム設定
        public void SetBloomEnable(bool enable) {
            // Each enable creates a new BloomComponent. Disabling only drops the reference, and
            // Draw checks for null every frame.
            if (enable) {
                bloom = new BloomComponent("Soft");
            } else {
                bloom = null;
            }
        }
        protected override void LoadContent() {
            fontMenu = BraveFen.game.Content.Load<SpriteFont>("Font/WideFont");
            fontTitle = BraveFen.game.Content.Load<SpriteFont>("Font/MenuTitleFont");
            fontKeyInfoText = BraveFen.game.Content.Load<SpriteFont>("Font/WideFontSmall");
            // A 1x1 white texture that tinting and stretching turn into a filled rectangle of any
            // color.
            blankTexture = new Texture2D(GraphicsDevice, 1, 1);
            blankTexture.SetData(new[] { Color.White });

            // Screens added before Initialize skipped loading in AddScreen, so they load here.
            foreach (GameScreen screen in screens) {
                screen.LoadContent();
            }
        }

        protected override void UnloadContent() {
            foreach (GameScreen screen in screens) {
                screen.UnloadContent();
            }
        }

        public override void Update(GameTime gameTime) {
            // Make a copy of the master screen list, to avoid confusion if
            // the process of updating one screen adds or removes others.
            screensToUpdate.Clear();

            foreach (GameScreen screen in screens) {
                screensToUpdate.Add(screen);
            }

            // While the window is inactive, every screen is told another screen has focus, so none
            // receive input.
            bool otherScreenHasFocus = !Game.IsActive;
            bool coveredByOtherScreen = false;

            // Loop as long as there are screens waiting to be updated.
            while (screensToUpdate.Count > 0) {
                // Pop the topmost screen off the waiting list.
                GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];

                // RemoveScreen also removes from this list, so a screen removed by an earlier
                // Update in this loop is not updated.
                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);
                // Update the screen.
                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                // Only the topmost screen that is transitioning on or active gets input. The first
                // such screen that is not a popup marks everything below it as covered.
                if (screen.ScreenState == ScreenState.TransitionOn ||
                    screen.ScreenState == ScreenState.Active) {
                    // If this is the first active screen we came across,
                    // give it a chance to handle input.
                    if (!otherScreenHasFocus) {
                        screen.HandleInput(BraveFen.pad);
                        otherScreenHasFocus = true;
                    }

                    // If this is an active non-popup, inform any subsequent
                    // screens that they are covered by it.
                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }

            // Print debug trace?
            if (traceEnabled)
                TraceScreens();
        }

        private void TraceScreens() {
            List<string> screenNames = new List<string>();

            foreach (GameScreen screen in screens)
                screenNames.Add(screen.GetType().Name);
        }

        public override void Draw(GameTime gameTime) {
            bool drawnStandardScreen = false;
            // ブルーム処理開始
            if (bloom != null) {
                bloom.Begin();
            }
            foreach (GameScreen screen in screens) {
                if (screen.ScreenState == ScreenState.Hidden)
                    continue;
                // ポップアップ処理が最初に現れたのだったら、ブルームの処理を終了して、それを書きだす
                if (!drawnStandardScreen && screen.IsPopup) {
                    // まだポップアップしていない間に、ブルームの終了の処理を呼ぶ
                    if (bloom != null) {
                        bloom.End();
                    }
                    drawnStandardScreen = true;
                }
                screen.Draw(gameTime);
            }

            // But if we didn't hit any popups yet, there won't have been a place
            // to call it from within the loop, so need to do so now.
            if ((bloom != null) && !drawnStandardScreen) {
                bloom.End();
            }
        }

        /// <summary>
        /// Adds a new screen to the screen manager.
        /// </summary>
        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer) {
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            // Cleared so that a screen added again after exiting is not treated as exiting.
            screen.IsExiting = false;

            // If we have a graphics device, tell the screen to load content.
            if (isInitialized) {
                // Before Initialize there may be no graphics device, so loading is left to
                // LoadContent.
                screen.LoadContent();
            }

            screens.Add(screen);
        }

        /// <summary>
        /// Removes a screen from the screen manager. You should normally
        /// use GameScreen.ExitScreen instead of calling this directly, so
        /// the screen can gradually transition off rather than just being
        /// instantly removed.
        /// </summary>
        public void RemoveScreen(GameScreen screen) {
            // If we have a graphics device, tell the screen to unload content.
            if (isInitialized) {
                screen.UnloadContent();
            }

            screens.Remove(screen);
            // Also dropped from the pending update list in case this runs during Update.
            screensToUpdate.Remove(screen);
        }

        /// <summary>
        /// Expose an array holding all the screens. We return a copy rather
        /// than the real master list, because screens should only ever be added
        /// or removed using the AddScreen and RemoveScreen methods.
        /// </summary>
        public GameScreen[] GetScreens() {
            return screens.ToArray();
        }

        /// <summary>
        /// Color.Black * alpha scales every channel, so 0 leaves the frame as it is, 1 covers it
        /// fully and 0.5 darkens it by half.
        /// </summary>
        public void FadeBackBufferToBlack(float alpha) {
            Viewport viewport = BraveFen.viewport;

            BraveFen.spriteBatch.Begin();
            BraveFen.spriteBatch.Draw(blankTexture,
                        new Rectangle(0, 0, viewport.Width, viewport.Height),
                        Color.Black * alpha);
            BraveFen.spriteBatch.End();
        }

    }
}
