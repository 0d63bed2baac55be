/*
 * Shows a read-only course property popup. A single blank menu entry carries only a B/Back key
 * hint. Draw overlays the course name, a designer heading with the creator name when one is set,
 * and an evaluation heading with its total. Each frame dims the screens below, lets the base menu
 * draw, then writes this text in its own sprite batch pass so it lands on top.
 */
namespace Main.Game01
{
    using DorvaBex.Main;
    using DorvaBex.Main.Localization;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    class CourseEditPropertyScreen : MenuScreen
    {
        private EditCourseData editCourseData;

        public CourseEditPropertyScreen(EditCourseData editCourseData)
            : base("")
        {
            // Draw reads the name, the creator name and the evaluation string from this object on
            // every frame, so changes to it show up without rebuilding the screen.
            this.editCourseData = editCourseData;
            // The single entry has empty text, and the index 0 used just below relies on it being
            // the first and only entry.
            foreach (var menuEntry in new MenuEntry[] {
                new MenuEntry("") 
            })
            {
                MenuEntries.Add(menuEntry);
            }

            // Clearing first drops any hints the entry starts with, which leaves B/Back as the
            // only one.
            MenuEntries[0].keyInfoData.Clear();
            MenuEntries[0].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, Strings.Common_Back));

            IsPopup = true;
            // Insets the frame 128 px from each side, 80 px from the top and 128 px from the
            // bottom (208 = 80 + 128). For a 1280x720 viewport at the origin that gives (128, 80,
            // 1024, 512).
            FrameRectangle = new Rectangle(Program.game.viewport.X + 128, Program.game.viewport.Y + 80, Program.game.viewport.Width - 256, Program.game.viewport.Height - 208);
            // For a 1280-wide viewport this is (int)1126.4 = 1126.
            MenuScrollPosX = (int)(Program.game.viewport.Width * 0.88f);
        }

        public override void Draw(GameTime gameTime)
        {
            // Dims the screens underneath to two thirds of the transition alpha before anything
            // else is drawn, so the dimming fades along with the popup.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            base.Draw(gameTime);

            // A separate Begin/End pair, so the text below is drawn after, and therefore over,
            // whatever base.Draw rendered.
            Program.game.spriteBatch.Begin();

            SpriteFont font;
            Vector2 origin;
            float scale;
            Vector2 position;
            Color color;

            string s;

            //		表示名
            font = ScreenManager.FontMenu;
            // Each text uses half of its unscaled measured size as its origin. Scaling therefore
            // grows the text around its position, and every line stays centred on the viewport's
            // horizontal middle.
            origin = ScreenManager.FontMenu.MeasureString(editCourseData.name) / 2f;
            scale = 1.2f;
            position = new Vector2(Program.game.viewport.Width / 2, 180);
            Program.game.spriteBatch.DrawString(font, editCourseData.name, position, Color.WhiteSmoke * TransitionAlpha, 0, origin, scale, SpriteEffects.None, 0);

            s = Strings.Property_Designer;
            font = ScreenManager.FontMenu;
            origin = ScreenManager.FontMenu.MeasureString(s) / 2f;
            scale = 1.5f;
            position = new Vector2(Program.game.viewport.Width / 2, 270);
            color = Color.White * TransitionAlpha;
            // Four white copies shifted one pixel left, right, up and down form an outline, and
            // the OrangeRed copy is drawn last on top. The shifts are in screen space, so the
            // outline stays one pixel wide even at scale 1.5.
            Program.game.spriteBatch.DrawString(font, s, new Vector2(position.X - 1, position.Y), color, 0, origin, scale, SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(font, s, new Vector2(position.X + 1, position.Y), color, 0, origin, scale, SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(font, s, new Vector2(position.X, position.Y - 1), color, 0, origin, scale, SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(font, s, new Vector2(position.X, position.Y + 1), color, 0, origin, scale, SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(font, s, position, Color.OrangeRed * TransitionAlpha, 0, origin, scale, SpriteEffects.None, 0);

            // When the creator name is null or empty, the line at y 310 is skipped and the
            // headings stay where they are.
            if (!string.IsNullOrEmpty(editCourseData.creatorName))
            {
                font = ScreenManager.FontMenu;
                origin = ScreenManager.FontMenu.MeasureString(editCourseData.creatorName) / 2f;
                scale = 1f;
                position = new Vector2(Program.game.viewport.Width / 2, 310);
                Program.game.spriteBatch.DrawString(font, editCourseData.creatorName, position, Color.WhiteSmoke * TransitionAlpha, 0, origin, scale, SpriteEffects.None, 0);
            }

            s = Strings.Property_Evaluation;
            font = ScreenManager.FontMenu;
            origin = ScreenManager.FontMenu.MeasureString(s) / 2f;
            scale = 1.5f;
            position = new Vector2(Program.game.viewport.Width / 2, 400);
            color = Color.White * TransitionAlpha;
            Program.game.spriteBatch.DrawString(font, s, new Vector2(position.X - 1, position.Y), color, 0, origin, scale, SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(font, s, new Vector2(position.X + 1, position.Y), color, 0, origin, scale, SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(font, s, new Vector2(position.X, position.Y - 1), color, 0, origin, scale, SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(font, s, new Vector2(position.X, position.Y + 1), color, 0, origin, scale, SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(font, s, position, Color.OrangeRed * TransitionAlpha, 0, origin, scale, SpriteEffects.None, 0);

            s = editCourseData.GetEvaluationTotalString();
            font = ScreenManager.FontMenu;
            origin = ScreenManager.FontMenu.MeasureString(s) / 2f;
            scale = 1f;
            position = new Vector2(Program.game.viewport.Width / 2, 440);
            Program.game.spriteBatch.DrawString(font, s, position, Color.WhiteSmoke * TransitionAlpha, 0, origin, scale, SpriteEffects.None, 0);

            Program.game.spriteBatch.End();
        }
    }
}
