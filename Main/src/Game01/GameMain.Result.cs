/*
 * Plays the end-of-game result sequence and then leaves the game. A count climbs from the lowest
 * score to the highest over three seconds. Each character whose score the count passes drops out
 * and sinks. The top entry of characterSort is left as the winner, who runs forward, strikes a
 * pose and is joined by the enemies. The update methods share stateTime, state, characterSort and
 * enemy and move through ResultBoxtusyuto, ResultBoxtusyutoEnd, ResultWinner and ResultEnd, each
 * resetting stateTime when it hands on. ResultEnd adds a fade-out screen whose Exit event calls
 * ExitGame, which stops audio, saves data when a storage device is connected and loads the next
 * screens by game mode and network state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;
using BraveFen;
using Microsoft.Xna.Framework.Net;
using DorvaBex.Main.Localization;

namespace Main.Game01
{
    public partial class GameMain : GameScreen
    {
        #region アップデート(ステート)

        //アップデート(ステート ResultBoxtusyuto)
        void UpdateResultBoxtusyuto(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // stateTime counts the time since this state began, because the state that came before
            // reset it to zero.
            stateTime += gameTime.ElapsedGameTime;
            // The lowest score (the last entry) is the start of the count and the highest score
            // (the first entry) is its end. The loop below treats the first entry as the winner,
            // so this relies on characterSort being ordered from high to low.
            float point = characterSort[characterSort.Count - 1].point;
            float pointTarget = characterSort[0].point;
            // t goes from 0 to 1 over three seconds and then stays at 1. For example, at 1.5
            // seconds t is 0.5, and at 4 seconds it is still 1.
            float t = MathHelper.Clamp((float)stateTime.TotalSeconds / 3f, 0f, 1f);
            // For example, with scores 50, 30 and 10, disp starts at 10, reaches 30 at 1.5 seconds
            // and reaches 50 at 3 seconds.
            float disp = MathHelper.Lerp(point, pointTarget, t);

            // This is reached once t hits 1. It is reached on the first frame if every score is
            // equal, since point then already equals pointTarget.
            if (disp >= pointTarget)
            {
                // Every entry except the winner at index 0 that is still standing drops here in
                // one frame. This covers entries that tie with the winner, which the strict test
                // in the other branch never drops.
                for (int i = 1; i < characterSort.Count; i++)
                {
                    // Entries that have already dropped are skipped, so their clip, expression and
                    // enemy reactions are not started again.
                    if (!characterSort[i].resultBoxtusyuto)
                    {
                        // A dropped character shows its own final score instead of the running
                        // count.
                        characterSort[i].PointDisp(characterSort[i].point);
                        characterSort[i].resultBoxtusyuto = true;

                        characterSort[i].model.StartClip("ResultBoxtusyuto", TimeSpan.FromSeconds(0.2f));

                        // The dropped character always gets this one fixed expression.
                        AvatarExpression exp = new AvatarExpression();
                        exp.LeftEye = (AvatarEye)1;
                        exp.LeftEyebrow = (AvatarEyebrow)1;
                        exp.RightEye = (AvatarEye)1;
                        exp.RightEyebrow = (AvatarEyebrow)1;
                        exp.Mouth = (AvatarMouth)1;
                        characterSort[i].model.Expression = exp;

                        // Each character still standing, the winner included, reacts to the drop.
                        // Its eyes depend on whether the dropped character's index is lower than
                        // its own.
                        for (int j = 0; j < characterSort.Count; j++)
                        {
                            if (!characterSort[j].resultBoxtusyuto)
                            {
                                AvatarExpression exp2 = new AvatarExpression();
                                exp2.LeftEye = (characterSort[i].index < characterSort[j].index) ? (AvatarEye)12 : (AvatarEye)11;
                                exp2.LeftEyebrow = (AvatarEyebrow)3;
                                exp2.RightEye = (characterSort[i].index < characterSort[j].index) ? (AvatarEye)12 : (AvatarEye)11;
                                exp2.RightEyebrow = (AvatarEyebrow)3;
                                exp2.Mouth = (AvatarMouth)5;
                                characterSort[j].model.Expression = exp2;
                            }
                        }

                        // The enemy array is read as rows of character.Length entries: x is the
                        // row and y is the column. For example, with 3 characters, j = 4 gives row
                        // 1, column 1.
                        for (int j = 0; j < enemy.Length; j++)
                        {
                            int x = j / character.Length;
                            int y = j % character.Length;
                            // Enemies in the dropped character's column react. When i is
                            // character.Length - 1, the last place, the winner's column reacts as
                            // well; with 3 characters that is i = 2.
                            if (characterSort[i].index == y || ((i == character.Length - 1) && characterSort[0].index == y))
                            {
                                switch (x)
                                {
                                    case 0://上層=てこずる
                                        enemy[j].model.Animation = new AvatarAnimation((AvatarAnimationPreset)27);
                                        break;
                                    default://下層=思案
                                        enemy[j].model.Animation = new AvatarAnimation((AvatarAnimationPreset)29);
                                        break;
                                }
                            }
                        }
                    }
                }
                // Because t is clamped at 1, disp equals pointTarget here, so the winner shows
                // exactly its own score.
                characterSort[0].PointDisp((int)disp);
                AvatarExpression exp3 = new AvatarExpression();
                exp3.LeftEye = (AvatarEye)13;
                exp3.LeftEyebrow = (AvatarEyebrow)3;
                exp3.RightEye = (AvatarEye)13;
                exp3.RightEyebrow = (AvatarEyebrow)3;
                exp3.Mouth = (AvatarMouth)5;
                characterSort[0].model.Expression = exp3;
                // Resetting stateTime makes the two-second pause in UpdateResultBoxtusyutoEnd
                // start from zero.
                state = STATE.ResultBoxtusyutoEnd;
                stateTime = TimeSpan.FromSeconds(0);
            }
            else
            {
                // Each standing character shows the running count, so the scores appear to climb
                // together until a character drops out.
                for (int i = 0; i < characterSort.Count; i++)
                {
                    if (!characterSort[i].resultBoxtusyuto)
                    {
                        characterSort[i].PointDisp((int)disp);
                        // The test is strict and uses the truncated count. With scores 50, 30 and
                        // 10, the 10 drops once (int)disp reaches 11, at about 0.075 seconds, and
                        // the 30 drops at 31, at about 1.575 seconds.
                        if (characterSort[i].point < (int)disp)
                        {
                            // This overwrites the running count shown a few lines above with the
                            // character's real score.
                            characterSort[i].PointDisp(characterSort[i].point);
                            characterSort[i].resultBoxtusyuto = true;

                            // The drop reaction repeats the one in the finishing branch. Both
                            // copies must change together, or a character's reaction will depend
                            // on which branch dropped it.
                            characterSort[i].model.StartClip("ResultBoxtusyuto", TimeSpan.FromSeconds(0.2f));

                            AvatarExpression exp = new AvatarExpression();
                            exp.LeftEye = (AvatarEye)1;
                            exp.LeftEyebrow = (AvatarEyebrow)1;
                            exp.RightEye = (AvatarEye)1;
                            exp.RightEyebrow = (AvatarEyebrow)1;
                            exp.Mouth = (AvatarMouth)1;
                            characterSort[i].model.Expression = exp;

                            for (int j = 0; j < characterSort.Count; j++)
                            {
                                if (!characterSort[j].resultBoxtusyuto)
                                {
                                    AvatarExpression exp2 = new AvatarExpression();
                                    exp2.LeftEye = (characterSort[i].index < characterSort[j].index) ? (AvatarEye)12 : (AvatarEye)11;
                                    exp2.LeftEyebrow = (AvatarEyebrow)3;
                                    exp2.RightEye = (characterSort[i].index < characterSort[j].index) ? (AvatarEye)12 : (AvatarEye)11;
                                    exp2.RightEyebrow = (AvatarEyebrow)3;
                                    exp2.Mouth = (AvatarMouth)5;
                                    characterSort[j].model.Expression = exp2;
                                }
                            }

                            for (int j = 0; j < enemy.Length; j++)
                            {
                                int x = j / character.Length;
                                int y = j % character.Length;
                                if (characterSort[i].index == y || ((i == character.Length - 1) && characterSort[0].index == y))
                                {
                                    switch (x)
                                    {
                                        case 0://上層=てこずる
                                            enemy[j].model.Animation = new AvatarAnimation((AvatarAnimationPreset)27);
                                            break;
                                        default://下層=思案
                                            enemy[j].model.Animation = new AvatarAnimation((AvatarAnimationPreset)29);
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }//characterSort[i].point < disp:END
            // This runs every frame after either branch, so a character starts sinking on the same
            // frame it drops.
            for(int i = 0; i<characterSort.Count; i++)
            {
                if(characterSort[i].resultBoxtusyuto)
                {
                    // With the post-increment, the first frame leaves Y at posbef.Y, and on the
                    // k-th frame after that Y is posbef.Y - 0.5k. For example, after 20 frames it
                    // is 10 below. The counter is not reset here, so the sinking goes on through
                    // the later states.
                    characterSort[i].pos.Y = characterSort[i].posbef.Y - 0.5f * characterSort[i].resultBoxtusyutoCount++;

                    // The position is copied to the model so the drawn avatar follows it.
                    characterSort[i].model.pos = characterSort[i].pos;
                }
            }
        }//UpdateResultBoxtusyuto END

        //アップデート(ステート ResultBoxtusyutoEnd)
        void UpdateResultBoxtusyutoEnd(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            stateTime += gameTime.ElapsedGameTime;
            // The state waits two seconds after the last drop before the winner starts to move.
            if (stateTime.TotalSeconds >= 2f)
            {
                // The run clip loops because the winner keeps running in ResultWinner until it
                // reaches Z = 120.
                characterSort[0].model.StartClip("RunFront", TimeSpan.FromSeconds(0.2f));
                characterSort[0].model.LoopEnable = true;

                AvatarExpression exp = new AvatarExpression();
                exp.LeftEye = (AvatarEye)6;
                exp.LeftEyebrow = (AvatarEyebrow)0;
                exp.RightEye = (AvatarEye)6;
                exp.RightEyebrow = (AvatarEyebrow)0;
                exp.Mouth = (AvatarMouth)5;
                characterSort[0].model.Expression = exp;

                // The state changes on this same frame, so the sound plays only once.
                Program.game.SE_Play("se_winner");

                for (int i = 0; i < enemy.Length; i++)
                {
                    // Every enemy gets the same animation while the winner runs forward.
                    enemy[i].model.Animation = new AvatarAnimation((AvatarAnimationPreset)8);
                }


                state = STATE.ResultWinner;
                stateTime = TimeSpan.FromSeconds(0);
            }
            // This keeps dropped characters sinking during the pause, in the same way as in UpdateResultBoxtusyuto.
            for (int i = 0; i < characterSort.Count; i++)
            {
                if (characterSort[i].resultBoxtusyuto)
                {
                    characterSort[i].pos.Y = characterSort[i].posbef.Y - 0.5f * characterSort[i].resultBoxtusyutoCount++;

                    characterSort[i].model.pos = characterSort[i].pos;
                }
            }
        }//UpdateResultBoxtusyutoEnd END

        //アップデート(ステート ResultWinner)
        void UpdateResultWinner(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The winner walks toward Z = 120. The clamp below makes the position land exactly on
            // 120, so this test passes on the next frame.
            if (characterSort[0].pos.Z >= 120f)
            {
                #region 1位モデル動作

                //どや顔
                if (!characterSort[0].model.CheckClip(string.Format("ResultWinner{0}", characterSort[0].resultwinner)))
                {
                    //ブルームエフェクト
                    bloom.ChangeSetting("Soft");

                    // CheckClip stops this from restarting the pose every frame. resultwinner
                    // picks which ResultWinner clip the winner plays.
                    characterSort[0].model.StartClip(string.Format("ResultWinner{0}", characterSort[0].resultwinner), TimeSpan.FromSeconds(0.2f));

                    // With looping off, the pose ends and EndMotion below can move the state on
                    // to ResultEnd.
                    characterSort[0].model.LoopEnable = false;

                    // The winner's expression is set only when the pose starts, together with the
                    // clip.
                    AvatarExpression exp = new AvatarExpression();
                    exp.LeftEye = (AvatarEye)4;
                    exp.LeftEyebrow = (AvatarEyebrow)4;
                    exp.RightEye = (AvatarEye)4;
                    exp.RightEyebrow = (AvatarEyebrow)4;
                    exp.Mouth = (AvatarMouth)6;
                    characterSort[0].model.Expression = exp;
                }

                #endregion

                #region エネミーモデル動作

                // The enemies split into a left half and a right half. With an odd count, the
                // extra enemy goes to the right half.
                int halfIndex = enemy.Length / 2;
                for (int i = 0; i < halfIndex; i++)
                {
                    // Left-side goal: enemy i stands 7(i + 1) left of the winner and 30i further
                    // along Z. For example, i = 0 goes to X - 7, Z 10, and i = 1 goes to X - 14, Z
                    // 40.
                    Vector3 togoal = new Vector3(characterSort[0].pos.X - 7f * (i + 1), 0f, 10f + 30f * i);
                    // Each frame the enemy moves 10% of the remaining distance, so it eases in
                    // toward the goal without landing on it exactly.
                    enemy[i].model.pos = enemy[i].pos = Vector3.Lerp(enemy[i].pos, togoal, 0.1f);
                    // The left side turns 10 degrees more for each step, which fans the line out.
                    Vector3 rot = new Vector3(0f, MathHelper.ToRadians(10 * i), 0f);
                    enemy[i].model.rot = enemy[i].rot = Vector3.Lerp(enemy[i].rot, rot, 0.1f);
                }

                for (int i = halfIndex; i < enemy.Length; i++)
                {
                    // The right side mirrors the left. Index halfIndex goes to X + 7, Z 10, and
                    // the next goes to X + 14, Z 40.
                    Vector3 togoal = new Vector3(characterSort[0].pos.X + 7f * (i + 1 - halfIndex), 0f, 10f + 30f * (i - halfIndex));
                    enemy[i].model.pos = enemy[i].pos = Vector3.Lerp(enemy[i].pos, togoal, 0.1f);
                    // The right side uses the mirrored angles, which are negative.
                    Vector3 rot = new Vector3(0f, MathHelper.ToRadians(-10 * (i - halfIndex)), 0f);
                    enemy[i].model.rot = enemy[i].rot = Vector3.Lerp(enemy[i].rot, rot, 0.1f);
                }

                #endregion
                // EndMotion is read only in this branch, once the pose clip has been started with
                // looping off.
                if (characterSort[0].model.EndMotion)
                {
                    state = STATE.ResultEnd;
                    stateTime = TimeSpan.FromSeconds(0);
                }
            }
            else
            {
                #region 1位モデル動作

                if (character.Length > 1)
                {
                    // The winner's target X is 10 times the character count. For example, 4
                    // characters give 40 and 3 give 30.
                    characterSort[0].pos.X = MathHelper.Lerp(characterSort[0].pos.X, 20f * character.Length / 2f, 0.1f);
                }
                else
                {
                    // A single character gets a fixed X of 40.
                    characterSort[0].pos.X = MathHelper.Lerp(characterSort[0].pos.X, 40f, 0.1f);
                }
                // The winner moves 2 units along Z each frame. The clamp stops it at exactly 120
                // so the check at the top of this method is met.
                characterSort[0].pos.Z += 2f;
                if (characterSort[0].pos.Z >= 120f)
                {
                    characterSort[0].pos.Z = 120f;
                }
                // The model's position is updated so the drawn avatar follows the moved position.
                characterSort[0].model.pos = characterSort[0].pos;

                // Because the product is matrix * headMatrix, the 0.1 downward offset is applied
                // in the head's own space before the head transform, so the target sits just below
                // the head's origin.
                Matrix matrix = Matrix.CreateTranslation(0f, -0.1f, 0f);
                Matrix headMatrix = Matrix.Identity;
                // headMatrix holds the head bone's world matrix, which is combined with the offset
                // in the camera target below.
                characterSort[0].model.BoneWorldMatrix(AvatarBone.Head, ref headMatrix);
                if (character.Length > 1)
                {
                    // The camera's X follows the same centring as the winner's X above, so the
                    // winner stays in the middle of the shot.
                    camera.position = Vector3.Lerp(camera.position, new Vector3(20f * character.Length / 2f, 30f, 200f), 0.1f);
                }
                else
                {
                    // The single-character camera X matches the winner's fixed X of 40.
                    camera.position = Vector3.Lerp(camera.position, new Vector3(40f, 30f, 200f), 0.1f);
                }
                // The camera target eases toward the head point by 10% each frame, like the camera
                // position.
                camera.target = Vector3.Lerp(camera.target, (matrix * headMatrix).Translation, 0.1f);

                #endregion
            }
            // This is the same sinking step as in UpdateResultBoxtusyuto.
            for (int i = 0; i < characterSort.Count; i++)
            {
                // This runs in both branches, so dropped characters keep sinking while the winner
                // runs and poses.
                if (characterSort[i].resultBoxtusyuto)
                {
                    characterSort[i].pos.Y = characterSort[i].posbef.Y - 0.5f * characterSort[i].resultBoxtusyutoCount++;

                    characterSort[i].model.pos = characterSort[i].pos;
                }
            }
        }//UpdateResultWinner END


        //アップデート(ステート ResultEnd)
        void UpdateResultEnd(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Setting TransitionOffTime to zero on every screen makes any screen that exits after
            // this leave without a transition-off period.
            foreach (GameScreen screen in ScreenManager.GetScreens())
            {
                screen.TransitionOffTime = TimeSpan.Zero;
            }

            FadeoutFilterScreen fadeout = new FadeoutFilterScreen();
            // ExitGame runs when the fade-out screen raises Exit, not in this frame.
            fadeout.Exit += (sender, e) =>
            {
                ExitGame();
            };
            ScreenManager.AddScreen(fadeout, null);
            // Moving to STATE.Exit makes this method run only once, so only one fade-out screen is
            // added.
            state = STATE.Exit;
            stateTime = TimeSpan.FromSeconds(0);
        }//UpdateResultEnd END

        #endregion

        #region 終了系関数
        
        //ゲームを終了する
        void ExitGame()
        {
            // Music and every sound effect stop before any saving or screen loading starts.
            Program.game.BGM_Stop();//BGM停止
            Program.game.SE_StopAll(AudioStopOptions.AsAuthored);//SEすべて停止
            // A null networkSession means an offline game, which branches by mode.
            if (networkSession == null)
            {
                switch (Program.game.runData.gameMode)
                {
                    case RunData.GameMode.ScoreAttack:
                        ExitScoreAttackGame();
                        // Each offline path returns here, so IsExiting at the end of ExitGame is set only for
                        // network sessions.
                        return;
                    case RunData.GameMode.TimeAttack:
                        ExitTimeAttackGame();
                        return;
                    default:
                        // Offline modes other than ScoreAttack and TimeAttack throw.
                        throw new SystemException();
                }
            }
            else
            {
                // Only the host ends the session's game.
                if (networkSession.IsHost)
                {
                    networkSession.EndGame();
                }
                switch (Program.game.runData.gameMode)
                {
                    case RunData.GameMode.ScoreAttack:
                        // On a network game only ScoreAttack is handled, and any other mode
                        // throws. The system data is saved only when a storage device is
                        // connected.
                        if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
                        {
                            LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                                new GameScreen[] {
                                    new SystemDataAutoSaveScreen(Program.game.currentGamer.PlayerIndex, (object sender, PlayerIndexEventArgs e) =>
                                    {
                                        // networkSession is read when the save finishes, not when
                                        // the save screen is queued, so the next screen depends on
                                        // the session at that later time.
                                        if (networkSession != null)
                                        {
                                            LoadingScreen.Load(ScreenManager, false, null, null,
                                                new GameScreen[] { new BackgroundScreen(), new JoinPlayerScreen(networkSession) });
                                        }
                                        else
                                        {
                                            LoadingScreen.Load(ScreenManager, false, null, null,
                                                new GameScreen[] { new BackgroundScreen(), new MainMenuScreen() });
                                        }
                                    })
                                });
                        }
                        else
                        {
                            if (networkSession != null)
                            {
                                LoadingScreen.Load(ScreenManager, false, null, null,
                                    new GameScreen[] { new BackgroundScreen(), new JoinPlayerScreen(networkSession) });
                            }
                            else
                            {
                                LoadingScreen.Load(ScreenManager, false, null, null,
                                    new GameScreen[] { new BackgroundScreen(), new MainMenuScreen() });
                            }
                        }
                        break;
                    default:
                        throw new SystemException();
                }
            }
            // Only the network path reaches this line, so this sets IsExiting only for network
            // games.
            IsExiting = true;
        }

        //ゲームを終了する (スコアアタック)
        void ExitScoreAttackGame()
        {
            // Only created courses carry the newFlag that this clears. Every other course type
            // goes straight to the exit screens.
            if (gameDataList.course.type == Map.CourseType.CourseListCreate)
            {
                int index = -1;
                // A course is matched on name, dataIndex and uniqueKey, and the first match wins.
                // index stays -1 if nothing matches.
                for (int i = 0; i < Program.game.editCourseDataAll.Count; i++)
                {
                    if (Program.game.editCourseDataAll[i].name == gameDataList.course.name
                        && Program.game.editCourseDataAll[i].dataIndex == gameDataList.course.dataIndex
                        && Program.game.editCourseDataAll[i].uniqueKey == gameDataList.course.uniqueKey)
                    {
                        index = i;
                        break;
                    }
                }

                // Nothing is saved for the course when it isn't found or when its flag is already
                // clear.
                if (index >= 0 && Program.game.editCourseDataAll[index].newFlag)
                {
                    // The entry is read, changed and then stored back into the list.
                    EditCourseData editCourseData = Program.game.editCourseDataAll[index];
                    editCourseData.newFlag = false;
                    Program.game.editCourseDataAll[index] = editCourseData;

                    //Save
                    if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
                    {
                        // The course is saved first. Its callback then goes through
                        // ExitScoreAttackGameExitScreen, which saves the system data as well, so
                        // the two saves run in turn.
                        LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                            new GameScreen[] {
                                new EditCourseDataAutoSaveScreen(Program.game.currentGamer.PlayerIndex, Program.game.editCourseDataAll[index], (object sender, PlayerIndexEventArgs e) =>
                                {
                                    ExitScoreAttackGameExitScreen();
                                })
                            });
                    }
                    else
                    {
                        // With no storage device connected, the cleared flag is kept in memory
                        // only.
                        ExitScoreAttackGameExitScreen();
                    }
                }
                else
                {
                    ExitScoreAttackGameExitScreen();
                }
            }
            else
            {
                ExitScoreAttackGameExitScreen();
            }
        }

        //ゲームを終了する (スコアアタック ExitScreen)
        void ExitScoreAttackGameExitScreen()
        {
            // This is the same branch on save and online state as in ExitGame's network score attack case.
            if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
            {
                // The system data is saved before the next screens load, and the callback chooses
                // JoinPlayerScreen or MainMenuScreen depending on whether a session exists.
                LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                    new GameScreen[] {
                        new SystemDataAutoSaveScreen(Program.game.currentGamer.PlayerIndex, (object sender, PlayerIndexEventArgs e) =>
                        {
                            if (networkSession != null)
                            {
                                LoadingScreen.Load(ScreenManager, false, null, null,
                                    new GameScreen[] { new BackgroundScreen(), new JoinPlayerScreen(networkSession) });
                            }
                            else
                            {
                                LoadingScreen.Load(ScreenManager, false, null, null,
                                    new GameScreen[] { new BackgroundScreen(), new MainMenuScreen() });
                            }
                        })
                    });
            }
            else
            {
                // With no storage device, the next screens load at once without saving.
                if (networkSession != null)
                {
                    LoadingScreen.Load(ScreenManager, false, null, null,
                        new GameScreen[] { new BackgroundScreen(), new JoinPlayerScreen(networkSession) });
                }
                else
                {
                    LoadingScreen.Load(ScreenManager, false, null, null,
                        new GameScreen[] { new BackgroundScreen(), new MainMenuScreen() });
                }
            }
        }

        //ゲームを終了する (タイムアタック)
        void ExitTimeAttackGame()
        {
            // Fixed courses keep their rankings in system data. Created courses keep their
            // rankings in their own course data.
            if (gameDataList.course.type == Map.CourseType.FixedListCreate)
            {
                //ローカルランキングとオンラインランキングの追加
                if (Program.game.systemData.localRanking == null)
                {
                    // The ranking list is created only when missing, with room for one entry per
                    // fixed course.
                    Program.game.systemData.localRanking = new List<SystemData.RankingList>(Map.FixedCourseList.Length);
                }
                // The local ranking gets the time on every run, capped at FixedLocalRankingMax.
                Program.game.AddRanking(Program.game.systemData.localRanking, gameDataList.course.name, Program.game.currentGamer.Gamertag, gameTimeTotal.Ticks, true, SystemData.FixedLocalRankingMax);

                if (Program.game.systemData.onlineRanking == null)
                {
                    Program.game.systemData.onlineRanking = new List<SystemData.RankingList>(Map.FixedCourseList.Length);
                }
                // In trial mode only the local ranking gets the time.
                if (!Guide.IsTrialMode)
                {
                    Program.game.AddRanking(Program.game.systemData.onlineRanking, gameDataList.course.name, Program.game.currentGamer.Gamertag, gameTimeTotal.Ticks, false, SystemData.FixedOnlineRankingMax);
                }


                //Save
                if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
                {
                    // The system data, which holds both rankings, is saved before the course
                    // select screen loads.
                    LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                        new GameScreen[] {
                            new SystemDataAutoSaveScreen(Program.game.currentGamer.PlayerIndex, (object sender, PlayerIndexEventArgs e) =>
                            {
                                LoadingScreen.Load(ScreenManager, false, null, null,
                                    new GameScreen[] { new BackgroundScreen(), new CourseSelectScreen(null) });
                            })
                        });
                }
                else
                {
                    LoadingScreen.Load(ScreenManager, false, null, null,
                        new GameScreen[] { new BackgroundScreen(), new CourseSelectScreen(null) });
                }
            }
            else if (gameDataList.course.type == Map.CourseType.CourseListCreate)
            {
                // Unlike in ExitScoreAttackGame, the course is matched here only on name and
                // uniqueKey, not on dataIndex.
                int index = -1;
                for (int i = 0; i < Program.game.editCourseDataAll.Count; i++)
                {
                    if (Program.game.editCourseDataAll[i].name == gameDataList.course.name
                        && Program.game.editCourseDataAll[i].uniqueKey == gameDataList.course.uniqueKey)
                    {
                        index = i;
                        break;
                    }
                }

                if (index >= 0)
                {
                    // The entry is read, changed and then stored back below.
                    EditCourseData editCourseData = Program.game.editCourseDataAll[index];
                    // newFlag is cleared on every finished run, whatever its value was before.
                    editCourseData.newFlag = false;
                    
                    //ローカルランキングとオンラインランキングの追加
                    Program.game.AddRanking(editCourseData.localRanking, Program.game.currentGamer.Gamertag, gameTimeTotal.Ticks, true, EditCourseData.EditLocalRankingMax);
                    if (!Guide.IsTrialMode)
                    {
                        Program.game.AddRanking(editCourseData.onlineRanking, Program.game.currentGamer.Gamertag, gameTimeTotal.Ticks, false, EditCourseData.EditOnlineRankingMax);
                    }

                    // Storing the entry back keeps the changed rankings and flag in the shared
                    // list.
                    Program.game.editCourseDataAll[index] = editCourseData;
                }

                //Save
                if (index >= 0 && Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
                {
                    // The saves run in a chain: first the course data, then the system data in its
                    // callback, and then the course select screen loads.
                    LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                        new GameScreen[] {
                            new EditCourseDataAutoSaveScreen(Program.game.currentGamer.PlayerIndex, Program.game.editCourseDataAll[index], (object sender, PlayerIndexEventArgs e) =>
                            {
                                LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                                    new GameScreen[] {
                                        new SystemDataAutoSaveScreen(Program.game.currentGamer.PlayerIndex, (object innerSender, PlayerIndexEventArgs innerArgs) =>
                                        {
                                            LoadingScreen.Load(ScreenManager, false, null, null,
                                                new GameScreen[] { new BackgroundScreen(), new CourseSelectScreen(null) });
                                        })
                                    });
                            })
                        });
                }
                else
                {
                    // The next screen loads without saving when the course wasn't found or no
                    // storage device is connected.
                    LoadingScreen.Load(ScreenManager, false, null, null,
                        new GameScreen[] { new BackgroundScreen(), new CourseSelectScreen(null) });
                }
            }
            else
            {
                // Any other course type saves only the system data before the course select screen
                // loads.
                if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
                {
                    LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                        new GameScreen[] {
                            new SystemDataAutoSaveScreen(Program.game.currentGamer.PlayerIndex, (object sender, PlayerIndexEventArgs e) =>
                            {
                                LoadingScreen.Load(ScreenManager, false, null, null,
                                    new GameScreen[] { new BackgroundScreen(), new CourseSelectScreen(null) });
                            })
                        });
                }
                else
                {
                    LoadingScreen.Load(ScreenManager, false, null, null,
                        new GameScreen[] { new BackgroundScreen(), new CourseSelectScreen(null) });
                }

            }
        }

        #endregion
    }
}
