/*
 * Shows a popup message with one OK entry under the text. The measured text adds a blank line and
 * the OK label, so the base window grows to make room for the entry. Update places the entry just
 * under the message and eases a highlight cursor toward it. On the confirming input, HandleInput
 * raises the entry's Selected event with the pressing player's index and exits the screen. The
 * handler is the caller's okEvent or, by default, one that only plays the OK sound.
 */
namespace Main
{
    using BraveFen;
    using DorvaBex.Main;
    using DorvaBex.Main.Localization;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Message box with a single OK entry.
    /// </summary>
    class MessageBoxOKScreen : MessageBoxScreen
    {
        #region Events

        /// <summary>
        /// The constructor assigns this event directly, and the entry subscribes to its value at
        /// that moment. Delegates are immutable, so handlers added to OK later are never reached
        /// through the entry.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> OK;

        #endregion

        protected List<MenuEntry> menuEntries = new List<MenuEntry>();
        /// <summary>
        /// Holds the message, a blank line and the OK label. It is only measured, never drawn, so
        /// the base window is tall enough for both the message and the entry below it.
        /// </summary>
        protected string messageEx;

        /// <summary>
        /// Tracks which of our menu entries is selected.
        /// </summary>
        protected int selectedEntry = 0;
        protected Vector2 menuPosition;

        public MessageBoxOKScreen(string m, EventHandler<PlayerIndexEventArgs> okEvent = null)
            : base(m)
        {
            this.messageEx = string.Format(
                "{0}\n\n{1}",
                this.message,
                Strings.Common_OK
            );
            // A caller's okEvent replaces the default handler rather than joining it, so passing
            // one also drops the OK sound.
            this.OK = okEvent != null ? okEvent : new EventHandler<PlayerIndexEventArgs>(OkAccepted);

            // Create our menu entries.
            foreach (var menuEntry in new MenuEntry[]{
                new MenuEntry(Strings.Common_OK)
            })
            {
                // Hook up menu event handlers.
                menuEntry.Selected += this.OK;
                // Add entry to the menu.
                this.menuEntries.Add(menuEntry);
            }
        }

        public override void HandleInput(AsPad[] input)
        {
            PlayerIndex playerIndex;
            // Only the first pad in the array with bit 32 of trig set acts. It selects the entry
            // with its own player index, the screen exits, and the break keeps later pads from
            // selecting again. This override never calls OnCancel.
            foreach (var ipt in input)
            {
                playerIndex = ipt.index;

                if ((ipt.trig & 32u) != 0)
                {
                    menuEntries[selectedEntry].OnSelectEntry(playerIndex);
                    this.ExitScreen();
                    break;
                }
            }
        }

        private void OkAccepted(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            for (int i = 0; i < menuEntries.Count; i++)
            {
                // Entries are marked selected only while IsActive is true.
                bool isSelected = IsActive && (i == selectedEntry);

                menuEntries[i].Update(this, isSelected, gameTime);
            }
            Vector2 textSize = this.GetTextSize();
            Vector2 textPos = Position - textSize / 2;
            Vector2 yesSize = this.ScreenManager.FontMenu.MeasureString(Strings.Common_Yes);
            // Places the entry under the message rather than under messageEx, because
            // base.GetTextSize measures the message alone. Three quarters of the height of the Yes
            // label is then added. Example: Position.Y 360, messageEx height 120, message height
            // 40 and label height 32 give 300 + 40 + 24 = 364.
            this.menuPosition = new Vector2(0, textPos.Y + base.GetTextSize().Y + yesSize.Y * 0.75f);
            UpdateMenuEntryLocations();
            if ((this.selectedEntry >= 0) && (this.selectedEntry < this.menuEntries.Count))
            {
                // On the first frame the cursor snaps to the entry's rectangle, and on later
                // frames it eases toward it.
                if (this.cursorRectangle.IsEmpty)
                {
                    this.cursorRectangle = this.menuEntries[this.selectedEntry].GetRectangle(this);
                }
                else
                {
                    Rectangle next = this.menuEntries[this.selectedEntry].GetRectangle(this);
                    // SmoothStep at 0.5 returns the midpoint, so each frame covers half the
                    // remaining distance and the int cast truncates. X moving from 100 to 200
                    // reads 150, then 175, then 187.
                    this.cursorRectangle.X = (int)MathHelper.SmoothStep(this.cursorRectangle.X, next.X, 0.5f);
                    this.cursorRectangle.Y = (int)MathHelper.SmoothStep(this.cursorRectangle.Y, next.Y, 0.5f);
                    this.cursorRectangle.Width = (int)MathHelper.SmoothStep(this.cursorRectangle.Width, next.Width, 0.5f);
                    this.cursorRectangle.Height = (int)MathHelper.SmoothStep(this.cursorRectangle.Height, next.Height, 0.5f);
                }
            }
        }

        /// <summary>
        /// Draws the message box.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            SpriteFont font = ScreenManager.FontMenu;

            Program.game.spriteBatch.Begin();

            // The highlight is skipped until Update has placed the cursor rectangle.
            if (!this.cursorRectangle.IsEmpty && (this.selectedEntry >= 0) && (this.selectedEntry < this.menuEntries.Count))
            {
                Program.game.spriteBatch.Draw(
                    this.menuCursorBgTexture, 
                    this.cursorRectangle,
                    Color.White * base.TransitionAlpha * (0.5f + 0.5f * this.menuEntries[this.selectedEntry].GetSelectedColorRate()));

                // The end caps are as wide as the cursor's height plus 32. The left cap ends at
                // the cursor's left edge, and the right cap starts at its right edge and is
                // mirrored, so one texture serves both sides.
                Rectangle left = new Rectangle(
                    this.cursorRectangle.X - this.cursorRectangle.Height - 32,
                    this.cursorRectangle.Y,
                    this.cursorRectangle.Height + 32,
                    this.cursorRectangle.Height
                );
                Program.game.spriteBatch.Draw(
                    this.menuCursorBg2Texture, 
                    left,
                    Color.White * base.TransitionAlpha * (0.5f + 0.5f * this.menuEntries[this.selectedEntry].GetSelectedColorRate()));

                Rectangle right = new Rectangle(
                    this.cursorRectangle.X + this.cursorRectangle.Width,
                    this.cursorRectangle.Y,
                    this.cursorRectangle.Height + 32,
                    this.cursorRectangle.Height
                );
                Program.game.spriteBatch.Draw(
                    this.menuCursorBg2Texture, 
                    right, null,
                    Color.White * base.TransitionAlpha * (0.5f + 0.5f * this.menuEntries[this.selectedEntry].GetSelectedColorRate()), 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 0);
            }
            

            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];
                // Unlike Update, this ignores IsActive, so the entry is drawn as selected even
                // when the screen is not active.
                bool isSelected = (i == selectedEntry);

                menuEntry.Draw(this, isSelected, 1f, gameTime);
            }
            
            Program.game.spriteBatch.End();
        }

        protected virtual void UpdateMenuEntryLocations()
        {
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            Vector2 position = this.menuPosition;

            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];
                // Each entry takes the box's centre X. Y advances by the entry's height plus
                // MenuSepalateV (12 px).
                position.X = this.Position.X;
                menuEntry.Position = position;

                position.Y += menuEntry.GetHeight(this) + MessageBoxScreen.MenuSepalateV;
            }
        }
        /// <summary>
        /// Because this override measures messageEx, the base class sizes the box from it, and the
        /// base Draw places the message at the top of the taller block.
        /// </summary>
        protected override Vector2 GetTextSize()
        {
            return ScreenManager.FontMenu.MeasureString(messageEx);
        }
    }
}
