using System;
using Microsoft.Xna.Framework;

namespace BraveFen {
    /// <summary>
    /// Where a screen is: fading in, fully shown, fading out, or covered and not drawn.
    /// </summary>
    public enum ScreenState {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }

    /// <summary>
    /// One layer of the ScreenManager stack. TransitionPosition runs from 1 (off) to 0 (fully on)
    /// over TransitionOnTime, and back to 1 over TransitionOffTime when the screen is covered by a
    /// non-popup screen or exits.
    /// </summary>
    public abstract class GameScreen {
        protected ScreenState screenState = ScreenState.TransitionOn;
        private bool otherScreenHasFocus;

        // Popups leave the screens below them uncovered, so those keep drawing.
        public bool IsPopup { get; protected set; }
        public TimeSpan TransitionOnTime { get; set; }
        public TimeSpan TransitionOffTime { get; set; }
        public float TransitionPosition { get; protected set; } = 1;
        public float TransitionAlpha {
            get { return 1f - TransitionPosition; }
        }
        public ScreenState ScreenState {
            get { return screenState; }
            protected set { screenState = value; }
        }
        // Set by ExitScreen; the screen is removed once it has faded off.
        public bool IsExiting { get; protected internal set; }
        // True while this screen may take input: it is the top screen and not fading out.
        public bool IsActive {
            get {
                return !otherScreenHasFocus &&
                    (screenState == ScreenState.TransitionOn || screenState == ScreenState.Active);
            }
        }
        public ScreenManager ScreenManager { get; internal set; }
        // The pad that opened this screen, or null when any pad may use it.
        public PlayerIndex? ControllingPlayer { get; internal set; }

        public virtual void LoadContent() { }

        public virtual void UnloadContent() { }

        /// <summary>
        /// Runs for every screen each frame, covered or not; only the top screen gets HandleInput.
        /// </summary>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) {
            this.otherScreenHasFocus = otherScreenHasFocus;

            if (IsExiting) {
                screenState = ScreenState.TransitionOff;
                if (!UpdateTransition(gameTime, TransitionOffTime, 1)) {
                    ScreenManager.RemoveScreen(this);
                }
            } else if (coveredByOtherScreen) {
                screenState = UpdateTransition(gameTime, TransitionOffTime, 1) ? ScreenState.TransitionOff : ScreenState.Hidden;
            } else {
                screenState = UpdateTransition(gameTime, TransitionOnTime, -1) ? ScreenState.TransitionOn : ScreenState.Active;
            }
        }

        // Moves TransitionPosition toward 0 (direction -1) or 1 (direction 1); false once it has
        // arrived. A zero time arrives in one step.
        private bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction) {
            float delta = (time == TimeSpan.Zero) ? 1 : (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);

            TransitionPosition += delta * direction;
            if ((direction < 0 && TransitionPosition <= 0) || (direction > 0 && TransitionPosition >= 1)) {
                TransitionPosition = MathHelper.Clamp(TransitionPosition, 0, 1);
                return false;
            }
            return true;
        }

        public virtual void HandleInput(AsPad[] input) { }

        public virtual void Draw(GameTime gameTime) { }

        /// <summary>
        /// Fades the screen off and then removes it, or removes it at once when TransitionOffTime
        /// is zero.
        /// </summary>
        public void ExitScreen() {
            if (TransitionOffTime == TimeSpan.Zero) {
                ScreenManager.RemoveScreen(this);
            } else {
                IsExiting = true;
            }
        }
    }
}
