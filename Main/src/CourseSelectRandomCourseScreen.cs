/*
 * Builds the random-course page of course selection, where the player sets a course length, a
 * speed range and four floor-type percentages, and can randomize all of them. The constructor
 * fills the menu from systemData, so the page opens showing the last settings. Left/right input on
 * entry 0 changes the course; on the other rows it goes to EntryAnyAdd, which changes one
 * systemData field and refreshes that row. EntryRandomPressed rewrites all of the fields and
 * refreshes all of the rows. GetCouse later reads the same systemData fields, so all of these
 * edits reach the course without a separate save step.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BraveFen;
namespace Main
{
 namespace Game01
 {
 	/// <summary>
 	/// コース選択クラス / ランダムコースメニュー
 	/// </summary>
 	class CourseSelectRandomCourseScreen : CourseSelectManuBaseScreen
 	{
 		/// <summary>
 		/// ランダムで作られた床の数の開始index
 		/// </summary>
 		private const int RandomBeginIndex = 4;
 		/// <summary>
 		/// ランダムで作られた床の数の終了index
 		/// </summary>
 		private const int RandomEndIndex = 8;

 		/// <summary>
 		/// インスタンスを初期化する
 		/// </summary>
 		public CourseSelectRandomCourseScreen() : base()
 		{
 			// The array order fixes the menu indices used below: 0 is the course title, 1 is
 			// length, 2 and 3 are speed min and max, 4 to 7 are the percentages in
 			// RadomCreateParamType order, and 8 is the randomize command.
 			MenuEntry[] createMenuEntries = {
				new MenuEntry("", DorvaBex.Main.Localization.Strings.CourseSelect_RandomCourse),
				new MenuEntry(DorvaBex.Main.Localization.Strings.CourseSelect_CourseLength, Program.game.systemData.floorCapacityLength.ToString()),
 				new MenuEntry(DorvaBex.Main.Localization.Strings.CourseSelect_CourseBaseSpeedMin, Program.game.systemData.floorEditBaseSpeedMin.ToString("F2")),
 				new MenuEntry(DorvaBex.Main.Localization.Strings.CourseSelect_CourseBaseSpeedMax, Program.game.systemData.floorEditBaseSpeedMax.ToString("F2")),
				new MenuEntry(DorvaBex.Main.Localization.Strings.CourseSelect_FixedFloor, Program.game.systemData.randomParam[(int)Map.RadomCreateParamType.Fixed] + "%"),
				new MenuEntry(DorvaBex.Main.Localization.Strings.CourseSelect_TravelatorFloor, Program.game.systemData.randomParam[(int)Map.RadomCreateParamType.Travelator] + "%"),
				new MenuEntry(DorvaBex.Main.Localization.Strings.CourseSelect_ElevatorFloor, Program.game.systemData.randomParam[(int)Map.RadomCreateParamType.Elevator] + "%"),
				new MenuEntry(DorvaBex.Main.Localization.Strings.CourseSelect_SpecialFloor, Program.game.systemData.randomParam[(int)Map.RadomCreateParamType.Special] + "%"),
				new MenuEntry(DorvaBex.Main.Localization.Strings.CourseSelect_Random)
			
			};
			// Confirming entry 0 starts the course with OnOK, and entry 8 runs the randomizer;
			// entries 1 to 7 are changed only through the left/right handlers.
			createMenuEntries[0].Selected += OnOK;
			createMenuEntries[8].Selected += EntryRandomPressed;
 			
			// The title row shows no range, and these strings only fill its min/max slots.
			createMenuEntries[0].SubNumMin = "Dummy";
			createMenuEntries[0].SubNumMax = "Dummy";

			// Each value row uses the same layout. SubNumMin and SubNumMax are display strings for
			// the row's limits, and the button hint is reduced to B/Back.
			createMenuEntries[1].Arrangement = 6;
			createMenuEntries[1].PositionX =  -200;
			createMenuEntries[1].PositionXSub = 160;
			// The length row shows the same Map.FloorCapacity bounds that EntryAnyAdd clamps to.
			createMenuEntries[1].SubNumMin = Map.FloorCapacityMin.ToString();
			createMenuEntries[1].SubNumMax = Map.FloorCapacityMax.ToString();
			createMenuEntries[1].keyInfoData.Clear();
			createMenuEntries[1].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, DorvaBex.Main.Localization.Strings.Common_Back));
			createMenuEntries[2].Arrangement = 6;
			createMenuEntries[2].PositionX =  -200;
			createMenuEntries[2].PositionXSub = 160;
			// Both speed rows show the same range, because EntryAnyAdd clamps min and max to the
			// same Map.FloorBaseSpeed bounds.
			createMenuEntries[2].SubNumMin = Map.FloorBaseSpeedMin.ToString("F2");
			createMenuEntries[2].SubNumMax = Map.FloorBaseSpeedMax.ToString("F2");
			createMenuEntries[2].keyInfoData.Clear();
			createMenuEntries[2].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, DorvaBex.Main.Localization.Strings.Common_Back));
			createMenuEntries[3].Arrangement = 6;
			createMenuEntries[3].PositionX =  -200;
			createMenuEntries[3].PositionXSub = 160;
			createMenuEntries[3].SubNumMin = Map.FloorBaseSpeedMin.ToString("F2");
			createMenuEntries[3].SubNumMax = Map.FloorBaseSpeedMax.ToString("F2");
			createMenuEntries[3].keyInfoData.Clear();
			createMenuEntries[3].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, DorvaBex.Main.Localization.Strings.Common_Back));
			// Covers entries 4 to 7, the four percentage rows, which EntryAnyAdd clamps to 0 to
			// 100.
			for (int i = RandomBeginIndex; i < RandomEndIndex; i++)
			{
				createMenuEntries[i].Arrangement = 6;
				createMenuEntries[i].PositionX =  -200;
				createMenuEntries[i].PositionXSub =  160;
				createMenuEntries[i].SubNumMin = "0%";
				createMenuEntries[i].SubNumMax = "100%";
				createMenuEntries[i].keyInfoData.Clear();
				createMenuEntries[i].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, DorvaBex.Main.Localization.Strings.Common_Back));
			}

 			// Entries are added in array order, so MenuEntries indices match the selectedEntry
 			// values tested in the handlers.
 			foreach(MenuEntry entry in createMenuEntries)
 			{
 				this.MenuEntries.Add(entry);
 			}

 			// リピートした場合
            this.LRepeated += this.EntryLRepeatedPressed;
            // Repeated shoulder presses and left-stick pushes share the same two handlers, so
            // either input steps the value in the same way.
            this.RRepeated += this.EntryRRepeatedPressed;
            this.LLStick += this.EntryLRepeatedPressed;
            this.RLStick += this.EntryRRepeatedPressed;

            // Places the menu's scroll position at 72% of the viewport width.
            this.MenuScrollPosX = (int)(Program.game.viewport.Width * 0.72f);
 		}

        /// <summary>
        /// ランダム編集内容が選択された
        /// </summary>
        /// <remarks>
        /// 各種パラメータをランダムに設定する
        /// </remarks>
        void EntryRandomPressed(object sender, PlayerIndexEventArgs e)
        {
            // In trial mode the randomizer changes nothing and instead offers the marketplace, in
            // the same way as EntryAnyAdd.
            if (!Guide.IsTrialMode)
            {
                Program.game.SE_PlayOK();
                var random = new System.Random();

                // A new array replaces the old one, so any percentage slot that the next loop does
                // not fill starts at 0.
                Program.game.systemData.randomParam = new int[(int)Map.RadomCreateParamType.TypeMax];
                // The upper bound is Special inclusive. The refresh loop below runs up to TypeMax, and
                // it also writes into menu entries i + 4.
                for (int i = 0; i <= (int)Map.RadomCreateParamType.Special; i++)
                {
                    // 0%-50%
                    Program.game.systemData.randomParam[i] = (int)(random.NextDouble() * 0.5 * 100);
                }
                // 階段の長さは範囲が広いため
                var length = (float)random.NextDouble();
                // The ease curve 1 - cos(πx/2) pushes draws toward 0. For example, x = 0.5 gives 1
                // - 0.707 ≈ 0.29 of the range, so short courses come up more often than long ones.
                length = (float)(1 - Math.Cos(MathHelper.PiOver2 * length));
                // The integer cast truncates the result, so the length lands between
                // FloorCapacityMin and just under FloorCapacityMax.
                Program.game.systemData.floorCapacityLength = (int)(Map.FloorCapacityMin + (Map.FloorCapacityMax - Map.FloorCapacityMin) * length);
                // 10で割り切れる数字にする
                Program.game.systemData.floorCapacityLength = (Program.game.systemData.floorCapacityLength / 10) * 10;
                // 階段の速さは大小関係がでるように
                var buf = (float)random.NextDouble();
                // Two independent draws are taken, one for each end of the speed range.
                var buf2 = (float)random.NextDouble();
                // Swapping makes buf ≤ buf2. The ease curve rises steadily on 0 to 1, so after
                // easing and mapping the minimum speed cannot be larger than the maximum.
                if (buf > buf2)
                {
                    var temp = buf;
                    buf = buf2;
                    buf2 = temp;
                }
                // Uses the same easing as the length, so lower speeds are favored.
                buf = (float)(1 - Math.Cos(MathHelper.PiOver2 * buf));
                // The minimum maps the eased draw linearly onto
                // FloorBaseSpeedMin..FloorBaseSpeedMax.
                Program.game.systemData.floorEditBaseSpeedMin = (Map.FloorBaseSpeedMin + (Map.FloorBaseSpeedMax - Map.FloorBaseSpeedMin) * (buf));
                // buf2 is eased with the same curve before it is mapped below.
                buf2 = (float)(1 - Math.Cos(MathHelper.PiOver2 * buf2));
                // The maximum takes the minimum's mapping, so the larger draw never gives the
                // smaller speed.
                Program.game.systemData.floorEditBaseSpeedMax = (Map.FloorBaseSpeedMin + (Map.FloorBaseSpeedMax - Map.FloorBaseSpeedMin) * (buf2));

                // After the random values are written, the menu text is rebuilt so the rows show
                // them; the speeds use two decimals, the same format as the constructor.
                this.MenuEntries[1].TextSub = Program.game.systemData.floorCapacityLength.ToString();
                this.MenuEntries[2].TextSub = Program.game.systemData.floorEditBaseSpeedMin.ToString("F2");
                this.MenuEntries[3].TextSub = Program.game.systemData.floorEditBaseSpeedMax.ToString("F2");
                // Percentage row i is menu entry i + RandomBeginIndex, so parameter 0 (Fixed)
                // appears on entry 4.
                for (int i = 0; i < (int)Map.RadomCreateParamType.TypeMax; i++)
                {
                    this.MenuEntries[i + RandomBeginIndex].TextSub = Program.game.systemData.randomParam[i] + "%";
                }
            }
            else
            {
                //選択音
                Program.game.SE_PlayNG();
                var message = DorvaBex.Main.Localization.Strings.ConfirmMarketplace;
                // Runs only if the player chooses Yes. It uses the outer e.PlayerIndex, not the
                // dialog's b argument.
                EventHandler<PlayerIndexEventArgs> onConfirmShowMarketPlace = delegate(Object a, PlayerIndexEventArgs b)
                {
                    // Any exception from ShowMarketplace is caught here and shown as a privilege
                    // error instead of reaching the game loop.
                    try
                    {
                        Guide.ShowMarketplace(e.PlayerIndex);
                    }
                    catch
                    {   //  無料起動でFullVersion起動の時は受け取らないので、エラー表示
                        Program.game.SE_PlayNG();
                        // Passes null, so the OK box has no follow-up action.
                        var messageBox = new MessageBoxOKScreen(DorvaBex.Main.Localization.Strings.ErrorGamerPrivilege, null);
                        ScreenManager.AddScreen(messageBox, e.PlayerIndex);
                    }
                };
                // The confirmation box is pushed onto the screen stack on top of this menu for the
                // same player.
                var confirmShowMarketPlaceBox = new MessageBoxYesNoScreen(message, onConfirmShowMarketPlace);
                ScreenManager.AddScreen(confirmShowMarketPlaceBox, e.PlayerIndex);
            }
        }

 		/// <summary>
 		/// 前のコースに切り替える、または数値を減らす
 		/// </summary>
		/// <param name="e">プレイヤー</param>
 		void EntryLRepeatedPressed(object sender, PlayerIndexEventArgs e)
 		{
            // On the title row, left moves to the previous course; on every other row it lowers
            // the selected value by one step.
            if (this.selectedEntry == 0)
 			{
 				// Plays the cursor sound before switching courses.
 				Program.game.SE_PlayCursor();
 				this.CoursePrev();
 			}
 			else
 			{
 				// A move of -1 is scaled inside EntryAnyAdd: -10 for length, -0.01 for speed and
 				// -1 for a percentage.
 				this.EntryAnyAdd(-1, e);
 			}
 		}

 		/// <summary>
 		/// 次のコースに切り替える、または数値を増やす
 		/// </summary>
		/// <param name="e">プレイヤー</param>
 		void EntryRRepeatedPressed(object sender, PlayerIndexEventArgs e)
 		{
            // The mirror of EntryLRepeatedPressed: on the title row it moves to the next course,
            // otherwise it raises the value.
            if (this.selectedEntry == 0)
 			{
 				Program.game.SE_PlayCursor();
 				// Moves to the next course.
 				this.CourseNext();
 			}
 			else
 			{
 				// A move of +1 is scaled in EntryAnyAdd in the same way.
 				this.EntryAnyAdd(1, e);
 			}
 		}
 			
 		/// <summary>
 		/// 数値を増減させる
 		/// </summary>
 		/// <param name="move">値</param>
		/// <param name="e">プレイヤー</param>
 		private void EntryAnyAdd(int move, PlayerIndexEventArgs e)
 		{
            // The same trial-mode check as the randomizer, so no value can change outside the full
            // version.
            if (!Guide.IsTrialMode)
            {
                // 階段の長さ
                if (selectedEntry == 1)
                {
                    // The old value is kept so the sound can show whether the clamp blocked the
                    // change.
                    var oldBuf = Program.game.systemData.floorCapacityLength; ;
                    //移動量
                    var addMove = 10.0f * move;
                    //設定
                    Program.game.systemData.floorCapacityLength = (int)MathHelper.Clamp(((float)Program.game.systemData.floorCapacityLength + addMove), Map.FloorCapacityMin, Map.FloorCapacityMax);
                    // At a limit the clamp returns the old value and the NG sound plays. For
                    // example, at FloorCapacityMax a further +10 clamps back to Max.
                    if (oldBuf != Program.game.systemData.floorCapacityLength)
                    {
                        // SE
                        Program.game.SE_PlayCursor();
                    }
                    else
                    {
                        // NG sound when the length is already at its limit.
                        Program.game.SE_PlayNG();
                    }
                    //値反映
                    MenuEntries[selectedEntry].TextSub = (Program.game.systemData.floorCapacityLength).ToString();

                }

                // 階段の速さMin
                else if (selectedEntry == 2)
                {
                    // Speed changes in steps of 0.01 within Map.FloorBaseSpeedMin to
                    // Map.FloorBaseSpeedMax.
                    var oldBuf = Program.game.systemData.floorEditBaseSpeedMin;
                    //移動量
                    float addMove = (move * 0.01f);
                    //設定
                    Program.game.systemData.floorEditBaseSpeedMin = MathHelper.Clamp((Program.game.systemData.floorEditBaseSpeedMin + addMove), Map.FloorBaseSpeedMin, Map.FloorBaseSpeedMax);
                    // The old and new floats are compared exactly; a clamped result equals the old
                    // value, so a step at a limit plays NG.
                    if (oldBuf != Program.game.systemData.floorEditBaseSpeedMin)
                    {
                        // SE
                        Program.game.SE_PlayCursor();
                    }
                    else
                    {
                        // NG sound when the minimum speed did not change.
                        Program.game.SE_PlayNG();
                    }
                    //値反映
                    MenuEntries[selectedEntry].TextSub = (Program.game.systemData.floorEditBaseSpeedMin).ToString("F2");
                    //Maxより大きかったら
                    if (Program.game.systemData.floorEditBaseSpeedMin > Program.game.systemData.floorEditBaseSpeedMax)
                    {
                        // Raising the minimum above the maximum pushes the maximum up with it, so
                        // min ≤ max still holds. Row 3 is refreshed because it changed too.
                        Program.game.systemData.floorEditBaseSpeedMax = Program.game.systemData.floorEditBaseSpeedMin;
                        // Refreshes row 3 with the raised maximum.
                        MenuEntries[3].TextSub = (Program.game.systemData.floorEditBaseSpeedMax).ToString("F2");
                    }
                }

                // 階段の速さMax
                else if (selectedEntry == 3)
                {
                    // The mirror of the minimum case, clamped to the same speed bounds.
                    var oldBuf = Program.game.systemData.floorEditBaseSpeedMax;
                    //移動量
                    float addMove = (move * 0.01f);
                    //設定
                    Program.game.systemData.floorEditBaseSpeedMax = MathHelper.Clamp((Program.game.systemData.floorEditBaseSpeedMax + addMove), Map.FloorBaseSpeedMin, Map.FloorBaseSpeedMax);
                    // Same exact comparison as the minimum speed: an unchanged value means the
                    // clamp hit a limit.
                    if (oldBuf != Program.game.systemData.floorEditBaseSpeedMax)
                    {
                        // SE
                        Program.game.SE_PlayCursor();
                    }
                    else
                    {
                        // NG sound when the maximum speed did not change.
                        Program.game.SE_PlayNG();
                    }
                    //値反映
                    MenuEntries[selectedEntry].TextSub = (Program.game.systemData.floorEditBaseSpeedMax).ToString("F2");
                    //Minより小さかったら
                    if (Program.game.systemData.floorEditBaseSpeedMax < Program.game.systemData.floorEditBaseSpeedMin)
                    {
                        // Lowering the maximum below the minimum pulls the minimum down with it,
                        // keeping min ≤ max.
                        Program.game.systemData.floorEditBaseSpeedMin = Program.game.systemData.floorEditBaseSpeedMax;
                        // Refreshes row 2 with the lowered minimum.
                        MenuEntries[2].TextSub = (Program.game.systemData.floorEditBaseSpeedMin).ToString("F2");
                    }
                }

                // 床の数
                else if (RandomBeginIndex <= selectedEntry && selectedEntry < RandomEndIndex)
                {
                    //移動量
                    var addMove = (1 * move);

                    // Entry 4 minus RandomBeginIndex gives 0, which is the Fixed type. Only the
                    // four listed types change a value, and any other index does nothing.
                    switch ((Map.RadomCreateParamType)(selectedEntry - RandomBeginIndex))
                    {
                        case Map.RadomCreateParamType.Fixed:
                        case Map.RadomCreateParamType.Travelator:
                        case Map.RadomCreateParamType.Elevator:
                        case Map.RadomCreateParamType.Special:
                            {
                                // The same offset is used as the array index into randomParam.
                                int index = selectedEntry - RandomBeginIndex;
                                var oldBuf = Program.game.systemData.randomParam[index];
                                //設定
                                Program.game.systemData.randomParam[index] = (int)(MathHelper.Clamp(Program.game.systemData.randomParam[index] + addMove, 0, 100));
                                if (oldBuf != Program.game.systemData.randomParam[index])
                                {
                                    // SE
                                    Program.game.SE_PlayCursor();
                                }
                                else
                                {
                                    // NG sound when the percentage is already at 0 or 100.
                                    Program.game.SE_PlayNG();
                                }
                                //値反映
                                MenuEntries[selectedEntry].TextSub = Program.game.systemData.randomParam[index] + "%";
                            }
                            // Every case listed above shares this block.
                            break;
                    }
                }
            }
            else
            {
                //選択音
                Program.game.SE_PlayNG();
                // A copy of the trial-mode marketplace prompt from EntryRandomPressed, opened when
                // a value is changed during the trial.
                var message = DorvaBex.Main.Localization.Strings.ConfirmMarketplace;
                // Yes opens the marketplace for the outer e.PlayerIndex.
                EventHandler<PlayerIndexEventArgs> onConfirmShowMarketPlace = delegate(Object a, PlayerIndexEventArgs b)
                {
                    try
                    {
                        // Opens the marketplace for the player who pressed the button.
                        Guide.ShowMarketplace(e.PlayerIndex);
                    }
                    catch
                    {   //  無料起動でFullVersion起動の時は受け取らないので、エラー表示
                        // A failed marketplace call gets the NG sound and an error box instead.
                        Program.game.SE_PlayNG();
                        var messageBox = new MessageBoxOKScreen(DorvaBex.Main.Localization.Strings.ErrorGamerPrivilege, null);
                        // The error box is pushed for the same player as the prompt.
                        ScreenManager.AddScreen(messageBox, e.PlayerIndex);
                    }
                }; var confirmShowMarketPlaceBox = new MessageBoxYesNoScreen(message, onConfirmShowMarketPlace);
                // Pushes the Yes/No prompt above this menu.
                ScreenManager.AddScreen(confirmShowMarketPlaceBox, e.PlayerIndex);
            }
 	    }

		/// <summary>
		/// コース情報を取得する
		/// </summary>
		public override GameMain.GameDataList.CourseData GetCouse()
		{
			// ランダム生成のパラメータを集める
			var couseData = new GameMain.GameDataList.CourseData();
			// 基本情報はDitailと同じ
			couseData.name = DorvaBex.Main.Localization.Strings.CourseSelect_RandomCourse;
			// A dataIndex of -1 and a uniqueKey of 0 mark this course as generated rather than one
			// stored in the data list; type RandomCreate tells the game to build it from the
			// values below.
			couseData.dataIndex = -1;
			couseData.uniqueKey = 0;
			couseData.type = Map.CourseType.RandomCreate;
			// パラメータ
			couseData.randomParam = Program.game.systemData.randomParam;
			// These are the current systemData values, so whatever the menu or the randomizer last
			// set is what the course is built with.
			couseData.floorCapacityLength = Program.game.systemData.floorCapacityLength;
			couseData.floorEditBaseSpeedMin = Program.game.systemData.floorEditBaseSpeedMin;
			couseData.floorEditBaseSpeedMax = Program.game.systemData.floorEditBaseSpeedMax;

			// Returns the course data filled from the current settings.
			return couseData;
		}
 	}
 }
}
