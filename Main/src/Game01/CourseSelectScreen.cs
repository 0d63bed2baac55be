/*
 * Lets the player pick a course by stacking one child screen per course on top of this popup and
 * cycling through them. LoadContent builds the list and restores the last choice from static
 * fields. The list holds the random course, then each fixed course, then edit courses with the
 * player's own ahead of others ranked by evaluation. HandleInput pushes the selected child on its
 * first call and Draw waits for that, while CourseNext and CoursePrev wrap the index and push the
 * new child. UnloadContent hands the chosen course to joinScreen when set and stores its name,
 * data index and kind for the next instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using BraveFen;

namespace Main.Game01
{
    /// <summary>
    /// コース選択クラス
    /// </summary>
    class CourseSelectScreen : MenuScreen
    {
        // 参照先
        public JoinPlayerBaseScreen joinScreen;

        // 検査：コース再生成済み?
        private bool initCourse = false;

        // 選択可能なコース
        private List<MenuScreen> courseList;
        // 現在のコース
        private int courseIndex;
        // エディットコースの開始Index
        private int editCourseBeginIndex;
        // 編集コースの表示ソート
        private List<int> editCourseDataAllIndex;

        // 前回の選択状態
        private static string lastEditCourseDataName;
        /// <summary>
        /// Static, so the last choice outlives each screen instance; the type starts at -1, which
        /// matches no CourseType case, so on the first open the switch in LoadContent changes
        /// nothing and courseIndex keeps its default 0, the random course.
        /// </summary>
        private static int lastEditCourseDataIndex;
        private static Map.CourseType lastEditCourseDataType = (Map.CourseType)(-1);

        public CourseSelectScreen(JoinPlayerBaseScreen joinScreen)
            : base(DorvaBex.Main.Localization.Strings.CourseSelect_Title)
        {
            this.joinScreen = joinScreen;

            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);

            // Insets the frame 260 px on the left and right, 80 px at the top and 80 + 48 px at
            // the bottom; a 1280x720 viewport at the origin gives a rectangle at (260, 80) of size
            // 760 x 512.
            FrameRectangle = new Rectangle(Program.game.viewport.X + 260, Program.game.viewport.Y + 80, Program.game.viewport.Width - (260 * 2), Program.game.viewport.Height - (80 * 2) - 48);
        }

        public override void LoadContent()
        {
            base.LoadContent();

            // Each texture is loaded only while its field is still null, so one already set is
            // kept.
            if (windowTexture == null)
            {
                windowTexture = Program.game.Content.Load<Texture2D>("Common/mb_window");
            }
            if (frameTopTexture == null)
            {
                frameTopTexture = Program.game.Content.Load<Texture2D>("Common/mb_frame_top");
            }
            if (frameLeftTexture == null)
            {
                frameLeftTexture = Program.game.Content.Load<Texture2D>("Common/mb_frame_left");
            }
            if (frameLTTexture == null)
            {
                frameLTTexture = Program.game.Content.Load<Texture2D>("Common/mb_frame_lt");
            }
            if (frameLBTexture == null)
            {
                frameLBTexture = Program.game.Content.Load<Texture2D>("Common/mb_frame_lb");
            }

            // 候補リスト作成
            courseList = new List<MenuScreen>();
            // The random course always sits at index 0, ahead of the fixed courses.
            courseList.Add(new CourseSelectRandomCourseScreen());
            for (int i = 0; i < Map.FixedCourseList.Length; i++)
            {
                courseList.Add(new CourseSelectFixedCourseScreen(i));
            }
            // With N fixed courses, edit courses start at 1 + N, and entry editCourseBeginIndex +
            // k shows editCourseDataAllIndex[k].
            editCourseBeginIndex = courseList.Count;
            // Without edit data the list holds only the random and fixed courses, and
            // editCourseDataAllIndex stays null.
            if (Program.game.editCourseDataAll != null)
            {
                // Holds indexes into editCourseDataAll in display order: the player's own data
                // first in stored order, then everyone else's.
                editCourseDataAllIndex = new List<int>(Program.game.editCourseDataAll.Count);
                // 自分のデータリスト
                for (int i = 0; i < Program.game.editCourseDataAll.Count; i++)
                {
                    EditCourseData data = Program.game.editCourseDataAll[i];
                    if (data.IsMyData())
                    {
                        editCourseDataAllIndex.Add(i);
                    }
                }
                // その他のユーザーのデータリスト
                List<int> otherDataIndexList = new List<int>(Program.game.editCourseDataAll.Count);
                for (int i = 0; i < Program.game.editCourseDataAll.Count; i++)
                {
                    EditCourseData data = Program.game.editCourseDataAll[i];
                    if (!data.IsMyData())
                    {
                        otherDataIndexList.Add(i);
                    }
                }
                // Keys are indexes into editCourseDataAll, each added once, so Add never meets a
                // duplicate key.
                Dictionary<int, int> otherDataEvaluationTotalList = new Dictionary<int, int>(otherDataIndexList.Count);
                for (int i = 0; i < otherDataIndexList.Count; i++)
                {
                    otherDataEvaluationTotalList.Add(otherDataIndexList[i], Program.game.editCourseDataAll[otherDataIndexList[i]].GetEvaluationTotal());
                }
                // Sorts other users' data by evaluation total, highest first; totals {3: 5, 7: 9,
                // 9: 2} give the order 7, 3, 9.
                var otherDataResultList = from num in otherDataEvaluationTotalList orderby num.Value descending select num;
                foreach (var item in otherDataResultList)
                {
                    editCourseDataAllIndex.Add(item.Key);
                }
                for (int i = 0; i < editCourseDataAllIndex.Count; i++)
                {
                    courseList.Add(new CourseSelectEditCourseScreen(editCourseDataAllIndex[i]));
                }
            }

            // 前回の状態をチェック
            switch (lastEditCourseDataType)
            {
                // A fixed course is found again by name alone, and the first matching entry wins.
                case Map.CourseType.FixedListCreate:
                    for (int i = 0; i < courseList.Count; i++)
                    {
                        if (courseList[i] is CourseSelectFixedCourseScreen)
                        {
                            CourseSelectFixedCourseScreen screen = courseList[i] as CourseSelectFixedCourseScreen;
                            if (CourseSelectScreen.lastEditCourseDataName == screen.GetEditCourseData().name)
                            {
                                courseIndex = i;
                                break;
                            }
                        }
                    }
                    break;
                // Returns to the first random entry, which is index 0.
                case Map.CourseType.RandomCreate:
                    for (int i = 0; i < courseList.Count; i++)
                    {
                        if (courseList[i] is CourseSelectRandomCourseScreen)
                        {
                            courseIndex = i;
                            break;
                        }
                    }
                    break;
                case Map.CourseType.CourseListCreate:
                    // ix counts the edit entries passed so far, keeping it in step with
                    // editCourseDataAllIndex; a match needs both name and dataIndex, and with no
                    // match courseIndex keeps its current value.
                    int ix = 0;
                    for (int i = 0; i < courseList.Count; i++)
                    {
                        if (courseList[i] is CourseSelectEditCourseScreen)
                        {
                            if (CourseSelectScreen.lastEditCourseDataName == Program.game.editCourseDataAll[editCourseDataAllIndex[ix]].name
                                && CourseSelectScreen.lastEditCourseDataIndex == Program.game.editCourseDataAll[editCourseDataAllIndex[ix]].dataIndex)
                            {
                                courseIndex = i;
                                break;
                            }
                            ix++;
                        }
                    }
                    break;
            }

            // BGM再生
            Program.game.BGM_Play("bgm_system");

            // [ P2P ]
            if (joinScreen == null)
            {
                // P2P sharing updates start only when no join screen is attached.
                Program.game.StartP2PSharingUpdate();
            }
        }

        public override void UnloadContent()
        {
            base.UnloadContent();

            // 選択コースを返す
            GameMain.GameDataList.CourseData course = GetCourseData();
            if (joinScreen != null)
            {
                joinScreen.dataList.course = course;
            }

            // 前回の状態を登録
            CourseSelectScreen.lastEditCourseDataName = course.name;
            CourseSelectScreen.lastEditCourseDataIndex = course.dataIndex;
            // The stored kind comes from the runtime type of the selected entry and later picks
            // the matching case in LoadContent.
            if (courseList[courseIndex] is CourseSelectFixedCourseScreen)
            {
                lastEditCourseDataType = Map.CourseType.FixedListCreate;
            }
            else if (courseList[courseIndex] is CourseSelectRandomCourseScreen)
            {
                lastEditCourseDataType = Map.CourseType.RandomCreate;
            }
            else if (courseList[courseIndex] is CourseSelectEditCourseScreen)
            {
                lastEditCourseDataType = Map.CourseType.CourseListCreate;
            }
        }

        public override void HandleInput(AsPad[] input)
        {
            if (!initCourse)
            {
                // The first child is pushed here instead of in LoadContent; initCourse limits this
                // to one push, and this screen otherwise ignores input.
                ScreenManager.AddScreen(courseList[courseIndex], ControllingPlayer);
                initCourse = true;
            }

            // Menu以外は反応させない
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Update each nested MenuEntry object.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                // An entry counts as selected only while this screen is active.
                bool isSelected = IsActive && (i == selectedEntry);

                menuEntries[i].Update(this, isSelected, gameTime);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Nothing is drawn until the first course screen has been pushed.
            if (!initCourse)
                return;

            base.Draw(gameTime);
        }

        /// <summary>
        /// コース選択：次へ
        /// </summary>
        public void CourseNext()
        {
            // Wraps forward; with 5 entries, index 4 goes to 0.
            if (++courseIndex >= courseList.Count)
            {
                courseIndex = 0;
            }
            ScreenManager.AddScreen(courseList[courseIndex], ControllingPlayer);
        }

        /// <summary>
        /// コース選択：戻る
        /// </summary>
        public void CoursePrev()
        {
            // Wraps backward; index 0 goes to the last entry.
            if (--courseIndex < 0)
            {
                courseIndex = courseList.Count - 1;
            }
            ScreenManager.AddScreen(courseList[courseIndex], ControllingPlayer);
        }

        /// <summary>
        /// 選択したコースを返す
        /// </summary>
        public GameMain.GameDataList.CourseData GetCourseData()
        {
            // Each entry is read through CourseSelectManuBaseScreen, whose GetCouse supplies the
            // course data.
            CourseSelectManuBaseScreen course = courseList[courseIndex] as CourseSelectManuBaseScreen;
            return course.GetCouse();
        }
    }
}
