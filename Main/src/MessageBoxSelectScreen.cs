/*
 * Shows a message box whose lines double as a selectable list. Every string passed in becomes one
 * menu entry, and the same strings joined by newlines set the box size. HandleInput moves the
 * selection with wraparound, or confirms or cancels and then exits. Update gives each entry its
 * selected state, lays the entries out from the top of the text, and eases the cursor rectangle
 * toward the selected entry. Draw paints that cursor and then the entries; no cursor shows until
 * Update has first set cursorRectangle.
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
    // 複数項目選択
    //----------------------------------------------------------------------
    class MessageBoxSelectScreen	: MessageBoxScreen
    {
        /// <summary>
        /// Holds every constructor string joined by newlines; it is used only to measure the box in
        /// GetTextSize.
        /// </summary>
        protected string messageEx;
        /// <summary>
        /// Index into menuEntries. It starts at 0 (the int default) and HandleInput's wraparound
        /// keeps it in range. Cancel sets it to -1, which Update and Draw treat as no cursor.
        /// </summary>
        protected int selectedEntry;
        protected Vector2 menuPosition;

        //----------------------------------
        // 選択肢
        //----------------------------------
        public IList<MenuEntry> MenuEntries
        {
            get
            {
                return menuEntries;
            }
        }

        /// <summary>
        /// Holds one entry per constructor string, in order; since the constructor reads text[0],
        /// it never leaves the list empty.
        /// </summary>
        protected List<MenuEntry> menuEntries = new List<MenuEntry>();

        //----------------------------------
        // コンストラクタ
        //----------------------------------
        public MessageBoxSelectScreen(string[] text)
            : base(null)
        {
            // The text array must hold at least one string, or this line throws. For
            // {"A","B","C"}, messageEx becomes "A\nB\nC".
            messageEx = text[0];
            for (int i = 1; i < text.Length; i++)
            {
                messageEx += string.Format("\n{0}", text[i]);
            }
            // The loop starts at 0, so the first string is also an entry; three strings give three
            // entries.
            for (int i = 0; i < text.Length; i++)
            {
                menuEntries.Add(new MenuEntry(text[i]));
            }
        }

        //----------------------------------
        // 入力取得
        //----------------------------------
        public override void HandleInput(AsPad[] input)
        {
            // Pads are checked in order, and the first one with an action ends the method, so each
            // call performs at most one action.
            foreach (AsPad pad in input)
            {
                PlayerIndex index = pad.index;
                UInt32 bit = pad.trig;

                // A button
                if ((bit & 32u) != 0)
                {
                    // Select決定イベント
                    menuEntries[selectedEntry].OnSelectEntry(index);
                    // Bit 32 of the trigger mask confirms. The chosen entry's selection event
                    // fires before the screen starts exiting.
                    this.ExitScreen();
                    return;
                }

                // キャンセルボタン
                // Bボタン
                if ((bit & 128u) != 0)
                {
                    OnCancel(index);
                    // Setting -1 after cancel hides the cursor in Update and Draw while the screen
                    // transitions out.
                    selectedEntry = -1;
                    this.ExitScreen();
                    return;
                }

                // 上流し
                if ((pad.repeat & 1u) != 0)
                {
                    // Repeat bits 1 and 2 step up and down, and stepping past either end wraps.
                    // For example, up from 0 with 3 entries lands on 2.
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
        // 更新
        //---------------------
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            for (int i = 0; i < menuEntries.Count; i++)
            {
                // Each entry is told it is unselected whenever this screen is not active, even the
                // one at selectedEntry.
                bool isSelected = IsActive && (i == selectedEntry);
                menuEntries[i].Update(this, isSelected, gameTime);
            }

            // Menuの表示位置をTextの中央にするため
            Vector2 txtSize = GetTextSize();
            float top = Position.Y - txtSize.Y / 2;

            // The list origin is 8 pixels above the top of the text block, and
            // UpdateMenuEntryLocations adds 16, so the first entry sits 8 below that top. For
            // example, Position.Y 360 and text height 120 give top 300, menuPosition.Y 292 and the
            // first entry at 308.
            menuPosition = new Vector2(0f, top - 8);

            UpdateMenuEntryLocations();

            // Menuカーソル処理
            if (selectedEntry >= 0 && selectedEntry < menuEntries.Count)
            {
                if (cursorRectangle.IsEmpty)
                {
                    // Menu.Update()で設定する前の１回目はここに来る。
                    cursorRectangle = menuEntries[selectedEntry].GetRectangle(this);
                }
                else
                {
                    // 移動前と移動後をなめらかに変化させる
                    Rectangle target = menuEntries[selectedEntry].GetRectangle(this);
                    // SmoothStep at 0.5 returns the midpoint, so each Update halves the gap to the
                    // target. For example, X moving from 100 toward 200 goes 150, 175, 187, with
                    // the int cast truncating each step.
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
            // This uses the same guard as Update: no cursor is drawn before it has been set or
            // while selectedEntry is -1.
            if (cursorRectangle.IsEmpty == false && selectedEntry >= 0 && selectedEntry < menuEntries.Count)
            {
                // Menuカーソル
                g.spriteBatch.Draw(menuCursorBgTexture,
                    cursorRectangle,
                    Color.White * TransitionAlpha * ((0.5f) + (0.5f * menuEntries[selectedEntry].GetSelectedColorRate())));

                // Each side piece is Height+32 wide and as tall as the cursor. One ends at the
                // cursor's left edge; the other is mirrored and starts at its right edge. For
                // example, X=200, W=300 and H=40 give r1 at X 128 and r2 at X 500, each 72 wide.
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

            Vector2 position = menuPosition;
            position.Y += 16;

            // update each menu entry's location in turn
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                // Every entry is placed at the screen's horizontal position, and only Y advances.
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
            Vector2 vec = this.ScreenManager.FontMenu.MeasureString(messageEx);
            // Adds 12 pixels for each gap between entries; for example, three entries add 24 to
            // the measured height.
            vec.Y += (12 * (menuEntries.Count - 1));
            return vec;
        }
    }
}
