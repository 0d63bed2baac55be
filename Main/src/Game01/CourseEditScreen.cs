/*
 * Lists the player's own courses under a fixed new-course entry and routes each choice into
 * keyboard naming, an options dialog, a sharing toggle or the course editor. Naming is
 * asynchronous: a handler opens the guide keyboard and sets keyboardEventRun and keyboardTypeRun.
 * Update then polls the result each frame, checks the name and hands the new, renamed or copied
 * course to a single-course save screen. Menu position n, counted from 1, maps to the course at
 * editCourseDataAllIndex[n - 1]. Sharing changes are only queued in savedataUpdateIndex, and an
 * auto-save screen writes them before leaving, deleting or entering the editor.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BraveFen;
using DorvaBex.Main.Localization;

using Microsoft.Xna.Framework.Storage;

namespace Main.Game01
{
	/// <summary>
	/// Menu screen listing the player's own courses for editing.
	/// </summary>
	class CourseEditScreen : MenuScreen
	{
		/// <summary>
		/// コースの名前の最大長
		/// </summary>
		private const int COURSE_NAME_MAX = 32;
		
		/// <summary>
		/// Drives the polling in Update. None means no keyboard is open and new requests are
		/// accepted. EndShowKeyboardInput means a guide keyboard is pending and Update waits for
		/// its result.
		/// </summary>
		private enum KeyboardEvent
		{
			None,
			
			/// <summary>
			/// キーボード入力開始
			/// </summary>
			BeginShowKeyboardInput,
			
			/// <summary>
			/// キーボード入力完了
			/// </summary>
			EndShowKeyboardInput,
		}
		
		/// <summary>
		/// Tells Update which operation to apply to the typed name once the keyboard closes.
		/// </summary>
		private enum KeyboardType
		{
			/// <summary>
			/// 新規作成
			/// </summary>
			NewCreate,
			
			/// <summary>
			/// 名前変更
			/// </summary>
			Rename,
			
			/// <summary>
			/// 複製
			/// </summary>
			Copy,
		}

		/// <summary>
		/// Handle of the pending guide keyboard, polled by Update and passed back to
		/// EndShowKeyboardInput.
		/// </summary>
		private IAsyncResult keyboardResult;
		/// <summary>
		/// Set by the handler that opened the keyboard and kept across error retries, so a reopened
		/// keyboard continues the same operation.
		/// </summary>
		private KeyboardType keyboardTypeRun;
		private KeyboardEvent keyboardEventRun;
		/// <summary>
		/// Controller that opened the keyboard; error boxes, reopened keyboards and save screens
		/// use it.
		/// </summary>
		private PlayerIndex keyboardPlayerIndex;
		/// <summary>
		/// Indices into editCourseDataAll whose changes wait to be saved; every auto-save screen
		/// built here receives this same list.
		/// </summary>
		private List<int> savedataUpdateIndex;
		/// <summary>
		/// Maps each course menu entry, in order, to its index in editCourseDataAll.
		/// </summary>
		private List<int> editCourseDataAllIndex;

		/// <summary>
		/// Constructor fills in the menu contents.
		/// </summary>
		public CourseEditScreen()
			: base(Strings.CourseEdit_Title)
        {
            // Entry 0 is always the new-course item and every course entry comes after it, which
            // is why the handlers subtract 1 from selectedEntry.
            MenuEntry[] menuEntry = new MenuEntry[]
            {
                new MenuEntry(Strings.CourseEdit_NewCourse)
            };
			menuEntry[0].Selected += NewCourseMenuEntrySelected;

            foreach (MenuEntry me in menuEntry)
            {
                this.MenuEntries.Add(me);
            }

            // When the course list is null, no course entries are made and editCourseDataAllIndex
            // stays null; the handlers that read it are then never attached.
            if (Program.game.editCourseDataAll != null)
            {
                editCourseDataAllIndex = new List<int>(Program.game.editCourseDataAll.Count);
                for (int i = 0; i < Program.game.editCourseDataAll.Count; i++)
                {
                    // Only courses that pass IsMyData get an entry, so menu positions and list
                    // indices can differ. Example: if only courses 0 and 2 qualify, entries 1 and
                    // 2 map to list indices 0 and 2.
                    if (Program.game.editCourseDataAll[i].IsMyData())
                    {
                        MenuEntry menuEntryTmp = new MenuEntry(Program.game.editCourseDataAll[i].name);
                        // The [S] marker and the Y sharing toggle appear only when p2pShare is on
                        // in system data.
                        if (Program.game.systemData.p2pShare)
                        {
                            if (Program.game.editCourseDataAll[i].courseSharingEnable)
                            {
                                menuEntryTmp.TextSub = "[S]";
                            }
                        }
                        menuEntryTmp.PositionXSub = 440;
                        menuEntryTmp.Selected += EditCourseMenuEntrySelected;
                        menuEntryTmp.SelectedX += EditCourseMenuEntrySelectedX;
                        if (Program.game.systemData.p2pShare)
                        {
                            menuEntryTmp.SelectedY += EditCourseMenuEntrySelectedY;
                            menuEntryTmp.keyInfoData.Insert(0, new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.Y, Strings.CourseEdit_CourseSharingEnable));
                        }
                        // Inserting at 0 after the Y hint puts the X options hint first in
                        // keyInfoData.
                        menuEntryTmp.keyInfoData.Insert(0, new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.X, Strings.Common_Options));
                        this.MenuEntries.Add(menuEntryTmp);
                        editCourseDataAllIndex.Add(i);
                    }
                }
            }
            // Sets every signed-in gamer's presence to level editing when the screen is built.
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                gamer.Presence.PresenceMode = GamerPresenceMode.EditingLevel;
            }
            // The frame is inset 128 pixels on each side and 80 from the top, and is 208 pixels
            // shorter than the viewport. On a 1280x720 viewport it is 1024 by 512. MenuScrollPosX
            // is 88 percent of the width, which is 1126 for 1280.
            this.FrameRectangle = new Rectangle(Program.game.viewport.X + 32 * 4, Program.game.viewport.Y + 40 * 2, Program.game.viewport.Width - 32 * 4 * 2, Program.game.viewport.Height - 208);
            this.MenuScrollPosX = (int)(Program.game.viewport.Width * 0.88f);
            savedataUpdateIndex = new List<int>();
		}
		
		public override void LoadContent()
		{
			base.LoadContent();
			
			Program.game.BGM_Play("bgm_system");
		}
		
		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

			// Only the EndShowKeyboardInput state does work; in None the screen waits for a
			// handler to open a keyboard.
			switch (keyboardEventRun)
			{
				case KeyboardEvent.EndShowKeyboardInput:
					{
						// IsCompleted is polled once per frame, so the menu keeps running while
						// the guide keyboard is open.
						if (keyboardResult.IsCompleted)
						{
							EventHandler<PlayerIndexEventArgs> lengthError = null;
							EventHandler<PlayerIndexEventArgs> charError = null;

							// The state goes back to None before the result is read. Each path
							// below therefore leaves the screen ready for a new keyboard request,
							// unless an error handler reopens the keyboard.
							keyboardEventRun = KeyboardEvent.None;
							
							string name = Guide.EndShowKeyboardInput(keyboardResult);

							// A null or empty result, as on cancel, skips everything and nothing
							// changes.
							if (!string.IsNullOrEmpty(name))
							{
								// Names longer than 32 characters are refused. The OK handler
								// reopens the keyboard with the rejected name as its default and
								// sets the state back to EndShowKeyboardInput, so the same
								// operation resumes.
								if (name.Length > COURSE_NAME_MAX)
								{
									string message = string.Format(Strings.CourseEdit_NewCourseNameLengthError, COURSE_NAME_MAX);
									if (lengthError == null)
									{
										lengthError = new EventHandler<PlayerIndexEventArgs>((sender, e) =>
										{
											Program.game.SE_PlayOK();
											
											keyboardResult = Guide.BeginShowKeyboardInput(
												keyboardPlayerIndex,
												Strings.CourseEdit_NewCourse,
												Strings.CourseEdit_NewCourseName,
												name,
												null,
												null);
											keyboardEventRun = KeyboardEvent.EndShowKeyboardInput;
										});
									}
									MessageBoxOKScreen lengthErrorScreen = new MessageBoxOKScreen(message, lengthError);
									ScreenManager.AddScreen(lengthErrorScreen, keyboardPlayerIndex);
									return;
								}
								
								bool found = true;
								// Each character must appear in the menu font's character list,
								// which is searched one by one. The first missing character shows
								// the error, and OK reopens the keyboard as for the length error.
								foreach (char c in name)
								{
                                    found = false;
								    for (int m = 0; m < Program.game.menuFont.Characters.Count; m++)
									{
										if (c == Program.game.menuFont.Characters[m])
										{
											found = true;
											break;
										}
									}

									if (!found)
									{
										string message = Strings.CourseEdit_NewCourseNameCharError;
										if (charError == null)
										{
											charError = new EventHandler<PlayerIndexEventArgs>((sender, e) =>
											{
												Program.game.SE_PlayOK();
												
												keyboardResult = Guide.BeginShowKeyboardInput(
													keyboardPlayerIndex,
													Strings.CourseEdit_NewCourse,
													Strings.CourseEdit_NewCourseName,
													name,
													null,
													null);
												keyboardEventRun = KeyboardEvent.EndShowKeyboardInput;
											});
										}
										MessageBoxOKScreen charErrorScreen = new MessageBoxOKScreen(message, charError);
										ScreenManager.AddScreen(charErrorScreen, keyboardPlayerIndex);
										return;
									}
								}

								// A name that passes both checks is applied according to the
								// operation that opened the keyboard.
								switch (keyboardTypeRun)
								{
									case KeyboardType.NewCreate:
										// A new course starts from SetDefault with only its name
										// set. After the single-course save confirms, a fresh
										// CourseEditScreen loads so the menu is rebuilt from the
										// list.
										EditCourseData dNewCreate = new EditCourseData();
										dNewCreate.SetDefault();
										dNewCreate.name = name;
										
										{
											EventHandler<PlayerIndexEventArgs> updateOKScreenEntrySelected = null;
											if (updateOKScreenEntrySelected == null)
											{
												updateOKScreenEntrySelected = new EventHandler<PlayerIndexEventArgs>((sender, e) =>
												{
													LoadingScreen.Load(this.ScreenManager, false, null, null, new BackgroundScreen(), new CourseEditScreen());
												});
											}
											EditCourseDataSingleAndAutoSaveScreen updateScreen = new EditCourseDataSingleAndAutoSaveScreen(keyboardPlayerIndex, dNewCreate, savedataUpdateIndex, updateOKScreenEntrySelected);
											LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null, updateScreen);
										}
										return;

									case KeyboardType.Rename:
										// selectedEntry - 1 skips the new-course entry. With
										// selectedEntry 3, the course is
										// editCourseDataAll[editCourseDataAllIndex[2]].
										EditCourseData dRename = Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]];
										dRename.name = name;
										// Renaming gives the course a new random key and clears
										// its evaluations and both rankings, which is why the
										// rename handler asks first when any exist. NextDouble is
										// in [0, 1), so a draw of 0.5 gives a key of about 4.6e18.
										dRename.uniqueKey = (long)(Program.game.random.NextDouble() * Int64.MaxValue);
										dRename.evaluation = new List<EditCourseData.Evaluation>();
										dRename.localRanking = new List<SystemData.RankingList.Ranking>();
										dRename.onlineRanking = new List<SystemData.RankingList.Ranking>();
										// The changed value is written back into its list slot
										// before the save screen reads that same slot.
										Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]] = dRename;
										
										{
											EventHandler<PlayerIndexEventArgs> updateOKScreenEntrySelected = null;
											if (updateOKScreenEntrySelected == null)
											{
												updateOKScreenEntrySelected = new EventHandler<PlayerIndexEventArgs>((sender, e) =>
												{
													LoadingScreen.Load(this.ScreenManager, false, null, null, new BackgroundScreen(), new CourseEditScreen());
												});
											}
											EditCourseDataSingleAndAutoSaveScreen updateScreen = new EditCourseDataSingleAndAutoSaveScreen(keyboardPlayerIndex, Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]], savedataUpdateIndex, updateOKScreenEntrySelected);
											LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null, updateScreen);
										}
										return;

									case KeyboardType.Copy:
										// The copy keeps the source's floors but gets sharing off,
										// dataIndex -1, a fresh random key and empty evaluation
										// and ranking lists. It goes to the save screen without
										// being stored in the list here.
										EditCourseData d = Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]];
										d.name = name;
										d.courseSharingEnable = false;
										d.dataIndex = -1;
										d.uniqueKey = (long)(Program.game.random.NextDouble() * Int64.MaxValue);
										d.evaluation = new List<EditCourseData.Evaluation>();
										d.localRanking = new List<SystemData.RankingList.Ranking>();
										d.onlineRanking = new List<SystemData.RankingList.Ranking>();

										{
											EventHandler<PlayerIndexEventArgs> updateOKScreenEntrySelected = null;
											if (updateOKScreenEntrySelected == null)
											{
												updateOKScreenEntrySelected = new EventHandler<PlayerIndexEventArgs>((sender, e) =>
												{
													LoadingScreen.Load(this.ScreenManager, false, null, null, new BackgroundScreen(), new CourseEditScreen());
												});
											}
											EditCourseDataSingleAndAutoSaveScreen updateScreen = new EditCourseDataSingleAndAutoSaveScreen(keyboardPlayerIndex, d, savedataUpdateIndex, updateOKScreenEntrySelected);
											LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null, updateScreen);
										}
										return;
								}
							}
						}
					}
					break;
			}
		}
		
		protected override void OnCancel(PlayerIndex playerIndex)
		{
			Program.game.SE_PlayCancel();
			selectedEntry = -1;
			// Queued sharing changes are saved before the main menu opens only when a storage
			// device is connected. Otherwise the main menu loads without saving them.
			if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected && savedataUpdateIndex.Count > 0)
			{
				EventHandler<PlayerIndexEventArgs> updateOKScreenEntrySelected = null;
				if (updateOKScreenEntrySelected == null)
				{
					updateOKScreenEntrySelected = new EventHandler<PlayerIndexEventArgs>((sender, e) =>
					{
						LoadingScreen.Load(this.ScreenManager, false, null, null, new BackgroundScreen(), new MainMenuScreen());
					});
				}
				EditCourseDataAnyAutoSaveScreen updateScreen = new EditCourseDataAnyAutoSaveScreen(playerIndex, savedataUpdateIndex, updateOKScreenEntrySelected);
				LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null, updateScreen);
			}
			else
			{
				LoadingScreen.Load(this.ScreenManager, false, null, null, new BackgroundScreen(), new MainMenuScreen());
			}
		}
		
		private void NewCourseMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
			// A request is ignored while another keyboard is still pending.
			if (keyboardEventRun == KeyboardEvent.None)
			{
				keyboardTypeRun = KeyboardType.NewCreate;
				
				// The keyboard opens with an empty default, and Update picks up the result once
				// keyboardEventRun is set.
				keyboardResult = Guide.BeginShowKeyboardInput(
					e.PlayerIndex,
					Strings.CourseEdit_NewCourse,
					Strings.CourseEdit_NewCourseName,
					"",
					null,
					null);
				keyboardPlayerIndex = e.PlayerIndex;
				keyboardEventRun = KeyboardEvent.EndShowKeyboardInput;
			}
		}
		
		private void EditCourseMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
			Program.game.SE_PlayOK();
			
			// Editing a course that already has evaluations or ranking entries first asks the
			// time-attack reset question, and only Yes continues to GoCourseEdit.
			if (Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].evaluation.Count > 0 ||
				Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].localRanking.Count > 0 ||
				Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].onlineRanking.Count > 0)
			{
				EventHandler<PlayerIndexEventArgs> yes = null;
				if (yes == null)
				{
					yes = new EventHandler<PlayerIndexEventArgs>((sender1, e1) =>
					{
						Program.game.SE_PlayOK();
						GoCourseEdit(e);
					});
				}

				MessageBoxYesNoScreen e2 = new MessageBoxYesNoScreen(Strings.CourseEdit_TimeAttackInitQ, yes);
				ScreenManager.AddScreen(e2, e.PlayerIndex);
			}
			else
			{
				GoCourseEdit(e);
			}
		}
		
		private void EditCourseMenuEntrySelectedX(object sender, PlayerIndexEventArgs e)
		{
			Program.game.SE_PlayOK();
			// The entry order must match the Selected wiring below: 0 rename, 1 copy, 2 delete, 3
			// properties.
			string[] strEntry = new string[] {
				Strings.CourseEdit_Rename,
				Strings.CourseEdit_Copy,
				Strings.CourseEdit_Delete, 
                Strings.CourseEdit_Property
			};
			MessageBoxSelectScreen es = new MessageBoxSelectScreen(strEntry);
			es.MenuEntries[0].Selected += RenameMenuEntrySelected;
			es.MenuEntries[1].Selected += CopyMenuEntrySelected;
			es.MenuEntries[2].Selected += DeleteMenuEntrySelected;
			es.MenuEntries[3].Selected += PropertyMenuEntrySelected;
			ScreenManager.AddScreen(es, e.PlayerIndex);
		}
		
		private void EditCourseMenuEntrySelectedY(object sender, PlayerIndexEventArgs e)
		{
            // Counts shared courses over the whole list, not only the player's own entries.
            int enable = 0;
            foreach (EditCourseData editCourseData in Program.game.editCourseDataAll)
            {
                if (editCourseData.courseSharingEnable)
                {
                    enable++;
                }
            }
            // At most 4 courses may be shared. With 3 shared, any course can be switched on; with
            // 4 shared, only a shared course can be switched off. Example: with 4 shared and this
            // one not shared, the NG sound plays and the limit error shows 4.
            if (enable < 4 || Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].courseSharingEnable)
            {
                Program.game.SE_PlayOK();
                EditCourseData course = Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]];
                // Turning sharing off takes effect at once without a prompt, while turning it on
                // waits for Yes.
                if (course.courseSharingEnable)
                {
                    course.courseSharingEnable = !course.courseSharingEnable;
                    Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]] = course;
                    // The list index is only queued for saving, so repeated toggles can append the
                    // same index more than once.
                    savedataUpdateIndex.Add(editCourseDataAllIndex[selectedEntry - 1]);

                    // The current entry's sub text is updated so the [S] marker matches the new
                    // state without rebuilding the menu.
                    MenuEntry menuEntryCurrent = this.MenuEntries[selectedEntry];
                    if (!course.courseSharingEnable)
                    {
                        menuEntryCurrent.TextSub = "";
                    }
                    else
                    {
                        menuEntryCurrent.TextSub = "[S]";
                    }
                }
                else
                {
                    EventHandler<PlayerIndexEventArgs> yes = null;
                    if (yes == null)
                    {
                        // The lambda toggles the course value taken when Y was pressed and writes
                        // it to the slot for the entry selected when Yes is chosen.
                        yes = new EventHandler<PlayerIndexEventArgs>((sender1, e1) =>
                        {
                            Program.game.SE_PlayOK();
                            course.courseSharingEnable = !course.courseSharingEnable;
                            Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]] = course;
                            savedataUpdateIndex.Add(editCourseDataAllIndex[selectedEntry - 1]);

                            MenuEntry menuEntryCurrent = this.MenuEntries[selectedEntry];
                            if (!course.courseSharingEnable)
                            {
                                menuEntryCurrent.TextSub = "";
                            }
                            else
                            {
                                menuEntryCurrent.TextSub = "[S]";
                            }
                        });
                    }

                    MessageBoxYesNoScreen e2 = new MessageBoxYesNoScreen(Strings.CourseEdit_CourseSharingEnableQ, yes);
                    ScreenManager.AddScreen(e2, e.PlayerIndex);
                }
            }
            else
            {
                Program.game.SE_PlayNG();
                MessageBoxOKScreen e1 = new MessageBoxOKScreen(string.Format(Strings.CourseEdit_CourseSharingMaxError, 4), null);
                ScreenManager.AddScreen(e1, e.PlayerIndex);
            }
		}
		
		private void RenameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
			Program.game.SE_PlayOK();
			
			// Nothing happens while a keyboard is already pending, although the OK sound still
			// plays.
			if (keyboardEventRun == KeyboardEvent.None)
			{
				// Renaming clears records, so when any exist the keyboard opens only after Yes on
				// the reset question; otherwise it opens directly. In both cases the current name
				// is the default text.
				if (Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].evaluation.Count > 0 ||
					Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].localRanking.Count > 0 ||
					Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].onlineRanking.Count > 0)
				{
					EventHandler<PlayerIndexEventArgs> yes = null;
					if (yes == null)
					{
						yes = new EventHandler<PlayerIndexEventArgs>((sender1, e1) =>
						{
							Program.game.SE_PlayOK();
							
							keyboardTypeRun = KeyboardType.Rename;
							keyboardResult = Guide.BeginShowKeyboardInput(
								e.PlayerIndex,
								Strings.CourseEdit_Rename,
								Strings.CourseEdit_NewCourseName,
								Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].name,
								null,
								null);
							keyboardPlayerIndex = e.PlayerIndex;
							keyboardEventRun = KeyboardEvent.EndShowKeyboardInput;
						});
					}

					MessageBoxYesNoScreen e3 = new MessageBoxYesNoScreen(Strings.CourseEdit_TimeAttackInitQ, yes);
					ScreenManager.AddScreen(e3, e.PlayerIndex);
				}
				else
				{
					keyboardTypeRun = KeyboardType.Rename;
					keyboardResult = Guide.BeginShowKeyboardInput(
						e.PlayerIndex,
						Strings.CourseEdit_Rename,
						Strings.CourseEdit_NewCourseName,
						Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].name,
						null,
						null);
					keyboardPlayerIndex = e.PlayerIndex;
					keyboardEventRun = KeyboardEvent.EndShowKeyboardInput;
				}
			}
		}
		
		private void CopyMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
			Program.game.SE_PlayOK();

			if (keyboardEventRun == KeyboardEvent.None)
			{
				keyboardTypeRun = KeyboardType.Copy;
				
				// The keyboard defaults to the source name, so accepting it unchanged makes a copy
				// with the same name.
				keyboardResult = Guide.BeginShowKeyboardInput(
					e.PlayerIndex,
					Strings.CourseEdit_Copy,
					Strings.CourseEdit_NewCourseName,
					Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].name,
					null,
					null);
				keyboardPlayerIndex = e.PlayerIndex;
				keyboardEventRun = KeyboardEvent.EndShowKeyboardInput;
			}
		}
		
		private void DeleteMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
            Program.game.SE_PlayOK();
            // The question shows the course name. Nothing is deleted unless Yes is chosen, and
            // then only when a storage device is connected.
            MessageBoxYesNoScreen e3 = new MessageBoxYesNoScreen(string.Format(Strings.CourseEdit_DeleteCourse, Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].name), delegate(object sender1, PlayerIndexEventArgs e1)
            {
                EventHandler<PlayerIndexEventArgs> deleteOKScreenEntrySelected = null;

                Program.game.SE_PlayOK();

                if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
                {
                    if (deleteOKScreenEntrySelected == null)
                    {
                        deleteOKScreenEntrySelected = new EventHandler<PlayerIndexEventArgs>((sender2, e2) =>
                        {
                            LoadingScreen.Load(this.ScreenManager, false, null, null, new BackgroundScreen(), new CourseEditScreen());
                        });
                    }
                    // The delete is done by the course's dataIndex, not by its position in the
                    // list. The screen is then rebuilt afterward, so the queued sharing changes
                    // are saved first.
                    EditCourseDataDeleteScreen deleteScreen = new EditCourseDataDeleteScreen(e.PlayerIndex, Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].dataIndex, deleteOKScreenEntrySelected);
                    // LoadingScreen gets the auto-save screen, with no handler of its own, ahead
                    // of the delete screen. After the delete confirms, a fresh CourseEditScreen
                    // shows the shorter list.
                    LoadingScreen.Load(ScreenManager, true, Strings.Common_Deleting, null, new EditCourseDataAnyAutoSaveScreen(e.PlayerIndex, savedataUpdateIndex, null), deleteScreen);
                }
            });
            ScreenManager.AddScreen(e3, e.PlayerIndex);
		}
        
		private void PropertyMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
			Program.game.SE_PlayOK();
			
			// The property screen receives the course data as it currently stands in the list.
			CourseEditPropertyScreen courseEditProperty = new CourseEditPropertyScreen(Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]]);
			ScreenManager.AddScreen(courseEditProperty, e.PlayerIndex);
		}
		
		private void GoCourseEdit(PlayerIndexEventArgs e)
		{
			// The editor starts only when the fade-out screen exits, and selectedEntry is read at
			// that moment, not when the entry was chosen.
			FadeoutFilterScreen f = new FadeoutFilterScreen();
			f.Exit += (sender, e1) =>
            {
                GameMain.GameDataList dataList = new GameMain.GameDataList();
                // The run is set up with 4 computer characters, each with a random avatar and the
                // tags COM1 to COM4.
                dataList.chara = new GameMain.GameDataList.CharacterData[4];
                for (int i = 0; i < dataList.chara.Length; i++)
                {
                    dataList.chara[i] = new GameMain.GameDataList.CharacterData();
                    dataList.chara[i].AvatarDescription = Microsoft.Xna.Framework.GamerServices.AvatarDescription.CreateRandom().Description;
                    dataList.chara[i].GamerTag = string.Format("COM{0}", i + 1);
                    dataList.chara[i].Com = true;
                }
                dataList.course = new GameMain.GameDataList.CourseData();
                dataList.course.type = Map.CourseType.CourseListCreate;
                // The course floors are copied into a new array of the same length, and type
                // CourseListCreate marks the run as a course built from the list.
                dataList.course.floorList = new EditCourseData.Floor[Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].floorList.Length];
                for (int i = 0; i < Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].floorList.Length; i++)
                {
                    dataList.course.floorList[i] = Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].floorList[i];
                }

                // As in OnCancel, queued changes are saved first when storage is connected, and
                // the editor then starts from the save screen's OK handler. Otherwise it starts
                // directly.
                if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected && savedataUpdateIndex.Count > 0)
                {
                    EventHandler<PlayerIndexEventArgs> updateOKScreenEntrySelected = null;
                    if (updateOKScreenEntrySelected == null)
                    {
                        updateOKScreenEntrySelected = new EventHandler<PlayerIndexEventArgs>((sender2, e2) =>
                        {
                            // Editing runs with the score-attack game mode and the Edit run mode,
                            // set just before GameMain is built.
                            Program.game.runData.gameMode = RunData.GameMode.ScoreAttack;
                            Program.game.runData.runMode = RunData.RunMode.Edit;
                            GameMain gm = new GameMain(null, dataList, Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]]);
                            LoadingScreen.Load(base.ScreenManager, true, Strings.Common_Loading, null, gm);
                        });
                    }
                    EditCourseDataAnyAutoSaveScreen updateScreen = new EditCourseDataAnyAutoSaveScreen(e.PlayerIndex, savedataUpdateIndex, updateOKScreenEntrySelected);
                    LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null, updateScreen);
                }
                else
                {
                    Program.game.runData.gameMode = RunData.GameMode.ScoreAttack;
                    Program.game.runData.runMode = RunData.RunMode.Edit;
                    GameMain gm = new GameMain(null, dataList, Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]]);
                    LoadingScreen.Load(ScreenManager, true, Strings.Common_Loading, null, gm);
                }
			};
			ScreenManager.AddScreen(f, null);
		}
	}
}
