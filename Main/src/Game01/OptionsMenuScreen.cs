/*
 * Builds the options menu with five entries: BGM volume, SE volume, computer difficulty, P2P
 * sharing, and a link to button configuration. Each value entry shows its current setting from
 * Program.game.systemData as sub-text. Left/right presses and left-stick moves all go through two
 * handlers that branch on selectedEntry, so the entry order set in the constructor fixes which
 * setting each index changes. A change writes systemData directly and rewrites the entry's
 * sub-text, and volume changes are also pushed straight to the audio engine. Leaving by cancel
 * saves systemData when a storage device is connected, then returns to the main menu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using BraveFen;
using DorvaBex.Main.Localization;

namespace Main.Game01
{
    internal class OptionsMenuScreen : MenuScreen
    {
		public OptionsMenuScreen()
			: base(Strings.Option_Title)
        {
			// The order here sets the indices that the left/right handlers compare selectedEntry
			// against, and that MenuEntries[2] and [3] are updated through.
			MenuEntry[] menuEntries = new MenuEntry[] {
				new MenuEntry(Strings.Option_BGM_Volume, Program.game.systemData.bgmVolume + "%"),
				new MenuEntry(Strings.Option_SE_Volume, Program.game.systemData.seVolume + "%"),
				new MenuEntry(Strings.Option_Difficulty, ""),
				new MenuEntry(Strings.Option_P2PSharing, ""),
				new MenuEntry(Strings.Option_ButtonConfig)
			};

			// Only the four adjustable entries get the two-column layout with a value column;
			// index 4, button config, stays a plain selectable entry with no sub-text.
			for (int i = 0; i < 4; i++)
			{
				menuEntries[i].Arrangement = 4;
				menuEntries[i].PositionX = -200;
				menuEntries[i].PositionXSub = 160;
			}

			menuEntries[0].SubNumMin = "0%";
			menuEntries[0].SubNumMax = "100%";
			menuEntries[1].SubNumMin = "0%";
			menuEntries[1].SubNumMax = "100%";
			menuEntries[2].SubNumMin = "Dummy";
			menuEntries[2].SubNumMax = "Dummy";
			menuEntries[3].SubNumMin = "Dummy";
			menuEntries[3].SubNumMax = "Dummy";
			
			menuEntries[4].Selected += ButtonConfigEntrySelected;

			// Auto takes precedence over comAlgorithm for display; otherwise 0, 1 and 2 map to
			// Easy, Medium and Hard, and any other value keeps the empty sub-text given above.
			if (Program.game.systemData.comAlgorithmAuto)
			{
				menuEntries[2].TextSub = Strings.Option_Difficulty_Auto;
			}
			else
			{
				switch (Program.game.systemData.comAlgorithm)
				{
					case 0: menuEntries[2].TextSub = Strings.Option_Difficulty_Easy; break;
					case 1: menuEntries[2].TextSub = Strings.Option_Difficulty_Medium; break;
					case 2: menuEntries[2].TextSub = Strings.Option_Difficulty_Hard; break;
				};
			}

			if (Program.game.systemData.p2pShare)
			{
				menuEntries[3].TextSub = Strings.Common_ON;
			}
			else
			{
				menuEntries[3].TextSub = Strings.Common_OFF;
			}

			foreach (MenuEntry menuEntry in menuEntries)
			{
				MenuEntries.Add(menuEntry);
			}

			// The repeated L/R events and the left-stick events share the same two handlers, so
			// both kinds of input step a value the same way.
			LRepeated += EntryLRepeatedPressed;
			RRepeated += EntryRRepeatedPressed;
			LLStick += EntryLRepeatedPressed;
			RLStick += EntryRRepeatedPressed;

			foreach (SignedInGamer signedInGamer in SignedInGamer.SignedInGamers)
			{
				// リッチプレゼンス用の表示を設定
				signedInGamer.Presence.PresenceMode = GamerPresenceMode.AtMenu;
			}
		}

		public override void LoadContent()
		{
			base.LoadContent();

			// BGMを再生
			Program.game.BGM_Play("bgm_system");
		}

		public override void UnloadContent()
		{
			base.UnloadContent();

			// StopWaitP2PSharingUpdate is called only if sharing is off when the screen unloads;
			// with sharing on, nothing is stopped here.
			if (!Program.game.systemData.p2pShare)
			{
				Program.game.StopWaitP2PSharingUpdate();
			}
		}

		protected override void OnCancel(PlayerIndex playerIndex)
		{
			Program.game.SE_PlayCancel();

			// Clears the selection before the screen is replaced, so no entry counts as selected
			// during the transition.
			selectedEntry = -1;

			// With a connected device, systemData is saved first and the main menu is loaded from
			// the save screen's completion callback; without one, changes made here are not
			// written out.
			if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
			{
				LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null, new BackgroundScreen(), new SystemDataAutoSaveScreen(playerIndex,
					(object sender, PlayerIndexEventArgs e) => LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new MainMenuScreen())));
			}
			else
			{
			    LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new MainMenuScreen());
			}
        }

		/// <summary>
		/// Steps the selected value down; entry 4 and a cleared selection of -1 match no branch and
		/// do nothing.
		/// </summary>
		private void EntryLRepeatedPressed(object sender, PlayerIndexEventArgs e)
		{
			if (selectedEntry >= 0 && selectedEntry <= 1)
			{
				EntryAnyAdd(-1);
			}
			else if (selectedEntry == 2)
			{
				EntryAlgoAdd(-1);
			}
			else if (selectedEntry == 3)
			{
				EntryP2PAdd(e, -1);
			}
		}

		private void EntryRRepeatedPressed(object sender, PlayerIndexEventArgs e)
		{
			if (selectedEntry >= 0 && selectedEntry <= 1)
			{
				EntryAnyAdd(1);
			}
			else if (selectedEntry == 2)
			{
				EntryAlgoAdd(1);
			}
			else if (selectedEntry == 3)
			{
				EntryP2PAdd(e, 1);
			}
		}

		private void EntryAnyAdd(int add)
		{
			Int32 beforeValue;

			switch (selectedEntry)
			{
				case 0:
					beforeValue = Program.game.systemData.bgmVolume;
					// Clamps to 0–100, one step per call; e.g. bgmVolume 100 plus 1 clamps back to
					// 100, so the value is unchanged and the NG sound plays instead of the cursor
					// sound.
					Program.game.systemData.bgmVolume = (int)MathHelper.Clamp(Program.game.systemData.bgmVolume + add, 0, 100);
					if (beforeValue != Program.game.systemData.bgmVolume)
						Program.game.SE_PlayCursor();
					else
						Program.game.SE_PlayNG();
					MenuEntries[selectedEntry].TextSub = Program.game.systemData.bgmVolume + "%";
					break;

				case 1:
					beforeValue = Program.game.systemData.seVolume;
					Program.game.systemData.seVolume = (int)MathHelper.Clamp(Program.game.systemData.seVolume + add, 0, 100);
					if (beforeValue != Program.game.systemData.seVolume)
						Program.game.SE_PlayCursor();
					else
						Program.game.SE_PlayNG();
					MenuEntries[selectedEntry].TextSub = Program.game.systemData.seVolume + "%";
					break;
			}

			// 音量設定を更新
			AudioCategory music = Program.game.audioEngine.GetCategory("Music");
			music.SetVolume((float)Program.game.systemData.bgmVolume / 100.0f);

			AudioCategory sound = Program.game.audioEngine.GetCategory("Default");
			sound.SetVolume((float)Program.game.systemData.seVolume / 100.0f);
		}

		/// <summary>
		/// Cycles through four states: right goes Auto → Easy(0) → Medium(1) → Hard(2) → Auto, and
		/// left goes the reverse. Entering Auto also sets comAlgorithm (2 going left, 0 going
		/// right), but leaving Auto ignores that value.
		/// </summary>
		private void EntryAlgoAdd(int add)
		{
			Program.game.SE_PlayCursor();

			if (add < 0)
			{
				if (Program.game.systemData.comAlgorithmAuto)
				{
					Program.game.systemData.comAlgorithmAuto = false;
					Program.game.systemData.comAlgorithm = 2;
				}
				else
				{
					switch (Program.game.systemData.comAlgorithm)
					{
						case 0:
							Program.game.systemData.comAlgorithmAuto = true;
							Program.game.systemData.comAlgorithm = 2;
							break;
						case 1:
							Program.game.systemData.comAlgorithm = 0;
							break;
						case 2:
							Program.game.systemData.comAlgorithm = 1;
							break;
					};
				}
			}
			else if (add > 0)
			{
				if (Program.game.systemData.comAlgorithmAuto)
				{
					Program.game.systemData.comAlgorithmAuto = false;
					Program.game.systemData.comAlgorithm = 0;
				}
				else
				{
					switch (Program.game.systemData.comAlgorithm)
					{
						case 0:
							Program.game.systemData.comAlgorithm = 1;
							break;
						case 1:
							Program.game.systemData.comAlgorithm = 2;
							break;
						case 2:
							Program.game.systemData.comAlgorithmAuto = true;
							Program.game.systemData.comAlgorithm = 0;
							break;
					};
				}
			}

			// Uses the same display mapping as the constructor; an unmatched comAlgorithm leaves
			// the previous sub-text in place.
			if (Program.game.systemData.comAlgorithmAuto)
			{
				MenuEntries[2].TextSub = Strings.Option_Difficulty_Auto;
			}
			else
			{
				switch (Program.game.systemData.comAlgorithm)
				{
					case 0: MenuEntries[2].TextSub = Strings.Option_Difficulty_Easy; break;
					case 1: MenuEntries[2].TextSub = Strings.Option_Difficulty_Medium; break;
					case 2: MenuEntries[2].TextSub = Strings.Option_Difficulty_Hard; break;
				};
			}
		}

		private void EntryP2PAdd(PlayerIndexEventArgs e, int add)
		{
			#region TrialMode時はP2P共有ONにしマケットプレイス画面を表示
			// In trial mode the toggle is not applied. p2pShare is forced to true without
			// refreshing the ON/OFF sub-text, and a yes/no box offers the marketplace.
			if (Guide.IsTrialMode)
			{
				Program.game.SE_PlayNG();

				Program.game.systemData.p2pShare = true;
				ScreenManager.AddScreen(new MessageBoxYesNoScreen(Strings.ConfirmMarketplace, 
				delegate(object ok, PlayerIndexEventArgs eOkCancel)
				{
					// Any exception from ShowMarketplace is caught and shown as the
					// gamer-privilege error box.
					try
					{
						Guide.ShowMarketplace(e.PlayerIndex);
					}
					catch
					{
						Program.game.SE_PlayNG();
						
						// ゲーマー権限にエラーがあります。
						MessageBoxOKScreen screen = new MessageBoxOKScreen(Strings.ErrorGamerPrivilege);
						ScreenManager.AddScreen(screen, e.PlayerIndex);
					}
				}), e.PlayerIndex);

				return;
			}
			#endregion // TrialMode時はP2P共有ONにしマケットプレイス画面を表示

			// Toggling needs a gamer signed in to Live with both the online-session and
			// trade-content privileges; failing any of the three shows the error and leaves
			// p2pShare unchanged.
			if (!Program.game.currentGamer.IsSignedInToLive || !Program.game.currentGamer.Privileges.AllowOnlineSessions || !Program.game.currentGamer.Privileges.AllowTradeContent)
			{
				Program.game.SE_PlayNG();

				// ゲーマー権限にエラーがあります。
				MessageBoxOKScreen screen = new MessageBoxOKScreen(Strings.ErrorGamerPrivilege);
				ScreenManager.AddScreen(screen, e.PlayerIndex);
			}
			else
			{
				Program.game.SE_PlayCursor();

				// The direction is ignored, so left and right both flip ON/OFF.
				Program.game.systemData.p2pShare = !Program.game.systemData.p2pShare;

				if (Program.game.systemData.p2pShare)
				{
					MenuEntries[3].TextSub = Strings.Common_ON;
				}
				else
				{
					MenuEntries[3].TextSub = Strings.Common_OFF;
				}
			}
		}

		private void ButtonConfigEntrySelected(object sender, PlayerIndexEventArgs e)
		{
			Program.game.SE_PlayOK();

			// The config screen is pushed and then this screen exits, so the options screen is
			// gone while buttons are configured.
			ScreenManager.AddScreen(new OptionsButtonConfigScreen(e.PlayerIndex), e.PlayerIndex);
			ExitScreen();
		}
    }
}
