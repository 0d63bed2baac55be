/*
 * Builds the course-select panel for one edit course, picked by index into
 * Program.game.editCourseDataAll, along with the menu entry type and the popup ranking screen it
 * uses. CourseSelectEditCourseScreen creates a single CourseSelectMenuEntry and wires its A, X, Y
 * and Start handlers according to game mode, trial state, p2pShare and the course's creator name.
 * HandleInput turns pad triggers into those handlers. X and Y close this screen and its parent and
 * push a RankingScreen over the local or online list, and Back from that list pushes a fresh
 * CourseSelectScreen. Start opens a six-choice rating box with P2P sharing update paused until a
 * choice or cancel restarts it.
 */
using System;
using System.Collections.Generic;

namespace Main.Game01
{
    /// <summary>
    /// 「エディットコースを選ぶ」コースの表示項目
    /// タイムアタックであれば、順位の表示、コースの評価を実行できる
    /// </summary>
    class CourseSelectEditCourseScreen : CourseSelectManuBaseScreen
    {
        /// <summary>
        /// Holds the trial state seen at construction, so HandleInput can notice when
        /// Guide.IsTrialMode changes and update the entry text once per change.
        /// </summary>
        private bool IsTrialMode { get; set; }      // 体験版
        /// <summary>
        /// Index into Program.game.editCourseDataAll. Every lookup on this screen (text, rankings,
        /// rating, Draw, GetCouse) reads through it, so it must stay valid for that list while the
        /// screen lives.
        /// </summary>
        private int courseIndex;                    // コースのインデックス

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public CourseSelectEditCourseScreen(int course) : base()
        {
            this.IsTrialMode = Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode;
            this.courseIndex = course;

            // The single entry shows the localized edit-course format filled with the course name.
            // Trial mode appends "(Lock)". The third argument turns on the pulsing new icon from
            // the course's newFlag.
            MenuEntry[] menuEntrys;
            if (!Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
            {
                //-------------------------------
                // ここからフルバージョン
                // メニューの作成
                menuEntrys = new MenuEntry[]
                {
                    new CourseSelectMenuEntry("", string.Format(DorvaBex.Main.Localization.Strings.CourseSelect_EditCourse, Program.game.editCourseDataAll[courseIndex].name), Program.game.editCourseDataAll[courseIndex].newFlag),
                };
                // ここまでフルバージョン
                //-------------------------------
            }
            else
            {
                //-------------------------------
                // ここからトライアル
                // メニューの作成
                menuEntrys = new MenuEntry[]
                {
                    new CourseSelectMenuEntry("", string.Format(DorvaBex.Main.Localization.Strings.CourseSelect_EditCourse, Program.game.editCourseDataAll[courseIndex].name) + "(Lock)", Program.game.editCourseDataAll[courseIndex].newFlag)
                };
                // ここまでトライアル
                //-------------------------------
            }
            // 「決定」を押した時の処理
            menuEntrys[0].Selected += new EventHandler<PlayerIndexEventArgs>(OnOK);
            menuEntrys[0].SubNumMin = "Dummy";
            menuEntrys[0].SubNumMax = "Dummy";

            // ゲームモードとキーで添付できるキー情報を変更する
            if (Program.game.runData.gameMode == RunData.GameMode.TimeAttack)
            {
                // クリエイター名が自分のものでないなら評価を付与することが出来る
                // ダウンロードによる導入はクリエイター名がつかない
                menuEntrys[0].keyInfoData.Clear();
                // Rating is offered only when the stored creator name differs from the signed-in
                // Gamertag. A course with an empty creator name therefore differs too and can be
                // rated.
                if (Program.game.editCourseDataAll[courseIndex].creatorName != Program.game.currentGamer.Gamertag)
                {
                    menuEntrys[0].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.Start, DorvaBex.Main.Localization.Strings.SharedCourse_Evaluation));
                }
                // Key help is listed in display order: Start when rateable, X for local ranking, Y
                // for online ranking only with p2pShare, then A and B. The handler wiring below
                // uses the same conditions, so each listed extra key has a handler and each
                // unlisted one has none.
                menuEntrys[0].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.X, DorvaBex.Main.Localization.Strings.CourseSelect_LocalRanking));
                if(Program.game.systemData.p2pShare)
                {
                    menuEntrys[0].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.Y, DorvaBex.Main.Localization.Strings.CourseSelect_OnlineRanking));
                }
                menuEntrys[0].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.A, DorvaBex.Main.Localization.Strings.Common_Confirm));
                menuEntrys[0].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, DorvaBex.Main.Localization.Strings.Common_Back));
                // X is wired in time attack whatever p2pShare says. Y and Start repeat the
                // key-help conditions above.
                menuEntrys[0].SelectedX += new EventHandler<PlayerIndexEventArgs>(MenuEntrySelectedX);
                if (Program.game.systemData.p2pShare)
                {
                    menuEntrys[0].SelectedY += new EventHandler<PlayerIndexEventArgs>(MenuEntrySelectedY);
                }
                if (Program.game.editCourseDataAll[courseIndex].creatorName != Program.game.currentGamer.Gamertag)
                {
                    menuEntrys[0].SelectedStart += new EventHandler<PlayerIndexEventArgs>(MenuEntrySelectedStart);
                }
            }

            // メニュ-のセッティング
            foreach (MenuEntry menuEntry in menuEntrys)
            {
                // MenuEntries ends up with exactly one entry, so selectedEntry can only be 0 on
                // this screen.
                MenuEntries.Add(menuEntry);
            }
        }

        /// <summary>
        /// 操作
        /// </summary>
        /// <param name="input"></param>
        public override void HandleInput(BraveFen.AsPad[] input)
        {
            // When trial state differs from the cached value, the sub text is replaced by the bare
            // course name, without the format or the "(Lock)" suffix. The cache is then updated so
            // this runs once per change.
            if (IsTrialMode != Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
            {
                MenuEntries[0].TextSub = Program.game.editCourseDataAll[courseIndex].name;
                IsTrialMode = Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode;
            }

            // Pads are checked in order, and the first input that matches handles the whole frame
            // through return, so later pads are not looked at. Triggers (A, X, Y, Back, Start, B)
            // are tested before cursor movement, so a button press wins over a held stick on the
            // same frame.
            foreach (BraveFen.AsPad pad in input)
            {
                Microsoft.Xna.Framework.PlayerIndex playerIndex = pad.index;
                // メニュー決定
                if ((pad.trig & (uint)BraveFen.AsPad.Button.A) != 0)
                {
                    OnSelectEntry(selectedEntry, playerIndex);
                    return;
                }
                // メニュー決定（追加ボタン１）
                else if ((pad.trig & (uint)BraveFen.AsPad.Button.X) != 0)
                {
                    OnSelectEntryX(selectedEntry, playerIndex);
                    return;
                }
                // メニュー決定（追加ボタン２）
                else if ((pad.trig & (uint)BraveFen.AsPad.Button.Y) != 0)
                {
                    OnSelectEntryY(selectedEntry, playerIndex);
                    return;
                }
                // メニュー決定（追加ボタン３）
                else if ((pad.trig & (uint)BraveFen.AsPad.Button.Back) != 0)
                {
                    OnSelectEntrySelect(selectedEntry, playerIndex);
                    return;
                }
                // メニュー決定（追加ボタン４）
                else if ((pad.trig & (uint)BraveFen.AsPad.Button.Start) != 0)
                {
                    OnSelectEntryStart(selectedEntry, playerIndex);
                    return;
                }
                // メニュー戻る
                else if ((pad.trig & (uint)BraveFen.AsPad.Button.B) != 0)
                {
                    OnCancel(playerIndex);
                    return;
                }

                // カーソルを上に
                else if ((pad.repeat & (uint)BraveFen.AsPad.LSY.UP) != 0)
                {
                    // Moving up wraps below 0 to the last entry. With one entry, 0 becomes -1 and
                    // then Count-1 = 0, so the cursor stays put but the sound still plays.
                    selectedEntry--;
                    if (selectedEntry < 0)
                    {
                        selectedEntry = menuEntries.Count - 1;
                    }
                    Program.game.SE_PlayCursor();
                    return;
                }
                // カーソルを下に
                else if ((pad.repeat & (uint)BraveFen.AsPad.LSY.DOWN) != 0)
                {
                    // Moving down wraps past the last entry back to 0. With one entry this also
                    // leaves it at 0.
                    selectedEntry++;
                    if (selectedEntry >= menuEntries.Count)
                    {
                        selectedEntry = 0;
                    }
                    Program.game.SE_PlayCursor();
                    return;
                }

                // カーソルが左スティックの左を長押し
                else if (pad.lsx <= -0.5f)
                {
                    EntryLRepeatedPressed(this, playerIndex);
                    return;
                }
                // カーソルが左スティックの右を長押し
                else if (pad.lsx >= 0.5f)
                {
                    EntryRRepeatedPressed(this, playerIndex);
                    return;
                }

                // カーソルを左に
                else if ((pad.repeat & (uint)BraveFen.AsPad.LSX.LEFT) != 0)
                {
                    // The repeat path changes course whatever selectedEntry is, while the analog
                    // path above does so only when selectedEntry is 0.
                    CoursePrev();
                    Program.game.SE_PlayCursor();
                    return;
                }
                // カーソルを右に
                else if ((pad.repeat & (uint)BraveFen.AsPad.LSX.RIGHT) != 0)
                {
                    CourseNext();
                    Program.game.SE_PlayCursor();
                    return;
                }
            }
        }

        /// <summary>
        /// Local ranking: the parent is fetched before this screen exits so both can be closed. The
        /// new RankingScreen gets -1 as myRank, so it has no A key and no jump to the player's own
        /// row.
        /// </summary>
        private void MenuEntrySelectedX(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();

            // 元々存在していた画面を閉じる
            CourseSelectScreen courseSelectScreen = GetParentScreen();
            base.ExitScreen();
            courseSelectScreen.ExitScreen();
            // The course's localRanking list is handed to the ranking screen itself, not copied.
            base.ScreenManager.AddScreen(new RankingScreen(string.Format(DorvaBex.Main.Localization.Strings.Ranking_LocalRankingTitle, Program.game.editCourseDataAll[courseIndex].name), Program.game.editCourseDataAll[courseIndex].localRanking, -1), e.PlayerIndex);
        }

        private void MenuEntrySelectedY(object sender, PlayerIndexEventArgs e)
        {
            // Online ranking needs a Live sign-in with the online-session privilege. Without it,
            // an NG sound plays, an error box opens, and this screen and its parent stay open.
            if (!Program.game.currentGamer.IsSignedInToLive || !Program.game.currentGamer.Privileges.AllowOnlineSessions)
            {
                Program.game.SE_PlayNG();
                // プレイヤーがオンラインサービスでサインインしている（あなたのログイン中のユーザーのライブタブ「ログインするとオンラインでプレイする」）
                // プレイヤーは、オンラインサービスで共有する権限を持つ（「author - オンラインコントロールで遊ぶ」プレイヤーのプライバシー設定タブ）
                MessageBoxOKScreen messageBoxOkScreen = new MessageBoxOKScreen(DorvaBex.Main.Localization.Strings.ErrorGamerPrivilege);
                ScreenManager.AddScreen(messageBoxOkScreen, ControllingPlayer);
                return;
            }
            Program.game.SE_PlayOK();

            // 元々存在していた画面を閉じる
            CourseSelectScreen courseSelectScreen = GetParentScreen();
            base.ExitScreen();
            courseSelectScreen.ExitScreen();

            // P2P sharing update is stopped before the online list is handed over. This method
            // does not restart it.
            Program.game.StopP2PSharingUpdate();
            // myRank becomes the index of the first row whose name equals the current Gamertag, or
            // -1 if none does. For example, a Gamertag found at index 4 gives 4, which lets A on
            // the ranking screen jump to row 5.
            int nowPlayerIndex = -1;
            for (int i = 0; i < Program.game.editCourseDataAll[courseIndex].onlineRanking.Count; i++)
            {
                if (Program.game.editCourseDataAll[courseIndex].onlineRanking[i].name == Program.game.currentGamer.Gamertag)
                {
                    nowPlayerIndex = i;
                    break;
                }
            }
            base.ScreenManager.AddScreen(new RankingScreen(string.Format(DorvaBex.Main.Localization.Strings.Ranking_OnlineRankingTitle, Program.game.editCourseDataAll[courseIndex].name), Program.game.editCourseDataAll[courseIndex].onlineRanking, nowPlayerIndex), e.PlayerIndex);
        }

        // コースの評価を行う
        static private string[] textList = { "+3", "+2", "+1", "-1", "-2", "-3" };
        /// <summary>
        /// Parallel to textList: box choice i shows textList[i] and submits evaluationList[i]. For
        /// example, choice 3 shows "-1" and sends -1. There is no zero option. Both arrays must
        /// keep the same length and order as the six handlers wired in MenuEntrySelectedStart.
        /// </summary>
        static private int[] evaluationList = { 3, 2, 1, -1, -2, -3 };
        /// <summary>
        /// Opens the rating box with P2P sharing update paused. All six choice handlers and the
        /// cancel handler call StartP2PSharingUpdate, so each wired way out of the box resumes it.
        /// </summary>
        private void MenuEntrySelectedStart(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();
            Program.game.StopP2PSharingUpdate();

            // Indexing MenuEntries[0] to [5] relies on the box creating one entry per textList
            // item, in order.
            MessageBoxSelectScreen messageBoxScreen = new MessageBoxSelectScreen(textList);
            messageBoxScreen.MenuEntries[0].Selected += new EventHandler<PlayerIndexEventArgs>(MenuEntrySelectedEvaluation0);
            messageBoxScreen.MenuEntries[1].Selected += new EventHandler<PlayerIndexEventArgs>(MenuEntrySelectedEvaluation1);
            messageBoxScreen.MenuEntries[2].Selected += new EventHandler<PlayerIndexEventArgs>(MenuEntrySelectedEvaluation2);
            messageBoxScreen.MenuEntries[3].Selected += new EventHandler<PlayerIndexEventArgs>(MenuEntrySelectedEvaluation3);
            messageBoxScreen.MenuEntries[4].Selected += new EventHandler<PlayerIndexEventArgs>(MenuEntrySelectedEvaluation4);
            messageBoxScreen.MenuEntries[5].Selected += new EventHandler<PlayerIndexEventArgs>(MenuEntrySelectedEvaluation5);
            messageBoxScreen.Canceled += new EventHandler<PlayerIndexEventArgs>(MenuEntryCanceled);
            ScreenManager.AddScreen(messageBoxScreen, e.PlayerIndex);
        }
        /// <summary>
        /// Each wrapper only maps its fixed event to a choice index, because the event arguments
        /// carry the player, not the chosen row.
        /// </summary>
        private void MenuEntrySelectedEvaluation0(object sender, PlayerIndexEventArgs e)
        {
            MenuEntrySelectedEvaluation(0);
        }
        private void MenuEntrySelectedEvaluation1(object sender, PlayerIndexEventArgs e)
        {
            MenuEntrySelectedEvaluation(1);
        }
        private void MenuEntrySelectedEvaluation2(object sender, PlayerIndexEventArgs e)
        {
            MenuEntrySelectedEvaluation(2);
        }
        private void MenuEntrySelectedEvaluation3(object sender, PlayerIndexEventArgs e)
        {
            MenuEntrySelectedEvaluation(3);
        }
        private void MenuEntrySelectedEvaluation4(object sender, PlayerIndexEventArgs e)
        {
            MenuEntrySelectedEvaluation(4);
        }
        private void MenuEntrySelectedEvaluation5(object sender, PlayerIndexEventArgs e)
        {
            MenuEntrySelectedEvaluation(5);
        }
        /// <summary>
        /// Adds the current gamer's score for the chosen index to the course's evaluation, with
        /// EditEvaluationMax passed as the limit. It then records courseIndex in
        /// editCourseDataAllUpdateIndex and restarts sharing update, which undoes the stop in
        /// MenuEntrySelectedStart.
        /// </summary>
        private void MenuEntrySelectedEvaluation(int select)
        {
            Program.game.SE_PlayOK();
            Program.game.AddEvaluation(Program.game.editCourseDataAll[courseIndex].evaluation, Program.game.currentGamer.Gamertag, evaluationList[select], EditCourseData.EditEvaluationMax);
            Program.game.editCourseDataAllUpdateIndex.Add(courseIndex);
            Program.game.StartP2PSharingUpdate();
        }
        /// <summary>
        /// Cancel leaves the evaluation and update index untouched and only resumes sharing update.
        /// </summary>
        private void MenuEntryCanceled(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayCancel();
            Program.game.StartP2PSharingUpdate();
        }

        /// <summary>
        /// コースのデータを返す
        /// </summary>
        /// <returns></returns>
        public override GameMain.GameDataList.CourseData GetCouse()
        {
            // Builds a fresh CourseData from the selected edit course, tagged CourseListCreate.
            GameMain.GameDataList.CourseData courseData = new GameMain.GameDataList.CourseData();
            courseData.name = Program.game.editCourseDataAll[courseIndex].name;
            courseData.dataIndex = Program.game.editCourseDataAll[courseIndex].dataIndex;
            courseData.uniqueKey = Program.game.editCourseDataAll[courseIndex].uniqueKey;
            courseData.type = Map.CourseType.CourseListCreate;

            // The floor array is new, with the same length, and is filled slot by slot, so
            // resizing it or replacing its slots later leaves the stored course's array untouched.
            courseData.floorList = new EditCourseData.Floor[Program.game.editCourseDataAll[courseIndex].floorList.Length];
            for (int i = 0; i < Program.game.editCourseDataAll[courseIndex].floorList.Length; i++)
            {
                courseData.floorList[i] = Program.game.editCourseDataAll[courseIndex].floorList[i];
            }

            return courseData;
        }

        /// <summary>
        /// 「決定」を押した時の処理。
        /// </summary>
        /// <param name="playerIndex"></param>
        protected override void OnOK(Microsoft.Xna.Framework.PlayerIndex playerIndex)
        {
            CourseSelectScreen courseSelect = GetParentScreen();
            // The full version goes straight to the base OK. Trial mode plays an NG sound and asks
            // whether to open the marketplace instead.
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode == false)
            {
                base.OnOK(playerIndex);
                return;
            }

            Program.game.SE_PlayNG();
            // ダウンロード画面に遷移
            string message = DorvaBex.Main.Localization.Strings.ConfirmMarketplace;
            EventHandler<PlayerIndexEventArgs> OnAccepted = (sender, e) =>
            {
                // Any exception thrown by ShowMarketplace is caught here and reported with the
                // privilege error box, and an NG sound plays.
                try
                {
                    Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace(playerIndex);
                }
                catch
                {
                    Program.game.SE_PlayNG();
                    MessageBoxOKScreen messageBoxOkScreen = new MessageBoxOKScreen(DorvaBex.Main.Localization.Strings.ErrorGamerPrivilege);
                    ScreenManager.AddScreen(messageBoxOkScreen, playerIndex);
                }
            };
            MessageBoxYesNoScreen confirmMarketplaceMessageBox = new MessageBoxYesNoScreen(message, OnAccepted);
            ScreenManager.AddScreen(confirmMarketplaceMessageBox, playerIndex);
        }

        /// <summary>
        /// 「戻る」を押した時の処理。
        /// </summary>
        /// <param name="playerIndex"></param>
        protected override void OnCancel(Microsoft.Xna.Framework.PlayerIndex playerIndex)
        {
            CourseSelectScreen courseSelect = GetParentScreen();
            // Back behaves normally unless the game is a trial and the parent has a joinScreen.
            // Only in that case does the marketplace prompt replace leaving, so a trial with a
            // null joinScreen still backs out.
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode == false || courseSelect.joinScreen == null)
            {
                base.OnCancel(playerIndex);
                return;
            }

            Program.game.SE_PlayNG();
            // ダウンロード画面に遷移
            string message = DorvaBex.Main.Localization.Strings.ConfirmMarketplace;
            EventHandler<PlayerIndexEventArgs> OnAccepted = (sender, e) =>
            {
                try
                {
                    Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace(playerIndex);
                }
                catch
                {
                    Program.game.SE_PlayNG();
                    MessageBoxOKScreen messageBoxOkScreen = new MessageBoxOKScreen(DorvaBex.Main.Localization.Strings.ErrorGamerPrivilege);
                    ScreenManager.AddScreen(messageBoxOkScreen, playerIndex);
                }
            };
            MessageBoxYesNoScreen confirmMarketplaceMessageBox = new MessageBoxYesNoScreen(message, OnAccepted);
            ScreenManager.AddScreen(confirmMarketplaceMessageBox, playerIndex);
        }

        /// <summary>
        /// 左
        /// </summary>
        void EntryLRepeatedPressed(object sender, Microsoft.Xna.Framework.PlayerIndex e)
        {
            // Only the first entry changes course, which on this one-entry screen is always the
            // selected one.
            if (selectedEntry == 0)
            {
                // コースの変更
                Program.game.SE_PlayCursor();
                CoursePrev();
            }
        }

        /// <summary>
        /// 右
        /// </summary>
        void EntryRRepeatedPressed(object sender, Microsoft.Xna.Framework.PlayerIndex e)
        {
            if (selectedEntry == 0)
            {
                // コースの変更
                Program.game.SE_PlayCursor();
                CourseNext();
            }
        }

        /// <summary>
        /// 描画処理
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // The base menu is drawn first. The creator and rating block then uses its own
            // Begin/End batch on top of it.
            base.Draw(gameTime);
            Program.game.spriteBatch.Begin();

            // コースの作成者の描画
            // 影を描画する
            string creatorText = DorvaBex.Main.Localization.Strings.Property_Designer;
            Microsoft.Xna.Framework.Graphics.SpriteFont creatorFont = this.ScreenManager.FontMenu;
            // Half the measured size is used as the origin, so the text is centred on the
            // position, and the 1.5 scale grows around that centre. For example, a 100-pixel-wide
            // string gets origin X 50 and stays centred on viewport width / 2.
            Microsoft.Xna.Framework.Vector2 creatorFontSize = this.ScreenManager.FontMenu.MeasureString(creatorText) / 2;
            float creatorTextScale = 1.5f;
            Microsoft.Xna.Framework.Vector2 creatorPosition = new Microsoft.Xna.Framework.Vector2(Program.game.viewport.Width / 2, 320);
            Microsoft.Xna.Framework.Color creatorColor = Microsoft.Xna.Framework.Color.White * TransitionAlpha;
            // An outline is made by four white copies offset one pixel left, right, up and down.
            // The OrangeRed copy is drawn last, on top. Every colour is multiplied by
            // TransitionAlpha so the text fades with the screen.
            Program.game.spriteBatch.DrawString(creatorFont, creatorText, new Microsoft.Xna.Framework.Vector2(creatorPosition.X - 1, creatorPosition.Y), creatorColor, 0, creatorFontSize, creatorTextScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(creatorFont, creatorText, new Microsoft.Xna.Framework.Vector2(creatorPosition.X + 1, creatorPosition.Y), creatorColor, 0, creatorFontSize, creatorTextScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(creatorFont, creatorText, new Microsoft.Xna.Framework.Vector2(creatorPosition.X, creatorPosition.Y - 1), creatorColor, 0, creatorFontSize, creatorTextScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(creatorFont, creatorText, new Microsoft.Xna.Framework.Vector2(creatorPosition.X, creatorPosition.Y + 1), creatorColor, 0, creatorFontSize, creatorTextScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(creatorFont, creatorText, creatorPosition, Microsoft.Xna.Framework.Color.OrangeRed * TransitionAlpha, 0, creatorFontSize, creatorTextScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);

            // コース作成者の描画
            if (!string.IsNullOrEmpty(Program.game.editCourseDataAll[courseIndex].creatorName))
            {
                Microsoft.Xna.Framework.Graphics.SpriteFont selectFont = this.ScreenManager.FontMenu;
                Microsoft.Xna.Framework.Vector2 selectFontSize = this.ScreenManager.FontMenu.MeasureString(Program.game.editCourseDataAll[courseIndex].creatorName) / 2;
                float selectTextScale = 1f;
                Microsoft.Xna.Framework.Vector2 selectPosition = new Microsoft.Xna.Framework.Vector2(Program.game.viewport.Width / 2, 360);
                Program.game.spriteBatch.DrawString(selectFont, Program.game.editCourseDataAll[courseIndex].creatorName, selectPosition, Microsoft.Xna.Framework.Color.WhiteSmoke * TransitionAlpha, 0, selectFontSize, selectTextScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);
            }

            // コースの評価
            // 見出しの描画
            string infoText = DorvaBex.Main.Localization.Strings.Property_Evaluation;
            Microsoft.Xna.Framework.Graphics.SpriteFont infoFont = this.ScreenManager.FontMenu;
            Microsoft.Xna.Framework.Vector2 infoFontSize = this.ScreenManager.FontMenu.MeasureString(infoText) / 2;
            float infoTextScale = 1.5f;
            // The rating heading sits at y 430, with the total drawn below it at 470. It uses the
            // same one-pixel outline as the designer heading.
            Microsoft.Xna.Framework.Vector2 infoPosition = new Microsoft.Xna.Framework.Vector2(Program.game.viewport.Width / 2, 430);
            Microsoft.Xna.Framework.Color infoColor = Microsoft.Xna.Framework.Color.White * TransitionAlpha;
            Program.game.spriteBatch.DrawString(infoFont, infoText, new Microsoft.Xna.Framework.Vector2(infoPosition.X - 1, infoPosition.Y), infoColor, 0, infoFontSize, infoTextScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(infoFont, infoText, new Microsoft.Xna.Framework.Vector2(infoPosition.X + 1, infoPosition.Y), infoColor, 0, infoFontSize, infoTextScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(infoFont, infoText, new Microsoft.Xna.Framework.Vector2(infoPosition.X, infoPosition.Y - 1), infoColor, 0, infoFontSize, infoTextScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(infoFont, infoText, new Microsoft.Xna.Framework.Vector2(infoPosition.X, infoPosition.Y + 1), infoColor, 0, infoFontSize, infoTextScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(infoFont, infoText, infoPosition, Microsoft.Xna.Framework.Color.OrangeRed * TransitionAlpha, 0, infoFontSize, infoTextScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);

            // 評価の描画
            string evaluationText = Program.game.editCourseDataAll[courseIndex].GetEvaluationTotalString();
            Microsoft.Xna.Framework.Graphics.SpriteFont evaluationFont = this.ScreenManager.FontMenu;
            Microsoft.Xna.Framework.Vector2 evaluationFontSize = this.ScreenManager.FontMenu.MeasureString(evaluationText) / 2;
            float evaluationTextScale = 1f;
            Microsoft.Xna.Framework.Vector2 evaluationPosition = new Microsoft.Xna.Framework.Vector2(Program.game.viewport.Width / 2, 470);
            Program.game.spriteBatch.DrawString(evaluationFont, evaluationText, evaluationPosition, Microsoft.Xna.Framework.Color.WhiteSmoke * TransitionAlpha, 0, evaluationFontSize, evaluationTextScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);

            Program.game.spriteBatch.End();
        }
    }

    /// <summary>
    /// コース選択画面で使用するメニューエントリー
    /// </summary>
    class CourseSelectMenuEntry : MenuEntry
    {
        /// <summary>
        /// iconEnable turns the pulsing new icon on. timeSecond is the phase of the pulse.
        /// </summary>
        protected bool iconEnable;
        protected float timeSecond;
        protected Microsoft.Xna.Framework.Graphics.Texture2D newIconTexture;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public CourseSelectMenuEntry(string text, bool iconEnable)
            : this(text, null, iconEnable)
        {
        }
        public CourseSelectMenuEntry(string text, string textSub, bool iconEnable)
            : base(text, textSub)
        {
            this.iconEnable = iconEnable;
            timeSecond = 0.0f;

            // Each entry loads the icon through the content manager, which in XNA returns the
            // cached instance for an asset name that is already loaded.
            newIconTexture = Program.game.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Common/NewIcon");
        }

        public override void Update(BraveFen.GameScreen screen, bool isSelected, Microsoft.Xna.Framework.GameTime gameTime)
        {
            base.Update(screen, isSelected, gameTime);
            // The phase advances a fixed 0.3 per Update call, so the pulse speed follows the call
            // rate, not elapsed time.
            timeSecond += 0.3f;
        }

        /// <summary>
        /// エントリーを描画。
        /// </summary>
        public override void Draw(BraveFen.GameScreen screen, bool isSelected, float alpha, Microsoft.Xna.Framework.GameTime gameTime)
        {
            base.Draw(screen, isSelected, alpha, gameTime);

            if (iconEnable)
            {
                Microsoft.Xna.Framework.Rectangle rectangle = GetRectangle(screen);
                Microsoft.Xna.Framework.Vector2 iconSize = new Microsoft.Xna.Framework.Vector2(newIconTexture.Width / 2, newIconTexture.Height / 2);
                // Y ends up as rectangle.Y - rectangle.Height + half the icon height, and the
                // half-size origin centres the icon on that point. The computed X is then
                // overridden to a fixed 640.
                Microsoft.Xna.Framework.Vector2 iconPosition = new Microsoft.Xna.Framework.Vector2((rectangle.X + rectangle.Width / 2) - newIconTexture.Width / 2, rectangle.Y - rectangle.Height);
                iconPosition += iconSize;
                iconPosition.X = 640;
                // sin is mapped from -1..1 into 0..1, so the scale ranges from 1.0 to 1.1. For
                // example, sin = 0 gives 0.5 and a scale of 1.05.
                float icons = ((float)System.Math.Sin(timeSecond) + 1) / 2f;
                float iconScale = 1.0f + 0.1f * icons;
                Program.game.spriteBatch.Draw(newIconTexture, iconPosition, null, Microsoft.Xna.Framework.Color.White * (screen.TransitionAlpha * alpha), 0, iconSize, iconScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.0f);
            }
        }
    }

    /// <summary>
    /// コースセレクト用ランキングスクリーン
    /// </summary>
    class RankingScreen : MenuScreen
    {
        protected int myRank;           // 自分の順位のインデックス（無い場合は -1）

        public RankingScreen(string title, List<SystemData.RankingList.Ranking> ranking, int myRank)
            : base(title)
        {
            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
            // The frame is inset 128 pixels on the left and right, 80 at the top and 128 at the
            // bottom, since height - 208 = 80 + 128.
            FrameRectangle = new Microsoft.Xna.Framework.Rectangle(Program.game.viewport.X + 128, Program.game.viewport.Y + 80, Program.game.viewport.Width - 256, Program.game.viewport.Height - 208);
            // The scroll marker sits at 88% of the viewport width, truncated. For example, a width
            // of 1280 gives 1126.
            MenuScrollPosX = (int)((float)Program.game.viewport.Width * 0.88f); 

            this.myRank = myRank;

            MenuEntry[] menuEntrys;
            if (ranking != null)
            {
                // The length is the larger of menuScrollSepalate and the record count. Real rows
                // come first and placeholder rows fill the rest. For example, if
                // menuScrollSepalate were 10 with 3 records, rows 1-3 are real and rows 4-10 are
                // unknown. A longer list gets no placeholders.
                menuEntrys = new MenuEntry[Math.Max(menuScrollSepalate, ranking.Count)];
                for (int i = 0; i < ranking.Count; i++)
                {
                    // Ranks are shown 1-based, followed by the name, with the time in the sub
                    // text.
                    menuEntrys[i] = new MenuEntry(string.Format("{0}. ", 1 + i) + ranking[i].name, GetTime(ranking[i].timeTick));
                }
                for (int i = ranking.Count; i < menuScrollSepalate; i++)
                {
                    menuEntrys[i] = new MenuEntry(string.Format("{0}. ", 1 + i) + DorvaBex.Main.Localization.Strings.Ranking_UnknownName, DorvaBex.Main.Localization.Strings.Ranking_UnknownTime);
                }
            }
            else
            {
                // A null list shows only placeholder rows, menuScrollSepalate of them.
                menuEntrys = new MenuEntry[menuScrollSepalate];
                for (int i = 0; i < menuScrollSepalate; i++)
                {
                    menuEntrys[i] = new MenuEntry(string.Format("{0}. ", 1 + i) + DorvaBex.Main.Localization.Strings.Ranking_UnknownName, DorvaBex.Main.Localization.Strings.Ranking_UnknownTime);
                }
            }

            // メニュー説明の作成
            MenuEntry.KeyInfoData.Buttom[] bottom = { MenuEntry.KeyInfoData.Buttom.LB, MenuEntry.KeyInfoData.Buttom.RB };
            // Every row gets the same key help and handlers, so the keys work wherever the cursor
            // is. A and its jump handler are added only when myRank is 0 or more.
            for (int i = 0; i < menuEntrys.Length; i++)
            {
                menuEntrys[i].Arrangement = 4;
                menuEntrys[i].PositionX = -280;
                menuEntrys[i].PositionXSub = 160;
                menuEntrys[i].keyInfoData.Clear();
                menuEntrys[i].keyInfoData.Add(new MenuEntry.KeyInfoData(bottom, DorvaBex.Main.Localization.Strings.Ranking_CursorScroll));
                if(myRank >= 0)
                {
                    menuEntrys[i].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.A, DorvaBex.Main.Localization.Strings.Ranking_MyBestScore));
                }
                menuEntrys[i].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, DorvaBex.Main.Localization.Strings.Common_Back));
                if (myRank >= 0)
                {
                    menuEntrys[i].Selected += new EventHandler<PlayerIndexEventArgs>(MenuEntrySelected);
                }
                menuEntrys[i].SelectedLB += new EventHandler<PlayerIndexEventArgs>(MenuEntrySelectedLB);
                menuEntrys[i].SelectedRB += new EventHandler<PlayerIndexEventArgs>(MenuEntrySelectedRB);
            }

            // メニュ-のセッティング
            foreach (MenuEntry menuEntry in menuEntrys)
            {
                MenuEntries.Add(menuEntry);
            }
        }

        /// <summary>
        /// 「戻る」を押した時の処理。
        /// </summary>
        /// <param name="playerIndex"></param>
        protected override void OnCancel(Microsoft.Xna.Framework.PlayerIndex playerIndex)
        {
            base.OnCancel(playerIndex);
            // Back pushes a new CourseSelectScreen(null), because the X and Y handlers closed the
            // course select screen that opened this one.
            ScreenManager.AddScreen(new CourseSelectScreen(null), playerIndex);
        }
        protected void MenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // 自分の順位へカーソルを移動する
            if (SelectEntrySet(myRank, e.PlayerIndex))
            {
                Program.game.SE_PlayCursor();
            }
        }
        protected void MenuEntrySelectedLB(object sender, PlayerIndexEventArgs e)
        {
            // カーソルを上へスキップする
            if (SelectEntrySkip(-100, e.PlayerIndex))
            {
                Program.game.SE_PlayCursor();
            }
            else
            {
                Program.game.SE_PlayNG();
            }
        }
        protected void MenuEntrySelectedRB(object sender, PlayerIndexEventArgs e)
        {
            // カーソルを下へスキップする
            if (SelectEntrySkip(100, e.PlayerIndex))
            {
                Program.game.SE_PlayCursor();
            }
            else
            {
                Program.game.SE_PlayNG();
            }
        }

        /// <summary>
        /// Formats ticks as mm:ss.fff using only the Minutes component, so hours are dropped. For
        /// example, 754,560,000 ticks (75.456 s) gives "01:15.456", and 1 h 2 min 3.456 s gives
        /// "02:03.456".
        /// </summary>
        protected string GetTime(long timeTick)
        {
            TimeSpan timeSpan = TimeSpan.FromTicks(timeTick);
            string text = "";
            text += timeSpan.Minutes.ToString("D2");
            text += ":";
            text += timeSpan.Seconds.ToString("D2");
            text += ".";
            text += timeSpan.Milliseconds.ToString("D3");
            return text;
        }
    }
}
