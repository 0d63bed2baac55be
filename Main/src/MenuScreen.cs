/*
 * Base for a scrolling, gamepad-driven menu screen. HandleInput reads one action per call from the
 * pads and either forwards a button press to the selected MenuEntry, moves the selection, or
 * raises one of the L/R events. Update then lets each entry update itself, recomputes the entry
 * positions and eases a background cursor toward the selected entry. Draw paints the frame, the
 * button-hint band, the cursor, a scrollbar and the entries, fading entries at the scroll edges.
 * Subclasses fill menuEntries and may call SelectEntrySkip or SelectEntrySet to move the
 * selection, which share the same scroll state as HandleInput.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using BraveFen;

using DorvaBex.Main.Localization;

namespace Main {
	/// <summary>
	/// Base class for screens that contain a menu of options. The user can
	/// move up and down to select an entry, or cancel to back out of the screen.
	/// </summary>
	internal abstract class MenuScreen : GameScreen {
		#region Fields

		/// <summary>
		/// 項目リスト
		/// </summary>
		protected List<MenuEntry> menuEntries = new List<MenuEntry>();
		/// <summary>
		/// メニューの表示座標（左上）
		/// </summary>
		protected Vector2 menuPosition = new Vector2(0, 224);

		/// <summary>
		/// 選択されている項目のインデックス
		/// </summary>
		protected int selectedEntry = 0;
		/// <summary>
		/// 設定されているメニュータイトル
		/// </summary>
		protected string menuTitle;

		/// <summary>
		/// Copy of selectedEntry taken before each pad's input is processed in HandleInput.
		/// </summary>
		protected int selectedEntryPrev = 0;
		/// <summary>
		/// Direction of the last selection move: -1 for up, 1 for down, 0 before any move.
		/// GetMenuScrollAlpha reads it to pick which edge entries fade in and which fade out.
		/// </summary>
		protected int changedEntryMove = 0;
		/// <summary>
		/// Set only when the selection wraps around the end of the list. UpdateMenuEntryLocations
		/// then jumps the list straight to its target position instead of easing there.
		/// </summary>
		protected bool changedEntryRoll = false;

		/// <summary>
		/// 背景カーソルの表示範囲
		/// </summary>
		protected Rectangle cursorRectangle = new Rectangle();
		/// <summary>
		/// 背景カーソルに使用するテクスチャ
		/// </summary>
		protected Texture2D menuCursorBgTexture;
		/// <summary>
		/// Decoration drawn on both sides of the cursor; the right-hand copy is the same texture
		/// mirrored horizontally.
		/// </summary>
		protected Texture2D menuCursorBg2Texture;

		/// <summary>
		/// メニューフレームの表示範囲
		/// </summary>
		public Rectangle FrameRectangle;
		/// <summary>
		/// メニューフレームに使用するテクスチャ
		/// </summary>
		protected Texture2D frameTopTexture;
		/// <summary>
		/// frameTopTexture also serves as the bottom edge when flipped vertically, and
		/// frameLeftTexture serves as the right edge when flipped horizontally.
		/// </summary>
		protected Texture2D frameLeftTexture;
		/// <summary>
		/// The top-left corner; it is mirrored to make the top-right corner. frameLBTexture is
		/// mirrored in the same way for the bottom-right corner.
		/// </summary>
		protected Texture2D frameLTTexture;
		protected Texture2D frameLBTexture;
		/// <summary>
		/// Fills the inside of the menu frame and also the full-width button-hint band near the
		/// bottom of the screen.
		/// </summary>
		public Texture2D windowTexture;

		/// <summary>
		/// メニューのスクロール追従用：先頭に表示されている項目のインデックス
		/// </summary>
		protected int menuScrollTopEntry = 0;
		/// <summary>
		/// メニューのスクロール追従用：項目リストの座標
		/// </summary>
		protected Vector2 menuScrollPosition;
		/// <summary>
		/// 一度に表示するメニューの幅
		/// </summary>
		protected float MenuScrollPosX = (int)(Program.game.viewport.Width * 0.7f);
		/// <summary>
		/// 一度に表示するメニューの数
		/// </summary>
		protected int menuScrollSepalate = 7;
		/// <summary>
		/// メニューのスクロール追従用：メニューの座標の割合
		/// </summary>
		protected float menuScrollSepalateAlpha = 0;
		/// <summary>
		/// スクロールバーに使用するテクスチャ
		/// </summary>
		protected Texture2D barTexture;

		/// <summary>
		/// Controller glyphs used by Draw to show the buttons listed in each KeyInfoData. They are
		/// scaled to 32 pixels high with their aspect ratio kept.
		/// </summary>
		public Texture2D buttonATexture;
		public Texture2D buttonBTexture;
		public Texture2D buttonXTexture;
		public Texture2D buttonYTexture;
		public Texture2D buttonLTTexture;
		public Texture2D buttonRTTexture;
		public Texture2D buttonLBTexture;
		public Texture2D buttonRBTexture;
		public Texture2D buttonStartTexture;

		/// <summary>
		/// 標準設定のボタン情報
		/// </summary>
		protected List<MenuEntry.KeyInfoData> defaultKeyInfoData;
		/// <summary>
		/// キー情報テキストの表示の有無
		/// </summary>
		public bool KeyInfoText = true;

		/// <summary>
		/// 操作できるプレイヤーをメニューの開いた人だけに限定するか
		/// </summary>
		public bool ControllingPlayerOnly = false;
		/// <summary>
		/// フレームの表示の有無
		/// </summary>	
		public bool EnableFrame = true;
		#endregion

		#region Properties
		/// <summary>
		/// メニュー項目リストのアクセス用プロパティ
		/// </summary>
		protected IList<MenuEntry> MenuEntries {
			// Returns the live list rather than a copy, so subclasses that add entries through it
			// change what HandleInput, Update and Draw see.
			get { return menuEntries; }
		}

		#endregion

		#region Events
		/// <summary>
		/// This event is raised when the selected entry is changed.
		/// </summary>
		public event EventHandler<PlayerIndexEventArgs> SelectedEntryChanged;
		/// <summary>
		/// The L/R events are raised only when they have subscribers. While any handler is
		/// attached, HandleInput returns after raising it, so later checks are skipped for that
		/// call.
		/// </summary>
		public event EventHandler<PlayerIndexEventArgs> LRepeated;
		public event EventHandler<PlayerIndexEventArgs> RRepeated;
		public event EventHandler<PlayerIndexEventArgs> LPressed;
		public event EventHandler<PlayerIndexEventArgs> RPressed;
		/// <summary>
		/// 以下はRepeadedに統一
		/// </summary>
		public event EventHandler<PlayerIndexEventArgs> LLStick;
		/// <summary>
		/// Raised on every HandleInput call while the left stick's x value stays at or beyond +0.5.
		/// LLStick does the same at -0.5 or below. Both are checked before the L/R button events.
		/// </summary>
		public event EventHandler<PlayerIndexEventArgs> RLStick;
		#endregion

		#region Initialization

		/// <summary>
		/// Constructor.
		/// </summary>
		public MenuScreen(String menuTitle) {
			// The title is drawn centred near the top of the screen by Draw, with a drop shadow.
			this.menuTitle = menuTitle;

			// Both fades last 0.2 seconds. LoadContent only forces the screen fully on when
			// TransitionOnTime is zero.
			TransitionOnTime = TimeSpan.FromSeconds(0.2);
			TransitionOffTime = TimeSpan.FromSeconds(0.2);

			// menuScrollPosition starts as a copy of menuPosition. For lists that fit without
			// scrolling, UpdateMenuEntryLocations never changes it, so a later change to
			// menuPosition only moves lists longer than menuScrollSepalate.
			menuScrollPosition = menuPosition;
			// The frame is inset 320 pixels left and right, 80 from the top and 128 from the
			// bottom. For a 1280x720 viewport at the origin, this gives X 320, Y 80, width 640 and
			// height 512.
			FrameRectangle = new Rectangle(Program.game.viewport.X + 320, Program.game.viewport.Y + 80, Program.game.viewport.Width - 640, Program.game.viewport.Height - 208);
		}

		/// <summary>
		/// Load graphics content for the screen.
		/// </summary>
		public override void LoadContent() {
			// Loads the shared menu textures and builds the fallback hint list. It ends by laying
			// out the entries, so they have positions before the first Draw.
			base.LoadContent();

			menuCursorBgTexture = Program.game.Content.Load<Texture2D>("Common/menuCursorBg");
			menuCursorBg2Texture = Program.game.Content.Load<Texture2D>("Common/menuCursorBg2");

			frameTopTexture = Program.game.Content.Load<Texture2D>(@"Common/mb_frame_top");
			frameLeftTexture = Program.game.Content.Load<Texture2D>(@"Common/mb_frame_left");
			frameLTTexture = Program.game.Content.Load<Texture2D>(@"Common/mb_frame_lt");
			frameLBTexture = Program.game.Content.Load<Texture2D>(@"Common/mb_frame_lb");
			windowTexture = Program.game.Content.Load<Texture2D>(@"Common/mb_window");

			// A 1x1 white texture stretched and tinted by Draw to paint the scrollbar thumb as a
			// solid rectangle.
			barTexture = new Texture2D(Program.game.GraphicsDevice, 1, 1);
			barTexture.SetData<Color>(new Color[] { Color.White });

			buttonATexture = Program.game.Content.Load<Texture2D>(@"Common/xboxControllerButtonA");
			buttonBTexture = Program.game.Content.Load<Texture2D>(@"Common/xboxControllerButtonB");
			buttonXTexture = Program.game.Content.Load<Texture2D>(@"Common/xboxControllerButtonX");
			buttonYTexture = Program.game.Content.Load<Texture2D>(@"Common/xboxControllerButtonY");
			buttonLTTexture = Program.game.Content.Load<Texture2D>(@"Common/xboxControllerLeftTrigger");
			buttonRTTexture = Program.game.Content.Load<Texture2D>(@"Common/xboxControllerRightTrigger");
			buttonLBTexture = Program.game.Content.Load<Texture2D>(@"Common/xboxControllerLeftShoulder");
			buttonRBTexture = Program.game.Content.Load<Texture2D>(@"Common/xboxControllerRightShoulder");
			buttonStartTexture = Program.game.Content.Load<Texture2D>(@"Common/xboxControllerStart");

			// 標準のボタン情報生成
			defaultKeyInfoData = new List<MenuEntry.KeyInfoData> (12);

			// The fallback hint list holds a single B/Back entry. Draw shows it when selectedEntry
			// is not negative but is past the last entry, which is the case for an empty list with
			// selectedEntry 0.
			defaultKeyInfoData.Add (new MenuEntry.KeyInfoData (MenuEntry.KeyInfoData.Buttom.B, Strings.Common_Back));

			// TransitionPosition = 0.0 is fully ‘on’, 1.0 is fully ‘off’, anything else is a transition.
			if (TransitionOnTime == TimeSpan.Zero)
				TransitionPosition = 0;

			// The layout must run here as well as in Update; otherwise entries would still be at
			// their default position for the first frame.
			UpdateMenuEntryLocations ();
		}

		#endregion

		#region Handle Input

		/// <summary>
		/// メニュー上で入力したキーに応じてアクションを実行
		/// </summary>
		/// <param name="input"></param>
		public override void HandleInput(AsPad[] input){
			PlayerIndex playerIndex;	// 入力のあったプレイヤーのインデックス
			
			// Pads are checked in array order. The first pad that triggers any action ends the
			// method through return or break, so at most one action happens per call. Within a
			// pad, the checks run in the fixed order below, so an earlier bit wins over a later
			// one.
			foreach( AsPad padInfo in input ){
				// Actions and events are reported with the index of the pad that caused them, not
				// with the controlling player.
				playerIndex = padInfo.index;

				// 許可されたプレイヤー以外は受付けない
				if( ControllingPlayerOnly && ControllingPlayer != null &&
					playerIndex != (PlayerIndex)ControllingPlayer )continue;

				// 移動前エントリを記憶しておく
				selectedEntryPrev = selectedEntry;

				// 決定
				if( (padInfo.trig & 32u) != 0 ){
					// The confirm, cancel and face/shoulder/start checks read trig, while cursor
					// and L/R repeat checks read repeat, and L/R single presses read press.
					OnSelectEntry( selectedEntry, playerIndex);
					return;
				}
				// キャンセル
				if( (padInfo.trig & 128u) != 0 ) {
					OnCancel(playerIndex);
					return;
				}

				// X
				if( (padInfo.trig & 64u) != 0 ){
					OnSelectEntryX( selectedEntry, playerIndex);
					return;
				}
				// Y
				if( (padInfo.trig & 16u) != 0 ){
					OnSelectEntryY( selectedEntry, playerIndex);
					return;
				}

				// LB
				if( (padInfo.trig & 256u) != 0 ){
					OnSelectEntryLB( selectedEntry, playerIndex);
					return;
				}
				// RB
				if( (padInfo.trig & 1024u) != 0 ){
					OnSelectEntryRB( selectedEntry, playerIndex);
					return;
				}

				// Select
				if( (padInfo.trig & 8192u) != 0 ){
					OnSelectEntrySelect( selectedEntry, playerIndex);
					return;
				}
				// Start
				if( (padInfo.trig & 4096u) != 0 ){
					OnSelectEntryStart( selectedEntry, playerIndex);
					return;
				}
				
				// カーソル上移動
				if( (padInfo.repeat & 1u) != 0 ){
					// With zero or one entry there is nothing to move to. The break leaves the
					// whole pad loop, so any remaining pads are ignored for this call.
					if( menuEntries.Count <= 1 )break;
					Program.game.SE_PlayCursor();
					
					// 移動開始
					changedEntryMove = -1;
					// Moving up from index 0 wraps to the last entry. The top of the window jumps
					// so the last rows are visible: with 10 entries and 7 shown,
					// menuScrollTopEntry becomes 3, and with 5 entries it stays at 0.
					if( --selectedEntry < 0 ){
						selectedEntry =  menuEntries.Count - 1;
						
						// 最下行を表示するようにスクロールさせておく
						changedEntryRoll = true;
						menuScrollTopEntry = Math.Max( menuEntries.Count - menuScrollSepalate, 0);
					}
					else {
						changedEntryRoll = false;
						// Scrolls up just enough that the newly selected entry becomes the first
						// visible row.
						if( selectedEntry < menuScrollTopEntry )menuScrollTopEntry = selectedEntry;
					}
					
					if( SelectedEntryChanged != null )SelectedEntryChanged( this, new PlayerIndexEventArgs(playerIndex));
					return;
				}
				// カーソル下移動
				if( (padInfo.repeat & 2u) != 0 ){
					if( menuEntries.Count <= 1 )break;
					Program.game.SE_PlayCursor();
					
					// 移動開始
					changedEntryMove = 1;
					// Moving down from the last entry wraps to 0, and the view returns to the top.
					if( ++selectedEntry >= menuEntries.Count ){
						selectedEntry =  0;
						
						// 最上行を表示するようにスクロールさせておく
						changedEntryRoll = true;
						menuScrollTopEntry = 0;
					}
					else {
						changedEntryRoll = false;
						// A single step down can pass the bottom of the window by at most one row,
						// so advancing the top by one keeps the selection on the last visible row.
						if( selectedEntry >= menuScrollTopEntry + menuScrollSepalate )menuScrollTopEntry++;
					}
					
					if( SelectedEntryChanged != null )SelectedEntryChanged( this, new PlayerIndexEventArgs(playerIndex));
					return;
				}

				// 左スライダー移動
				if( LLStick != null ){
					if( padInfo.lsx <= -0.5f ){
						LLStick( this, new PlayerIndexEventArgs(playerIndex));
						return;
					}
				}
				// 右スライダー移動
				if( RLStick != null ){
					if( padInfo.lsx >= 0.5f ){
						RLStick( this, new PlayerIndexEventArgs(playerIndex));
						return;
					}
				}

				// l 長押し
				if( LRepeated != null ){
					if( (padInfo.repeat & 4u) != 0 ){
						LRepeated( this, new PlayerIndexEventArgs(playerIndex));
						return;
					}
				}

				// r 長押し
				if( RRepeated != null ){
					if( (padInfo.repeat & 8u) != 0 ){
						RRepeated( this, new PlayerIndexEventArgs(playerIndex));
						return;
					}
				}

				// l 押し
				if( LPressed != null ){
					if( (padInfo.press & 4u) != 0 ){
						LPressed( this, new PlayerIndexEventArgs(playerIndex));
						return;
					}
				}

				// r 押し
				if( RPressed != null ){
					if( (padInfo.press & 8u) != 0 ){
						RPressed( this, new PlayerIndexEventArgs(playerIndex));
						return;
					}
				}


			}
		}

		/// <summary>
		/// Handler for when the user has chosen a menu entry.
		/// </summary>
		protected virtual void OnSelectEntry(int entryIndex, PlayerIndex playerIndex) {
			// entryIndex is checked only against the upper bound. An index past the end plays the
			// error sound instead of forwarding the press. The X, Y, LB, RB, Select and Start
			// handlers below follow the same pattern.
			if( entryIndex < menuEntries.Count )menuEntries[entryIndex].OnSelectEntry(playerIndex);
			else Program.game.SE_PlayNG();
		}
		
		protected virtual void OnSelectEntryX(int entryIndex, PlayerIndex playerIndex) {
			if( entryIndex < menuEntries.Count )menuEntries[entryIndex].OnSelectEntryX(playerIndex);
			else Program.game.SE_PlayNG();
		}

		protected virtual void OnSelectEntryY(int entryIndex, PlayerIndex playerIndex) {
			if( entryIndex < menuEntries.Count )menuEntries[entryIndex].OnSelectEntryY(playerIndex);
			else Program.game.SE_PlayNG();
		}

		protected virtual void OnSelectEntryLB(int entryIndex, PlayerIndex playerIndex) {
			if( entryIndex < menuEntries.Count )menuEntries[entryIndex].OnSelectEntryLB(playerIndex);
			else Program.game.SE_PlayNG();
		}

		protected virtual void OnSelectEntryRB(int entryIndex, PlayerIndex playerIndex) {
			if( entryIndex < menuEntries.Count )menuEntries[entryIndex].OnSelectEntryRB(playerIndex);
			else Program.game.SE_PlayNG();
		}

		protected virtual void OnSelectEntrySelect(int entryIndex, PlayerIndex playerIndex) {
			if( entryIndex < menuEntries.Count )menuEntries[entryIndex].OnSelectEntrySelect(playerIndex);
			else Program.game.SE_PlayNG();
		}

		protected virtual void OnSelectEntryStart(int entryIndex, PlayerIndex playerIndex) {
			if( entryIndex < menuEntries.Count )menuEntries[entryIndex].OnSelectEntryStart(playerIndex);
			else Program.game.SE_PlayNG();
		}
		
		/// <summary>
		/// Handler for when the user has cancelled the menu.
		/// </summary>
		protected virtual void OnCancel(PlayerIndex playerIndex) {
			// selectedEntry is set to -1, so Update no longer marks any entry as selected or moves
			// the cursor, and Draw hides both the cursor and the hint text during the exit fade.
			Program.game.SE_PlayCancel();
			// 前のメニューでの操作を停止する
			selectedEntry = -1;

			ExitScreen();
		}

		/// <summary>
		/// Helper overload makes it easy to use OnCancel as a MenuEntry event handler.
		/// </summary>
		protected void OnCancel(object sender, PlayerIndexEventArgs e) {
			// Matches the EventHandler<PlayerIndexEventArgs> signature, so it can be attached to
			// an entry's event directly.
			OnCancel(e.PlayerIndex);
		}

		/// <summary>
		/// Handler for when the user has chosen OK from the menu.
		/// </summary>
		protected virtual void OnOK(PlayerIndex playerIndex) {
			// Plays the OK sound and closes the screen without touching the selection, unlike
			// OnCancel.
			Program.game.SE_PlayOK();
			
			ExitScreen();
		}

		/// <summary>
		/// Helper overload makes it easy to use OnOK as a MenuEntry event handler.
		/// </summary>
		protected void OnOK(object sender, PlayerIndexEventArgs e) {
			OnOK(e.PlayerIndex);
		}
		#endregion

		#region Update and Draw

		/// <summary>
		/// Updates the locations of the menu entries, so they can easily be
		/// centered horizontally.
		/// </summary>
		protected virtual void UpdateMenuEntryLocations() {
			// 表示用の座標計算
			if( menuEntries.Count > menuScrollSepalate ){
				// Only lists longer than menuScrollSepalate scroll. The target Y is menuPosition.Y
				// minus the height plus 12-pixel gap of every entry above the first visible one.
				Vector2 scrollPos = menuPosition;	// 現在の設定値だけずらした座標

				// スクロールの分ずらしておく
				for( int i=0 ; i<menuScrollTopEntry ; i++ ){
					MenuEntry menu = menuEntries[i];
					scrollPos.Y -= (menu.GetHeight(this) + 12);
				}
				// Each call moves the list 20% of the remaining distance toward the target, unless
				// the selection just wrapped, in which case it jumps. With entries 40 pixels high
				// (a 52-pixel step), scrolling one row starts 52 pixels away, then 41.6, then
				// 33.3, and so on.
				menuScrollPosition = changedEntryRoll ? scrollPos : Vector2.Lerp(menuScrollPosition, scrollPos, 0.2f);
				// Scroll progress from 0 to 1, measured against the height of entry 0 plus its
				// gap. At 52 pixels away it is 0, at 41.6 it is 0.2, and it is clamped so larger
				// distances still read 0. Entries of different heights are all measured against
				// entry 0.
				menuScrollSepalateAlpha = 1.0f - (menuScrollPosition - scrollPos).Length() / (menuEntries[0].GetHeight(this) + 12);
				menuScrollSepalateAlpha = MathHelper.Clamp( menuScrollSepalateAlpha, 0, 1.0f);
			}

			float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

			// Entries are stacked from the current, possibly mid-scroll, position. Those above the
			// window get negative offsets and are hidden by GetMenuScrollAlpha rather than skipped
			// here.
			Vector2 position = menuScrollPosition;

			// update each menu entry's location in turn
			for ( int i=0 ; i<menuEntries.Count ; i++ ){
				MenuEntry menuEntry = menuEntries[i];
				Viewport viewport = BraveFen.BraveFen.viewport;

				// each entry is to be centered horizontally
				position.X = viewport.Width/2;

				menuEntry.Position = position;

				// move down for the next entry the size of this entry
				position.Y += (menuEntry.GetHeight(this) + 12);
			}
		}

		/// <summary>
		/// Updates the menu.
		/// </summary>
		public override void Update(GameTime gameTime, bool otherScreenHasFocus,
													   bool coveredByOtherScreen){
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
			
			// チェンジ情報取得
			for( int i=0 ; i<menuEntries.Count ; i++ ){
				// An entry counts as selected only while this screen is active. While another
				// screen has focus, no entry gets the selected state even though selectedEntry
				// keeps its value.
				bool isSelected = IsActive && (i == selectedEntry);

				menuEntries[i].Update(this, isSelected, gameTime);
			}
			// Layout runs after the entries' own Update, so any height change made there is
			// reflected in this frame's positions.
			UpdateMenuEntryLocations();
			
			// 背景カーソル座標更新
			if( selectedEntry>=0 && selectedEntry<menuEntries.Count ){
				// The first time there is a valid selection, the cursor snaps to the entry's
				// rectangle. After that, each field moves toward the target every frame.
				if( cursorRectangle.IsEmpty )cursorRectangle = menuEntries[selectedEntry].GetRectangle(this);
				else {
					Rectangle rect = menuEntries[selectedEntry].GetRectangle(this);
					// SmoothStep with amount 0.5 lands on the midpoint, so the cursor halves its
					// distance each frame. From X 100 toward 200 it goes to 150, 175, 187 and so
					// on. The int cast truncates, so small remaining gaps can stall short of the
					// target.
					cursorRectangle.X = (int)MathHelper.SmoothStep( cursorRectangle.X, rect.X, 0.5f);
					cursorRectangle.Y = (int)MathHelper.SmoothStep( cursorRectangle.Y, rect.Y, 0.5f);
					cursorRectangle.Width = (int)MathHelper.SmoothStep( cursorRectangle.Width, rect.Width, 0.5f);
					cursorRectangle.Height = (int)MathHelper.SmoothStep( cursorRectangle.Height, rect.Height, 0.5f);
				}
			}
		}

		/// <summary>
		/// Draws the menu.
		/// </summary>
		public override void Draw(GameTime gameTime) {
			// TransitionAlpha = 1.0 means characters are solid, 0.0 is invisible.
			if( TransitionAlpha == 0 )return;

			// TransitionAlpha scales every channel, so the same colour fades the frame, the hint
			// band and the scrollbar together.
			Color color = Color.White * TransitionAlpha;

			SpriteFont font = ScreenManager.FontTitle;
			float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

			// All of the menu is drawn in one SpriteBatch pass, and later draws appear on top. The
			// order is frame, hint band, cursor, scrollbar, entries, then title.
			Program.game.spriteBatch.Begin();

			Vector2 position;
			Vector2 origin;

			Rectangle rectangle;
			
			// フレームの表示
			if( EnableFrame ){
				// 背景
				rectangle = FrameRectangle;
				// The window texture is stretched over FrameRectangle, and the edge strips and
				// corners are then placed just outside it, so the border adds to the frame's size.
				Program.game.spriteBatch.Draw( windowTexture, rectangle, color);

				// 周囲のフレーム
				// 上
				rectangle = FrameRectangle;
				rectangle.Y = FrameRectangle.Y - frameTopTexture.Height;
				rectangle.Height = frameTopTexture.Height;
				// The top and bottom strips span the frame's width. The left and right strips
				// below span its height.
				Program.game.spriteBatch.Draw( frameTopTexture, rectangle, color);
				// 下
				rectangle = FrameRectangle;
				rectangle.Y = FrameRectangle.Y + FrameRectangle.Height;
				rectangle.Height = frameTopTexture.Height;
				Program.game.spriteBatch.Draw( frameTopTexture, rectangle,
												null, color, 0,
												Vector2.Zero, 
												SpriteEffects.FlipVertically, 0);
				// 左
				rectangle = FrameRectangle;
				rectangle.X = FrameRectangle.X - frameLeftTexture.Width;
				rectangle.Width = frameLeftTexture.Width;
				Program.game.spriteBatch.Draw( frameLeftTexture, rectangle, color);
				// 右
				rectangle = FrameRectangle;
				rectangle.X = FrameRectangle.X + FrameRectangle.Width;
				rectangle.Width = frameLeftTexture.Width;
				Program.game.spriteBatch.Draw( frameLeftTexture, rectangle,
												null, color, 0,
												Vector2.Zero, 
												SpriteEffects.FlipHorizontally, 0);
				// 左上
				Rectangle frameLTRectangle = new Rectangle(
					FrameRectangle.X - frameLTTexture.Width,
					FrameRectangle.Y - frameLTTexture.Height,
					frameLTTexture.Width, frameLTTexture.Height
				);
				Program.game.spriteBatch.Draw( frameLTTexture, frameLTRectangle, color);
				// 右上
				Rectangle frameRTRectangle = new Rectangle(
					FrameRectangle.X + FrameRectangle.Width,
					FrameRectangle.Y - frameLTTexture.Height,
					frameLTTexture.Width, frameLTTexture.Height
				);
				Program.game.spriteBatch.Draw( frameLTTexture, frameRTRectangle,
												null, color, 0,
												Vector2.Zero, SpriteEffects.FlipHorizontally, 0);
				// 左下
				Rectangle frameLBRectangle = new Rectangle(
					FrameRectangle.X - frameLBTexture.Width,
					FrameRectangle.Y + FrameRectangle.Height,
					frameLBTexture.Width, frameLBTexture.Height
				);
				Program.game.spriteBatch.Draw( frameLBTexture, frameLBRectangle, color);
				// 右下
				Rectangle frameRBRectangle = new Rectangle(
					FrameRectangle.X + FrameRectangle.Width,
					FrameRectangle.Y + FrameRectangle.Height,
					frameLBTexture.Width, frameLBTexture.Height
				);
				Program.game.spriteBatch.Draw( frameLBTexture, frameRBRectangle,
												null, color, 0,
												Vector2.Zero, SpriteEffects.FlipHorizontally, 0);
			}

			// ボタン情報
			Vector2 keyInfoPos;
			const int keyInfoSep = 8;
			const int keyInfoButtomSep = 2;
			if (this.KeyInfoText) {
				// キー情報背景
				rectangle = new Rectangle (0, (int)(Program.game.viewport.Height * 0.9f) - 40, Program.game.viewport.Width, 40);
				Program.game.spriteBatch.Draw (windowTexture, rectangle, color);


				// Hints come from the selected entry's keyInfoData when the selection is a real
				// entry, and from defaultKeyInfoData when selectedEntry is past the end. A
				// negative selection shows the band with no hints.
				if (selectedEntry >= 0 && selectedEntry < this.menuEntries.Count) {
					// ボタン情報テキスト
					keyInfoPos = new Vector2 (Program.game.viewport.Width * 0.9f, Program.game.viewport.Height * 0.9f - 36);	// 表示開始位置
					// Items are laid out right to left, starting at 90% of the viewport width, so
					// the last item is drawn rightmost and the first ends up leftmost. keyInfoPos
					// moves left past each text and then past that item's buttons.
					for (int i = this.menuEntries [this.selectedEntry].keyInfoData.Count - 1; i >= 0; i--) {
						Vector2 textSize = ScreenManager.FontKeyInfoText.MeasureString (this.menuEntries [this.selectedEntry].keyInfoData [i].text);	// テキスト表示サイズ
						Vector2 textOrigin = new Vector2 (0, textSize.Y / 2);																		// 描画文字位置の中心
						Vector2 textPos = keyInfoPos + textOrigin;																					// テキスト描画位置
						textPos.Y += 2;																												// 高さ調整
						// The text ends at keyInfoPos, and its origin at half its height centres
						// it vertically on the 2-pixel-adjusted line.
						textPos.X -= textSize.X;																									// 右寄せにするため

						// Leaves an 8-pixel gap between the text and its buttons, which are drawn
						// to the left of it.
						keyInfoPos.X -= textSize.X + keyInfoSep;

						Program.game.spriteBatch.DrawString (ScreenManager.FontKeyInfoText, this.menuEntries [this.selectedEntry].keyInfoData [i].text,
															textPos, color, 0,
															textOrigin, 1, SpriteEffects.None, 0);

						// ボタン描画
						for (int j = 0; j < this.menuEntries[this.selectedEntry].keyInfoData[i].buttom.Length; j++) {
							Texture2D tex = null;

							switch(this.menuEntries[this.selectedEntry].keyInfoData[i].buttom[j]){
							case MenuEntry.KeyInfoData.Buttom.A:
								tex = buttonATexture;
								break;
							case MenuEntry.KeyInfoData.Buttom.B:
								tex = buttonBTexture;
								break;
							case MenuEntry.KeyInfoData.Buttom.X:
								tex = buttonXTexture;
								break;
							case MenuEntry.KeyInfoData.Buttom.Y:
								tex = buttonYTexture;
								break;
							case MenuEntry.KeyInfoData.Buttom.LT:
								tex = buttonLTTexture;
								break;
							case MenuEntry.KeyInfoData.Buttom.RT:
								tex = buttonRTTexture;
								break;
							case MenuEntry.KeyInfoData.Buttom.LB:
								tex = buttonLBTexture;
								break;
							case MenuEntry.KeyInfoData.Buttom.RB:
								tex = buttonRBTexture;
								break;
							case MenuEntry.KeyInfoData.Buttom.Start:
								tex = buttonStartTexture;
								break;
							}

							// Each glyph is 32 pixels high, and its width keeps the texture's
							// aspect ratio. A 64x48 texture becomes 42 pixels wide. The rectangle
							// is then shifted left by its width, so it ends at keyInfoPos.
							rectangle = new Rectangle( (int)keyInfoPos.X, (int)keyInfoPos.Y,
													  (int)((float)32/tex.Height*tex.Width), 32);
							rectangle.Offset( -rectangle.Width, 0);
							Program.game.spriteBatch.Draw( tex, rectangle,
														  null, color, 0,
														  Vector2.Zero,
														  SpriteEffects.None, 0);
							// Buttons of one item are 2 pixels apart. After an item's last button,
							// the next item starts 64 pixels further left.
							if( j+1 >= this.menuEntries [this.selectedEntry].keyInfoData[i].buttom.Length ){
								keyInfoPos.X -= rectangle.Width + keyInfoSep*8;
							}
							else keyInfoPos.X -= rectangle.Width + keyInfoButtomSep;
						}
					}
				} else if (selectedEntry >= 0 && selectedEntry >= this.menuEntries.Count) {
					// 標準
					// ボタン情報テキスト
					keyInfoPos = new Vector2 (Program.game.viewport.Width * 0.9f, Program.game.viewport.Height * 0.9f - 36);	// 表示開始位置
					// Same right-to-left layout as above, applied to the fallback hints.
					for (int i = defaultKeyInfoData.Count - 1; i >= 0; i--) {
						Vector2 textSize = ScreenManager.FontKeyInfoText.MeasureString (defaultKeyInfoData[i].text);	// テキスト表示サイズ
						Vector2 textOrigin = new Vector2(0, textSize.Y / 2);															// 描画文字位置の中心
						Vector2 textPos = keyInfoPos + textOrigin;																		// テキスト描画位置
						textPos.Y += 2;																									// 高さ調整
						textPos.X -= textSize.X;																						// 右寄せにするため

						keyInfoPos.X -= textSize.X + keyInfoSep;

						Program.game.spriteBatch.DrawString(ScreenManager.FontKeyInfoText, defaultKeyInfoData[i].text, 
															textPos, color, 0,
															textOrigin, 1, SpriteEffects.None, 0);

						// ボタン描画
						for (int j = 0; j < defaultKeyInfoData[i].buttom.Length; j++) {
							Texture2D tex = null;
							
							switch(defaultKeyInfoData[i].buttom[j]){
								case MenuEntry.KeyInfoData.Buttom.A:
									tex = buttonATexture;
									break;
								case MenuEntry.KeyInfoData.Buttom.B:
									tex = buttonBTexture;
									break;
								case MenuEntry.KeyInfoData.Buttom.X:
									tex = buttonXTexture;
									break;
								case MenuEntry.KeyInfoData.Buttom.Y:
									tex = buttonYTexture;
									break;
								case MenuEntry.KeyInfoData.Buttom.LT:
									tex = buttonLTTexture;
									break;
								case MenuEntry.KeyInfoData.Buttom.RT:
									tex = buttonRTTexture;
									break;
								case MenuEntry.KeyInfoData.Buttom.LB:
									tex = buttonLBTexture;
									break;
								case MenuEntry.KeyInfoData.Buttom.RB:
									tex = buttonRBTexture;
									break;
								case MenuEntry.KeyInfoData.Buttom.Start:
									tex = buttonStartTexture;
									break;
							}
							
							rectangle = new Rectangle( (int)keyInfoPos.X, (int)keyInfoPos.Y,
													  (int)((float)32/tex.Height*tex.Width), 32);
							rectangle.Offset( -rectangle.Width, 0);
							Program.game.spriteBatch.Draw( tex, rectangle,
														  null, color, 0,
														  Vector2.Zero,
														  SpriteEffects.None, 0);
							if( j+1 >= defaultKeyInfoData[i].buttom.Length ){
								keyInfoPos.X -= rectangle.Width + keyInfoSep*8;
							}
							else keyInfoPos.X -= rectangle.Width + keyInfoButtomSep;
						}
					}
				}
			}

			// 背景カーソル
			if( !cursorRectangle.IsEmpty && selectedEntry >= 0 && selectedEntry < this.menuEntries.Count ) {
				Program.game.spriteBatch.Draw(menuCursorBgTexture, cursorRectangle,
												Color.White * TransitionAlpha * (0.5f + 0.5f*this.menuEntries[this.selectedEntry].GetSelectedColorRate()));

				// 背景カーソル装飾
				rectangle = new Rectangle(
					cursorRectangle.X - cursorRectangle.Height - 32,	cursorRectangle.Y,
					cursorRectangle.Height + 32,							cursorRectangle.Height
				);
				Program.game.spriteBatch.Draw(menuCursorBg2Texture, rectangle, Color.White * TransitionAlpha * (0.5f + 0.5f*this.menuEntries[this.selectedEntry].GetSelectedColorRate()));

				// The right decoration starts at the cursor's right edge and is the left one
				// mirrored.
				rectangle = new Rectangle(
					cursorRectangle.X + cursorRectangle.Width,	cursorRectangle.Y,
					cursorRectangle.Height + 32,				cursorRectangle.Height
				);
				Program.game.spriteBatch.Draw(menuCursorBg2Texture, rectangle,
												null,
												Color.White * TransitionAlpha * (0.5f + 0.5f*this.menuEntries[this.selectedEntry].GetSelectedColorRate()), 0,
												Vector2.Zero, 
												SpriteEffects.FlipHorizontally, 0);
			}
			
			// メニュースクロールバー
			if( menuEntries.Count > menuScrollSepalate ){
				// フレーム
				rectangle = new Rectangle( (int)(MenuScrollPosX), (int)((Program.game.viewport.Height * 0.5f) - 120), 0, 280);
				
				
				// 周囲のフレーム
				// 上
				Rectangle rect = rectangle;
				rect.Y = rectangle.Y - frameTopTexture.Height;
				rect.Height = frameTopTexture.Height;
				Program.game.spriteBatch.Draw( frameTopTexture, rect, color);
				// 下
				rect = rectangle;
				rect.Y = rectangle.Y + rectangle.Height;
				rect.Height = frameTopTexture.Height;
				Program.game.spriteBatch.Draw( frameTopTexture, rect,
												null, color, 0,
												Vector2.Zero, 
												SpriteEffects.FlipVertically, 0);
				// 左
				rect = rectangle;
				rect.X = rectangle.X - frameLeftTexture.Width;
				rect.Width = frameLeftTexture.Width;
				Program.game.spriteBatch.Draw( frameLeftTexture, rect, color);
				// 右
				rect = rectangle;
				rect.X = rectangle.X + rectangle.Width;
				rect.Width = frameLeftTexture.Width;
				Program.game.spriteBatch.Draw( frameLeftTexture, rect,
												null, color, 0,
												Vector2.Zero, 
												SpriteEffects.FlipHorizontally, 0);
				// 左上
				rect = new Rectangle(
					rectangle.X - frameLTTexture.Width,		rectangle.Y - frameLTTexture.Height,
					frameLTTexture.Width,					frameLTTexture.Height
				);
				Program.game.spriteBatch.Draw( frameLTTexture, rect, color);
				// 右上
				rect = new Rectangle(
					rectangle.X + rectangle.Width,			rectangle.Y - frameLTTexture.Height,
					frameLTTexture.Width,					frameLTTexture.Height
				);
				Program.game.spriteBatch.Draw( frameLTTexture, rect,
												null, color, 0,
												Vector2.Zero, SpriteEffects.FlipHorizontally, 0);
				// 左下
				rect = new Rectangle(
					rectangle.X - frameLBTexture.Width,		rectangle.Y + rectangle.Height,
					frameLBTexture.Width,					frameLBTexture.Height
				);
				Program.game.spriteBatch.Draw( frameLBTexture, rect, color);
				// 右下
				rect = new Rectangle(
					rectangle.X + rectangle.Width,			rectangle.Y + rectangle.Height,
					frameLBTexture.Width,					frameLBTexture.Height
				);
				Program.game.spriteBatch.Draw( frameLBTexture, rect,
												null, color, 0,
												Vector2.Zero, SpriteEffects.FlipHorizontally, 0);

				// スクロールバー
				rectangle.X -= 8;
				rectangle.Width = 16;
				// The thumb covers the visible fraction of the list. With 14 entries and a top of
				// 7, it starts at 0.5 and ends at 1.0 of the track, so it is 140 pixels down and
				// 140 pixels high on the 280-pixel track.
				float barStart = (float)menuScrollTopEntry / menuEntries.Count;
				float barEnd = (float)(menuScrollTopEntry + menuScrollSepalate) / menuEntries.Count;
				Rectangle bar = new Rectangle(
					rectangle.X,
					rectangle.Y + (int)(barStart*rectangle.Height),
					rectangle.Width,
					(int)((barEnd - barStart) * rectangle.Height) 
				);
				Program.game.spriteBatch.Draw( barTexture, bar, color);
			}

			// menu entries と menu title の表示
			for ( int i=0 ; i<menuEntries.Count ; i++ ){
				MenuEntry menuEntry = menuEntries[i];

				bool isSelected = (i==selectedEntry);

				// Entries outside the visible window get alpha 0 and are not drawn at all. Edge
				// entries get a partial alpha during a scroll.
				float scrollAlpha = GetMenuScrollAlpha(i);
				if( scrollAlpha > 0 ){
					menuEntry.Draw( this, isSelected, scrollAlpha, gameTime);
				}
			}

			// Draw the menu title
			// メニュータイトルを srite. で表示
			position = new Vector2( Program.game.viewport.Width/2, 128);
			// The origin is half the measured title size, so the title is centred on the
			// viewport's horizontal middle at Y 128.
			origin = font.MeasureString(menuTitle) / 2;
			color = Color.White * TransitionAlpha;
			float titleScale = 1;

			// The shadow is the faded white with its colour channels zeroed and 70% of its alpha,
			// drawn 2 pixels right and down before the title itself.
			Color shadowColor = color;
			shadowColor.R = 0;
			shadowColor.G = 0;
			shadowColor.B = 0;
			shadowColor.A = (byte)(shadowColor.A * 0.7f);
			Program.game.spriteBatch.DrawString( font, menuTitle, new Vector2( position.X + 2, position.Y + 2), shadowColor, 0,
												origin, titleScale, SpriteEffects.None, 0);
			Program.game.spriteBatch.DrawString( font, menuTitle, position, color, 0,
												origin, titleScale, SpriteEffects.None, 0);

			Program.game.spriteBatch.End();
		}

		/// <summary>
		/// Returns a draw opacity for an entry. Lists that fit on screen draw every entry at 1. For
		/// longer lists, the row entering the window fades in with menuScrollSepalateAlpha, the row
		/// leaving fades out with its complement, rows inside are 1, and rows outside are 0.
		/// </summary>
		protected virtual float GetMenuScrollAlpha( int entry) {
			float scrollAlpha = 1;
			
			// 各項目の密度計算
			if( menuEntries.Count > menuScrollSepalate ){
				// The entering row is the first visible one after an upward move, or the last
				// visible one after a downward move. With 10 entries, 7 shown and a top of 3 after
				// moving down, entry 9 fades in.
				if( (changedEntryMove < 0 && entry == menuScrollTopEntry)
				  || (changedEntryMove > 0 && entry == menuScrollTopEntry + menuScrollSepalate - 1) ){
					scrollAlpha = menuScrollSepalateAlpha;
				}
				else if( (changedEntryMove > 0 && entry + 1 == menuScrollTopEntry)
						|| (changedEntryMove < 0 && entry - 1== menuScrollTopEntry + menuScrollSepalate -1) ){
					scrollAlpha = 1.0f - menuScrollSepalateAlpha;
				}
				else if( entry < menuScrollTopEntry || entry > menuScrollTopEntry + menuScrollSepalate -1 ){
					scrollAlpha = 0;
				}
				else {
					scrollAlpha = 1;
				}
			}

			return scrollAlpha;
		}

		/// <summary>
		/// +--選択されていいエントリを飛び越して選択
		/// </summary>
		/// <param name="move"></param>
		/// <param name="playerIndex"></param>
		/// <returns></returns>
		protected bool SelectEntrySkip( int move, PlayerIndex playerIndex) {
			// Moves the selection by an offset without wrapping and without a sound. It returns
			// false, and changes nothing, for lists of zero or one entry or for a zero offset.
			if( menuEntries.Count <= 1 )return false;

			if( move < 0 ){
				// 上移動開始
				changedEntryMove = -1;
				// Upward moves stop at index 0, and the window scrolls so the selection becomes
				// its top row.
				selectedEntry += move;
				if( selectedEntry < 0 ){
					selectedEntry = 0;
				}
				changedEntryRoll = false;
				if( selectedEntry < menuScrollTopEntry )menuScrollTopEntry = selectedEntry;
				
				if( SelectedEntryChanged != null )SelectedEntryChanged( this, new PlayerIndexEventArgs(playerIndex));
				return true;
			}
			else if( move > 0 ){
				// 下移動開
				changedEntryMove = 1;
				// Downward moves stop at the last entry. The top advances just far enough to put
				// the selection on the last visible row. With 7 shown, a top of 0 and a selection
				// of 5, a move of +4 gives 9, and the top becomes 0 + 9 - 7 + 1 = 3.
				selectedEntry += move;
				if( selectedEntry >= menuEntries.Count ){
					selectedEntry =  menuEntries.Count - 1;
				}
				changedEntryRoll = false;
				if( selectedEntry >= menuScrollTopEntry + menuScrollSepalate )
					menuScrollTopEntry += selectedEntry - (menuScrollTopEntry + menuScrollSepalate) + 1;
				
				if( SelectedEntryChanged != null )SelectedEntryChanged( this, new PlayerIndexEventArgs(playerIndex));
				return true;
			}

			return false;
		}

		/// <summary>
		/// +--Select
		/// </summary>
		/// <param name="index"></param>
		/// <param name="playerIndex"></param>
		/// <returns>移動の結果、選択状態の変更があった場合は true、そうでなければ false</returns>
		protected bool SelectEntrySet( int index, PlayerIndex playerIndex) {
			// 同じインデックスだったら処理しない
			if( selectedEntry == index )return false;

			// 移動開始
			if( index < selectedEntry )changedEntryMove = -1;
			else if( index > selectedEntry )changedEntryMove = 1;

			// index is used as given. Update and Draw treat only 0 through Count-1 as a real
			// entry, and a value past the end leaves no entry selected while the hints fall back
			// to the defaults.
			selectedEntry = index;
			changedEntryRoll = false;
			// Scrolls only as far as needed. A selection above the window becomes the top row, and
			// one below it becomes the bottom row, using the same arithmetic as SelectEntrySkip.
			if( selectedEntry < menuScrollTopEntry ){
				menuScrollTopEntry = selectedEntry;
			}
			else if( selectedEntry >= menuScrollTopEntry + menuScrollSepalate ){
				menuScrollTopEntry += selectedEntry - (menuScrollTopEntry + menuScrollSepalate) + 1;
			}
			
			// Unlike the HandleInput moves, neither helper plays the cursor sound. Callers that
			// want audio feedback must play it themselves.
			if( SelectedEntryChanged != null )SelectedEntryChanged( this, new PlayerIndexEventArgs(playerIndex));

			// A return of true means the selection changed and SelectedEntryChanged was raised.
			return true;
		}

		#endregion

	}
}
