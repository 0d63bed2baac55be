using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using DorvaBex.Main.Localization;
using Main.Game01;

namespace Main
{
	/// <summary>
	/// Mode select screen lets the player choose between score attack and time attack.
	/// </summary>
	class ModeSelectScreen : MenuScreen
	{
        #region Initialization

        /// <summary>
        /// Constructs a new mode select screen.
        /// </summary>
		public ModeSelectScreen()
            : base(Strings.ModeSelect_Title)
        {
            // [Add Menu] Make New Menu
			MenuEntry[] entries = {
				// [Add Menu]
				new MenuEntry(Strings.ModeSelect_ScoreAttack),
				new MenuEntry(Strings.ModeSelect_TimeAttack),
			};

			// The handlers are attached in array order, so this sequence must match the entries
			// declared above.
			int entriesIndex = 0; // SetEventorerで使用するのみ
			entries[entriesIndex++].Selected += ScoreAttackMenuEntrySelected; // Score Attack
			entries[entriesIndex++].Selected += TimeAttackMenuEntrySelected; // Time Attack

            foreach (MenuEntry entry in entries)
            {
                MenuEntries.Add(entry); // Add Menu
            }

			foreach (SignedInGamer player in Gamer.SignedInGamers)
			{
				// Runs once when the screen is built, for every gamer signed in at that moment.
				player.Presence.PresenceMode = (GamerPresenceMode)46;
			}
		}
        #endregion

        #region Load/Unload
        /// <summary>
		/// Load graphics content.
		/// </summary>
		public override void LoadContent()
		{
            base.LoadContent();

            Program.game.BGM_Play("bgm_system");
        }
        #endregion

		#region Handle Input
		/// <summary>
        /// Event handler for when the Score Attack option is selected.
        /// </summary>
        void ScoreAttackMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();
            // Score attack goes straight to play, with no profile sign-in step.
            Program.game.runData.gameMode = RunData.GameMode.ScoreAttack;

			// The mode is set before the screen is added, so the new screen sees the chosen mode.
			base.ScreenManager.AddScreen(new PlayGameScreen(), e.PlayerIndex);
        }


        /// <summary>
        /// Event handler for when the Time Attack option is selected.
        /// </summary>
        void TimeAttackMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();
            Program.game.runData.gameMode = RunData.GameMode.TimeAttack;

            // Time attack needs a signed-in profile before course selection.
            ProfileSignInScreen profileSignInScreen = new ProfileSignInScreen(NetworkSessionType.Local);	//初フォーマットのためキャンセル→メインメニューだったがローカルのゲストでOKにした

            // Course select only loads after sign-in succeeds; e.PlayerIndex comes from the outer
            // handler.
            profileSignInScreen.ProfileSignedIn +=
            delegate(object sender2, EventArgs e2)
            {
                LoadingScreen.Load(base.ScreenManager, false, null, e.PlayerIndex, new BackgroundScreen(), new Game01.CourseSelectScreen(null));
            };

			base.ScreenManager.AddScreen(profileSignInScreen, e.PlayerIndex);
        }
        
        /// <summary>
        /// When the user cancels, save any edited courses and return to the main menu.
        /// </summary>
		protected override void OnCancel(PlayerIndex playerIndex)
        {
            Program.game.SE_PlayCancel();
            selectedEntry = -1; // 全エントリ選択不可とする
            // Saving happens only when a connected device exists and at least one edited course is
            // recorded. Otherwise the menu is left at once.
            if (
                Program.game.storageDevice != null && Program.game.storageDevice.IsConnected //この1行を入れないとストレージデバイスを接続していない時に落ちる
                && Program.game.editCourseDataAllUpdateIndex.Count > 0)
            {
                // The main menu is loaded only from the save screen's completion callback, so
                // saving finishes before the menu appears.
                LoadingScreen.Load(base.ScreenManager, true, Strings.Common_Saving, null, //ロード画面を先に読み込む
                        new Main.Game01.EditCourseDataAnyAutoSaveScreen(playerIndex, Program.game.editCourseDataAllUpdateIndex,
                            (object sender, PlayerIndexEventArgs e) =>
                            {
                                LoadingScreen.Load(base.ScreenManager, false, null, null, //ロード画面を先に読み込む
                                    new Main.Game01.BackgroundScreen(), //ゲーム背景
                                    new Main.Game01.MainMenuScreen() //メインメニュー
                                );
                            })
                );
            }
            else
            {
                // Same screens as the save callback loads; keep both paths in step.
                LoadingScreen.Load(base.ScreenManager, false, null, null, //ロード画面を先に読み込む
                    new Main.Game01.BackgroundScreen(), //ゲーム背景
                    new Main.Game01.MainMenuScreen() //メインメニュー
                );
            }
        }
		#endregion
	}
}
