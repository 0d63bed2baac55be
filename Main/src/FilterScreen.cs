/*
 * Shows a screen that darkens the back buffer by its transition alpha. On the first update where
 * it is Active and no other screen has focus, it raises Exit and then starts exiting itself.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using BraveFen;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Main
{
    class FilterScreen:GameScreen
    {
        public event EventHandler<EventArgs> Exit;

        public FilterScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        ~FilterScreen()
        {
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The base update runs first so screenState reflects this frame's transition before
            // the check below.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // Subscribers are notified before ExitScreen is called, and the null check skips the
            // invoke when no handler is attached.
            if (!otherScreenHasFocus && screenState == ScreenState.Active)
            {
                if (Exit != null)
                {
                    Exit.Invoke(this, EventArgs.Empty);
                }
                ExitScreen();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha);
        }
    }
}
