/*
 * Drives a fixed-angle camera that scrolls upward along Y as characters climb and turns around the
 * vertical axis to follow human players. Each Update stores last frame's view-projection matrix
 * and lets the base class update. Then, only while the game screen is active, it records the
 * previous scroll position and runs the step for the current mode. In Game mode
 * GameCameraScrollUpdate eases scrollPos toward the highest grounded, caught or finished character
 * and turns the camera. In Edit mode EditCameraScrollUpdate clamps the scroll, and the first floor
 * above the view becomes the edit insert cursor.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

using BraveFen;

namespace Main.Game01
{
    public class Camera : AsCamera
    {
        /// <summary>
        /// Dead zone: the tracked character height must exceed scrollPos.Y by more than this before
        /// height-driven scrolling starts; it is also the scale of the sine ease-in.
        /// </summary>
        const float SepalateLength = 200.0f;
        /// <summary>
        /// Multiplied by 0.6, this caps the excess height used for scrolling at 120 units.
        /// </summary>
        const float SepalateWidth = 200.0f;
        /// <summary>
        /// Minimum per-frame climb while running, so the view keeps creeping up even when nobody
        /// climbs.
        /// </summary>
        const float ScrollMinY = 0.1f;
        const float ScrollMinYFast = 0.333f;
        const float ScrollGoalDoneMax = -100f;
        /// <summary>
        /// Degrees; a human character more than 30 degrees off the camera direction, measured
        /// horizontally, makes the camera turn (see the rotation block in GameCameraScrollUpdate).
        /// </summary>
        const float CameraRotateSepalate = 60f;

        GameMain screen;

        public Vector3 scrollPos;
        public Vector3 scrollPosPrev;
        /// <summary>
        /// Matrix of the previous frame, captured at the start of Update before the base class
        /// changes position or target.
        /// </summary>
        public Matrix viewProjectionPrev;

        /// <summary>
        /// Only Y is used: the last per-frame scroll step, which is the starting point of the next
        /// SmoothStep.
        /// </summary>
        Vector3 powerPrev;
        /// <summary>
        /// Last applied yaw step in radians, eased toward the new target each frame.
        /// </summary>
        float powerRotPrev;

        /// <summary>
        /// Highest Y any character has reached while grounded, caught or finished; it only grows in
        /// this class, so scrolling never chases a character downward.
        /// </summary>
        public float charMaxY;

        public Vector3 DefaultPosition { get { return new Vector3(0, 450, 2000); } }
        public Vector3 DefaultTarget { get { return new Vector3(0, 0, -500); } }
        /// <summary>
        /// Narrow field of view, near/far planes at 1000 and 10000, and the camera 2000 units in
        /// front of the origin; scroll starts at zero in every run mode.
        /// </summary>
        public Camera(GameMain s)
        {
            screen = s;

            fieldOfView = 0.2f;
            position = DefaultPosition;
            target = DefaultTarget;
            nearPlaneDistance = 1000.0f;
            farPlaneDistance = 10000.0f;

            if(Program.game.runData.runMode == RunData.RunMode.Game)
                scrollPos = new Vector3(0, 0, 0);
            else if (Program.game.runData.runMode == RunData.RunMode.Edit)
                scrollPos = new Vector3(0, 0, 0);
            else if (Program.game.runData.runMode == RunData.RunMode.HowToPlay)
                scrollPos = new Vector3(0, 0, 0);

            // A matching previous value makes GetMove report zero before the first update.
            scrollPosPrev = scrollPos;
            charMaxY = 0f;
        }

        public override void Update(GameTime gameTime)
        {
            // Taken before base.Update so it describes the view drawn last frame.
            viewProjectionPrev = ViewProjectionMatrix();

            base.Update(gameTime);

            if(screen.IsActiveGame)
            {
                // Saved before the scroll step so GetMove returns this frame's delta; it is not
                // refreshed while the screen is inactive.
                scrollPosPrev = scrollPos;

                if(Program.game.runData.runMode == RunData.RunMode.Game)
                {
                    GameCameraScrollUpdate();
                }
                else if (Program.game.runData.runMode == RunData.RunMode.Edit)
                {
                    EditCameraScrollUpdate();

                    Vector3 drawOffset = screen.map.drawFrontArea.offsetBegin;
                    float drawSize = screen.map.drawFrontArea.sizeBegin;
                    // Walks the visible floors, accumulating each floor's height; the first
                    // non-start floor whose offset lies above scrollPos becomes the insert cursor.
                    // If none does, the cursor keeps its old value.
                    for (int floor = screen.map.drawFrontArea.floorBegin; floor <= screen.map.drawFrontArea.floorEnd; floor++)
                    {
                        int type = (int)screen.map.floorList[floor].type;
                        Vector3 pos = drawOffset - scrollPos;

                        if (screen.map.floorList[floor].type != Map.FloorType.FloorStart && pos.Y > 0)
                        {
                            screen.editFloorInsertCursor = floor;
                            break;
                        }

                        drawOffset.Y += Map.FloorSapalateHeightSize * Map.FloorSize[type];
                        drawSize += Map.FloorSize[type];
                    }
                }
                else if (Program.game.runData.runMode == RunData.RunMode.HowToPlay)
                {
                }
            }
        }

        public override void Copy(AsCamera src)
        {
            // The cast throws InvalidCastException if src is not a Camera; charMaxY and the
            // smoothing state are not copied.
            Camera csrc = (Camera)src;
            base.Copy(src);
            scrollPos = csrc.scrollPos;
            scrollPosPrev = csrc.scrollPosPrev;
            viewProjectionPrev = csrc.viewProjectionPrev;
        }

        public Vector3 GetMove()
        {
            return scrollPos - scrollPosPrev;
        }

        public void GameCameraScrollUpdate()
        {
            // Scrolling and turning run only in the Run and Goal states.
            if (screen.state == GameMain.STATE.Run || screen.state == GameMain.STATE.Goal)
            {
                {
                    foreach (Character ch in screen.character)
                    {
                        if(ch.IsGround || ch.IsStateCaught || ch.goalDone)
                        {
                            charMaxY = Math.Max(charMaxY, ch.Pos().Y);
                        }
                    }

                    float diffY = charMaxY - scrollPos.Y;

                    // Example: charMaxY 300 above scrollPos.Y leaves diffY 100 past the dead zone,
                    // under the 120 cap; power = sin(pi/2 * 100/200) ≈ 0.707, so the target step
                    // is about 70.7 and never exceeds the excess itself. Because the excess is
                    // capped at 120, the sine branch is always taken.
                    if (diffY > Camera.SepalateLength)
                    {
                        diffY -= Camera.SepalateLength;
                        float diffY2 = diffY;
                        diffY = MathHelper.Clamp(diffY, 0, Camera.SepalateWidth * 0.6f);

                        float power = diffY < Camera.SepalateLength ? (float)System.Math.Sin((Math.PI * 0.5f) * (diffY / Camera.SepalateLength)) : 1;
                        diffY = diffY * power;
                        diffY = MathHelper.Clamp(diffY, 0, diffY2);
                    }
                    else
                    {
                        diffY = 0;
                    }

                    // With amount 0.2, SmoothStep moves 0.2²·(3−2·0.2) = 10.4% of the way from the
                    // last step to the target, so from 0 toward 70.7 it gives about 7.35.
                    float srcMoveY = MathHelper.SmoothStep(powerPrev.Y, diffY, 0.2f);

                    if (screen.state == GameMain.STATE.Run)
                    {
                        srcMoveY = Math.Max(srcMoveY, ScrollMinY);
                    }
                    else if (screen.state == GameMain.STATE.Goal)
                    {
                        Vector3 goalFloorOffset = Vector3.Zero;
                        Vector3 drawOffset = screen.map.drawFrontArea.offsetBegin;
                        float drawSize = screen.map.drawFrontArea.sizeBegin;
                        // Finds the goal floor's height. goalFloorOffset is set before the goal
                        // test, so it holds the summed sizes of the floors below the goal, scaled
                        // by FloorSapalateHeightSize; with no goal floor in range it holds the
                        // last floor's value.
                        for (int floor = screen.map.drawFrontArea.floorBegin; floor <= screen.map.drawFrontArea.floorEnd; floor++)
                        {
                            int type = (int)screen.map.floorList[floor].type;
                            goalFloorOffset.Y = drawSize * Map.FloorSapalateHeightSize;
                            if (screen.map.floorList[floor].type == Map.FloorType.FloorGoal)
                            {
                                break;
                            }
                            drawOffset.Y += Map.FloorSapalateHeightSize * Map.FloorSize[type];
                            drawSize += Map.FloorSize[type];
                        }

                        if (Program.game.runData.gameMode == RunData.GameMode.ScoreAttack)
                        {
                            // In score attack the forced creep continues only until the view is 100
                            // units past the goal floor, then only character height moves it.
                            if (goalFloorOffset.Y - scrollPos.Y >= ScrollGoalDoneMax)
                            {
                                srcMoveY = Math.Max(srcMoveY, ScrollMinY);
                            }
                        }
                        else if(Program.game.runData.gameMode == RunData.GameMode.TimeAttack)
                        {
                            // Time attack keeps a faster forced climb, about a third of a unit per
                            // frame, through the whole goal phase.
                            srcMoveY = Math.Max(srcMoveY, ScrollMinYFast);
                        }
                    }

                    scrollPos.Y += srcMoveY;
                    // Stored so the next frame eases from this step.
                    powerPrev.Y = srcMoveY;
                }

                // 回転
                {
                    int plNum = 0;
                    float rot = MathHelper.ToRadians(CameraRotateSepalate);
                    {
                        // Horizontal direction from target to camera; each character's direction
                        // is its horizontal position measured from the origin.
                        Vector3 camDir = position - target;
                        camDir.Y = 0;
                        camDir.Normalize();

                        {
                            float roll = 0f;

                            if(screen.networkSession == null)
                            {
                                plNum = 0;
                                foreach (Character ch in screen.character)
                                {
                                    if (!ch.com)
                                    {
                                        Vector3 chDir = ch.Pos();
                                        chDir.Y = 0;
                                        chDir.Normalize();

                                        // For unit vectors the dot product is cos θ, so Asin gives
                                        // 90° − θ, where θ is the angle between the camera and
                                        // character directions. Characters within 30° (chAxis
                                        // above 60°) are skipped, as are those on the Y axis,
                                        // whose normalised direction is NaN.
                                        float chAxis = (float)System.Math.Asin(Vector3.Dot(camDir, chDir));
                                        if (chAxis > rot || float.IsNaN(chAxis)) continue;

                                        // subAxis = θ − 30°, so a character 50° off gives 20°; its
                                        // sign follows which side of the camera the character is
                                        // on.
                                        float subAxis = rot - chAxis;
                                        Vector3 subCam = Vector3.Cross(Vector3.UnitY, camDir);

                                        if (Vector3.Dot(subCam, chDir) < 0f)
                                        {
                                            subAxis = -subAxis;
                                        }

                                        roll += subAxis;
                                        plNum++;
                                    }
                                }

                                // With several local human players the camera does not turn: roll
                                // is reset, each out-of-band character is rotated around Y by the
                                // negative of its own offset, and a caught one is switched to
                                // gliding.
                                if(plNum > 1)
                                {
                                    roll = 0f;
                                    foreach (Character ch in screen.character)
                                    {
                                        if (!ch.com)
                                        {
                                            Vector3 chDir = ch.Pos();
                                            chDir.Y = 0;
                                            chDir.Normalize();

                                            float chAxis = (float)System.Math.Asin(Vector3.Dot(camDir, chDir));
                                            if (chAxis > rot || float.IsNaN(chAxis)) continue;

                                            float subAxis = rot - chAxis;
                                            Vector3 subCam = Vector3.Cross(Vector3.UnitY, camDir);

                                            if (Vector3.Dot(subCam, chDir) < 0f)
                                            {
                                                subAxis = -subAxis;
                                            }

                                            Vector3 chPos = Vector3.Transform(ch.Pos(), Matrix.CreateRotationY(-subAxis));
                                            ch.pos = chPos;

                                            if (ch.IsStateCaught)
                                            {
                                                ch.ChangeState(CharacterBase.STATE.Gliding);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                foreach (Character ch in screen.character)
                                {
                                    // Online, only characters owned by a local gamer whose Tag
                                    // matches the character index contribute; their offsets are
                                    // summed with no player count, so all such players add to the
                                    // turn.
                                    LocalNetworkGamer gamer = ch.gamer as LocalNetworkGamer;
                                    if (gamer != null && ch.index == (int)gamer.Tag)
                                    {
                                        Vector3 chDir = ch.Pos();
                                        chDir.Y = 0;
                                        chDir.Normalize();

                                        float chAxis = (float)System.Math.Asin(Vector3.Dot(camDir, chDir));
                                        if (chAxis > rot || float.IsNaN(chAxis)) continue;

                                        float subAxis = rot - chAxis;
                                        Vector3 subCam = Vector3.Cross(Vector3.UnitY, camDir);

                                        if (Vector3.Dot(subCam, chDir) < 0f)
                                        {
                                            subAxis = -subAxis;
                                        }

                                        roll += subAxis;
                                    }
                                }
                            }

                            // Amount 0.5 is SmoothStep's midpoint, so each frame applies the point
                            // halfway between the last turn step and the new target.
                            float rollPrev = MathHelper.SmoothStep(powerRotPrev, roll, 0.5f);
                            powerRotPrev = rollPrev;

                            Quaternion quat = Quaternion.CreateFromAxisAngle(Vector3.UnitY, rollPrev);
                            // Position and target are rotated about the world Y axis every frame,
                            // so the turn accumulates until no character lies outside the band and
                            // roll eases toward zero.
                            Vector3.Transform(ref position, ref quat, out position);
                            Vector3.Transform(ref target, ref quat, out target);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the edit scroll between 0 and one floor unit beyond the map's total floor size,
        /// scaled by FloorSapalateHeightSize.
        /// </summary>
        public void EditCameraScrollUpdate()
        {
            if (Program.game.runData.runMode == RunData.RunMode.Edit)
            {
                if (scrollPos.Y < 0) scrollPos.Y = 0;
                if (scrollPos.Y > (screen.map.floorListTotalSize + 1) * Map.FloorSapalateHeightSize) scrollPos.Y = (screen.map.floorListTotalSize + 1) * Map.FloorSapalateHeightSize;
            }
        }

        public void HowToPlayCameraReset()
        {
        }
    }
}
