/*
 * Represents one menu line: a main label plus an optional sub label, usually a value, with left
 * and right arrows beside the sub label. Update must run each frame for the entry, because it
 * advances the selectionFade and time fields that Draw reads to pulse the arrows and that
 * GetSelectedColorRate turns into a blink rate. Draw, GetRectangle and the height and width
 * methods all measure text with the screen manager's FontMenu, so the hit rectangle follows the
 * drawn layout. Button presses reach subscribers only when the owning screen calls the matching
 * OnSelectEntry method.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BraveFen;
using Microsoft.Xna.Framework.Design;

namespace Main
{

    #region MenuEntry クラス

    /// <summary>
    /// メニュー項目
    /// </summary>
    internal class MenuEntry
    {
        #region MenuEntry インスタンス

        /// <summary>
        /// Main label; Draw, GetRectangle and GetWidth all pass it to FontMenu.MeasureString.
        /// </summary>
        public string Text;
        public string TextSub;
        public Vector2 Position;
        /// <summary>
        /// Horizontal offsets added to Position.X, PositionX for Text and PositionXSub for TextSub;
        /// both labels share Position.Y.
        /// </summary>
        public float PositionX;
        public float PositionXSub;
        /// <summary>
        /// Only GetRectangle reads this: false leaves TextSub and its right arrow out of the
        /// rectangle, though Draw still draws them.
        /// </summary>
        public bool TextSubRectangleEnable = true;

        /// <summary>
        /// Keypad-style anchor from 1 to 9, where 1, 4 and 7 put the text's left edge at the anchor
        /// X, 2, 5 and 8 centre it, and 3, 6 and 9 put its right edge there; any other value falls
        /// to the default case, which also left-aligns.
        /// </summary>
        public int Arrangement = 5;

        public int ArrangementSub = 5;

        /// <summary>
        /// Bounds compared to TextSub by plain string equality: while selected, the left arrow
        /// shows unless TextSub equals SubNumMin and the right arrow unless it equals SubNumMax;
        /// null or empty hides that arrow.
        /// </summary>
        public string SubNumMin;
        public string SubNumMax;

        /// <summary>
        /// Button hints for this entry; each constructor call seeds A for confirm and B for back.
        /// </summary>
        public List<KeyInfoData> keyInfoData;

        /// <summary>
        /// Runs from 0 to 1 as the entry gains selection, scaling how far the arrows pulse outward.
        /// </summary>
        private float selectionFade;
        /// <summary>
        /// Phase for the sine pulse; it grows only while selected and resets to 0 otherwise.
        /// </summary>
        private float time;

        /// <summary>
        /// メニュー項目が選択されると発生
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Selected;

        /// <summary>
        /// A以外
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> SelectedX;
        public event EventHandler<PlayerIndexEventArgs> SelectedY;
        public event EventHandler<PlayerIndexEventArgs> SelectedLB;
        public event EventHandler<PlayerIndexEventArgs> SelectedRB;
        public event EventHandler<PlayerIndexEventArgs> SelectedStart;
        public event EventHandler<PlayerIndexEventArgs> SelectedSelect;



        /// <summary>
        /// メニュー項目選択時のイベント発生用メソッド
        /// </summary>
        protected internal virtual void OnSelectEntry(PlayerIndex playerIndex)
        {
            // With no subscriber the call does nothing; each raise creates a new
            // PlayerIndexEventArgs carrying the player who pressed.
            if (Selected != null)
                Selected(this, new PlayerIndexEventArgs(playerIndex));
        }

        /// <summary>
        /// A以外
        /// </summary>
        protected internal virtual void OnSelectEntryX(PlayerIndex playerIndex)
        {
            // Same null-checked raise as OnSelectEntry, for the X button event; the Y, LB, RB,
            // Start and Select methods below follow the identical pattern.
            if (SelectedX != null)
                SelectedX(this, new PlayerIndexEventArgs(playerIndex));
        }
        protected internal virtual void OnSelectEntryY(PlayerIndex playerIndex)
        {
            if (SelectedY != null)
                SelectedY(this, new PlayerIndexEventArgs(playerIndex));
        }
        protected internal virtual void OnSelectEntryLB(PlayerIndex playerIndex)
        {
            if (SelectedLB != null)
                SelectedLB(this, new PlayerIndexEventArgs(playerIndex));
        }
        protected internal virtual void OnSelectEntryRB(PlayerIndex playerIndex)
        {
            if (SelectedRB != null)
                SelectedRB(this, new PlayerIndexEventArgs(playerIndex));
        }
        protected internal virtual void OnSelectEntryStart(PlayerIndex playerIndex)
        {
            if (SelectedStart != null)
                SelectedStart(this, new PlayerIndexEventArgs(playerIndex));
        }
        protected internal virtual void OnSelectEntrySelect(PlayerIndex playerIndex)
        {
            if (SelectedSelect != null)
                SelectedSelect(this, new PlayerIndexEventArgs(playerIndex));
        }

        /// <summary>
        /// One arrow texture serves both sides: the left arrow draws it as loaded and the right
        /// arrow draws it flipped horizontally.
        /// </summary>
        protected Texture2D menuKeyLeftTexture;

        #endregion
        #region MenuEntry コンストラクタ

        /// <summary>
        /// Chains to the two-argument constructor with no sub label, so Draw skips the sub label
        /// and arrows.
        /// </summary>
        public MenuEntry(string text) : this(text, null)
        {
        }

        public MenuEntry(string text, string textSub)
        {
            Text = text;
            TextSub = textSub;
            // Capacity 12 only presizes the list; more hints can still be added.
            keyInfoData = new List<KeyInfoData>(12);
            keyInfoData.Add(new KeyInfoData(KeyInfoData.Buttom.A, DorvaBex.Main.Localization.Strings.Common_Confirm));
            keyInfoData.Add(new KeyInfoData(KeyInfoData.Buttom.B, DorvaBex.Main.Localization.Strings.Common_Back));


            // Loaded through Program.game.Content in the constructor, so the game's content
            // manager must be ready before any entry is created.
            menuKeyLeftTexture = Program.game.Content.Load<Texture2D>("Common/MenuKeyLeft");
        }

        #endregion

        #region Update, Draw
        /// <summary>
        /// アップデートでエントリーの選択状態を更新します。
        /// </summary>
        public virtual void Update(GameScreen screen, bool isSelected, GameTime gameTime)
        {
            // エントリーの選択状態表現を更新します。
            float fadeSpeed = (float)gameTime.ElapsedGameTime.TotalSeconds * 4;
            // fadeSpeed is 4 per second, so a full fade takes 0.25 s; at 60 fps each frame adds
            // about 0.067. time instead rises by a fixed 0.15 per call, so one sine cycle (2π /
            // 0.15) takes about 42 updates whatever the frame rate.
            if (isSelected != false)
            {
                selectionFade = Math.Min(selectionFade + fadeSpeed, 1);
                time += 0.15f;
            }
            else
            {
                selectionFade = Math.Max(selectionFade - fadeSpeed, 0);
                time = 0;
            }
        }

        /// <summary>
        /// 選択されたエントリがハイライトされるようにメニューエントリの松を描きます。
        /// </summary>
        public virtual void Draw(GameScreen screen, bool isSelected, float alpha, GameTime gameTime)
        {
            // アニメーションはありません。カラーを決定しましょう
            Color color;

            // 画面の出入り遷移の度合いに従って、フェードする
            if (screen.ScreenState == ScreenState.TransitionOff && isSelected != false)
                color = Color.White;
            else if (isSelected != false)
                color = new Color(Color.YellowGreen.ToVector4());
            else
                color = Color.DarkGray;

            // pulsate ranges from 0 to 2; when fully faded in, the arrows move outward by up to 4
            // pixels.
            float pulsate = (float)Math.Sin(time) + 1;
            float size = 1f;
            // Multiplying by the screen transition and the caller's alpha fades the text along
            // with the screen.
            color *= screen.TransitionAlpha * alpha;

            ScreenManager screenManager = screen.ScreenManager;

            // 文字のフォントを取得
            SpriteFont font = screenManager.FontMenu;

            // 文字列の規定位置
            Vector2 position = Position;
            position.X += PositionX;

            // 描画位置を文字列サイズを用いて調整
            Vector2 origin = font.MeasureString(Text);
            Vector2 drawOrigin = origin;
            // Example with text measuring 100×20, Position (400,300) and PositionX 0: in case 5
            // drawOrigin becomes (50,10) and position.X becomes 350, and adding drawOrigin gives
            // (400,310). Drawing with origin (50,10) then places the top-left corner at (350,300),
            // so the text is centred on X 400. In every case the top edge stays at Position.Y.
            switch (Arrangement)
            {
                case 1: drawOrigin.X = 0; break;//↖
                case 2: drawOrigin.X /= 2; position.X -= origin.X / 2; break;//↑
                case 3: position.X -= origin.X; break;//↗
                case 4: drawOrigin.X = 0; drawOrigin.Y /= 2; break;//←
                case 5: drawOrigin /= 2; position.X -= origin.X / 2; break;//●
                case 6: drawOrigin.Y /= 2; position.X -= origin.X; break;//→
                case 7: drawOrigin.X = 0; drawOrigin.Y = 0; break;//↙
                case 8: drawOrigin.X /= 2; drawOrigin.Y = 0; position.X -= origin.X / 2; break;//↓
                case 9: drawOrigin.Y = 0; position.X -= origin.X; break;//↘
                default: drawOrigin /= 2; break;//●
            }
            // Adding drawOrigin cancels the origin passed to DrawString, so the only offset left
            // is the X adjustment made in the switch.
            position += drawOrigin;

            // The four dark-blue copies offset by 1 pixel form an outline, and they are drawn
            // first so the coloured fill lands on top.
            Color backColor = new Color(new Vector3(0.1f, 0.1f, 0.3f)) * screen.TransitionAlpha * alpha;
            Program.game.spriteBatch.DrawString(font, Text, new Vector2(position.X - 1, position.Y), backColor, 0, drawOrigin, size, 0, 0.0f);
            Program.game.spriteBatch.DrawString(font, Text, new Vector2(position.X + 1, position.Y), backColor, 0, drawOrigin, size, 0, 0.0f);
            Program.game.spriteBatch.DrawString(font, Text, new Vector2(position.X, position.Y - 1), backColor, 0, drawOrigin, size, 0, 0.0f);
            Program.game.spriteBatch.DrawString(font, Text, new Vector2(position.X, position.Y + 1), backColor, 0, drawOrigin, size, 0, 0.0f);
            // メニューエントリのテキストを表示。選択されたエントリはより明るい表示になります
            Program.game.spriteBatch.DrawString(font, Text, position, color, 0, drawOrigin, size, 0, 0.0f);

            if (!string.IsNullOrEmpty(TextSub))
            {
                // Centres the sub label vertically against the main label. With LineSpacing 30, a
                // two-line Text and a one-line TextSub, the shift is (60 − 30) / 2 = 15 pixels;
                // integer division drops any half pixel.
                int diffSpacing = (GetHeight(screen) - GetHeightSub(screen)) / 2;

                position = Position;
                position.X += PositionXSub;
                position.Y += diffSpacing;

                // 文字列の規定位置
                origin = font.MeasureString(TextSub);

                // 描画位置を文字列サイズを用いて調整
                drawOrigin = origin;
                // Same anchor rules as Arrangement, applied to the sub label with ArrangementSub.
                switch (ArrangementSub)
                {
                    case 1: drawOrigin.X = 0; break;//↖
                    case 2: drawOrigin.X /= 2; position.X -= origin.X / 2; break;//↑
                    case 3: position.X -= origin.X; break;//↗
                    case 4: drawOrigin.X = 0; drawOrigin.Y /= 2; break;//←
                    case 5: drawOrigin /= 2; position.X -= origin.X / 2; break;//●
                    case 6: drawOrigin.Y /= 2; position.X -= origin.X; break;//→
                    case 7: drawOrigin.X = 0; drawOrigin.Y = 0; break;//↙
                    case 8: drawOrigin.X /= 2; drawOrigin.Y = 0; position.X -= origin.X / 2; break;//↓
                    case 9: drawOrigin.Y = 0; position.X -= origin.X; break;//↘
                    default: drawOrigin /= 2; break;//●
                }
                position += drawOrigin;

                backColor = new Color(new Vector3(0.1f, 0.1f, 0.3f)) * screen.TransitionAlpha * alpha;
                Program.game.spriteBatch.DrawString(font, TextSub, new Vector2(position.X - 1, position.Y), backColor, 0, drawOrigin, size, 0, 0.0f);
                Program.game.spriteBatch.DrawString(font, TextSub, new Vector2(position.X + 1, position.Y), backColor, 0, drawOrigin, size, 0, 0.0f);
                Program.game.spriteBatch.DrawString(font, TextSub, new Vector2(position.X, position.Y - 1), backColor, 0, drawOrigin, size, 0, 0.0f);
                Program.game.spriteBatch.DrawString(font, TextSub, new Vector2(position.X, position.Y + 1), backColor, 0, drawOrigin, size, 0, 0.0f);
                // メニューエントリのテキストを表示。選択されたエントリはより明るい表示になります
                Program.game.spriteBatch.DrawString(font, TextSub, position, color, 0, drawOrigin, size, 0, 0.0f);



                // Starts from PositionXSub − width/2, which is the sub label's left edge when
                // ArrangementSub centres it. Subtracting the spacer width and then adding it back
                // through drawOrigin cancels out, so the spacer only adds half its height to Y.
                // The arrow's right edge then sits at that left edge minus the pulse offset.
                if (isSelected && !string.IsNullOrEmpty(SubNumMin) && TextSub != SubNumMin)
                {
                    position = Position;
                    position.X += PositionXSub - origin.X / 2;
                    position.Y += diffSpacing;



                    Vector2 originSub = font.MeasureString("<  ");
                    drawOrigin = originSub;
                    drawOrigin.Y /= 2;
                    position.X -= originSub.X;

                    position += drawOrigin;

                    //---位置---//
                    float diff = pulsate * selectionFade * 2;
                    // The texture is centred vertically on position.Y and pushed further left by
                    // diff, which animates it.
                    Rectangle squareRect = new Rectangle(
                        (int)(position.X - menuKeyLeftTexture.Width - diff),
                        (int)(position.Y - menuKeyLeftTexture.Height / 2f),
                        menuKeyLeftTexture.Width,
                        menuKeyLeftTexture.Height
                        );

                    //---描画---//
                    Program.game.spriteBatch.Draw(menuKeyLeftTexture, squareRect, color);


                }

                // Mirror of the left arrow: the texture starts at the sub label's right edge, for
                // a centred label, plus diff. drawOrigin.X is 0, so only the half-height shift
                // applies.
                if (isSelected && !string.IsNullOrEmpty(SubNumMax) && TextSub != SubNumMax)
                {
                    position = Position;
                    position.X += PositionXSub + origin.X / 2;
                    position.Y += diffSpacing;

                    Vector2 originSub = font.MeasureString("  >");
                    drawOrigin = originSub;
                    drawOrigin.Y /= 2;
                    drawOrigin.X = 0;

                    position += drawOrigin;

                    //---位置---//
                    float diff = pulsate * selectionFade * 2;
                    Rectangle squareRect = new Rectangle(
                        (int)(position.X + diff),
                        (int)(position.Y - menuKeyLeftTexture.Height / 2f),
                        menuKeyLeftTexture.Width,
                        menuKeyLeftTexture.Height
                        );

                    //---描画---//
                    Program.game.spriteBatch.Draw(menuKeyLeftTexture, squareRect, null, color, 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 0);

                }

            }




        }

        #endregion

        #region Measure

        /// <summary>
        /// 指定された スクリーン上の高さ を返します。
        /// </summary>
        public virtual int GetHeight(GameScreen screen)
        {
            // Counts "\n" in Text, searching from index 1 onward. "A\nB\nC" gives 2 breaks, so the
            // height is 3 × LineSpacing; a null or empty Text counts as one line.
            int lineBreaks = 0;
            if (!string.IsNullOrEmpty(Text))
            {
                int index = 0;
                do
                {
                    index = Text.IndexOf("\n", index + 1);
                    if (index >= 0)
                        lineBreaks++;
                } while (index >= 0);
            }
            return screen.ScreenManager.FontMenu.LineSpacing * (lineBreaks + 1);
        }

        /// <summary>
        /// Same count for TextSub; Draw subtracts this from GetHeight to centre the sub label.
        /// </summary>
        public virtual int GetHeightSub(GameScreen screen)
        {
            int lineBreaks = 0;
            if (!string.IsNullOrEmpty(TextSub))
            {
                int index = 0;
                do
                {
                    index = TextSub.IndexOf("\n", index + 1);
                    if (index >= 0)
                        lineBreaks++;
                } while (index >= 0);
            }
            return screen.ScreenManager.FontMenu.LineSpacing * (lineBreaks + 1);
        }

        /// <summary>
        /// 指定された スクリーン上の幅 を返します。
        /// </summary>
        public virtual int GetWidth(GameScreen screen)
        {
            // Adds the two label widths only; the gap between the labels and the arrows is not
            // counted.
            if (string.IsNullOrEmpty(TextSub))
                return (int)screen.ScreenManager.FontMenu.MeasureString(Text).X;
            else
                return (int)screen.ScreenManager.FontMenu.MeasureString(Text).X +
                (int)screen.ScreenManager.FontMenu.MeasureString(TextSub).X;
        }

        /// <summary>
        /// 指定された スクリーン上の大きさ を返します。
        /// </summary>
        public Rectangle GetRectangle(GameScreen screen)
        {
            // Repeats Draw's anchor switch but skips the final position += drawOrigin. Without
            // that step, position is already the drawn top-left corner, so the rectangle matches
            // the drawn main label.
            Rectangle rect;

            // 文字列の規定位置
            Vector2 position = Position;
            position.X += PositionX;

            Vector2 origin = screen.ScreenManager.FontMenu.MeasureString(Text);

            // 描画位置を文字列サイズを用いて調整
            Vector2 drawOrigin = origin;
            switch (Arrangement)
            {
                case 1: drawOrigin.X = 0; break;//↖
                case 2: drawOrigin.X /= 2; position.X -= origin.X / 2; break;//↑
                case 3: position.X -= origin.X; break;//↗
                case 4: drawOrigin.X = 0; drawOrigin.Y /= 2; break;//←
                case 5: drawOrigin /= 2; position.X -= origin.X / 2; break;//●
                case 6: drawOrigin.Y /= 2; position.X -= origin.X; break;//→
                case 7: drawOrigin.X = 0; drawOrigin.Y = 0; break;//↙
                case 8: drawOrigin.X /= 2; drawOrigin.Y = 0; position.X -= origin.X / 2; break;//↓
                case 9: drawOrigin.Y = 0; position.X -= origin.X; break;//↘
                default: drawOrigin /= 2; break;//●
            }

            rect = new Rectangle((int)position.X, (int)position.Y, (int)origin.X, (int)origin.Y);
            // The sub label's rectangle starts at Position.Y and omits the diffSpacing shift that
            // Draw applies.
            if (!string.IsNullOrEmpty(TextSub) && TextSubRectangleEnable)
            {
                position = Position;
                position.X += PositionXSub;

                // 文字列の規定位置
                origin = screen.ScreenManager.FontMenu.MeasureString(TextSub);

                // 描画位置を文字列サイズを用いて調整
                drawOrigin = origin;
                switch (ArrangementSub)
                {
                    case 1: drawOrigin.X = 0; break;//↖
                    case 2: drawOrigin.X /= 2; position.X -= origin.X / 2; break;//↑
                    case 3: position.X -= origin.X; break;//↗
                    case 4: drawOrigin.X = 0; drawOrigin.Y /= 2; break;//←
                    case 5: drawOrigin /= 2; position.X -= origin.X / 2; break;//●
                    case 6: drawOrigin.Y /= 2; position.X -= origin.X; break;//→
                    case 7: drawOrigin.X = 0; drawOrigin.Y = 0; break;//↙
                    case 8: drawOrigin.X /= 2; drawOrigin.Y = 0; position.X -= origin.X / 2; break;//↓
                    case 9: drawOrigin.Y = 0; position.X -= origin.X; break;//↘
                    default: drawOrigin /= 2; break;//●
                }

                // Union grows the rectangle to cover both labels.
                Rectangle rectSub = new Rectangle((int)position.X, (int)position.Y, (int)origin.X, (int)origin.Y);
                //---合成---//
                Rectangle.Union(ref rect, ref rectSub, out rect);

                // Adds the right-arrow area whenever the bound differs, selected or not. It is
                // sized by the "  >" spacer rather than the texture and placed from the centred
                // label's right edge; the left arrow is never included.
                if (!string.IsNullOrEmpty(SubNumMax) && TextSub != SubNumMax)
                {
                    position = Position;
                    position.X += PositionXSub + origin.X / 2;


                    Vector2 originSub = screen.ScreenManager.FontMenu.MeasureString("  >");
                    drawOrigin = originSub;
                    drawOrigin.Y /= 2;
                    drawOrigin.X = 0;

                    Rectangle rectSubMax = new Rectangle((int)position.X, (int)position.Y, (int)originSub.X, (int)originSub.Y);
                    //---合成---//
                    Rectangle.Union(ref rect, ref rectSubMax, out rect);

                }
            }
            return rect;
        }
        #endregion

        #region Func



        /// <summary>
        /// 点滅を三角関数で返す
        /// </summary>
        /// <returns></returns>
        public float GetSelectedColorRate()
        {
            // Maps sin(time) from −1..1 into 0..1; an unselected entry has time 0, so it returns
            // 0.5.
            return ((float)Math.Sin(time) + 1) / 2;
        }
        #endregion

        /// <summary>
        /// Pairs one or more buttons with a hint label. The single-button constructor wraps its
        /// button in a one-element array, and the array constructor stores the given array as
        /// passed.
        /// </summary>
        public class KeyInfoData
        {
            public Buttom[] buttom;
            public string text;
            public KeyInfoData(Buttom buttom, string text)
            {
                this.buttom = new Buttom[1];
                this.buttom[0] = buttom;
                this.text = text;
            }
            public KeyInfoData(Buttom[] buttom, string text)
            {
                this.buttom = buttom;
                this.text = text;
            }
            public enum Buttom
            {
                A, B, X, Y, LT, RT, LB, RB, LS, RS, Start, Back, Max,
            }
        }

    }




    #endregion
}
