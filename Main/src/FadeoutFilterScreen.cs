/*
 * Fades the back buffer to black over 0.2 seconds while appearing. During its exit transition it
 * draws full black at alpha 1 instead of following TransitionAlpha.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using BraveFen;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Main
{
    class FadeoutFilterScreen: FilterScreen
    {
        public FadeoutFilterScreen():base()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        public override void Draw(GameTime gameTime)
        {
            // While transitioning off, the fixed alpha of 1 ignores TransitionAlpha, so the
            // fade-out shows as solid black.
            if (screenState == ScreenState.TransitionOff)
            {
                ScreenManager.FadeBackBufferToBlack(1);
            }
            else
            {
                ScreenManager.FadeBackBufferToBlack(TransitionAlpha);
            }
        }
    }
}
