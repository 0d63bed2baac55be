/*
 * Draws a popup window centred on Position and sized from the measured text plus fixed padding.
 * The window texture is stretched and ringed by frame strips and corners. Draw and
 * GetBackgroundRectangle both call the virtual GetTextSize, so a subclass can enlarge the box by
 * measuring other text. LoadContent must run before Draw, because Draw reads the size of every
 * frame texture.
 */
namespace Main
{
    using BraveFen;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using System;

    /// <summary>
    /// Base class for a popup message box drawn inside a framed window.
    /// </summary>
    public abstract class MessageBoxScreen : GameScreen
    {
        /// <summary>
        /// Padding added on each side of the measured text, so the window is 64 px wider and 32 px
        /// taller than the text.
        /// </summary>
        protected const int hPad = 32;
        protected const int vPad = 16;
        protected const int MenuSepalateV = 12;
        protected string message;
        protected Texture2D windowTexture;
        protected Texture2D frameTopTexture;
        protected Texture2D frameLeftTexture;
        protected Texture2D frameLTTexture;
        protected Texture2D frameLBTexture;
        /// <summary>
        /// Subclasses set this rectangle and treat an empty one as not yet placed.
        /// </summary>
        protected Rectangle cursorRectangle;
        protected Texture2D menuCursorBgTexture;
        protected Texture2D menuCursorBg2Texture;

        public event EventHandler<PlayerIndexEventArgs> Canceled;

        /// <summary>
        /// Raises the Canceled event.
        /// </summary>
        protected internal virtual void OnCancel(PlayerIndex playerIndex)
        {
            if (Canceled != null)
                Canceled(this, new PlayerIndexEventArgs(playerIndex));
        }

        private void DefaultCancel(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayCancel();
        }
        /// <summary>
        /// Confirmation dialog centre.
        /// </summary>
        public Vector2 Position;

        public bool FadeBackBufferToBlackEnable;

        public MessageBoxScreen(string m)
        {
            message = m;
            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
            Position = new Vector2(global::BraveFen.BraveFen.viewport.Width / 2, global::BraveFen.BraveFen.viewport.Height / 2);
            FadeBackBufferToBlackEnable = true;

            // Assigned rather than added, so DefaultCancel runs first and any handlers added later
            // with += run after it.
            this.Canceled = new EventHandler<PlayerIndexEventArgs>(DefaultCancel);
        }

        /// <summary>
        /// Loads graphics content for this screen.
        /// </summary>
        public override void LoadContent()
        {
            windowTexture = Program.game.Content.Load<Texture2D>("Common/mb_window");
            frameTopTexture = Program.game.Content.Load<Texture2D>("Common/mb_frame_top");
            frameLeftTexture = Program.game.Content.Load<Texture2D>("Common/mb_frame_left");
            frameLTTexture = Program.game.Content.Load<Texture2D>("Common/mb_frame_lt");
            frameLBTexture = Program.game.Content.Load<Texture2D>("Common/mb_frame_lb");
            menuCursorBgTexture = Program.game.Content.Load<Texture2D>("Common/menuCursorBg");
            menuCursorBg2Texture = Program.game.Content.Load<Texture2D>("Common/menuCursorBg2");
        }

        /// <summary>
        /// Draws the message box.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteFont font = ScreenManager.FontMenu;

            if (FadeBackBufferToBlackEnable)
            {
                // A caller can clear FadeBackBufferToBlackEnable to show the box without darkening
                // the screens beneath it.
                ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);
            }

            // Center the message text on the box position.
            Vector2 textSize = this.GetTextSize();
            Vector2 textPos = Position - textSize / 2;

            // Example: with Position (640, 360) and text measuring 200x40, textPos is (540, 340)
            // and the background rectangle is (508, 324, 264, 72).
            Rectangle bgRect = GetBackgroundRectangle();
            Color backrgoundColor = Color.White * TransitionAlpha;

            Program.game.spriteBatch.Begin();

            //	背景を描く
            Program.game.spriteBatch.Draw(windowTexture, bgRect, backrgoundColor);

            Rectangle r;

            r = bgRect;
            // The frame strips sit outside bgRect. The top texture is stretched across the width
            // just above it, and the same texture is flipped vertically just below, both at the
            // top texture's height.
            r.Y = bgRect.Y - frameTopTexture.Height;
            r.Height = frameTopTexture.Height;
            Program.game.spriteBatch.Draw(frameTopTexture, r, backrgoundColor);
            r = bgRect;
            r.Y = bgRect.Y + bgRect.Height;
            r.Height = frameTopTexture.Height;
            Program.game.spriteBatch.Draw(
                frameTopTexture, r,
                null, backrgoundColor, 0, Vector2.Zero, SpriteEffects.FlipVertically, 0
            );
            r = bgRect;
            // The left strip is stretched to bgRect's height, and the same texture is mirrored for
            // the right side.
            r.X = bgRect.X - frameLeftTexture.Width;
            r.Width = frameLeftTexture.Width;
            Program.game.spriteBatch.Draw(
                frameLeftTexture, r,
                null, backrgoundColor, 0, Vector2.Zero, SpriteEffects.None, 0
            );
            r = bgRect;
            r.X = bgRect.X + bgRect.Width;
            r.Width = frameLeftTexture.Width;
            Program.game.spriteBatch.Draw(
                frameLeftTexture, r,
                null, backrgoundColor, 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 0
            );
            // The corners sit diagonally outside bgRect's corners at their textures' own sizes,
            // and the right-hand corners are the left textures mirrored horizontally.
            Rectangle frameLT = new Rectangle(bgRect.X - frameLTTexture.Width, bgRect.Y - frameLTTexture.Height, frameLTTexture.Width, frameLTTexture.Height);
            Program.game.spriteBatch.Draw(frameLTTexture, frameLT, backrgoundColor);
            Rectangle frameRT = new Rectangle(bgRect.X + bgRect.Width, bgRect.Y - frameLTTexture.Height, frameLTTexture.Width, frameLTTexture.Height);
            Program.game.spriteBatch.Draw(
                frameLTTexture, frameRT,
                null, backrgoundColor, 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 0
            );
            Rectangle frameLB = new Rectangle(bgRect.X - frameLBTexture.Width, bgRect.Y + bgRect.Height, frameLBTexture.Width, frameLBTexture.Height);
            Program.game.spriteBatch.Draw(frameLBTexture, frameLB, backrgoundColor);
            Rectangle frameRB = new Rectangle(bgRect.X + bgRect.Width, bgRect.Y + bgRect.Height, frameLBTexture.Width, frameLBTexture.Height);
            Program.game.spriteBatch.Draw(frameLBTexture, frameRB, null, backrgoundColor, 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 0);

            //	テキストを書く
            if (!string.IsNullOrEmpty(message))
            {
                // Drawn from textPos. In a subclass that enlarges GetTextSize, textPos moves up,
                // which leaves the extra space below the message.
                Program.game.spriteBatch.DrawString(font, message, textPos, backrgoundColor);
            }

            Program.game.spriteBatch.End();
        }
        protected virtual Vector2 GetTextSize()
        {
            return ScreenManager.FontMenu.MeasureString(message);
        }
        /// <summary>
        /// The int casts truncate the text position and size before the padding is applied.
        /// </summary>
        protected virtual Rectangle GetBackgroundRectangle()
        {
            Vector2 textSize = this.GetTextSize();
            // Center the message text on the box position.
            Vector2 textPos = Position - textSize / 2;
            return
                new Rectangle(
                    (int)textPos.X - hPad,
                    (int)textPos.Y - vPad,
                    (int)textSize.X + hPad * 2,
                    (int)textSize.Y + vPad * 2);
        }
    }
}
