/*
 * Lists other players' shared courses from Program.game.editCourseDataAll, sorted by total rating,
 * and lets the current gamer rate a course, delete it, view help, or edit its properties.
 * editCourseDataAllIndex maps each menu position to an index in editCourseDataAll, and every
 * handler finds the chosen course through it and selectedEntry. A rating changes the course data
 * in memory and records its index in savedataUpdateIndex. Those courses are saved on cancel or
 * before a delete, and only when a storage device is connected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using BraveFen;
using DorvaBex.Main.Localization;

namespace Main.Game01
{
	/// <summary>
	/// みんなのコース画面
	/// </summary>
	internal class SharedCourseScreen : MenuScreen
	{
		/// <summary>
		/// Parallel arrays: the label at each position in the rating box maps to the score at the
		/// same position. For example, the fourth option "-1" is index 3, which gives a score of
		/// -1.
		/// </summary>
		private static string[] textList = new string[] { "+3", "+2", "+1", "-1", "-2", "-3" };
		private static int[] evaluationList = new int[] { 3, 2, 1, -1, -2, -3 };

		/// <summary>
		/// Indices into editCourseDataAll of the courses rated on this screen; a course rated twice
		/// appears twice.
		/// </summary>
		List<int> savedataUpdateIndex;
		/// <summary>
		/// Maps menu position to an editCourseDataAll index; it stays null, and no entries are
		/// added, when editCourseDataAll is null.
		/// </summary>
		List<int> editCourseDataAllIndex;

		public SharedCourseScreen()
			: base(Strings.SharedCourse_Title)
		{
			// 全体コースデータ一覧
			if (Program.game.editCourseDataAll != null)
			{
				#region 並び替えしてコースメニューに追加

				// メニュー作成用のインデックス作成
				editCourseDataAllIndex = new List<int>(Program.game.editCourseDataAll.Count);
				for (int i = 0; i < Program.game.editCourseDataAll.Count; i++)
				{
					EditCourseData	editCourseData = Program.game.editCourseDataAll[i];
					// Courses for which IsMyData is true are left out of the list.
					if (!editCourseData.IsMyData())
					{
						editCourseDataAllIndex.Add(i);
					}
				}

				// 評価点だけを抜き出す
				Dictionary<int, int> editCourseDataAllSort = new Dictionary<int, int>(editCourseDataAllIndex.Count);
				for (int i = 0; i < editCourseDataAllIndex.Count; i++)
				{
					editCourseDataAllSort.Add(editCourseDataAllIndex[i], Program.game.editCourseDataAll[editCourseDataAllIndex[i]].GetEvaluationTotal());
				}

				// 評価点で整列
				var sorted = from e in editCourseDataAllSort orderby e.Value descending select e;
				editCourseDataAllIndex.Clear();
				foreach (var item in sorted)
				{
					editCourseDataAllIndex.Add(item.Key);
				}

				// メニューエントリに追加
				for (int i = 0; i < editCourseDataAllIndex.Count; i++)
				{
					// The sub-text shows the course's total rating string, and the new icon
					// follows the course's newFlag.
					var entry = new SharedCourseMenuEntry(Program.game.editCourseDataAll[editCourseDataAllIndex[i]].name, Program.game.editCourseDataAll[editCourseDataAllIndex[i]].GetEvaluationTotalString(), Program.game.editCourseDataAll[editCourseDataAllIndex[i]].newFlag);
					entry.PositionXSub = 440;
					entry.SelectedX += EditCourseMenuEntrySelectedX;
					entry.SelectedStart += EditCourseMenuEntrySelectedStart;

					// 操作方法の表示をリセットします
					entry.keyInfoData.Clear();
					entry.keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.Start, Strings.SharedCourse_Evaluation));
					entry.keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.X, Strings.Common_Options));
					entry.keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, Strings.Common_Back));

					MenuEntries.Add(entry);
				}

				#endregion // 並び替えしてコースメニューに追加
			}

			foreach (SignedInGamer signedInGamer in SignedInGamer.SignedInGamers)
			{
				// リッチプレゼンス用の表示を設定
				signedInGamer.Presence.PresenceMode = GamerPresenceMode.AtMenu;
			}

			// The frame is inset 128 px left and right, 80 px from the top and 128 px from the
			// bottom. On a 1280×720 viewport that gives 128, 80, 1024×512, with the scroll
			// position at x = 1126.
			this.FrameRectangle = new Rectangle(Program.game.viewport.X + 128, Program.game.viewport.Y + 80, Program.game.viewport.Width - 256, Program.game.viewport.Height - 208);
			this.MenuScrollPosX = (int)(Program.game.viewport.Width * 0.88f);
			this.savedataUpdateIndex = new List<int>();
		}

		public override void LoadContent()
		{
			base.LoadContent();

			// BGMを再生
			Program.game.BGM_Play("bgm_system");
		}

		public override void HandleInput(AsPad[] input)
		{
			#region 初回操作時の注意文表示
			// On the first input while active, the flag is set before the warning is pushed so the
			// warning shows once, and that frame's input never reaches the base menu.
			if (IsActive && !Program.game.systemData.sharedCourseDone)
			{
				Program.game.systemData.sharedCourseDone = true;
				// ネットから取得したコースのチェック実行への注意画面
				ScreenManager.AddScreen(new MessageBoxOKScreen(Strings.SharedCourse_FirstWarrning), Program.game.currentGamer.PlayerIndex);
				return;
			}
			#endregion 初回操作時の注意文表示

			base.HandleInput(input);
		}

		protected override void OnCancel(PlayerIndex playerIndex)
		{
			Program.game.SE_PlayCancel();

			this.selectedEntry = -1;

			// Saves only if at least one course was rated here; otherwise goes straight back to
			// the main menu.
			if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected && this.savedataUpdateIndex.Count > 0)
			{
				LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null, new BackgroundScreen(),
					new EditCourseDataAnyAutoSaveScreen(playerIndex, this.savedataUpdateIndex,
					(object sender, PlayerIndexEventArgs e) => LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new MainMenuScreen())));
			}
			else
			{
				LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new MainMenuScreen());
			}
		}

		private void EditCourseMenuEntrySelectedX(object sender, PlayerIndexEventArgs e)
		{
			Program.game.SE_PlayOK();

			string[] buttonText = new String[] { Strings.SharedCourse_Delete, Strings.SharedCourse_Help, Strings.SharedCourse_Property };
			MessageBoxSelectScreen screen = new MessageBoxSelectScreen(buttonText);
			screen.MenuEntries[0].Selected += DeleteMenuEntrySelected;
			screen.MenuEntries[1].Selected += HelpMenuEntrySelected;
			screen.MenuEntries[2].Selected += PropertyMenuEntrySelected;
			ScreenManager.AddScreen(screen, e.PlayerIndex);
		}

		private void EditCourseMenuEntrySelectedStart(object sender, PlayerIndexEventArgs e)
		{
			Program.game.SE_PlayOK();

			// The options follow textList order, and each handler below forwards its position for
			// lookup in evaluationList.
			MessageBoxSelectScreen screen = new MessageBoxSelectScreen(textList);
			screen.MenuEntries[0].Selected += EditCourseMenuEntrySelectedEvaluation0;
			screen.MenuEntries[1].Selected += EditCourseMenuEntrySelectedEvaluation1;
			screen.MenuEntries[2].Selected += EditCourseMenuEntrySelectedEvaluation2;
			screen.MenuEntries[3].Selected += EditCourseMenuEntrySelectedEvaluation3;
			screen.MenuEntries[4].Selected += EditCourseMenuEntrySelectedEvaluation4;
			screen.MenuEntries[5].Selected += EditCourseMenuEntrySelectedEvaluation5;
			ScreenManager.AddScreen(screen, e.PlayerIndex);
		}
		private void EditCourseMenuEntrySelectedEvaluation0(object sender, PlayerIndexEventArgs e)
		{
			EditCourseMenuEntrySelectedEvaluation(0);
		}
		private void EditCourseMenuEntrySelectedEvaluation1(object sender, PlayerIndexEventArgs e)
		{
			EditCourseMenuEntrySelectedEvaluation(1);
		}
		private void EditCourseMenuEntrySelectedEvaluation2(object sender, PlayerIndexEventArgs e)
		{
			EditCourseMenuEntrySelectedEvaluation(2);
		}
		private void EditCourseMenuEntrySelectedEvaluation3(object sender, PlayerIndexEventArgs e)
		{
			EditCourseMenuEntrySelectedEvaluation(3);
		}
		private void EditCourseMenuEntrySelectedEvaluation4(object sender, PlayerIndexEventArgs e)
		{
			EditCourseMenuEntrySelectedEvaluation(4);
		}
		private void EditCourseMenuEntrySelectedEvaluation5(object sender, PlayerIndexEventArgs e)
		{
			EditCourseMenuEntrySelectedEvaluation(5);
		}
		/// <summary>
		/// AddEvaluation receives the selected course's evaluation data, the current gamertag, the
		/// score and EditCourseData.EditEvaluationMax. The entry's sub-text is then refreshed from
		/// the recomputed total.
		/// </summary>
		private void EditCourseMenuEntrySelectedEvaluation(int select)
		{
			Program.game.SE_PlayOK();

			Program.game.AddEvaluation(Program.game.editCourseDataAll[editCourseDataAllIndex[this.selectedEntry]].evaluation, Program.game.currentGamer.Gamertag, evaluationList[select], EditCourseData.EditEvaluationMax);
			
			// Recorded so that OnCancel or a delete writes this course back to storage.
			this.savedataUpdateIndex.Add(editCourseDataAllIndex[this.selectedEntry]);

			MenuEntries[this.selectedEntry].TextSub = Program.game.editCourseDataAll[editCourseDataAllIndex[this.selectedEntry]].GetEvaluationTotalString();
		}

		private void DeleteMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
			Program.game.SE_PlayOK();

			// 確認メッセージを表示（よろしいですか？）
			ScreenManager.AddScreen(
				new MessageBoxYesNoScreen(String.Format(Strings.CourseEdit_DeleteCourse, Program.game.editCourseDataAll[editCourseDataAllIndex[this.selectedEntry]].name), 
				(oneRem, eRem) =>
				{
					Program.game.SE_PlayOK();

					// Without a connected device, confirming only plays the sound. With one, a
					// freshly built SharedCourseScreen is loaded once the delete screen finishes,
					// so the list is rebuilt from editCourseDataAll.
					if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
					{
						// The ratings made here are saved first: the new screen starts with none.
						// 削除します
						LoadingScreen.Load(ScreenManager, true, Strings.Common_Deleting, null, new BackgroundScreen(),
							new EditCourseDataAnyAutoSaveScreen(e.PlayerIndex, this.savedataUpdateIndex, null),
							new EditCourseDataDeleteScreen( e.PlayerIndex, Program.game.editCourseDataAll[editCourseDataAllIndex[this.selectedEntry]].dataIndex,
							(object sender2, PlayerIndexEventArgs e2) => LoadingScreen.Load(ScreenManager, false, null, null, 
							new BackgroundScreen(), new SharedCourseScreen())));
					}
				}), e.PlayerIndex);
		}

		private void HelpMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
			Program.game.SE_PlayOK();

			ScreenManager.AddScreen(new MessageBoxOKScreen(Strings.SharedCourse_FirstWarrning), e.PlayerIndex);
		}
		
		private void PropertyMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
			Program.game.SE_PlayOK();

			// プロパティ編集画面を表示
			CourseEditPropertyScreen screen = new CourseEditPropertyScreen(Program.game.editCourseDataAll[editCourseDataAllIndex[this.selectedEntry]]);
			ScreenManager.AddScreen(screen, e.PlayerIndex);
		}
	}
}
