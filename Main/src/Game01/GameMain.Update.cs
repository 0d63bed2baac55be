/*
 * Runs the race screen frame by frame: input for play and for the course editor, the main update
 * loop, and the opening countdown. Update first waits for three collision worker threads that the
 * previous active Update started. It then runs the characters in three passes and dispatches on
 * the state field. After that it exchanges network packets on a rotating frame schedule and
 * restarts the collision threads with the new GameTime. In edit mode HandleInput and the menu
 * callbacks mostly set editRun, editMode and cursor fields, and UpdateEditRun runs every frame
 * after the state update. RetryGame puts state back to Init, so the Init, Begin, Ready, Run
 * sequence plays again.
 */
using BraveFen;
using DorvaBex.Main.Localization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
 
namespace Main.Game01
{
    public partial class GameMain : GameScreen
    {
        /// <summary>
        /// Resets the round so the countdown replays. The camera is rebuilt, which drops any edit
        /// rotation or scroll. Lights, particles and enemies are switched off and the timers are
        /// zeroed. Characters are put back on the start line.
        /// </summary>
        public void RetryGame()
        {
            state = STATE.Init;
            stateTime = TimeSpan.Zero;
            camera = new Camera(this);
            for (int i = 0; i < PointLightMax; i++)
            {
                pointLightList[i].enable = false;
            }
            smokeParticle.ClearParticle();
            landingParticle.ClearParticle();
            hitParticle.ClearParticle();
            starParticle.ClearParticle();
            effect00_00.ClearParticle();
            effect00_01.ClearParticle();

            map.FloorListDataRefresh();
            // Every entry of goalPointState.index is set to null, so no goal slot keeps a value
            // from the previous round.
            for (int i = 0; i < map.goalPointState.index.Length; i++)
            {
                map.goalPointState.index[i] = null;
            }
            // Every entry of character is placed, not only the first playerNum. Each one stands at
            // z 290, spaced 100 apart in x.
            for (int i = 0; i < character.Length; i++)
            {
                Character ch = character[i];
                Vector3 pos_1p = Vector3.Zero;
                if (playerNum == 1)
                {
                    pos_1p = new Vector3(0, 0, 290);
                }
                else
                {
                    // C# has no octal literals, so 050 is fifty. With integer division, playerNum
                    // 4 gives x = 50 - 200 + i*100, which is -150, -50, 50 and 150. playerNum 2
                    // gives -50 and 50.
                    pos_1p = new Vector3((050 - (playerNum / 2) * 100) + (i * 100), 0, 290);
                }

                // The first playerNum/2 characters use the left arm and the rest use the right.
                // With one player, 1/2 is 0, so that character is right-handed.
                if (i < playerNum / 2)
                {
                    character[i].model.SetDominantArm(AsAvatarModel.DominantArm.Left);
                }
                else
                {
                    character[i].model.SetDominantArm(AsAvatarModel.DominantArm.Right);
                }

                // ChangeDominantArm receives the arm read back from the model, after
                // SetDominantArm has just set it.
                character[i].ChangeDominantArm(character[i].model.dominantArm);

                ch.pos = pos_1p;
                ch.vec = Vector3.Zero;
                ch.ChangeState(CharacterBase.STATE.Stand);
                ch.SetFlashingEnable(false, 0);
                ch.rebirthWaitEnable = false;
                ch.goalDone = false;
            }
            for (int i = 0; i < enemy.Length; i++)
            {
                enemy[i].enable = false;
            }
            // gameTimeTotal is zeroed again by UpdateReady at the moment Run begins.
            screenTimeTotal = TimeSpan.Zero;
            gameTimeTotal = TimeSpan.Zero;
        }

        /// <summary>
        /// In HowToPlay mode this is true whatever else holds. Otherwise either the window must be
        /// active, or a live network session must exist while the screen is not exiting, so a
        /// networked game keeps running without focus. Update uses it to decide whether to wait on
        /// and restart the collision threads and whether to run the state machine.
        /// </summary>
        public bool IsActiveGame
        {
            get {
                if (Program.game.runData.runMode == RunData.RunMode.HowToPlay)
                {
                    return true;
                }
                return this.IsActive || ((networkSession != null) && (!networkSession.IsDisposed) && (!base.IsExiting)); 
            }
        }

        /// <summary>
        /// Reads each pad in turn every frame. In Game mode, a Start press, a disconnected pad or
        /// an open Guide pushes the pause menu. In Edit mode the behaviour depends on editMode. A
        /// break ends the whole pad loop, so once one pad has acted, later pads are not read that
        /// frame.
        /// </summary>
        public override void HandleInput(AsPad[] input)
        {
            // This is set only when a pad holds the left stick fully up or down. If it stays
            // false, the fast-scroll hold counter is zeroed after the loop.
            bool keepScrollPressCount = false;
            foreach (AsPad pad in input)
            {
                PlayerIndex playerIndex = pad.index;
                if (Program.game.runData.runMode == RunData.RunMode.Game)
                {
                    // Comparing with >= works because the masked value is either 0 or Start
                    // itself.
                    if ((pad.trig & AsPad.Buttons.Start) >= AsPad.Buttons.Start || pad.IsDisconnected || Guide.IsVisible)
                    {
                        Program.game.SE_PlayOK();
                        ScreenManager.AddScreen(new PauseMenuScreen(networkSession), playerIndex);
                        break;
                    }
                }
                else if (Program.game.runData.runMode == RunData.RunMode.Edit)
                {
                    playerIndex = pad.index;
                    // Floor mode: choosing positions in the floor list, marking a range and moving
                    // the editor camera.
                    if (editMode == EditMode.Floor)
                    {
                        if ((pad.trig & AsPad.Buttons.Start) >= AsPad.Buttons.Start || pad.IsDisconnected || Guide.IsVisible)
                        {
                            Program.game.SE_PlayOK();
                            ScreenManager.AddScreen(new EditPauseMenu(this), playerIndex);
                            break;
                        }
                        else if ((pad.trig & AsPad.Buttons.Back) != 0)
                        {
                            Program.game.SE_PlayOK();
                            editEditInfoDisp = !editEditInfoDisp;
                        }
                        else if ((pad.repeat & AsPad.Buttons.A) != 0)
                        {
                            // A, X and Y use repeat rather than trig, so holding them requests
                            // Insert, Edit or Remove again at the repeat rate. They only set
                            // editRun.
                            editRun = EditRun.Insert;
                            break;
                        }
                        else if ((pad.trig & AsPad.Buttons.B) != 0)
                        {
                            // A range exists only when both markers are set and start is strictly
                            // before end, so start 3 with end 3 is not a range. With a range, Cut,
                            // Copy and Delete are offered, plus Paste when a copy list exists.
                            // Without a range, only Paste is offered if something was copied;
                            // otherwise the NG sound plays.
                            if ((editFloorEditStartCursor >= 0) && (editFloorEditEndCursor >= 0) && (editFloorEditStartCursor < editFloorEditEndCursor))
                            {
                                Program.game.SE_PlayOK();
                                MessageBoxSelectScreen msgBox;
                                if (editFloorEditCopyList == null)
                                {
                                    string[] menuList = { Strings.CourseEdit_Cut, Strings.CourseEdit_Copy, Strings.CourseEdit_Delete };
                                    msgBox = new MessageBoxSelectScreen(menuList);
                                    msgBox.MenuEntries[0].Selected += EditCutMenuEntrySelected;
                                    msgBox.MenuEntries[1].Selected += EditCopyMenuEntrySelected;
                                    msgBox.MenuEntries[2].Selected += EditDeleteMenuEntrySelected;
                                }
                                else
                                {
                                    string[] menuList = { Strings.CourseEdit_Cut, Strings.CourseEdit_Copy, Strings.CourseEdit_Paste, Strings.CourseEdit_Delete };
                                    msgBox = new MessageBoxSelectScreen(menuList);
                                    // Handlers are attached by index, so each index must match the
                                    // position of its label in menuList.
                                    msgBox.MenuEntries[0].Selected += EditCutMenuEntrySelected;
                                    msgBox.MenuEntries[1].Selected += EditCopyMenuEntrySelected;
                                    msgBox.MenuEntries[2].Selected += EditPasteMenuEntrySelected;
                                    msgBox.MenuEntries[3].Selected += EditDeleteMenuEntrySelected;
                                }
                                ScreenManager.AddScreen(msgBox, playerIndex);
                            }
                            else if (editFloorEditCopyList != null)
                            {
                                Program.game.SE_PlayOK();
                                string[] menuList = { Strings.CourseEdit_Paste };
                                MessageBoxSelectScreen msgBox = new MessageBoxSelectScreen(menuList);
                                msgBox.MenuEntries[0].Selected += EditPasteMenuEntrySelected;
                                ScreenManager.AddScreen(msgBox, playerIndex);
                            }
                            else
                            {
                                Program.game.SE_PlayNG();
                            }
                            break;
                        }
                        else if ((pad.repeat & AsPad.Buttons.X) != 0)
                        {
                            editRun = EditRun.Edit;
                            break;
                        }
                        else if ((pad.repeat & AsPad.Buttons.Y) != 0)
                        {
                            editRun = EditRun.Remove;
                            break;
                        }
                        else if ((pad.trig & AsPad.Buttons.LeftShoulder) != 0)
                        {
                            Program.game.SE_PlayCursor();
                            // Pressing a shoulder while its marker already sits on the insert
                            // cursor clears that marker to -1; otherwise the marker moves to the
                            // insert cursor. LB sets the start and RB the end of the range used by
                            // the B menu.
                            if (editFloorEditStartCursor == editFloorInsertCursor)
                            {
                                editFloorEditStartCursor = -1;
                            }
                            else
                            {
                                editFloorEditStartCursor = editFloorInsertCursor;
                            }

                        }
                        else if ((pad.trig & AsPad.Buttons.RightShoulder) != 0)
                        {
                            Program.game.SE_PlayCursor();
                            if (editFloorEditEndCursor == editFloorInsertCursor)
                            {
                                editFloorEditEndCursor = -1;
                            }
                            else
                            {
                                editFloorEditEndCursor = editFloorInsertCursor;
                            }
                        }
                        else if ((pad.repeat & AsPad.Buttons.Left) != 0)
                        {
                            Program.game.SE_PlayCursor();
                            // editFloorListCursor wraps over 24 entries: from 0, Left goes to 23,
                            // and from 23, Right goes to 0. The scroll fields and the stick power
                            // accumulated so far are reset along with the step.
                            if ((--editFloorListCursor) < 0)
                            {
                                editFloorListCursor = 24 - 1;
                            }
                            editFloorCursorScrollMove = -1;
                            editFloorCursorScrollTime = TimeSpan.Zero;
                            editFloorCursorActiveTime = 0;
                            editFloorCursorScrollPower = 0;
                            break;
                        }
                        else if ((pad.repeat & AsPad.Buttons.Right) != 0)
                        {
                            Program.game.SE_PlayCursor();
                            if ((++editFloorListCursor) >= 24)
                            {
                                editFloorListCursor = 0;
                            }
                            editFloorCursorScrollMove = 1;
                            editFloorCursorScrollTime = TimeSpan.Zero;
                            editFloorCursorActiveTime = 0;
                            editFloorCursorScrollPower = 0;
                            break;
                        }
                        else if ((pad.trig & AsPad.Buttons.RightThumbstick) != 0)
                        {
                            Program.game.SE_PlayOK();
                            camera.position = camera.DefaultPosition;
                            camera.target = camera.DefaultTarget;
                        }
                        else
                        {
                            // A third of the left stick's x magnitude is added to
                            // editFloorCursorScrollPower each frame. Each time the total reaches
                            // 1, the cursor moves one step toward the side the stick points and 1
                            // is subtracted. The remainder carries over, so a harder push steps
                            // more often.
                            if (Math.Abs(pad.lsx) > 0)
                            {
                                editFloorCursorScrollPower += Math.Abs(pad.lsx / 3);
                                if (editFloorCursorScrollPower >= 1)
                                {
                                    Program.game.SE_PlayCursor();
                                    if (pad.lsx < 0)
                                    {
                                        if ((--editFloorListCursor) < 0)
                                        {
                                            editFloorListCursor = 24 - 1;
                                        }
                                        editFloorCursorScrollMove = -1;
                                        editFloorCursorScrollTime = TimeSpan.Zero;
                                        editFloorCursorActiveTime = 0;
                                        editFloorCursorScrollPower -= 1;
                                    }
                                    else if (pad.lsx > 0)
                                    {
                                        if ((++editFloorListCursor) >= 24)
                                        {
                                            editFloorListCursor = 0;
                                        }
                                        editFloorCursorScrollMove = 1;
                                        editFloorCursorScrollTime = TimeSpan.Zero;
                                        editFloorCursorActiveTime = 0;
                                        editFloorCursorScrollPower -= 1;
                                    }
                                }
                            }
                            if (Math.Abs(pad.lsy) > 0)
                            {
                                // editFloorScrollPressCount counts frames with the stick pushed.
                                // Past 180, the vertical scroll rate rises from 20 to 100 units
                                // per unit of stick. The count survives between frames only at
                                // full deflection, because keepScrollPressCount is set just for
                                // |lsy| == 1.
                                if ((++editFloorScrollPressCount) > 180)
                                {
                                    camera.scrollPos.Y += pad.lsy * 100.0f;
                                }
                                else
                                {
                                    camera.scrollPos.Y += pad.lsy * 020.0f;
                                }
                                // After the view changes, the front draw area is reset and every
                                // enemy is taken off the ground and disabled. The same three steps
                                // follow each change below to the view or to a floor's speed or
                                // rotation.
                                camera.EditCameraScrollUpdate();
                                map.drawFrontArea.Reset();

                                foreach (Enemy e in enemy)
                                {
                                    e.SetUngroundState();
                                    e.enable = false;
                                }
                                if (Math.Abs(pad.lsy) == 1)
                                {
                                    keepScrollPressCount = true;
                                }
                            }
                            if (Math.Abs(pad.rsx) > 0)
                            {
                                // The right stick's x is used directly as degrees per frame.
                                // Position and target are both rotated about the world Y axis
                                // through the origin, so the camera orbits rather than turning in
                                // place.
                                Quaternion rotMatrix = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(pad.rsx));
                                Vector3.Transform(ref camera.position, ref rotMatrix, out camera.position);
                                Vector3.Transform(ref camera.target, ref rotMatrix, out camera.target);
                            }
                        }
                    }
                    else if (editMode == EditMode.Edit || editMode == EditMode.AddEdit)
                    {
                        if ((pad.trig & AsPad.Buttons.Start) != 0)
                        {
                            Program.game.SE_PlayNG();
                            break;
                        }
                        else if ((pad.trig & AsPad.Buttons.Back) != 0)
                        {
                            Program.game.SE_PlayOK();
                            editEditInfoDisp = !editEditInfoDisp;
                        }
                        else if ((pad.repeat & AsPad.Buttons.A) != 0)
                        {
                            Program.game.SE_PlayOK();
                            // Confirming an added floor scrolls the camera past it by its
                            // FloorSize times 58 and moves the insert cursor beyond it.
                            if (editMode == EditMode.AddEdit)
                            {
                                camera.scrollPos.Y += Map.FloorSize[(int)map.floorList[editFloorInsertCursor].type] * 58;
                                editFloorInsertCursor++;
                            }
                            editMode = EditMode.Floor;
                            break;
                        }
                        else if ((pad.repeat & AsPad.Buttons.Y) != 0)
                        {
                            Program.game.SE_PlayCancel();
                            // Cancel restores the speed and rotation saved in the backup fields.
                            // For AddEdit it also requests Remove.
                            if(editMode == EditMode.AddEdit)
                            {
                                editRun = EditRun.Remove;
                            }
                            editMode = EditMode.Floor;
                            map.floorList[editFloorInsertCursor].editOffsetRotY = editOffsetRotYBackup;
                            map.floorList[editFloorInsertCursor].editBaseSpeed = editBaseSpeedBackup;
                            break;
                        }
                        else if ((pad.repeat & (AsPad.Buttons.Up | AsPad.Buttons.Down)) != 0)
                        {
                            Program.game.SE_PlayCursor();
                            // Speed is first rounded to one decimal so that values made with the
                            // stick snap to the 0.1 grid: 1.23 becomes 1.2, and Up then gives 1.3.
                            // If Up and Down repeat together, Up wins because it is assigned last.
                            // The result is clamped to FloorBaseSpeedMin..FloorBaseSpeedMax.
                            map.floorList[editFloorInsertCursor].editBaseSpeed = (float)(Math.Round(map.floorList[editFloorInsertCursor].editBaseSpeed * 10) / 10);
                            float addValue = 0;
                            if((pad.repeat & AsPad.Buttons.Down) != 0)
                            {
                                addValue = -0.1f;
                            }
                            if ((pad.repeat & AsPad.Buttons.Up) != 0)
                            {
                                addValue = 0.1f;
                            }
                            map.floorList[editFloorInsertCursor].editBaseSpeed += addValue;
                            map.floorList[editFloorInsertCursor].editBaseSpeed = MathHelper.Clamp(map.floorList[editFloorInsertCursor].editBaseSpeed, Map.FloorBaseSpeedMin, Map.FloorBaseSpeedMax);
                            camera.EditCameraScrollUpdate();
                            map.drawFrontArea.Reset();
                            foreach (Enemy e in enemy)
                            {
                                e.SetUngroundState();
                                e.enable = false;
                            }
                            break;
                        }
                        else if ((pad.repeat & (AsPad.Buttons.LeftShoulder | AsPad.Buttons.RightShoulder)) != 0)
                        {
                            Program.game.SE_PlayCursor();
                            float addValue = 0;
                            if ((pad.repeat & AsPad.Buttons.LeftShoulder) != 0)
                            {
                                addValue = -1;
                            }
                            if ((pad.repeat & AsPad.Buttons.RightShoulder) != 0)
                            {
                                addValue = 1;
                            }
                            // Rotation steps by 5.625 degrees, a 64th of a turn, then snaps to the
                            // nearest multiple within 0..360. For example, 10 degrees plus one
                            // step is 15.625, which snaps to 16.875 (1.25 away, against 4.375 for
                            // 11.25). From 0, a left step gives -5.625, which becomes 354.375. If
                            // both shoulders repeat, right wins.
                            float t1 = MathHelper.ToDegrees(map.floorList[editFloorInsertCursor].editOffsetRotY);
                            t1 += 5.625f * addValue;
                            if(t1 < 0) { t1 += 360; }
                            float t2 = MathHelper.ToRadians(t1);
                            float abs = float.MaxValue;
                            float rot = t2;
                            // 5.625 is exactly representable in binary, so repeated float addition
                            // lands exactly on 360 and the loop includes it.
                            for (float t = 0; t <= 360; t += 5.625f)
                            {
                                float v2 = Math.Abs(t1 - t);
                                if (v2 < abs)
                                {
                                    abs = v2;
                                    rot = MathHelper.ToRadians(t);
                                }
                            }
                            t2 = rot;
                            map.floorList[editFloorInsertCursor].editOffsetRotY = t2;
                            // Whole turns are subtracted, so a snap to 360 degrees is stored as 0
                            // and the angle stays in [0, 2π).
                            map.floorList[editFloorInsertCursor].editOffsetRotY -= (int)(map.floorList[editFloorInsertCursor].editOffsetRotY / (Math.PI * 2)) * (float)(Math.PI * 2);
                            camera.EditCameraScrollUpdate();
                            map.drawFrontArea.Reset();
                            foreach (Enemy e in enemy)
                            {
                                e.SetUngroundState();
                                e.enable = false;
                            }
                            break;
                        }
                        else if ((pad.trig & AsPad.Buttons.RightThumbstick) != 0)
                        {
                            Program.game.SE_PlayOK();
                            camera.position = camera.DefaultPosition;
                            camera.target = camera.DefaultTarget;
                        }
                        else
                        {
                            // Here the left stick's y changes speed smoothly by 0.01 per unit of
                            // stick per frame, without the rounding the buttons apply. The same
                            // clamp follows.
                            if (Math.Abs(pad.lsy) > 0)
                            {
                                var power = pad.lsy;
                                map.floorList[editFloorInsertCursor].editBaseSpeed += power * 0.01f;
                                map.floorList[editFloorInsertCursor].editBaseSpeed = MathHelper.Clamp(map.floorList[editFloorInsertCursor].editBaseSpeed, Map.FloorBaseSpeedMin, Map.FloorBaseSpeedMax);
                                camera.EditCameraScrollUpdate();
                                map.drawFrontArea.Reset();
                                foreach (Enemy e in enemy)
                                {
                                    e.SetUngroundState();
                                    e.enable = false;
                                }
                            }
                            // The trigger difference rt - lt is added as degrees per frame, so a
                            // difference of 1 adds one degree. A negative angle is lifted by one
                            // turn, then whole turns are removed, to keep the angle in [0, 2π).
                            if(pad.lt > 0 || pad.rt > 0)
                            {
                                var power = pad.rt - pad.lt;
                                map.floorList[editFloorInsertCursor].editOffsetRotY += MathHelper.ToRadians(1.0f * power);
                                if(map.floorList[editFloorInsertCursor].editOffsetRotY < 0)
                                {
                                    map.floorList[editFloorInsertCursor].editOffsetRotY += (float)(Math.PI * 2.0f);
                                }
                                map.floorList[editFloorInsertCursor].editOffsetRotY -= (int)(map.floorList[editFloorInsertCursor].editOffsetRotY / (Math.PI * 2)) * (float)(Math.PI * 2);
                                camera.EditCameraScrollUpdate();
                                map.drawFrontArea.Reset();
                                foreach (Enemy e in enemy)
                                {
                                    e.SetUngroundState();
                                    e.enable = false;
                                }
                            }
                            if (Math.Abs(pad.rsx) > 0)
                            {
                                Quaternion rotMatrix = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(pad.rsx));
                                Vector3.Transform(ref camera.position, ref rotMatrix, out camera.position);
                                Vector3.Transform(ref camera.target, ref rotMatrix, out camera.target);
                            }
                        }
                    }
                }
            }
            // This runs after the pad loop, and any break also lands here. The hold counter is
            // kept only if some pad held the stick fully this frame.
            if (!keepScrollPressCount)
            {
                editFloorScrollPressCount = 0;
            }
        }

        /// <summary>
        /// The menu callbacks only record the chosen operation in editRun.
        /// </summary>
        void EditCutMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();
            editRun = EditRun.Cut;
        }
        void EditCopyMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();
            editRun = EditRun.Copy;
        }
        void EditPasteMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Paste leaves editRun unchanged and plays NG when no copy list exists.
            if (editFloorEditCopyList == null)
            {
                Program.game.SE_PlayNG();
            }
            else
            {
                Program.game.SE_PlayOK();
                editRun = EditRun.Paste;
            }
        }

        void EditDeleteMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();
            editRun = EditRun.Delete;
        }

        /// <summary>
        /// The order within a frame matters. Collision results must be in before characters move,
        /// sends must be queued before networkSession.Update, and packets are read only after it.
        /// The collision threads restart last, with this frame's GameTime.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            map.Update(gameTime);
            if (IsActiveGame)
            {
                // Each WaitOne blocks until the matching worker signals its end event, which joins
                // the threads started at the bottom of the previous active Update.
                collisionMapThreadEnd4.WaitOne();
                collisionMapThreadEnd5.WaitOne();
                collisionMapThreadEnd3.WaitOne();
            }
            // The three separate passes mean every character finishes UpdateBefore before any runs
            // Update, and every Update finishes before any UpdateEnd.
            foreach (CharacterBase ch in characterList)
            {
                ch.UpdateBefore(gameTime);
            }
            foreach (CharacterBase ch in characterList)
            {
                ch.Update(gameTime);
            }
            foreach (CharacterBase ch in characterList)
            {
                ch.UpdateEnd(gameTime);
            }
            // The state machine and screenTimeTotal advance only while IsActiveGame is true.
            if (IsActiveGame)
            {
                switch (state)
                {
                    case STATE.Init:
                        UpdateInit(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                        break;
                    case STATE.Begin:
                        UpdateBegin(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                        break;
                    case STATE.Ready:
                        UpdateReady(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                        break;
                    case STATE.Run:
                        UpdateRun(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                        break;
                    case STATE.Goal:
                        UpdateGoal(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                        break;
                    case STATE.Result:
                        UpdateResult(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                        break;
                    case STATE.ResultBoxtusyuto:
                        UpdateResultBoxtusyuto(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                        break;
                    case STATE.ResultBoxtusyutoEnd:
                        UpdateResultBoxtusyutoEnd(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                        break;
                    case STATE.ResultWinner:
                        UpdateResultWinner(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                        break;
                    case STATE.ResultEnd:
                        UpdateResultEnd(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                        break;
                    case STATE.Exit:
                        break;
                }
                screenTimeTotal += gameTime.ElapsedGameTime;
            }
            UpdateParticle(gameTime);
            UpdateLight(gameTime);
            UpdateEditRun(gameTime);

            if (networkSession != null && !networkSession.IsDisposed)
            {
                // Gameplay packets are sent only while state's value is below Result.
                // framesSinceLastSend cycles from 0 to FramesBetweenPackets-1 to spread traffic
                // over frames. On frame 0 every local gamer sends through UpdateLocalGamer. On
                // frame 1 the host runs UpdateLocalComGamer, and on frame 2 it runs
                // UpdateLocalEnemy.
                if (state < STATE.Result)
                {
                    switch (framesSinceLastSend)
                    {
                        case 0:
                            foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                            {
                                UpdateLocalGamer(gamer, gameTime);
                            }
                            break;
                        case 1:
                            if (networkSession.IsHost)
                            {
                                foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                                {
                                    UpdateLocalComGamer(gamer, gameTime);
                                }
                            }
                            break;
                        case 2:
                            if (networkSession.IsHost)
                            {
                                foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                                {
                                    UpdateLocalEnemy(gamer, gameTime);
                                }
                            }
                            break;
                    }
                }
                // The session is pumped every frame whatever the state, after this frame's sends
                // and before the packet reads below.
                networkSession.Update();
                if ((++framesSinceLastSend) >= FramesBetweenPackets)
                {
                    framesSinceLastSend = 0;
                }
            }

            // coveredByOtherScreen is passed as false whatever value Update received.
            base.Update(gameTime, otherScreenHasFocus, false);

            if (networkSession != null && !networkSession.IsDisposed)
            {
                foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                {
                    ReadIncomingPackets(gamer, gameTime);
                }
                // updateCount advances only while a session is live.
                updateCount++;
            }

            camera.Update(gameTime);

            if (IsActiveGame)
            {
                // Each thread's GameTime is stored before its start event is set, so the worker
                // reads this frame's time. The next active Update waits for the matching end
                // events.
                threadGameTime4 = gameTime;
                collisionMapThreadStart4.Set();
                threadGameTime5 = gameTime;
                collisionMapThreadStart5.Set();
                threadGameTime3 = gameTime;
                collisionMapThreadStart3.Set();
            }

            // When the session drops back to the Lobby state, every screen is cut without a
            // transition and a fade returns to the lobby. base.IsExiting is set so this block runs
            // only once while the fade plays.
            if (networkSession != null && !base.IsExiting && networkSession.SessionState == NetworkSessionState.Lobby)
            {
                foreach (GameScreen screen in ScreenManager.GetScreens())
                {
                    screen.TransitionOffTime = TimeSpan.Zero;
                }
                FadeoutFilterScreen fadeout = new FadeoutFilterScreen();
                // Only ScoreAttack has a return path here: it loads a background together with
                // JoinPlayerScreen on the same session. Any other game mode throws
                // SystemException.
                fadeout.Exit += (sender, e) =>
                {
                    if (Program.game.runData.gameMode == RunData.GameMode.ScoreAttack)
                    {
                        LoadingScreen.Load(ScreenManager, false, null, null, new GameScreen[] { new BackgroundScreen(), new JoinPlayerScreen(networkSession) });
                        return;
                    }
                    throw new SystemException();
                };
                ScreenManager.AddScreen(fadeout, null);
                base.IsExiting = true;
            }
        }

        void UpdateInit(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Each particle system's focal plane and hyperfocal distance are copied from the bloom
            // settings, so the particle effects use the same values as the bloom pass.
            smokeParticle.effectFocalPlane.SetValue(bloom.FocalPlane);
            smokeParticle.effectHyperFocalDistance.SetValue(bloom.HyperFocalDistance);
            landingParticle.effectFocalPlane.SetValue(bloom.FocalPlane);
            landingParticle.effectHyperFocalDistance.SetValue(bloom.HyperFocalDistance);
            hitParticle.effectFocalPlane.SetValue(bloom.FocalPlane);
            hitParticle.effectHyperFocalDistance.SetValue(bloom.HyperFocalDistance);
            starParticle.effectFocalPlane.SetValue(bloom.FocalPlane);
            starParticle.effectHyperFocalDistance.SetValue(bloom.HyperFocalDistance);
            effect00_00.effectFocalPlane.SetValue(bloom.FocalPlane);
            effect00_00.effectHyperFocalDistance.SetValue(bloom.HyperFocalDistance);
            effect00_01.effectFocalPlane.SetValue(bloom.FocalPlane);
            effect00_01.effectHyperFocalDistance.SetValue(bloom.HyperFocalDistance);

            // In Edit mode the course edit data is built here, once per round, before the
            // countdown starts.
            if (Program.game.runData.runMode == RunData.RunMode.Edit)
            {
                this.map.CreateCourseEditDate();
            }

            // Init advances to Begin after a single active frame.
            state = STATE.Begin;
        }
        void UpdateBegin(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            stateTime += gameTime.ElapsedGameTime;
            // Begin holds for one second before moving to Ready. stateTime is reset to zero, so
            // any overshoot past the threshold is dropped rather than carried into the next state.
            if (stateTime.TotalSeconds >= 1.0f)
            {
                state = STATE.Ready;
                stateTime = TimeSpan.FromSeconds(0);
                Program.game.SE_Play("se_countdownready");
            }
        }
        void UpdateReady(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            stateTime += gameTime.ElapsedGameTime;
            // Ready lasts 1.75 seconds. gameTimeTotal is zeroed here, so the run time counts from
            // the go sound rather than from Init.
            if (stateTime.TotalSeconds >= 1.75f)
            {
                state = STATE.Run;
                stateTime = TimeSpan.FromSeconds(0);
                Program.game.SE_Play("se_countdowngo");
                gameTimeTotal = TimeSpan.Zero;
            }
        }
    }
}
