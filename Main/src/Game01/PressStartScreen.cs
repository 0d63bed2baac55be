/*
 * Shows the press-start page: a centred logo and, while the inherited state is 0, a pulsing prompt
 * with a drop shadow. GoNextScreen picks the next step by whether a connected storage device
 * exists. If one exists, a loading screen first runs the course-data auto-load screen, and only
 * that screen's completion handler loads the backdrop and main menu. If none exists, the course
 * list is set to an empty list and the menu loads at once.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using BraveFen;

namespace Main.Game01
{
    //---------------------
    // プレスＳＴＡＲＴメッセージ画面
    //---------------------
    class PressStartScreen : PressStartBaseScreen
    {
        string message;
        Texture2D logoTexture;

        //-------------------
        // コンテント読み込み
        //-------------------
        public override void LoadContent()
        {
            base.LoadContent();

            // The localized prompt is read once here, so Draw can measure it on every frame.
            message = DorvaBex.Main.Localization.Strings.PressStart_PressStart;
            logoTexture = Program.game.Content.Load<Texture2D>("Game01/AvatarClimbingLogo");
        }

        //---------------------
        // 描画
        //---------------------
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            var g = Program.game;
            Program.game.spriteBatch.Begin();
            // Integer division centres the logo horizontally, and its vertical centre sits at y =
            // 240. For example, a 200-pixel-high logo spans y 140 to 340.
            Program.game.spriteBatch.Draw(
                logoTexture,
                new Vector2((g.viewport.Width - logoTexture.Width) / 2, 240f - logoTexture.Height / 2),
                Color.White * TransitionAlpha);
            if (state == 0)
            {
                // Time advances per Draw call, not per elapsed time, so the pulse speed follows
                // the frame rate. One gray-white-gray cycle takes 2π/0.02 ≈ 314 draws.
                time += 0.02f;
                Vector2 position = new Vector2(g.viewport.Width / 2, g.viewport.Height / 2 + 140);
                // Using half the measured size as the origin centres the text on a point 140
                // pixels below the viewport centre.
                Vector2 bl = Program.game.menuFont.MeasureString(message) / 2f;
                float scale = 1.0f;
                Vector4 color1 = Color.Gray.ToVector4();
                Vector4 color2 = Color.White.ToVector4();
                // (sin+1)/2 maps the sine into 0..1, so the colour swings between gray at 0 and
                // white at 1.
                Vector4 color = Vector4.Lerp(color1, color2, (float)(Math.Sin(time) + 1) / 2);
                // Every channel is multiplied by TransitionAlpha, so the prompt fades in and out
                // with the screen transition.
                Color color3 = new Color(color.X * TransitionAlpha, color.Y * TransitionAlpha, color.Z * TransitionAlpha, color.W * TransitionAlpha);
                // The shadow colour is black with 70% of the prompt's alpha; for example, an alpha
                // byte of 200 becomes 140.
                Color color4 = color3; color4.R = 0; color4.G = 0; color4.B = 0 ; color4.A = (byte)((float)color4.A * 0.7f);
                
                // 輪郭
                Program.game.spriteBatch.DrawString(
                    g.menuFont,
                    message,
                    new Vector2(position.X + 2, position.Y + 2),
                    color4,
                    0f,
                    bl, scale, SpriteEffects.None, 0f);

                // 本体
                Program.game.spriteBatch.DrawString(
                    Program.game.menuFont,
                    message,
                    position,
                    color3,
                    0f,
                    bl, scale, SpriteEffects.None, 0f);
            }
            Program.game.spriteBatch.End();

        }

        //----------------------
        // 次の画面に進む
        //----------------------
        protected override void GoNextScreen()
        {

            // The null check comes first, so IsConnected is never read on a missing device.
            if (Program.game.storageDevice != null && 
                Program.game.storageDevice.IsConnected)
            {
                // デバイスがあればコースデータの読み込み開始
                LoadingScreen.Load(
                    this.ScreenManager,
                    true,
                    DorvaBex.Main.Localization.Strings.Common_Loading,
                    null,
                    new EditCourseDataAllAutoLoadScreen(
                        currentPlayer,
                        new EventHandler<PlayerIndexEventArgs>((sender, e) =>
                        {
                            // This runs only when the auto-load screen raises its event, so the
                            // menu appears after the course data has been read.
                            LoadingScreen.Load(
                                this.ScreenManager,
                                false,
                                null,
                                currentPlayer,
                                new BackgroundScreen(),
                                new MainMenuScreen());
                        })));
            }
            else
            {
                // デバイスがなければメニュー画面に飛ぶ
                Program.game.editCourseDataAll = new List<EditCourseData>();
                // An empty course list is set just before this call, so the menu still gets a list
                // when no device is there to read from.
                LoadingScreen.Load(
                    this.ScreenManager,
                    false,
                    null,
                    currentPlayer,
                    new BackgroundScreen(),
                    new MainMenuScreen());
            }
        }
    }
}
