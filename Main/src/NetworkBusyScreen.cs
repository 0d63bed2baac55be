/*
 * Popup overlay shown while an asynchronous network operation is pending. Update polls the
 * IAsyncResult each frame. Once it completes, OperationCompleted is raised with that result, the
 * screen exits, and the result is dropped so the event fires only once. Draw centres the localised
 * busy message above a spinning wait icon inside a framed window built from edge and corner
 * textures.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using BraveFen;

namespace Main
{
    /// <summary>
    /// The "network busy" overlay, which is displayed when a message is
    /// being transmitted through the network.
    /// </summary>
    class NetworkBusyScreen : GameScreen
    {
        string message;						// The message

        IAsyncResult asyncResult;			// The pending transaction
        
        Texture2D waitTexture;
        Texture2D windowTexture;
		Texture2D frameTopTexture;
		Texture2D frameLeftTexture;
		Texture2D frameLTTexture;
		Texture2D frameLBTexture;

        public event EventHandler<OperationCompletedEventArgs> OperationCompleted;

        /// <summary>
        /// Constructs a new "network busy" overlay.
        /// </summary>
        public NetworkBusyScreen(IAsyncResult asyncResult)
        {
            this.asyncResult = asyncResult;
            // The text comes from the localised string table.
            message = DorvaBex.Main.Localization.Strings.Network_Busy;
            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.1);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;

            waitTexture = content.Load<Texture2D>("Common/waiticon");
            windowTexture = content.Load<Texture2D>("Common/mb_window");
            frameTopTexture = content.Load<Texture2D>("Common/mb_frame_top");
            frameLeftTexture = content.Load<Texture2D>("Common/mb_frame_left");
            frameLTTexture = content.Load<Texture2D>("Common/mb_frame_lt");
            frameLBTexture = content.Load<Texture2D>("Common/mb_frame_lb");
        }

        /// <summary>
        /// Updates the network busy overlay. Once the transmission completes,
        /// it fires its Done event.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // If the screen is built with a null result, it never exits on its own here.
            if (asyncResult != null && asyncResult.IsCompleted)
            {
                if (OperationCompleted != null)
                    OperationCompleted(this, new OperationCompletedEventArgs(asyncResult));
                ExitScreen();
                // Cleared after raising the event so that later updates during the exit transition
                // do not raise it again.
                asyncResult = null;
            }
        }
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = Program.game.spriteBatch;
            SpriteFont font = ScreenManager.FontMenu;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

            // View Area
            Vector2 windowSize = new Vector2(viewport.Width, viewport.Height);

            // Window Base
            Vector2 stringSize = font.MeasureString(message);

            // Cursor Image
            Vector2 iconSize = new Vector2(waitTexture.Width);

            // Whole Area
            stringSize.X = Math.Max(stringSize.X, iconSize.X);
            // The content block's width is the larger of the text and the icon; its height adds
            // the icon plus a 16-pixel gap. The icon is treated as square, since both sides come
            // from its width.
            stringSize.Y += iconSize.Y + 16;

            // String
            Vector2 stringPos = (windowSize - stringSize) / 2;

            // Window
            Rectangle rect = new Rectangle((int)stringPos.X - 32, (int)stringPos.Y - 16, (int)stringSize.X + 64, (int)stringSize.Y + 32);
            // The window adds 32 pixels on each side and 16 above and below the content. For
            // example, a 1280x720 viewport, 30-pixel-high text 200 wide and a 64-pixel icon give
            // content 200x110 at (540,305) and a window of (508,289,264,142); the colour fades
            // with the transition.
            Color color = Color.White * TransitionAlpha;

            spriteBatch.Begin();

            spriteBatch.Draw(windowTexture, rect, color);

			//上下の線
			Rectangle rectTop = rect;
			// Frame pieces sit outside the window: the top strip above it and the same strip
			// flipped vertically below it.
			rectTop.Y = rect.Y - frameTopTexture.Height;
			rectTop.Height = frameTopTexture.Height;
			Program.game.spriteBatch.Draw(frameTopTexture, rectTop, color);

			Rectangle rectBottom = rect;
			rectBottom.Y = rect.Y + rect.Height;
			rectBottom.Height = frameTopTexture.Height;
			Program.game.spriteBatch.Draw(frameTopTexture, rectBottom, null, color, 0f, Vector2.Zero, SpriteEffects.FlipVertically, 0f);

			//左右の線
			Rectangle rectLeft = rect;
			// The left strip goes to the left and a mirrored copy to the right, each as tall as
			// the window.
			rectLeft.X = rect.X - frameLeftTexture.Width;
			rectLeft.Width = frameLeftTexture.Width;
			Program.game.spriteBatch.Draw(frameLeftTexture, rectLeft, color);

			Rectangle rectRight = rect;
			rectRight.X = rect.X + rect.Width;
			rectRight.Width = frameLeftTexture.Width;
			Program.game.spriteBatch.Draw(frameLeftTexture, rectRight, null, color, 0f, Vector2.Zero, SpriteEffects.FlipHorizontally, 0f);

			//四隅の線
			Rectangle rectLT = new Rectangle(rect.X - frameLTTexture.Width, rect.Y - frameLTTexture.Height, frameLTTexture.Width, frameLTTexture.Height);
			// The corners use the top-left texture and its horizontal mirror at the top, and the
			// bottom-left texture and its mirror at the bottom.
			Program.game.spriteBatch.Draw(frameLTTexture, rectLT, color);

			Rectangle rectRT = new Rectangle(rect.X + rect.Width, rect.Y - frameLTTexture.Height, frameLTTexture.Width, frameLTTexture.Height);
			Program.game.spriteBatch.Draw(frameLTTexture, rectRT, null, color, 0f, Vector2.Zero, SpriteEffects.FlipHorizontally, 0f);

			Rectangle rectLeftBottom = new Rectangle(rect.X - frameLBTexture.Width, rect.Y + rect.Height, frameLBTexture.Width, frameLBTexture.Height);
			Program.game.spriteBatch.Draw(frameLBTexture, rectLeftBottom, color);

			Rectangle rectRightBottom = new Rectangle(rect.X + rect.Width, rect.Y + rect.Height, frameLBTexture.Width, frameLBTexture.Height);
			Program.game.spriteBatch.Draw(frameLBTexture, rectRightBottom, null, color, 0f, Vector2.Zero, SpriteEffects.FlipHorizontally, 0f);

            // Text
            spriteBatch.DrawString(font, message, stringPos, color);

            // Cursor
            float rotation = (float)gameTime.TotalGameTime.TotalSeconds * 3;
            // The icon's centre is horizontally centred in the block and vertically centred in the
            // icon band at its bottom; it spins at 3 radians per second about its own centre.
            Vector2 iconPos = new Vector2(stringPos.X + stringSize.X / 2, stringPos.Y + stringSize.Y - iconSize.Y / 2);
            spriteBatch.Draw(waitTexture, iconPos, null, color, rotation, iconSize / 2, 1, SpriteEffects.None, 0);

            spriteBatch.End();
        }
    }
}
