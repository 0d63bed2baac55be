/*
 * A shared-course menu entry that, when iconEnable is set, draws a pulsing "new" icon to the left
 * of its text. Update advances a phase counter, and Draw turns that counter into a scale between
 * 1.0 and 1.1.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BraveFen;

namespace Main.Game01
{
	/// <summary>
	/// みんなのコースメニューエントリ用クラス
	/// </summary>
	internal class SharedCourseMenuEntry : MenuEntry
	{
		protected bool iconEnable;
		protected Single timeSecond;
		protected Texture2D newIconTexture;

		public SharedCourseMenuEntry(string text, bool iconEnable)
			: this(text, null, iconEnable)
		{
			// 処理なし
		}

		public SharedCourseMenuEntry(string text, string textSub, bool iconEnable)
			: base(text, textSub)
		{
			this.iconEnable = iconEnable;
			this.timeSecond = 0;

			this.newIconTexture = Program.game.Content.Load<Texture2D>("Common/NewIcon");
		}

		public override void Update(GameScreen screen, bool isSelected, GameTime gameTime)
		{
			base.Update(screen, isSelected, gameTime);
			// Advances by a fixed 0.3 per Update call rather than by elapsed time, so one full
			// pulse (2π) takes about 21 calls.
			this.timeSecond += 0.3f;
		}

		public override void Draw(GameScreen screen, bool isSelected, float alpha, GameTime gameTime)
		{
			base.Draw(screen, isSelected, alpha, gameTime);

			if (this.iconEnable)
			{
				Rectangle menuEntryRect = GetRectangle(screen);

				Vector2 originNewIcon = new Vector2(this.newIconTexture.Width / 2, this.newIconTexture.Height / 2);
				// The icon sits 8 px left of the entry rectangle, centred vertically; the origin
				// is added back in Draw so scaling happens about the icon's centre.
				Vector2 positionNewIcon = new Vector2(menuEntryRect.X - this.newIconTexture.Width - 8, menuEntryRect.Y + (menuEntryRect.Height - this.newIconTexture.Height) / 2);
				// Maps sin from -1..1 into 0..1, and this value only drives the scale.
				Single alphaNewIcon = (Single)(Math.Sin(timeSecond) + 1) / 2;
				Single scaleNewIcon = 1.0f + 0.1f * alphaNewIcon;
				Program.game.spriteBatch.Draw(this.newIconTexture, positionNewIcon + originNewIcon, null, Color.White * screen.TransitionAlpha * alpha, 0f, originNewIcon, scaleNewIcon, SpriteEffects.None, 0f);
			}
		}
    }
}
