/*
 * Help screens that show a controller picture inside a message box and highlight inputs on it.
 * HowToPlayBase loads the pictures and draws a key-info bar, the message box and the controller.
 * It keeps two timers and two counters that LoadContent zeroes, and it closes when a pad's trig
 * value has bit 32 set, raising OK. HowToPlayDefault overlays button and stick highlights from its
 * public howToPlayPress and howToPlayLStick fields, and HowToPlayBoost adds one more picture. Each
 * Draw calls its base Draw first, so later layers are drawn over earlier ones.
 */
using System;
using System.Linq;
using BraveFen;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Main.Game01 {
	public abstract class HowToPlayBase : MessageBoxScreen {
		//コントローラー画像
		protected Texture2D controllerTexture;
		protected Texture2D howToPlayButtonATexture;
		protected Texture2D howToPlayButtonRTTexture;
		protected Texture2D howToPlayStickUpTexture;
		protected Texture2D howToPlayStickLeftTexture;

		//ページ表示時間
		public TimeSpan howToPlayTime;
		//ページ表示時サブ時間
		public TimeSpan howToPlayTimeSub;

		//イベントカウント
		public int howToPlayEvent;
		//イベントカウント
		public int howToPlayEventSub;

		//決定ボタン用画像
		public Texture2D buttonATexture;

		/// <summary>
		/// OKキーが押された時のイベント
		/// </summary>
		public event EventHandler<PlayerIndexEventArgs> OK;

		/// <summary>
		/// 指定のメッセージで、メッセージボックスを構築する
		/// </summary>
		/// <param name="m">メッセージ</param>
		public HowToPlayBase(string m, EventHandler<PlayerIndexEventArgs> okEvent) : base(m) {
			// With no handler from the caller, OK falls back to OkAccepted, which only plays the
			// OK sound effect.
			OK = okEvent != null ? okEvent : OkAccepted;
		}

		public override void LoadContent() {
			//メッセージウィンドウ読み込み
			base.LoadContent();

			controllerTexture = Program.game.Content.Load<Texture2D>("Common/con_top_persp1");
			howToPlayButtonATexture = Program.game.Content.Load<Texture2D>("Common/HowToPlayButtonA");
			howToPlayButtonRTTexture = Program.game.Content.Load<Texture2D>("Common/HowToPlayButtonRT");
			howToPlayStickUpTexture = Program.game.Content.Load<Texture2D>("Common/HowToPlayStickUp");
			howToPlayStickLeftTexture = Program.game.Content.Load<Texture2D>("Common/HowToPlayStickLeft");

			//ボタンテクスチャ
			buttonATexture = Program.game.Content.Load<Texture2D>("Common/xboxControllerButtonA");

			// Timers and counters restart each time content is loaded.
			howToPlayTime = TimeSpan.Zero;
			howToPlayTimeSub = TimeSpan.Zero;
			howToPlayEvent = 0;
			howToPlayEventSub = 0;
		}

		/// <summary>
		/// OKが押された時の処理
		/// </summary>
		/// <param name="input"></param>
		public override void HandleInput(AsPad[] input) {
			// Only the first pad with bit 32 set in trig is handled; its index goes to OK and the
			// screen exits at once.
			foreach (AsPad pad in input) {
				PlayerIndex playerIndex = pad.index;
				if ((pad.trig & 32u) != 0) {
					if (OK != null) {
						OK(this, new PlayerIndexEventArgs(playerIndex));
					}
					ExitScreen();
					return;
				}
			}
		}

		void OkAccepted(object sender, PlayerIndexEventArgs e) {
			Program.game.SE_PlayOK();
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) {
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
			// Both timers add each frame's elapsed game time; in this class only LoadContent sets
			// them back to zero.
			howToPlayTime += gameTime.ElapsedGameTime;
			howToPlayTimeSub += gameTime.ElapsedGameTime;
		}

		public override void Draw(GameTime gameTime) {
			// Position is reassigned every frame: horizontally centred at a fixed Y of 344.
			Position = new Vector2(BraveFen.BraveFen.viewport.Width / 2, 344);

			SpriteFont font = ScreenManager.FontMenu;
			Color color = Color.White * TransitionAlpha;

			Program.game.spriteBatch.Begin();
			// The key-info bar spans the viewport at y 72 and is 40 pixels high. Its text is
			// right-aligned to 90% of the width, and the buttons are laid out leftwards from it.
			// With a 1280-wide viewport and 60-pixel text, the text spans 1092 to 1152, and a 64
			// by 64 button scaled to 32 high covers 1052 to 1084, 8 pixels left of the text.
			MenuEntry.KeyInfoData keyInfo = new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.A, DorvaBex.Main.Localization.Strings.Common_Next);
			Rectangle keyInfoRect = new Rectangle(0, 72, Program.game.viewport.Width, 40);
			Program.game.spriteBatch.Draw(windowTexture, keyInfoRect, color);
			Vector2 keyInfoPosition = new Vector2(Program.game.viewport.Width * 0.9f, keyInfoRect.Y + 4);
			Vector2 keyInfoStringSize = ScreenManager.FontKeyInfoText.MeasureString(keyInfo.text);
			// Adding the origin to the position and passing it again as the draw origin cancels
			// out, so the text's top edge lands 2 pixels below keyInfoPosition.Y.
			Vector2 keyInfoOrigin = new Vector2(0, keyInfoStringSize.Y / 2);
			Vector2 keyInfoStringPos = keyInfoPosition + keyInfoOrigin;
			keyInfoStringPos.Y += 2;
			keyInfoStringPos.X -= keyInfoStringSize.X;
			keyInfoPosition.X -= (keyInfoStringSize.X + 8);
			Program.game.spriteBatch.DrawString(ScreenManager.FontKeyInfoText, keyInfo.text, keyInfoStringPos, color, 0, keyInfoOrigin, 1, SpriteEffects.None, 0);
			for (int i = 0; i < keyInfo.buttom.Length; i++) {
				Texture2D buttom = null;
				if (keyInfo.buttom[i] == MenuEntry.KeyInfoData.Buttom.A) {
					buttom = buttonATexture;
				}
				// Width keeps the texture's aspect ratio at a height of 32; a 48 by 64 texture
				// gives 24. Offset then shifts the rectangle left by its width, so its right edge
				// sits at keyInfoPosition.X.
				Rectangle destination = new Rectangle((int)keyInfoPosition.X, (int)keyInfoPosition.Y, (int)(32 / (float)buttom.Height * buttom.Width), 32);
				destination.Offset(-destination.Width, 0);
				Program.game.spriteBatch.Draw(buttom, destination, color);
				// After the last button a 64-pixel gap is left; between buttons the gap is 2
				// pixels.
				if (i + 1 >= keyInfo.buttom.Length) {
					keyInfoPosition.X -= destination.Width + 64;
				}
				else {
					keyInfoPosition.X -= destination.Width + 2;
				}
			}
			Program.game.spriteBatch.End();

			// Draw order is the bar first, then the message box from the base class, then the
			// controller over it.
			base.Draw(gameTime);

			Program.game.spriteBatch.Begin();
			Program.game.spriteBatch.Draw(controllerTexture, GetControllerRectangle(), color);
			Program.game.spriteBatch.End();
		}

		protected override Rectangle GetBackgroundRectangle() {
			Rectangle rectangle = base.GetBackgroundRectangle();
			// The union grows the background so it covers the controller picture as well as the
			// message.
			return Rectangle.Union(rectangle, GetControllerRectangle());
		}

		protected virtual Rectangle GetControllerRectangle() {
			// The controller is drawn at half size, centred horizontally and 152 pixels above
			// vertical centre; a 1280 by 720 viewport and an 800 by 600 texture give x 440, y 58,
			// 400 by 300.
			Rectangle backgroundRectangle = new Rectangle((int)((Program.game.viewport.Width - controllerTexture.Width * 0.5f) / 2), (int)((Program.game.viewport.Height - controllerTexture.Height * 0.5f) / 2) - 152, (int)(controllerTexture.Width * 0.5f), (int)(controllerTexture.Height * 0.5f));
			return backgroundRectangle;
		}
	}

	/// <summary>
	/// HowToPlay標準
	/// </summary>
	class HowToPlayDefault : HowToPlayBase {
		/// <summary>
		/// HowToPlay表示、ページ送りカウント
		/// </summary>
		const int DISP_FRAME = 8;

		/// <summary>
		/// HowToPlayボタン押下状態
		/// </summary>
		public uint howToPlayPress;
		/// <summary>
		/// HowToPlay左スティック値
		/// </summary>
		public Vector2 howToPlayLStick;

		/// <summary>
		/// Counters start at DISP_FRAME, so no highlight shows before the first press.
		/// </summary>
		int countY = DISP_FRAME;
		int countB = DISP_FRAME;
		int countRT = DISP_FRAME;

		public HowToPlayDefault(string m, EventHandler<PlayerIndexEventArgs> okEvent = null) : base(m, okEvent) {
		}

		public override void Draw(GameTime gameTime) {
			Color color = Color.White * TransitionAlpha;
			Point center = GetControllerRectangle().Center;

			base.Draw(gameTime);

			Program.game.spriteBatch.Begin();
			// While a bit is set, its counter is held at 0 and the highlight is drawn. After
			// release, the post-increment test stays true for counter values 0 to 7, so the
			// highlight lingers for eight more Draw calls, counted per call rather than by time.
			if ((howToPlayPress & 16u) != 0) {
				countY = 0;
			}
			if ((howToPlayPress & 16u) != 0 || countY++ < DISP_FRAME) {//ブースト
				Rectangle dest = new Rectangle(center.X + 73, center.Y - 44, howToPlayButtonATexture.Width, howToPlayButtonATexture.Height);
				Program.game.spriteBatch.Draw(howToPlayButtonATexture, dest, color * 0.8f);
			}
			if ((howToPlayPress & 128u) != 0) {
				countB = 0;
			}
			if ((howToPlayPress & 128u) != 0 || countB++ < DISP_FRAME) {//首打ち
				Rectangle dest = new Rectangle(center.X + 93, center.Y - 23, howToPlayButtonATexture.Width, howToPlayButtonATexture.Height);
				Program.game.spriteBatch.Draw(howToPlayButtonATexture, dest, color * 0.8f);
			}
			if ((howToPlayPress & 2048u) != 0) {
				countRT = 0;
			}
			if ((howToPlayPress & 2048u) != 0 || countRT++ < DISP_FRAME) {//超首打ち
				Rectangle dest = new Rectangle(center.X + 53, center.Y - 88, howToPlayButtonRTTexture.Width, howToPlayButtonRTTexture.Height);
				Program.game.spriteBatch.Draw(howToPlayButtonRTTexture, dest, color * 0.8f);
			}
			// Stick highlights fade with deflection: alpha is 0.8 times the axis magnitude, so Y =
			// 0.5 draws at 0.4, and a zero axis draws nothing.
			if (howToPlayLStick.Y > 0) {//Up
				Rectangle dest = new Rectangle(center.X - 125, center.Y - 55, howToPlayStickUpTexture.Width, howToPlayStickUpTexture.Height);
				Program.game.spriteBatch.Draw(howToPlayStickUpTexture, dest, color * 0.8f * (Math.Abs(howToPlayLStick.Y) / 1.0f));
			}
			if (howToPlayLStick.Y < 0) {//Down
				// Down reuses the Up picture flipped vertically, placed 56 pixels lower.
				Rectangle dest = new Rectangle(center.X - 125, center.Y + 1, howToPlayStickUpTexture.Width, howToPlayStickUpTexture.Height);
				Program.game.spriteBatch.Draw(howToPlayStickUpTexture, dest, null, color * 0.8f * (Math.Abs(howToPlayLStick.Y) / 1.0f), 0, Vector2.Zero, SpriteEffects.FlipVertically, 0);
			}
			if (howToPlayLStick.X < 0) {//Left
				Rectangle dest = new Rectangle(center.X - 154, center.Y - 27, howToPlayStickLeftTexture.Width, howToPlayStickLeftTexture.Height);
				Program.game.spriteBatch.Draw(howToPlayStickLeftTexture, dest, color * 0.8f * (Math.Abs(howToPlayLStick.X) / 1.0f));
			}
			if (howToPlayLStick.X > 0) {//Right
				// Right reuses the Left picture flipped horizontally, placed 58 pixels further
				// right.
				Rectangle dest = new Rectangle(center.X - 96, center.Y - 27, howToPlayStickLeftTexture.Width, howToPlayStickLeftTexture.Height);
				Program.game.spriteBatch.Draw(howToPlayStickLeftTexture, dest, null, color * 0.8f * (Math.Abs(howToPlayLStick.X) / 1.0f), 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 0);
			}
			Program.game.spriteBatch.End();
		}
	}

	class HowToPlayBoost : HowToPlayDefault {
		protected Texture2D howToPlayBoostTexture;

		public HowToPlayBoost(string m, EventHandler<PlayerIndexEventArgs> okEvent) : base(m, okEvent) {
		}

		public override void LoadContent() {
			base.LoadContent();
			// Loaded after base.LoadContent, so the shared textures and resets are done first.
			howToPlayBoostTexture = Program.game.Content.Load<Texture2D>("Common/HowToPlayBoost");
		}

		public override void Draw(GameTime gameTime) {
			Color color = Color.White * TransitionAlpha;
			Point center = GetControllerRectangle().Center;

			base.Draw(gameTime);

			Program.game.spriteBatch.Begin();
			// Placed relative to the controller's centre and drawn after the base overlays, so it
			// appears above them.
			Rectangle dest = new Rectangle(center.X - 306, center.Y - 155, howToPlayBoostTexture.Width, howToPlayBoostTexture.Height);
			Program.game.spriteBatch.Draw(howToPlayBoostTexture, dest, color * 0.8f);
			Program.game.spriteBatch.End();
		}
	}
}
