/*
 * Draws the course editor's 2D overlay on top of the game screen, using one SpriteBatch Begin/End
 * pair, and picks the layout from editMode. In floor mode it shows a scrolling carousel of floor
 * thumbnails around editFloorListCursor. Above it, two text lines give the course length up to
 * editFloorInsertCursor and the whole course length. In edit and add-edit modes it shows the Y
 * rotation and base speed of the floor at editFloorInsertCursor. When editEditInfoDisp is set,
 * both modes also draw a two-row bar of button icons with their labels. The carousel animation
 * reads and advances editFloorCursorScrollTime and editFloorCursorActiveTime while drawing, so how
 * fast it moves depends on how often this method runs.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Net;
using BraveFen;
using DorvaBex.Main.Localization;

using Microsoft.Xna.Framework.GamerServices;

namespace Main.Game01
{
    /// <summary>
	/// This screen implements the actual game logic.
	/// </summary>
	public partial class GameMain : GameScreen
	{
        /// <summary>
        /// Renders the overlay for the current frame; gameTime is used only to advance the
        /// floor-scroll animation.
        /// </summary>
        void DrawEditOverlay(GameTime gameTime)
        {
            // The key bar takes the band from 10% of the viewport height down about 80 pixels, so
            // the content starts lower when the bar is shown (200) than when it is hidden (110).
            // The two info lines sit 42 pixels above baseY.
            int baseY = (editEditInfoDisp ? 200 : 110);
            // Returns before Begin, so without edit data nothing is drawn and no SpriteBatch batch
            // is left open.
            if (map.courseEditData == null) return;
            // Multiplying by TransitionAlpha fades every overlay element together with the
            // screen's transition.
            Color color = Color.White * TransitionAlpha;
            // Uses the default SpriteBatch state; each draw call below goes into this one batch,
            // which is closed at the end of the method.
            Program.game.spriteBatch.Begin();

            // Floor mode: the player browses floor pieces in a carousel and picks where to insert
            // them.
            if (editMode == EditMode.Floor)
            {
                if (editEditInfoDisp)
                {
                    // backgrounds
                    Rectangle rectangle1 = new Rectangle(0, (int)(Program.game.viewport.Height * 0.1f), Program.game.viewport.Width, 80);
                    // A strip the full width of the viewport and 80 pixels tall, starting at 10%
                    // of the viewport height. It holds the two 40-pixel rows of key hints.
                    Program.game.spriteBatch.Draw(windowTexture, rectangle1, color);

                    // key descriptions (top bar)
                    Vector2 rightBottom = new Vector2(Program.game.viewport.Width * 0.9f, Program.game.viewport.Height * 0.1f + 4);
                    // Key hints are laid out right to left from 90% of the viewport width. A
                    // cursor X moves left past each label (its width plus 8) and then past its
                    // icon (its width plus 40). For example, on a 1280-wide viewport a 60-pixel
                    // label covers 1092–1152, the cursor moves to 1084, a 32-pixel icon covers
                    // 1052–1084, and the next label ends at 1012.
                    Vector2 ss1 = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.CourseEdit_Remove);
                    Vector2 fontOrigin1 = new Vector2(0, ss1.Y / 2);
                    // The origin added here is subtracted again by DrawString, so the text's
                    // top-left lands at (cursor − width, row top + 2) and its right edge meets the
                    // cursor.
                    Vector2 textPosition1 = rightBottom + fontOrigin1 + new Vector2(-ss1.X, 2);
                    rightBottom.X -= ss1.X + 8;
                    Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.CourseEdit_Remove, textPosition1, color, 0, fontOrigin1, 1.0f, SpriteEffects.None, 0);

                    // Each button icon is scaled to 32 pixels high and keeps its aspect ratio. For
                    // example, a 64×48 texture becomes (32/48)·64 ≈ 42 pixels wide.
                    var rectangle2 = new Rectangle((int)rightBottom.X, (int)rightBottom.Y, (int)((32f / buttonBTexture.Height) * buttonBTexture.Width), 32);
                    // The rectangle is built with its left edge at the cursor, so it is moved left
                    // by its own width to end at the cursor, just as the text does.
                    rectangle2.Offset(-rectangle2.Width, 0);
                    Program.game.spriteBatch.Draw(buttonBTexture, rectangle2, color);
                    // The 40-pixel gap separates this label/icon pair from the next one to its
                    // left.
                    rightBottom.X -= rectangle2.Width + 40;

                    var ss2 = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.CourseEdit_Insert);
                    Vector2 fontOrigin2 = new Vector2(0, ss2.Y / 2);
                    Vector2 textPosition2 = rightBottom + fontOrigin2 + new Vector2(-ss2.X, 2);
                    rightBottom.X -= ss2.X + 8;
                    Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.CourseEdit_Insert, textPosition2, color, 0, fontOrigin2, 1.0f, SpriteEffects.None, 0);

                    var rectangle3 = new Rectangle((int)rightBottom.X, (int)rightBottom.Y, (int)((32f / buttonATexture.Height) * buttonATexture.Width), 32);
                    rectangle3.Offset(-rectangle3.Width, 0);
                    Program.game.spriteBatch.Draw(buttonATexture, rectangle3, color);
                    rightBottom.X -= rectangle3.Width + 40;

                    var ss3 = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.CourseEdit_CameraRotate);
                    Vector2 fontOrigin3 = new Vector2(0, ss3.Y / 2);
                    Vector2 textPosition3 = rightBottom + fontOrigin3 + new Vector2(-ss3.X, 2);
                    rightBottom.X -= ss3.X + 8;
                    Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.CourseEdit_CameraRotate, textPosition3, color, 0, fontOrigin3, 1.0f, SpriteEffects.None, 0);

                    var rectangle4 = new Rectangle((int)rightBottom.X, (int)rightBottom.Y, (int)((32f / rightThumbstick_lrTexture.Height) * rightThumbstick_lrTexture.Width), 32);
                    rectangle4.Offset(-rectangle4.Width, 0);
                    Program.game.spriteBatch.Draw(rightThumbstick_lrTexture, rectangle4, color);
                    rightBottom.X -= rectangle4.Width + 40;

                    var ss4 = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.CourseEdit_CameraReset);
                    Vector2 fontOrigin4 = new Vector2(0, ss4.Y / 2);
                    Vector2 textPosition4 = rightBottom + fontOrigin4 + new Vector2(-ss4.X, 2);
                    rightBottom.X -= ss4.X + 8;
                    Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.CourseEdit_CameraReset, textPosition4, color, 0, fontOrigin4, 1.0f, SpriteEffects.None, 0);

                    var rectangle5 = new Rectangle((int)rightBottom.X, (int)rightBottom.Y, (int)((32f / rightThumbstickTexture.Height) * rightThumbstickTexture.Width), 32);
                    rectangle5.Offset(-rectangle5.Width, 0);
                    Program.game.spriteBatch.Draw(rightThumbstickTexture, rectangle5, color);
                    rightBottom.X -= rectangle5.Width + 40;

                    var ss5 = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.CourseEdit_InfoDisp);
                    Vector2 fontOrigin5 = new Vector2(0, ss5.Y / 2);
                    Vector2 textPosition5 = rightBottom + fontOrigin5 + new Vector2(-ss5.X, 2);
                    rightBottom.X -= ss5.X + 8;
                    Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.CourseEdit_InfoDisp, textPosition5, color, 0, fontOrigin5, 1.0f, SpriteEffects.None, 0);

                    var rectangle6 = new Rectangle((int)rightBottom.X, (int)rightBottom.Y, (int)((32f / buttonBackTexture.Height) * buttonBackTexture.Width), 32);
                    rectangle6.Offset(-rectangle6.Width, 0);
                    Program.game.spriteBatch.Draw(buttonBackTexture, rectangle6, color);
                    rightBottom.X -= rectangle6.Width + 40;


                    // 2段目
					rightBottom = new Vector2(Program.game.viewport.Width * 0.9f, Program.game.viewport.Height * 0.1f + 4 + 40);

                    // The second row repeats the same right-to-left layout, starting again at 90%
                    // width and 40 pixels lower.
                    var ss11 = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.CourseEdit_Adjustment);
					Vector2 fontOrigin11 = new Vector2(0, ss11.Y / 2);
					Vector2 textPosition11 = rightBottom + fontOrigin11 + new Vector2(-ss11.X, 2);
					rightBottom.X -= ss11.X + 8;
					Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.CourseEdit_Adjustment, textPosition11, color, 0, fontOrigin11, 1.0f, SpriteEffects.None, 0);

					var rectangle12 = new Rectangle((int)rightBottom.X, (int)rightBottom.Y, (int)((32f / buttonYTexture.Height) * buttonYTexture.Width), 32);
					rectangle12.Offset(-rectangle12.Width, 0);
					Program.game.spriteBatch.Draw(buttonYTexture, rectangle12, color);
					rightBottom.X -= rectangle12.Width + 40;

					var ss12 = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.CourseEdit_Edit);
					Vector2 fontOrigin12 = new Vector2(0, ss12.Y / 2);
					Vector2 textPosition12 = rightBottom + fontOrigin12 + new Vector2(-ss12.X, 2);
					rightBottom.X -= ss12.X + 8;
					Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.CourseEdit_Edit, textPosition12, color, 0, fontOrigin12, 1.0f, SpriteEffects.None, 0);

					var rectangle13 = new Rectangle((int)rightBottom.X, (int)rightBottom.Y, (int)((32f / buttonXTexture.Height) * buttonXTexture.Width), 32);
					rectangle13.Offset(-rectangle13.Width, 0);
					Program.game.spriteBatch.Draw(buttonXTexture, rectangle13, color);
					rightBottom.X -= rectangle13.Width + 40;

					var ss13 = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.CourseEdit_EditEndPosition);
					Vector2 fontOrigin13 = new Vector2(0, ss13.Y / 2);
					Vector2 textPosition13 = rightBottom + fontOrigin13 + new Vector2(-ss13.X, 2);
					rightBottom.X -= ss13.X + 8;
					Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.CourseEdit_EditEndPosition, textPosition13, color, 0, fontOrigin13, 1.0f, SpriteEffects.None, 0);

					var rectangle14 = new Rectangle((int)rightBottom.X, (int)rightBottom.Y, (int)((32f / buttonRBTexture.Height) * buttonRBTexture.Width), 32);
					rectangle14.Offset(-rectangle14.Width, 0);
					Program.game.spriteBatch.Draw(buttonRBTexture, rectangle14, color);
					rightBottom.X -= rectangle14.Width + 40;

					var ss14 = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.CourseEdit_EditStartPosition);
					Vector2 fontOrigin14 = new Vector2(0, ss14.Y / 2);
					Vector2 textPosition14 = rightBottom + fontOrigin14 + new Vector2(-ss14.X, 2);
					rightBottom.X -= ss14.X + 8;
					Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.CourseEdit_EditStartPosition, textPosition14, color, 0, fontOrigin14, 1.0f, SpriteEffects.None, 0);

					var rectangle15 = new Rectangle((int)rightBottom.X, (int)rightBottom.Y, (int)((32f / buttonLBTexture.Height) * buttonLBTexture.Width), 32);
					rectangle15.Offset(-rectangle15.Width, 0);
					Program.game.spriteBatch.Draw(buttonLBTexture, rectangle15, color);
					rightBottom.X -= rectangle15.Width + 40;

					var ss15 = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.CourseEdit_Scroll);
					Vector2 fontOrigin15 = new Vector2(0, ss15.Y / 2);
					Vector2 textPosition15 = rightBottom + fontOrigin15 + new Vector2(-ss15.X, 2);
					rightBottom.X -= ss15.X + 8;
					Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.CourseEdit_Scroll, textPosition15, color, 0, fontOrigin15, 1.0f, SpriteEffects.None, 0);

					var rectangle16 = new Rectangle((int)rightBottom.X, (int)rightBottom.Y, (int)((32f / leftThumbstick_udTexture.Height) * leftThumbstick_udTexture.Width), 32);
					rectangle16.Offset(-rectangle16.Width, 0);
					Program.game.spriteBatch.Draw(leftThumbstick_udTexture, rectangle16, color);
					rightBottom.X -= rectangle16.Width + 40;
				}

                // VIEW
                {
                    // offset is the horizontal spacing, in pixels, between the centers of
                    // neighboring thumbnails.
                    int offset = 160;
                    // The size of the first thumbnail is used for every entry, so the layout
                    // assumes all floor render textures share this width. Its height is taken to
                    // be the same for the origin.
                    int size = map.courseEditData[0].floorRenderTexture.Width;
                    Color innerColor = new Color(0.7f, 0.7f, 0.7f, 0.7f);
                    var animeTime = TimeSpan.FromSeconds(0.2f);
                    if (map.courseEditData == null) return;
                    // Thumbnails are drawn around their center, so scaling a thumbnail grows it
                    // evenly in all directions instead of from its corner.
                    Vector2 origin = new Vector2(size / 2, size / 2);
                    // Centers the selected thumbnail horizontally with its top at baseY; adding
                    // origin then turns that top-left into the center point the draws use.
                    Vector2 basePos = new Vector2(((Program.game.viewport.Width - size) / 2), baseY);
                    basePos += origin;
                    // Number of thumbnails needed on each side to reach the screen edge, plus one.
                    // For example, a 1280-wide viewport gives 640/160 + 1 = 5, so entries 2 to 5
                    // away are drawn on each side in addition to the two neighbors.
                    int linesUnit = (Program.game.viewport.Width / 2) / offset + 1;
                    float scale = 1;
                    float inside = 1.3f;
                    float scale2 = 1.0f;
                    Color sideColor = innerColor;
                    Color sideColor2 = Color.White;
                    Color color2 = innerColor;

                    // ratio runs from 0 to 1 over 0.2 seconds after a scroll and then stays at 1.
                    // It is taken before the time is advanced, so the first frame after a scroll
                    // draws the starting pose.
                    float ratio = 1;
                    if (editFloorCursorScrollTime < animeTime)
                    {
                        ratio = (float)(editFloorCursorScrollTime.TotalMilliseconds / animeTime.TotalMilliseconds);
                        // The animation clock is advanced here in the draw pass, not in an update.
                        editFloorCursorScrollTime += gameTime.ElapsedGameTime;
                    }
                    // The whole strip starts offset by one thumbnail width and eases back to rest.
                    // For example, with a 128-pixel thumbnail it starts 128 pixels off and ends at
                    // 0.
                    float moveX = MathHelper.SmoothStep((float)size, 0, ratio);

                    // After a scroll in the negative direction, the strip starts shifted left. The
                    // right-hand neighbor (cursor + 1) starts with the enlarged white look of a
                    // selection and eases to the normal look, while the new center eases from
                    // normal to selected.
                    if (editFloorCursorScrollMove < 0)
                    {
                        /* left */
                        basePos.X -= moveX;
                        // scale2 goes from 1.3 at ratio 0 to 1 at ratio 1. inside goes the other
                        // way, from 1 to 1.3, so the two thumbnails swap sizes smoothly.
                        scale2 = MathHelper.SmoothStep(1.3f, 1, ratio);
                        inside = MathHelper.SmoothStep(1.3f, 1, 1 - ratio);
                        color2 = new Color(Vector4.SmoothStep(Vector4.One, innerColor.ToVector4(), ratio));
                        // sideColor2 goes from innerColor to white as ratio rises, so the center
                        // brightens while the neighbor fades to the dim innerColor.
                        sideColor2 = new Color(Vector4.SmoothStep(Vector4.One, innerColor.ToVector4(), 1 - ratio));
                    }
                    else if (editFloorCursorScrollMove > 0)
                    {
                        /* right */
                        basePos.X += moveX;
                        // Mirror of the negative case: the strip starts shifted right, and the
                        // left-hand neighbor (cursor − 1) takes the outgoing selection's scale and
                        // color.
                        scale = MathHelper.SmoothStep(1.3f, 1, ratio);
                        inside = MathHelper.SmoothStep(1.3f, 1, 1 - ratio);
                        sideColor = new Color(Vector4.SmoothStep(Vector4.One, innerColor.ToVector4(), ratio));
                        sideColor2 = new Color(Vector4.SmoothStep(Vector4.One, innerColor.ToVector4(), 1 - ratio));
                    }

                    float anime = 0;
                    // The pulse phase advances by 0.15 per drawn frame only while the game is
                    // active, so it freezes when the screen loses focus.
                    if (IsActiveGame) editFloorCursorActiveTime += 0.15f;
                    // sin is mapped from −1..1 to 0..1. This adds up to 0.1 to the selected
                    // thumbnail's scale, so when at rest it pulses between 1.3 and 1.4.
                    anime = ((float)System.Math.Sin(editFloorCursorActiveTime) + 1) / 2;

                    // The outer left thumbnails are drawn first, farthest first, at normal scale
                    // in innerColor. Later, closer draws overlap them.
                    for (int j = linesUnit; j > 1; j--)
                    {
                        // Indices wrap around a ring of 24 floor entries, so browsing past either
                        // end continues from the other. For example, cursor 1 and j = 3 give −2,
                        // which becomes 22.
                        int index = editFloorListCursor - j;
                        while (index < 0) index += 24;
                        while (index >= 24) index -= 24;
                        Vector2 pos = basePos;
                        pos.X += (-offset * j);
                        Program.game.spriteBatch.Draw(map.courseEditData[index].floorRenderTexture, pos, null, innerColor, 0, origin, 1, SpriteEffects.None, 0);
                    }
                    {
                        // The left neighbor gets its own draw because it may carry the animated
                        // scale and color after a positive scroll.
                        int index = editFloorListCursor - 1;
                        while (index < 0) index += 24;
                        while (index >= 24) index -= 24;
                        Vector2 pos = basePos;
                        pos.X += (-offset);
                        Program.game.spriteBatch.Draw(map.courseEditData[index].floorRenderTexture, pos, null, sideColor, 0, origin, scale, SpriteEffects.None, 0);
                    }
                    // The outer right thumbnails are drawn the same way, at +offset·l from the
                    // center, with the same 24-entry wrap.
                    for (int l = linesUnit; l > 1; l--)
                    {
                        int index = editFloorListCursor + l;
                        while (index < 0) index += 24;
                        while (index >= 24) index -= 24;
                        Vector2 pos = basePos;
                        pos.X += (offset * l);
                        Program.game.spriteBatch.Draw(map.courseEditData[index].floorRenderTexture, pos, null, innerColor, 0, origin, 1, SpriteEffects.None, 0);
                    }
                    {
                        // The right neighbor uses scale2 and color2, which change only after a
                        // negative scroll.
                        int index = editFloorListCursor + 1;
                        while (index < 0) index += 24;
                        while (index >= 24) index -= 24;
                        Vector2 pos = basePos;
                        pos.X += (offset);
                        Program.game.spriteBatch.Draw(map.courseEditData[index].floorRenderTexture, pos, null, color2, 0, origin, scale2, SpriteEffects.None, 0);
                    }
                    // The selected thumbnail is drawn last so it sits above both neighbors, even
                    // at its enlarged 1.3–1.4 scale.
                    Program.game.spriteBatch.Draw(map.courseEditData[editFloorListCursor].floorRenderTexture, basePos, null, sideColor2, 0, origin, inside + 0.1f * anime, SpriteEffects.None, 0);

                    // comment
                    float curLength = 0;
                    // Adds up the lengths of the floors after floorListBegin and before the insert
                    // cursor, so the text shows how far along the course the insertion point is.
                    // For example, three pieces of length 2.5 give "7.5". If the cursor is at or
                    // before floorListBegin + 1, the total is 0.
                    for (int i = map.floorListBegin + 1; i < editFloorInsertCursor; i++)
                    {
                        // Each floor's length is looked up in Map.FloorSize, indexed by its type
                        // cast to int.
                        curLength += Map.FloorSize[(int)map.floorList[i].type];
                    }
                    // The length is formatted to one decimal place and put into the localized
                    // template.
                    string comment = string.Format(Strings.CourseEdit_CourseCursor, curLength.ToString("F1"));
                    // This line is left-aligned at 15% of the viewport width, 42 pixels above the
                    // carousel.
                    Vector2 leftTop = new Vector2(Program.game.viewport.Width * 0.15f, baseY - 42);
                    var ss = base.ScreenManager.FontKeyInfoText.MeasureString(comment);
                    var fontOrigin = new Vector2(0, ss.Y / 2);
                    var textPosition = leftTop + fontOrigin + new Vector2(0, 2);
                    // Draws a black copy one pixel down and right first, then the text on top, so
                    // it stays readable over the 3D scene.
                    Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, comment, textPosition + new Vector2(1, 1), Color.Black * TransitionAlpha, 0, fontOrigin, 1.0f, SpriteEffects.None, 0);
                    Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, comment, textPosition, color, 0, fontOrigin, 1.0f, SpriteEffects.None, 0);
                    leftTop.X += ss.X;

                    curLength = 0;
                    // Same sum over the whole range between floorListBegin and floorListEnd, both
                    // excluded, giving the total course length.
                    for (int i = map.floorListBegin + 1; i < map.floorListEnd; i++)
                    {
                        curLength += Map.FloorSize[(int)map.floorList[i].type];
                    }
                    comment = string.Format(Strings.CourseEdit_CourseLength, curLength.ToString("F1"));
                    // The total length is right-aligned so its right edge ends at 85% of the
                    // viewport width, opposite the cursor-position text.
                    var rightBottom = new Vector2(Program.game.viewport.Width * 0.85f, baseY - 42);
                    var ss2 = base.ScreenManager.FontKeyInfoText.MeasureString(comment);
                    var fontOrigin2 = new Vector2(0, ss2.Y / 2);
                    var textPosition2 = rightBottom + fontOrigin2 + new Vector2(-ss2.X, 2);
                    rightBottom.X -= ss2.X;
                    Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, comment, textPosition2 + new Vector2(1, 1), Color.Black * TransitionAlpha, 0, fontOrigin2, 1.0f, SpriteEffects.None, 0);
                    Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, comment, textPosition2, color, 0, fontOrigin2, 1.0f, SpriteEffects.None, 0);
                }
            }
            else if (editMode == EditMode.Edit || editMode == EditMode.AddEdit)
            {
                // Edit and add-edit modes use the same key bar layout. Here, several icons share
                // one label and are spaced 2 pixels apart, and a 40-pixel gap comes after the
                // group.
                if (editEditInfoDisp)
                {
                    // backgrounds
                    Rectangle rectangle1 = new Rectangle(0, (int)(Program.game.viewport.Height * 0.1f), Program.game.viewport.Width, 80);
                    Program.game.spriteBatch.Draw(windowTexture, rectangle1, color);

                    // key descriptions (top bar)
                    Vector2 rightBottom = new Vector2(Program.game.viewport.Width * 0.9f, Program.game.viewport.Height * 0.1f + 4);
                    // The first label is shared by the four icons LT, RT, RB and LB, which are
                    // drawn to its left.
                    Vector2 ss2 = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.CourseEdit_FloorRotY_Edit);
                    Vector2 fontOrigin2 = new Vector2(0, ss2.Y / 2);
                    Vector2 textPosition2 = rightBottom + fontOrigin2 + new Vector2(-ss2.X, 2);
                    rightBottom.X -= ss2.X + 8;
                    Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.CourseEdit_FloorRotY_Edit, textPosition2, color, 0, fontOrigin2, 1.0f, SpriteEffects.None, 0);

                    var rectangle = new Rectangle((int)rightBottom.X, (int)rightBottom.Y, (int)((32f / buttonLTTexture.Height) * buttonLTTexture.Width), 32);
                    rectangle.Offset(-rectangle.Width, 0);
                    Program.game.spriteBatch.Draw(buttonLTTexture, rectangle, color);
                    rightBottom.X -= rectangle.Width + 2;

                    rectangle = new Rectangle((int)rightBottom.X, (int)rightBottom.Y, (int)((32f / buttonRTTexture.Height) * buttonRTTexture.Width), 32);
                    rectangle.Offset(-rectangle.Width, 0);
                    Program.game.spriteBatch.Draw(buttonRTTexture, rectangle, color);
                    rightBottom.X -= rectangle.Width + 2;

                    rectangle = new Rectangle((int)rightBottom.X, (int)rightBottom.Y, (int)((32f / buttonRBTexture.Height) * buttonRBTexture.Width), 32);
                    rectangle.Offset(-rectangle.Width, 0);
                    Program.game.spriteBatch.Draw(buttonRBTexture, rectangle, color);
                    rightBottom.X -= rectangle.Width + 2;

                    rectangle = new Rectangle((int)rightBottom.X, (int)rightBottom.Y, (int)((32f / buttonLBTexture.Height) * buttonLBTexture.Width), 32);
                    rectangle.Offset(-rectangle.Width, 0);
                    Program.game.spriteBatch.Draw(buttonLBTexture, rectangle, color);
                    // The last icon of the rotation group ends with the 40-pixel gap that
                    // separates it from the speed group.
                    rightBottom.X -= rectangle.Width + 40;


                    var ss3 = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.CourseEdit_FloorSpeed_Edit);
                    Vector2 fontOrigin3 = new Vector2(0, ss3.Y / 2);
                    Vector2 textPosition3 = rightBottom + fontOrigin3 + new Vector2(-ss3.X, 2);
                    rightBottom.X -= ss3.X + 8;
                    Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.CourseEdit_FloorSpeed_Edit, textPosition3, color, 0, fontOrigin3, 1.0f, SpriteEffects.None, 0);

                    // The speed label is shared by the D-pad and left-thumbstick icons.
                    rectangle = new Rectangle((int)rightBottom.X, (int)rightBottom.Y, (int)((32f / dPad_udTexture.Height) * dPad_udTexture.Width), 32);
                    rectangle.Offset(-rectangle.Width, 0);
                    Program.game.spriteBatch.Draw(dPad_udTexture, rectangle, color);
                    rightBottom.X -= rectangle.Width + 2;

                    rectangle = new Rectangle((int)rightBottom.X, (int)rightBottom.Y, (int)((32f / leftThumbstick_udTexture.Height) * leftThumbstick_udTexture.Width), 32);
                    rectangle.Offset(-rectangle.Width, 0);
                    Program.game.spriteBatch.Draw(leftThumbstick_udTexture, rectangle, color);
                    rightBottom.X -= rectangle.Width + 40;


                    var ss5 = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.CourseEdit_CameraRotate);
                    Vector2 fontOrigin5 = new Vector2(0, ss5.Y / 2);
                    Vector2 textPosition5 = rightBottom + fontOrigin5 + new Vector2(-ss5.X, 2);
                    rightBottom.X -= ss5.X + 8;
                    Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.CourseEdit_CameraRotate, textPosition5, color, 0, fontOrigin5, 1.0f, SpriteEffects.None, 0);

                    var rectangle4 = new Rectangle((int)rightBottom.X, (int)rightBottom.Y, (int)((32f / rightThumbstick_lrTexture.Height) * rightThumbstick_lrTexture.Width), 32);
                    rectangle4.Offset(-rectangle4.Width, 0);
                    Program.game.spriteBatch.Draw(rightThumbstick_lrTexture, rectangle4, color);
                    rightBottom.X -= rectangle4.Width + 40;

                    var ss4 = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.CourseEdit_CameraReset);
                    Vector2 fontOrigin4 = new Vector2(0, ss4.Y / 2);
                    Vector2 textPosition4 = rightBottom + fontOrigin4 + new Vector2(-ss4.X, 2);
                    rightBottom.X -= ss4.X + 8;
                    Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.CourseEdit_CameraReset, textPosition4, color, 0, fontOrigin4, 1.0f, SpriteEffects.None, 0);

                    var rectangle5 = new Rectangle((int)rightBottom.X, (int)rightBottom.Y, (int)((32f / rightThumbstickTexture.Height) * rightThumbstickTexture.Width), 32);
                    rectangle5.Offset(-rectangle5.Width, 0);
                    Program.game.spriteBatch.Draw(rightThumbstickTexture, rectangle5, color);
                    rightBottom.X -= rectangle5.Width + 40;


                    // 2段目
                    rightBottom = new Vector2(Program.game.viewport.Width * 0.9f, Program.game.viewport.Height * 0.1f + 4 + 40);

                    // The second row lists cancel (B), confirm (A) and the info-display toggle
                    // (Back).
                    var ss3b = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.Common_Cancel);
                    Vector2 fontOrigin3b = new Vector2(0, ss3b.Y / 2);
                    var textPosition3b = rightBottom + fontOrigin3b + new Vector2(-ss3b.X, 2);
                    rightBottom.X -= ss3b.X + 8;
                    Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.Common_Cancel, textPosition3b, color, 0, fontOrigin3b, 1.0f, SpriteEffects.None, 0);

                    var rectangle3b = new Rectangle((int)rightBottom.X, (int)rightBottom.Y, (int)((32f / buttonBTexture.Height) * buttonBTexture.Width), 32);
                    rectangle3b.Offset(-rectangle3b.Width, 0);
                    Program.game.spriteBatch.Draw(buttonBTexture, rectangle3b, color);
                    rightBottom.X -= rectangle3b.Width + 40;

                    var ss6 = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.Common_OK);
                    Vector2 fontOrigin6 = new Vector2(0, ss6.Y / 2);
                    var textPosition6 = rightBottom + fontOrigin6 + new Vector2(-ss6.X, 2);
                    rightBottom.X -= ss6.X + 8;
                    Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.Common_OK, textPosition6, color, 0, fontOrigin6, 1.0f, SpriteEffects.None, 0);

                    var rectangle6 = new Rectangle((int)rightBottom.X, (int)rightBottom.Y, (int)((32f / buttonATexture.Height) * buttonATexture.Width), 32);
                    rectangle6.Offset(-rectangle6.Width, 0);
                    Program.game.spriteBatch.Draw(buttonATexture, rectangle6, color);
                    rightBottom.X -= rectangle6.Width + 40;

                    var ss5b = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.CourseEdit_InfoDisp);
                    Vector2 fontOrigin5b = new Vector2(0, ss5b.Y / 2);
                    Vector2 textPosition5b = rightBottom + fontOrigin5b + new Vector2(-ss5b.X, 2);
                    rightBottom.X -= ss5b.X + 8;
                    Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.CourseEdit_InfoDisp, textPosition5b, color, 0, fontOrigin5b, 1.0f, SpriteEffects.None, 0);

                    var rectangle6b = new Rectangle((int)rightBottom.X, (int)rightBottom.Y, (int)((32f / buttonBackTexture.Height) * buttonBackTexture.Width), 32);
                    rectangle6b.Offset(-rectangle6b.Width, 0);
                    Program.game.spriteBatch.Draw(buttonBackTexture, rectangle6b, color);
                    rightBottom.X -= rectangle6b.Width + 40;
                }

                // comment
                {
                    // The floor at editFloorInsertCursor stores its rotation in radians; it is
                    // converted to degrees for display. For example, π/4 is shown as "45.00".
                    float curAngleY = MathHelper.ToDegrees(map.floorList[editFloorInsertCursor].editOffsetRotY);
                    string comment = string.Format(Strings.CourseEdit_FloorRotY, curAngleY.ToString("F2"));
                    Vector2 leftTop = new Vector2(Program.game.viewport.Width * 0.15f, baseY - 42);
                    var ss = base.ScreenManager.FontKeyInfoText.MeasureString(comment);
                    var fontOrigin = new Vector2(0, ss.Y / 2);
                    var textPosition = leftTop + fontOrigin + new Vector2(0, 2);
                    Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, comment, textPosition + new Vector2(1, 1), Color.Black * TransitionAlpha, 0, fontOrigin, 1.0f, SpriteEffects.None, 0);
                    Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, comment, textPosition, color, 0, fontOrigin, 1.0f, SpriteEffects.None, 0);

                    leftTop.X += ss.X;
                    // The base speed of the same floor is shown to two decimal places,
                    // right-aligned at 85% width, opposite the rotation.
                    comment = string.Format(Strings.CourseEdit_FloorSpeed, map.floorList[editFloorInsertCursor].editBaseSpeed.ToString("F2"));
                    var rightBottom = new Vector2(Program.game.viewport.Width * 0.85f, baseY - 42);
                    var ss2 = base.ScreenManager.FontKeyInfoText.MeasureString(comment);
                    var fontOrigin2 = new Vector2(0, ss2.Y / 2);
                    var textPosition2 = rightBottom + fontOrigin2 + new Vector2(-ss2.X, 2);
                    rightBottom.X -= ss2.X;
                    Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, comment, textPosition2 + new Vector2(1, 1), Color.Black * TransitionAlpha, 0, fontOrigin2, 1.0f, SpriteEffects.None, 0);
                    Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, comment, textPosition2, color, 0, fontOrigin2, 1.0f, SpriteEffects.None, 0);
                }
            }
            // Closes the batch opened at the top. This path covers floor mode, both edit modes and
            // any other mode, which draws nothing between Begin and End.
            Program.game.spriteBatch.End();
        }
    }
}
