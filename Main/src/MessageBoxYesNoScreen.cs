/*
 * Asks a yes-or-no question in a message box, with two menu entries below the text and No selected
 * at start. The constructors attach the caller's Yes handler to the Yes entry's Selected event.
 * The No entry gets the caller's No handler, or a built-in one that plays the confirm sound and
 * exits. Confirming in HandleInput raises the matching handler and then exits the screen. Update
 * places the two entries below the measured message and eases the cursor toward the selected one,
 * and Draw paints the cursor and entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using BraveFen;

namespace Main
{
    //----------------------------------------------------------------------
    // Yes,Noの２択メッセージScreen
    //----------------------------------------------------------------------
    class MessageBoxYesNoScreen : MessageBoxScreen
    {
        /// <summary>
        /// These events are assigned only in the constructor; HandleInput reaches the handlers
        /// through the entries, not by raising these events.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Yes;
        public event EventHandler<PlayerIndexEventArgs> No;

        protected string messageEx;
        protected int selectedEntry;
        protected Vector2 menuPosition;
        /// <summary>
        /// After construction this holds two entries: index 0 is Yes and index 1 is No.
        /// </summary>
        protected List<MenuEntry> menuEntries = new List<MenuEntry>();

        //---------------------
        // 引数付きのコンストラクタ
        //		PlayerIndex	スクリーンを占有するプレイヤー
        //---------------------
        public MessageBoxYesNoScreen(string m , EventHandler<PlayerIndexEventArgs> yesEvent)
            : this(m , yesEvent , null)    // もう一つのコンストラクタへ投げる。
        {
        }

        //---------------------
        // 引数付きのコンストラクタ
        //		PlayerIndex	スクリーンを占有するプレイヤー
        //---------------------
        public MessageBoxYesNoScreen(string m, EventHandler<PlayerIndexEventArgs> yesEvent, EventHandler<PlayerIndexEventArgs> noEvent)
            : base(m)
        {
            // message is the base field that base(m) filled. With a question "Quit?", the string
            // becomes "Quit?", a blank line, then the two localized labels on their own lines, so
            // the measured height covers both entries.
            messageEx = string.Format("{0}\n\n{1}\n{2}",
                message,
                DorvaBex.Main.Localization.Strings.Common_Yes,
                DorvaBex.Main.Localization.Strings.Common_No);
            Yes = yesEvent;
            // A null No handler falls back to NoAccepted, so choosing No still closes the box when
            // the caller gave no handler.
            No = (noEvent != null) ? noEvent : new EventHandler<PlayerIndexEventArgs>(NoAccepted);
            MenuEntry[] items = new MenuEntry[]
            {
                new MenuEntry(DorvaBex.Main.Localization.Strings.Common_Yes),
                new MenuEntry(DorvaBex.Main.Localization.Strings.Common_No),
            };
            // += takes the delegate values as they are at this moment, so handlers added to Yes or
            // No later are not attached to the entries. A null yesEvent adds nothing.
            items[0].Selected += Yes;
            items[1].Selected += No;

            // menuの位置決め
            foreach (MenuEntry entry in items)
            {
                menuEntries.Add(entry);
            }
            // Starting on No means a hasty confirm picks the second entry.
            selectedEntry = 1;	// 0:Yes, 1:No
        }

        //----------------------------------
        // 入力取得
        //----------------------------------
        public override void HandleInput(AsPad[] input)
        {
            // The first pad with an action ends the call. Trigger bit 32 confirms and 128 cancels,
            // while repeat bits 1 and 2 step up and down with wraparound, so with two entries
            // either step toggles between Yes and No.
            foreach (AsPad pad in input)
            {
                PlayerIndex index = pad.index;
                UInt32 bit = pad.trig;

                // A button
                if ((bit & 32u) != 0)
                {
                    // Select決定イベント
                    menuEntries[selectedEntry].OnSelectEntry(index);
                    // The selected entry's handler has already run before the exit starts here.
                    this.ExitScreen();
                    return;
                }

                // キャンセルボタン
                // Bボタン
                if ((bit & 128u) != 0)
                {
                    OnCancel(index);
                    // Setting -1 leaves no cursor on screen while the box transitions out.
                    selectedEntry = -1;
                    this.ExitScreen();
                    return;
                }

                // 上流し
                if ((pad.repeat & 1u) != 0)
                {
                    selectedEntry--;
                    if (selectedEntry < 0)
                    {
                        selectedEntry = menuEntries.Count - 1;
                    }
                    Program.game.SE_PlayCursor();
                    return;
                }
                // 下流し
                if ((pad.repeat & 2u) != 0)
                {
                    selectedEntry++;
                    if (selectedEntry >= menuEntries.Count)
                    {
                        selectedEntry = 0;
                    }
                    Program.game.SE_PlayCursor();
                    return;
                }
            }
        }

        //---------------------
        // Noが選択されたとき
        //---------------------
        private void NoAccepted(object sender, PlayerIndexEventArgs e)
        {
            // This is the default No handler: it plays the confirm sound and closes the box.
            Program.game.SE_PlayOK();
            this.ExitScreen();
        }

        //---------------------
        // 更新
        //---------------------
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            for (int i = 0; i < menuEntries.Count; i++)
            {
                // Each entry is told it is unselected whenever this screen is not active.
                bool isSelected = IsActive && (i == selectedEntry);
                menuEntries[i].Update(this, isSelected, gameTime);
            }

            // Menuの表示位置をTextの中央にするため
            Vector2 txtSize = GetTextSize();
            float top = Position.Y - txtSize.Y / 2;

            Vector2 size = this.ScreenManager.FontMenu.MeasureString(DorvaBex.Main.Localization.Strings.Common_Yes);
            // Entries start below the plain message, measured by the base class's GetTextSize
            // rather than messageEx, plus half the height of the Yes label, which matches the
            // blank line in messageEx. For example, Position.Y 360, messageEx height 120, message
            // height 30 and label height 30 put the first entry at 300 + 30 + 15 = 345.
            menuPosition = new Vector2(0f, top + base.GetTextSize().Y + (size.Y * 0.5f));

            UpdateMenuEntryLocations();

            // Menuカーソル処理
            if (selectedEntry >= 0 && selectedEntry < menuEntries.Count)
            {
                // cursorRectangle is empty only before its first assignment here, so the cursor
                // appears directly on the selected entry.
                if (cursorRectangle.IsEmpty)
                {
                    // Menu.Update()で設定する前の１回目はここに来る。
                    cursorRectangle = menuEntries[selectedEntry].GetRectangle(this);
                }
                else
                {
                    // 移動前と移動後をなめらかに変化させる
                    Rectangle target = menuEntries[selectedEntry].GetRectangle(this);
                    // SmoothStep at 0.5 gives the midpoint, so each Update halves the remaining
                    // gap, with the int cast truncating each step.
                    cursorRectangle.X = (int)MathHelper.SmoothStep(cursorRectangle.X, target.X, 0.5f);
                    cursorRectangle.Y = (int)MathHelper.SmoothStep(cursorRectangle.Y, target.Y, 0.5f);
                    cursorRectangle.Width = (int)MathHelper.SmoothStep(cursorRectangle.Width, target.Width, 0.5f);
                    cursorRectangle.Height = (int)MathHelper.SmoothStep(cursorRectangle.Height, target.Height, 0.5f);
                }
            }
        }

        //---------------------
        // 描画
        //---------------------
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            var g = Program.game;
            SpriteFont font = this.ScreenManager.FontMenu;
            g.spriteBatch.Begin();
            // No cursor is drawn before Update has set it or after cancel has set selectedEntry to
            // -1.
            if (cursorRectangle.IsEmpty == false && selectedEntry >= 0 && selectedEntry < menuEntries.Count)
            {
                // Menuカーソル
                g.spriteBatch.Draw(menuCursorBgTexture,
                    cursorRectangle,
                    Color.White * TransitionAlpha * ((0.5f) + (0.5f * menuEntries[selectedEntry].GetSelectedColorRate())));

                // The side pieces are each Height+32 wide. The left one ends at the cursor's left
                // edge, and the mirrored right one begins at its right edge.
                Rectangle r1 = new Rectangle(cursorRectangle.X - cursorRectangle.Height - 32, cursorRectangle.Y, cursorRectangle.Height + 32, cursorRectangle.Height);
                g.spriteBatch.Draw(menuCursorBg2Texture,
                    r1,
                    Color.White * TransitionAlpha * ((0.5f) + (0.5f * menuEntries[selectedEntry].GetSelectedColorRate())));
                Rectangle r2 = new Rectangle(cursorRectangle.X + cursorRectangle.Width, cursorRectangle.Y, cursorRectangle.Height + 32, cursorRectangle.Height);
                g.spriteBatch.Draw(menuCursorBg2Texture,
                    r2,
                    null,
                    Color.White * TransitionAlpha * ((0.5f) + (0.5f * menuEntries[selectedEntry].GetSelectedColorRate())),
                    0f,
                    Vector2.Zero,
                    SpriteEffects.FlipHorizontally,
                    0f);
            }
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry entry = menuEntries[i];
                // Unlike Update, this does not check IsActive.
                bool isSelected = (i == selectedEntry);
                entry.Draw(this, isSelected, 1f, gameTime);
            }
            g.spriteBatch.End();
        }


        //---------------------
        // MenuEntryの相対的な位置を計算
        //---------------------
        protected virtual void UpdateMenuEntryLocations()
        {
            double t = Math.Pow(TransitionPosition, 2);

            // Unlike the multi-choice box, no 16-pixel offset is added, so the first entry sits
            // exactly at menuPosition.
            Vector2 position = menuPosition;

            // update each menu entry's location in turn
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                position.X = this.Position.X;

                // set entry's position
                menuEntry.Position = position;

                // move down for next entry
                position.Y += menuEntry.GetHeight(this) + MenuSepalateV;
            }
        }

        //---------------------
        // テキストのサイズを計算
        //---------------------
        protected override Vector2 GetTextSize()
        {
            // Returns only the measured combined string, with no extra padding per entry.
            return this.ScreenManager.FontMenu.MeasureString(messageEx);
        }

    }    
}
