/*
 * Animates the map's floors and blocks each frame and answers queries about where they have moved.
 * Update runs UpdateFloorOffset and then UpdateBlockOffset over the floors in drawFrontArea's
 * range. UpdateFloorOffset rebuilds each floor's per-object-type offset matrices from total screen
 * time, keeps last frame's copy in objectTypeOffsetMatrixPrev, and resets and stretches the
 * floor's bounding box. UpdateBlockOffset drives the moving blocks with timers and a small state
 * machine, disables blocks whose path ends, tells remote gamers, and adds lights and particles.
 * The Get*OffsetMatrix methods combine a block's move matrix, its floor's type matrix and the
 * floor's edit rotation into one transform, or into a frame-to-frame change in the One variants,
 * for callers that place or collide with blocks.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BraveFen;
using Microsoft.Xna.Framework.Net;


namespace Main.Game01
{
    public partial class Map
    {
        public int[] MaterialPriority;
        public float[] MaterialAccelerationFriction;
        public float[] MaterialSlowdownFriction;

        /// <summary>
        /// Each render target is null-checked, so this can run when only some of them were created.
        /// The references stay in the fields after Dispose.
        /// </summary>
        public virtual void UnloadContent()
        {
            if (timeRT != null)
                timeRT.Dispose();
            if (time_normRT != null)
                time_normRT.Dispose();
            if (remainingRT != null)
                remainingRT.Dispose();
            if (remaining_normRT != null)
                remaining_normRT.Dispose();
        }

        /// <summary>
        /// Animation runs only while the game screen is active and its state is at or before
        /// Goal. Floor offsets are computed before block offsets, because block positions read
        /// the floor matrices this frame.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // STATE is compared by its numeric order, so every state declared before Goal animates
            // too; after Goal, matrices and bounding boxes keep their last values.
            if (screen.IsActiveGame && screen.state <= GameMain.STATE.Goal)
            {
                UpdateFloorModel(gameTime);
                UpdateFloorOffset(gameTime);
                UpdateBlockOffset(gameTime);
            }
        }

        void UpdateFloorModel(GameTime gameTime)
        {

        }

        /// <summary>
        /// Walks floors floorBegin to floorEnd inclusive. For each floor it bumps the frame
        /// counter, recomputes only the animation slots that already hold a value, then rebuilds
        /// the bounding box. A slot whose Matrix? is null is never filled here, so which animations
        /// a floor has is fixed by whoever first populated objectTypeOffsetMatrix. This method only
        /// switches between values.
        /// </summary>
        void UpdateFloorOffset(GameTime gameTime)
        {
            int floorBegin = drawFrontArea.floorBegin;
            int floorEnd = drawFrontArea.floorEnd;

            for (int floorIndex = floorBegin; floorIndex <= floorEnd; floorIndex++)
            {
                // count rises once per Update for every floor in range, whether or not it
                // animates; UpdateBlockOffset uses count % 4 and count % 8 to pace particles.
                floorList[floorIndex].count++;

                // Each period below is N / editBaseSpeed seconds, so a speed of zero is skipped
                // rather than turned into an infinite period; the floor's matrices then stay as
                // they were. A negative speed gives negative time and reverses every animation.
                if (floorList[floorIndex].objectTypeOffsetMatrix != null && floorList[floorIndex].editBaseSpeed != 0)
                {
                    float time;

                    if (floorList[floorIndex].objectTypeOffsetMatrix[(int)ObjectType.RotateRightFloor].HasValue)
                    {
                        // time counts whole cycles since the screen started. With editBaseSpeed 2
                        // the period is 60 / 2 = 30 s, so at 45 s time is 1.5 and the Y rotation
                        // is 1.5 turns, which looks the same as half a turn.
                        time = (float)(screen.screenTimeTotal.TotalMilliseconds / TimeSpan.FromSeconds(60d / floorList[floorIndex].editBaseSpeed).TotalMilliseconds);

                        // The old matrix is stored before it is overwritten, so
                        // GetBlockOffsetMatrixOne can build the change between frames. Every slot
                        // below keeps this same order.
                        floorList[floorIndex].objectTypeOffsetMatrixPrev[(int)ObjectType.RotateRightFloor] = floorList[floorIndex].objectTypeOffsetMatrix[(int)ObjectType.RotateRightFloor];
                        floorList[floorIndex].objectTypeOffsetMatrix[(int)ObjectType.RotateRightFloor] = Matrix.CreateRotationY(time * MathHelper.TwoPi);
                    }

                    if (floorList[floorIndex].objectTypeOffsetMatrix[(int)ObjectType.RotateLeftFloor].HasValue)
                    {
                        // Same period as RotateRightFloor, but time is negated so the rotation runs the other
                        // way.
                        time = -(float)(screen.screenTimeTotal.TotalMilliseconds / TimeSpan.FromSeconds(60d / floorList[floorIndex].editBaseSpeed).TotalMilliseconds);

                        floorList[floorIndex].objectTypeOffsetMatrixPrev[(int)ObjectType.RotateLeftFloor] = floorList[floorIndex].objectTypeOffsetMatrix[(int)ObjectType.RotateLeftFloor];
                        floorList[floorIndex].objectTypeOffsetMatrix[(int)ObjectType.RotateLeftFloor] = Matrix.CreateRotationY(time * MathHelper.TwoPi);
                    }

                    if (floorList[floorIndex].objectTypeOffsetMatrix[(int)ObjectType.RoundTripRightFloor].HasValue)
                    {
                        // Swing period is 15 / editBaseSpeed seconds, with the yaw following a
                        // sine of ±35°. With speed 1, at 3.75 s time is 0.25, sin is 1 and the
                        // floor is at +35°. At 7.5 s it is back at 0°.
                        time = (float)(screen.screenTimeTotal.TotalMilliseconds / TimeSpan.FromSeconds(15d / floorList[floorIndex].editBaseSpeed).TotalMilliseconds);

                        floorList[floorIndex].objectTypeOffsetMatrixPrev[(int)ObjectType.RoundTripRightFloor] = floorList[floorIndex].objectTypeOffsetMatrix[(int)ObjectType.RoundTripRightFloor];
                        floorList[floorIndex].objectTypeOffsetMatrix[(int)ObjectType.RoundTripRightFloor] = Matrix.CreateRotationY((float)Math.Sin(time * MathHelper.TwoPi) * MathHelper.ToRadians(35));
                    }
                    if (floorList[floorIndex].objectTypeOffsetMatrix[(int)ObjectType.RoundTripLeftFloor].HasValue)
                    {
                        // Mirror of RoundTripRightFloor: same period, with the sine negated so it
                        // swings to the opposite side.
                        time = (float)(screen.screenTimeTotal.TotalMilliseconds / TimeSpan.FromSeconds(15d / floorList[floorIndex].editBaseSpeed).TotalMilliseconds);

                        floorList[floorIndex].objectTypeOffsetMatrixPrev[(int)ObjectType.RoundTripLeftFloor] = floorList[floorIndex].objectTypeOffsetMatrix[(int)ObjectType.RoundTripLeftFloor];
                        floorList[floorIndex].objectTypeOffsetMatrix[(int)ObjectType.RoundTripLeftFloor] = Matrix.CreateRotationY(-(float)Math.Sin(time * MathHelper.TwoPi) * MathHelper.ToRadians(35));
                    }

                    if (floorList[floorIndex].objectTypeOffsetMatrix[(int)ObjectType.RoundTripUpFloor].HasValue)
                    {
                        // Vertical bob with a period of 6 / editBaseSpeed seconds and an amplitude
                        // of half FloorSapalateHeightSize. A quarter cycle in, the floor sits half
                        // a separator height above rest; three quarters in, it sits the same
                        // distance below.
                        time = (float)(screen.screenTimeTotal.TotalMilliseconds / TimeSpan.FromSeconds(6d / floorList[floorIndex].editBaseSpeed).TotalMilliseconds);

                        floorList[floorIndex].objectTypeOffsetMatrixPrev[(int)ObjectType.RoundTripUpFloor] = floorList[floorIndex].objectTypeOffsetMatrix[(int)ObjectType.RoundTripUpFloor];
                        floorList[floorIndex].objectTypeOffsetMatrix[(int)ObjectType.RoundTripUpFloor] = Matrix.CreateTranslation(0f, (float)Math.Sin(time * MathHelper.TwoPi) * (FloorSapalateHeightSize / 2f), 0);
                    }
                    if (floorList[floorIndex].objectTypeOffsetMatrix[(int)ObjectType.RoundTripDownFloor].HasValue)
                    {
                        // Mirror of RoundTripUpFloor: moves down while the other moves up.
                        time = (float)(screen.screenTimeTotal.TotalMilliseconds / TimeSpan.FromSeconds(6d / floorList[floorIndex].editBaseSpeed).TotalMilliseconds);

                        floorList[floorIndex].objectTypeOffsetMatrixPrev[(int)ObjectType.RoundTripDownFloor] = floorList[floorIndex].objectTypeOffsetMatrix[(int)ObjectType.RoundTripDownFloor];
                        floorList[floorIndex].objectTypeOffsetMatrix[(int)ObjectType.RoundTripDownFloor] = Matrix.CreateTranslation(0f, -(float)Math.Sin(time * MathHelper.TwoPi) * (FloorSapalateHeightSize / 2f), 0);
                    }

                    if (floorList[floorIndex].objectTypeOffsetMatrix[(int)ObjectType.InfinityRightFloor].HasValue)
                    {
                        // Period is 10 / editBaseSpeed seconds. The yaw swings ±15° once per
                        // period while the height bobs twice per period, so angle and height
                        // together trace a figure-eight curve.
                        time = (float)(screen.screenTimeTotal.TotalMilliseconds / TimeSpan.FromSeconds(10d / floorList[floorIndex].editBaseSpeed).TotalMilliseconds);

                        floorList[floorIndex].objectTypeOffsetMatrixPrev[(int)ObjectType.InfinityRightFloor] = floorList[floorIndex].objectTypeOffsetMatrix[(int)ObjectType.InfinityRightFloor];
                        floorList[floorIndex].objectTypeOffsetMatrix[(int)ObjectType.InfinityRightFloor] = Matrix.CreateRotationY(-(float)Math.Sin(time * MathHelper.TwoPi) * MathHelper.ToRadians(15f));

                        // The lifted *= on Matrix? appends the translation after the rotation.
                        // With XNA's row vectors, points are rotated first and then raised.
                        floorList[floorIndex].objectTypeOffsetMatrix[(int)ObjectType.InfinityRightFloor] *= Matrix.CreateTranslation(0f, (float)Math.Sin(time * 2f * MathHelper.TwoPi) * (FloorSapalateHeightSize / 2f), 0);
                    }
                    if (floorList[floorIndex].objectTypeOffsetMatrix[(int)ObjectType.InfinityLeftFloor].HasValue)
                    {
                        // Mirror of InfinityRightFloor: both the yaw sine and the height sine have
                        // the opposite sign.
                        time = (float)(screen.screenTimeTotal.TotalMilliseconds / TimeSpan.FromSeconds(10d / floorList[floorIndex].editBaseSpeed).TotalMilliseconds);

                        floorList[floorIndex].objectTypeOffsetMatrixPrev[(int)ObjectType.InfinityLeftFloor] = floorList[floorIndex].objectTypeOffsetMatrix[(int)ObjectType.InfinityLeftFloor];
                        floorList[floorIndex].objectTypeOffsetMatrix[(int)ObjectType.InfinityLeftFloor] = Matrix.CreateRotationY((float)Math.Sin(time * MathHelper.TwoPi) * MathHelper.ToRadians(15f));
                        floorList[floorIndex].objectTypeOffsetMatrix[(int)ObjectType.InfinityLeftFloor] *= Matrix.CreateTranslation(0f, -(float)Math.Sin(time * 2f * MathHelper.TwoPi) * (FloorSapalateHeightSize / 2f), 0);
                    }
                }

                // ベースの当たり判定を更新
                {
                    // BoundingBox is a struct, so this copies the type's box. The vertical stretch
                    // below therefore starts from the unadjusted box each frame instead of adding
                    // up over frames.
                    int floorType = (int)floorList[floorIndex].type;
                    FloorCollisionList floorCollisionList = floorCollision[floorType];

                    floorList[floorIndex].boundingBox = floorCollisionList.boundingBox;
                }
                // 床全体の上下運動
                {
                    float minY;
                    float maxY;
                    // minY is never above 0 and maxY never below 0, so the box only grows. For
                    // example, a bob at -15 with a moving block raised 20 gives minY -15 and maxY
                    // 20, so Min.Y drops by 15 and Max.Y rises by 20.
                    if (screen.map.GetFloorUpDownOffsetMatrix(floorIndex, out minY, out maxY))
                    {
                        floorList[floorIndex].boundingBox.Min.Y += minY;
                        floorList[floorIndex].boundingBox.Max.Y += maxY;
                    }
                }
            }
        }

        /// <summary>
        /// Walks the same floor range after UpdateFloorOffset, because GetBlockOffsetMatrix reads
        /// this frame's floor matrices when placing effects. For each enabled block it first
        /// advances any movement, then emits the effects of meshes that carry effectData. offset
        /// tracks each floor's base position as the loop climbs.
        /// </summary>
        void UpdateBlockOffset(GameTime gameTime)
        {

            int floorBegin = drawFrontArea.floorBegin;
            int floorEnd = drawFrontArea.floorEnd;

            // offset starts at the first visible floor's base and is raised after each floor by
            // that floor's height. Effect positions are therefore built from the floor's base plus
            // the mesh's local centre.
            Vector3 offset = drawFrontArea.offsetBegin;

            for (int floorIndex = floorBegin; floorIndex <= floorEnd; floorIndex++)
            {
                int floorType = (int)floorList[floorIndex].type;
                MapModel floorTypeData = floorTypeList[floorType];
                FloorCollisionList floorCollisionList = floorCollision[floorType];

                foreach (Floor.Block block in floorList[floorIndex].block)
                {
                    // Disabled blocks neither move nor emit effects. Setting enable to false
                    // anywhere below takes effect from the next frame on.
                    if (!block.enable)
                        continue;

                    // A block's index is also its mesh index in the floor type's model, so block
                    // data and mesh data share numbering.
                    MapModel.Mesh mesh = floorTypeData.mesh[block.index];

                    if (block.moveEnable)
                    {
                        // No effectData marks the timed bounce: a half-sine rise and fall starting
                        // at moveStartTime, with blocks held by characters released at 0.1 s.
                        if (mesh.effectData == null)
                        {
                            // ブランコブロック
                            TimeSpan time = screen.screenTimeTotal - block.moveStartTime;

                            if ((float)time.TotalSeconds < 0.1f)
                            {
                                // The check looks one frame ahead and fires on exactly one frame,
                                // the last one before 0.1 s. Example: start at 1.000 s with 16 ms
                                // frames. At 1.080 s, 0.080 + 0.016 < 0.1, so nothing happens. At
                                // 1.096 s, 0.096 + 0.016 ≥ 0.1, so the block is disabled.
                                if ((float)(time + gameTime.ElapsedGameTime).TotalSeconds >= 0.1f)
                                {
                                    block.enable = false;

                                    foreach (CharacterBase character in screen.characterList)
                                    {
                                        // Only characters in the caught state on this same floor,
                                        // holding this exact block index, are switched to Gliding.
                                        // Others holding different blocks stay caught.
                                        if (character.IsStateCaught && floorIndex == character.caughtFloorIndex)
                                        {
                                            int caughtBlockIndex = character.caughtBlockIndex;

                                            if (caughtBlockIndex == block.index)
                                            {
                                                character.ChangeState(CharacterBase.STATE.Gliding);
                                            }
                                        }
                                    }
                                }
                            }

                            // Saved for GetBlockOffsetMatrixOne's frame-to-frame difference.
                            block.moveOffsetMatrixPrev = block.moveOffsetMatrix;
                            float time1 = (float)(time.TotalSeconds / BlockBreakMoveTimeSec);

                            // sin(π·t) over t in 0..1 is a single hump: the block reaches
                            // BlockBreakMoveY at the midpoint and is back near 0 at the end. At t
                            // = 0.5 the full BlockBreakMoveY is applied.
                            block.moveOffsetMatrix = Matrix.CreateTranslation(0f, BlockBreakMoveY * (float)Math.Sin(Math.PI * time1), 0f);

                            // t can slightly pass 1 on the last frame, giving a small negative
                            // sine. Once moveEnable is false, GetBlockOffsetMatrix ignores this
                            // matrix anyway.
                            if (time.TotalSeconds >= BlockBreakMoveTimeSec)
                            {
                                block.moveEnable = false;
                            }
                        }
                        else
                        {
                            TimeSpan prevTime = screen.screenTimeTotal - block.movePrevTime;
                            // timeRate measures frames of movement owed since this block last
                            // moved. With a 16.67 ms target and 33.3 ms since movePrevTime,
                            // timeRate is 2, so the block advances two frames' worth. This keeps
                            // speed steady when frames are dropped.
                            float timeRate = (float)(prevTime.TotalMilliseconds / Program.game.TargetElapsedTime.TotalMilliseconds);

                            switch (mesh.effectData.type)
                            {
                                // A four-mode path over the floor's collision blocks. Mode 0 finds
                                // the starting block. Mode 1 slides from block centre to neighbour
                                // centre until no enabled neighbour remains, then moves along a
                                // chord toward the current centre rotated about the floor's Y
                                // axis. Mode 2 moves vertically. Mode 3 returns from the rotated
                                // point and flips modeSub, so the next pass runs on the other side
                                // in the other direction. rate is the 0..1 progress of the current
                                // leg; any overshoot carries into the next leg.
                                case RoundTripRightBlock:
                                    {
                                        // Saved before any mode writes moveOffsetMatrix, for the
                                        // frame-difference query.
                                        block.moveOffsetMatrixPrev = block.moveOffsetMatrix;

                                        switch (block.moveEx.mode)
                                        {
                                            case 0:
                                                {
                                                    block.moveEx.startBlock = -1;
                                                    block.moveEx.block = -1;

                                                    // 動いている床ブロックの真上からrayを飛ばして、最初のブロックをstartBlockにする。
                                                    Ray ray = new Ray(mesh.effectData.boundingSphere.Center + new Vector3(0, 1000f, 0), Vector3.Down);

                                                    foreach (FloorCollisionList.Block blockData in floorCollisionList.block)
                                                    {
                                                        // The first block in list order that the ray hits
                                                        // wins, not necessarily the nearest one.
                                                        float? length = blockData.boundingBox.Intersects(ray);

                                                        if (length.HasValue)
                                                        {
                                                            // The hit distance to the box top is centre.Y + 1000
                                                            // − Max.Y, so startLengthY ends up as the effect
                                                            // centre's height above the box centre. Example:
                                                            // centre.Y 50 and a box from 0 to 40 give a length
                                                            // of 1010, and 1010 + 20 − 1000 = 30.
                                                            block.moveEx.startLengthY = length.Value + (blockData.boundingBox.Max.Y - blockData.boundingBox.Min.Y) / 2f - 1000f;

                                                            block.moveEx.startBlock = block.moveEx.block = blockData.index;
                                                            break;
                                                        }
                                                    }

                                                    block.moveEx.mode++;
                                                    // modeSub 0 means the effect sits below the hit
                                                    // block's centre and 1 means at or above it. This
                                                    // choice decides travel direction and vertical lift
                                                    // in the later modes.
                                                    block.moveEx.modeSub = block.moveEx.startLengthY < 0f ? 0 : 1;
                                                }
                                                break;
                                            case 1:
                                                // With no start block, mode 1 leaves the matrix
                                                // unchanged and the block is disabled after the
                                                // switch.
                                                if (block.moveEx.startBlock >= 0 && block.moveEx.block >= 0)
                                                {
                                                    FloorCollisionList.Block rightLeftBlock;

                                                    if (block.moveEx.modeSub == 0)
                                                    {
                                                        // On side 0, a Right dominant arm follows rightBlock
                                                        // links and any other arm follows leftBlock. Side 1
                                                        // uses the opposite link, so flipping sides reverses
                                                        // the direction of travel.
                                                        rightLeftBlock = mesh.effectData.dominantArm == AsAvatarModel.DominantArm.Right ?
                                                            floorCollisionList.block[block.moveEx.block].rightBlock : floorCollisionList.block[block.moveEx.block].leftBlock;
                                                    }
                                                    else
                                                    {
                                                        rightLeftBlock = mesh.effectData.dominantArm != AsAvatarModel.DominantArm.Right ?
                                                            floorCollisionList.block[block.moveEx.block].rightBlock : floorCollisionList.block[block.moveEx.block].leftBlock;
                                                    }

                                                    // The neighbour must exist in collision data and its
                                                    // floor block must still be enabled. A disabled
                                                    // block ends the straight run exactly like a missing
                                                    // link.
                                                    if (rightLeftBlock != null && floorList[floorIndex].block[rightLeftBlock.index].enable)
                                                    {
                                                        // The translation is measured from the start block:
                                                        // the current block's offset from the start, plus
                                                        // the fraction rate of the way to the neighbour. On
                                                        // side 1 it is also lifted by twice |startLengthY|.
                                                        Vector3 direction = floorCollisionList.block[rightLeftBlock.index].boundingSphere.Center - floorCollisionList.block[block.moveEx.block].boundingSphere.Center;
                                                        float length = direction.Length();

                                                        direction *= block.moveEx.rate;

                                                        if (block.moveEx.modeSub == 1)
                                                        {
                                                            direction.Y += Math.Abs(block.moveEx.startLengthY * 2f);
                                                        }

                                                        Vector3 moveVector = direction + (floorCollisionList.block[block.moveEx.block].boundingSphere.Center - floorCollisionList.block[block.moveEx.startBlock].boundingSphere.Center);
                                                        block.moveOffsetMatrix = Matrix.CreateTranslation(moveVector);

                                                        // Dividing by the leg's length makes speed about one
                                                        // unit per target frame whatever the spacing. A
                                                        // 200-unit gap at timeRate 1 takes 200 frames. When
                                                        // rate reaches 1, the leftover is kept and the
                                                        // neighbour becomes the current block.
                                                        block.moveEx.rate += 1 / length * timeRate;

                                                        if (block.moveEx.rate >= 1)
                                                        {
                                                            block.moveEx.rate--;
                                                            block.moveEx.block = rightLeftBlock.index;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // With no usable neighbour, the block moves toward
                                                        // the current centre rotated about the floor's Y
                                                        // axis. The angle is 360° scaled by half the box
                                                        // diagonal over a fixed divisor; a half diagonal of
                                                        // 91.10619 gives 0.05 × 360 = 18°.
                                                        Vector3 boundingBoxSize = floorCollisionList.block[block.moveEx.block].boundingBox.Max - floorCollisionList.block[block.moveEx.block].boundingBox.Min;
                                                        float diagonalLength = boundingBoxSize.Length() / 2f;

                                                        float angle = MathHelper.ToRadians(360 * (diagonalLength / 1822.1238f));

                                                        // The sign depends on both the side and the dominant
                                                        // arm. Modes 1 and 2 share these rules, so both use
                                                        // the same rotated point.
                                                        if (block.moveEx.modeSub == 0)
                                                        {
                                                            if (mesh.effectData.dominantArm == AsAvatarModel.DominantArm.Left)
                                                                angle = -angle;
                                                        }
                                                        else
                                                        {
                                                            if (mesh.effectData.dominantArm != AsAvatarModel.DominantArm.Left)
                                                                angle = -angle;
                                                        }

                                                        Matrix matrix = Matrix.CreateRotationY(angle);
                                                        // Vector3.Transform rotates about the floor's
                                                        // origin, not the block centre. The block then moves
                                                        // along the straight chord to that point rather than
                                                        // along an arc.
                                                        Vector3 nextPosition = Vector3.Transform(floorCollisionList.block[block.moveEx.block].boundingSphere.Center, matrix);

                                                        Vector3 direction = nextPosition - floorCollisionList.block[block.moveEx.block].boundingSphere.Center;
                                                        float length = direction.Length();

                                                        direction *= block.moveEx.rate;

                                                        if (block.moveEx.modeSub == 1)
                                                        {
                                                            direction.Y += Math.Abs(block.moveEx.startLengthY * 2f);
                                                        }

                                                        Vector3 moveVector = direction + (floorCollisionList.block[block.moveEx.block].boundingSphere.Center - floorCollisionList.block[block.moveEx.startBlock].boundingSphere.Center);
                                                        block.moveOffsetMatrix = Matrix.CreateTranslation(moveVector);

                                                        block.moveEx.rate += 1 / length * timeRate;

                                                        if (block.moveEx.rate >= 1)
                                                        {
                                                            block.moveEx.rate--;
                                                            // The chord is finished; the remaining rate carries
                                                            // into the vertical leg.
                                                            block.moveEx.mode = 2;
                                                        }

                                                    }
                                                }
                                                break;
                                            case 2:
                                                {
                                                    // The leg's height is 2·|startLengthY|. On side 0,
                                                    // where startLengthY is negative, the Y component is
                                                    // positive: startLengthY −30 gives a 60-unit rise. A
                                                    // zero startLengthY makes this leg's length zero.
                                                    Vector3 direction = new Vector3(0, -(block.moveEx.startLengthY * 2), 0);

                                                    if (block.moveEx.modeSub == 1)
                                                    {
                                                        direction = -direction;
                                                    }

                                                    float length = direction.Length();

                                                    direction *= block.moveEx.rate;

                                                    Vector3 boundingBoxSize = floorCollisionList.block[block.moveEx.block].boundingBox.Max - floorCollisionList.block[block.moveEx.block].boundingBox.Min;
                                                    float diagonalLength = boundingBoxSize.Length() / 2f;

                                                    float angle = MathHelper.ToRadians(360 * (diagonalLength / 1822.1238f));

                                                    if (block.moveEx.modeSub == 0)
                                                    {
                                                        if (mesh.effectData.dominantArm == AsAvatarModel.DominantArm.Left)
                                                            angle = -angle;
                                                    }
                                                    else
                                                    {
                                                        if (mesh.effectData.dominantArm != AsAvatarModel.DominantArm.Left)
                                                            angle = -angle;
                                                    }



                                                    Matrix matrix = Matrix.CreateRotationY(angle);
                                                    // Unlike mode 1, the full rotated point is used
                                                    // here, not a fraction, so the block stays at the
                                                    // chord's end while the vertical part grows with
                                                    // rate.
                                                    Vector3 nextPosition = Vector3.Transform(floorCollisionList.block[block.moveEx.block].boundingSphere.Center, matrix);

                                                    if (block.moveEx.modeSub == 1)
                                                    {
                                                        nextPosition.Y += Math.Abs(block.moveEx.startLengthY * 2f);
                                                    }

                                                    Vector3 moveVector = direction + (nextPosition - floorCollisionList.block[block.moveEx.startBlock].boundingSphere.Center);
                                                    block.moveOffsetMatrix = Matrix.CreateTranslation(moveVector);

                                                    block.moveEx.rate += 1 / length * timeRate;

                                                    if (block.moveEx.rate >= 1)
                                                    {
                                                        block.moveEx.rate--;
                                                        block.moveEx.mode = 3;

                                                        // Toggling modeSub here moves every later
                                                        // side-dependent choice to the other side, starting
                                                        // with mode 3's angle.
                                                        block.moveEx.modeSub = block.moveEx.modeSub == 0 ? 1 : 0;
                                                    }
                                                }
                                                break;
                                            case 3:
                                                {
                                                    Vector3 boundingBoxSize = floorCollisionList.block[block.moveEx.block].boundingBox.Max - floorCollisionList.block[block.moveEx.block].boundingBox.Min;
                                                    float diagonalLength = boundingBoxSize.Length() / 2f;

                                                    // The side conditions are swapped compared with
                                                    // modes 1 and 2 because modeSub was just toggled.
                                                    // The angle is therefore the same one used to reach
                                                    // the rotated point.
                                                    float angle = MathHelper.ToRadians(360 * (diagonalLength / 1822.1238f));

                                                    if (block.moveEx.modeSub == 0)
                                                    {
                                                        if (mesh.effectData.dominantArm != AsAvatarModel.DominantArm.Left)
                                                            angle = -angle;
                                                    }
                                                    else
                                                    {
                                                        if (mesh.effectData.dominantArm == AsAvatarModel.DominantArm.Left)
                                                            angle = -angle;
                                                    }

                                                    Matrix matrix = Matrix.CreateRotationY(angle);
                                                    Vector3 nextPosition = Vector3.Transform(floorCollisionList.block[block.moveEx.block].boundingSphere.Center, matrix);

                                                    Vector3 direction = nextPosition - floorCollisionList.block[block.moveEx.block].boundingSphere.Center;
                                                    float length = direction.Length();

                                                    // Scaling by 1 − rate runs the chord backwards, from
                                                    // the rotated point back to the current block
                                                    // centre. Mode 1 then resumes along the reversed
                                                    // links.
                                                    direction *= 1f - block.moveEx.rate;

                                                    if (block.moveEx.modeSub == 1)
                                                    {
                                                        direction.Y += Math.Abs(block.moveEx.startLengthY * 2f);
                                                    }
                                                    Vector3 moveVector = direction + (floorCollisionList.block[block.moveEx.block].boundingSphere.Center - floorCollisionList.block[block.moveEx.startBlock].boundingSphere.Center);
                                                    block.moveOffsetMatrix = Matrix.CreateTranslation(moveVector);

                                                    block.moveEx.rate += 1 / length * timeRate;

                                                    if (block.moveEx.rate >= 1)
                                                    {
                                                        block.moveEx.rate--;
                                                        block.moveEx.mode = 1;
                                                    }
                                                }
                                                break;
                                        }

                                        // Checked after every mode. A failed ray hit, or the
                                        // current block being disabled under the moving block,
                                        // ends the move and disables it.
                                        if (block.moveEx.block < 0 || !floorList[floorIndex].block[block.moveEx.block].enable)
                                        {
                                            block.enable = false;

                                            // Skipped when there is no session or it is disposed,
                                            // so offline play only disables locally.
                                            if (screen.networkSession != null && !screen.networkSession.IsDisposed)
                                            {
                                                foreach (LocalNetworkGamer localGamer in screen.networkSession.LocalGamers)
                                                {
                                                    foreach (NetworkGamer networkGamer in screen.networkSession.RemoteGamers)
                                                    {
                                                        if (networkGamer.IsDisposed)
                                                            continue;

                                                        // Record layout: packet type byte, floor index and
                                                        // block index as Int16, then a 0 byte. Indices above
                                                        // 32767 would not fit the Int16 casts. The record is
                                                        // rewritten for each recipient, because every send
                                                        // goes out separately.
                                                        screen.packetWriter.Write((byte)GameMain.PacketType.BlockEnableData);

                                                        screen.packetWriter.Write((Int16)floorIndex);
                                                        screen.packetWriter.Write((Int16)block.index);
                                                        screen.packetWriter.Write((byte)0);


                                                        // Each local gamer sends to each remote gamer that
                                                        // is not disposed, so with two local gamers each
                                                        // remote gamer receives the record twice.
                                                        localGamer.SendData(screen.packetWriter, SendDataOptions.Reliable, networkGamer);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                            }
                        }

                        // Stamped after either kind of movement, so the next frame's timeRate
                        // covers only the time since this update.
                        block.movePrevTime = screen.screenTimeTotal;
                    }

                    if (mesh.effectData != null)
                    {
                        ParticleSystem_DeferredShading particle = null;

                        // The mesh centre is moved into this floor's frame, then through the
                        // block's current offset, then made camera-relative by subtracting
                        // scrollPos. Particles and lights receive screen-scrolled positions.
                        Vector3 position = offset + mesh.effectData.boundingSphere.Center;
                        Matrix matrix;

                        bool isBlockOffsetMatrix = screen.map.GetBlockOffsetMatrix(floorIndex, block.index, out matrix);

                        if (isBlockOffsetMatrix)
                        {
                            Vector3.Transform(ref position, ref matrix, out position);
                        }

                        position -= screen.camera.scrollPos;

                        switch (mesh.effectData.type)
                        {
                            case RoundTripRightBlock:
                                {
                                    // Setting moveEnable here is what starts the path state
                                    // machine. The first frame only emits effects, and movement
                                    // begins on the following frame.
                                    block.moveEnable = true;

                                    // A particle is added every fourth frame of the floor's
                                    // counter, alternating between the two systems: count 4 uses
                                    // effect00_01, count 8 uses effect00_00, count 12 uses
                                    // effect00_01.
                                    if (floorList[floorIndex].count % 4 == 0)
                                    {
                                        if (floorList[floorIndex].count % 8 == 0)
                                        {
                                            // 周辺に調子の悪いライトのようなエフェクト (#00)
                                            particle = screen.effect00_00;
                                        }
                                        else
                                        {
                                            // 周辺に調子の悪いライトのようなエフェクト (#01)
                                            particle = screen.effect00_01;
                                        }
                                    }

                                    // power lies in [0.5, 1.0). It scales both the light radius
                                    // and its red and green strength, so the light changes size
                                    // and brightness every frame.
                                    float power = 0.5f + (float)((Program.game.random.NextDouble() / 2d));

                                    // The light lasts twice the frame time plus 0.0001 s, so it
                                    // outlasts the frame it was added in; a new one is added each
                                    // frame while the block exists.
                                    screen.AddPointLightEffect(gameTime, (float)(gameTime.ElapsedGameTime.TotalSeconds * 2d + 0.0001d), position,
                                        Map.FloorSapalateSize * power,
                                        new Vector3(power, power, 0.5f), 0.8f, 0f);
                                }
                                break;
                        }


                        if (particle != null)
                        {
                            particle.AddParticle(position, Vector3.Zero);
                        }
                    }
                }

                // Raises the base for the next floor by this floor's height. With a height size of
                // 100 and FloorSize 2, the next floor starts 200 higher.
                offset.Y += Map.FloorSapalateHeightSize * FloorSize[floorType];
            }
        }

        /// <summary>
        /// Combines three parts in order: the block's move matrix if it is moving, the floor's
        /// offset for the mesh's object type if that slot has a value, and the floor's edit Y
        /// rotation if it is non-zero. With XNA's row vectors, a point gets the move applied first.
        /// Returns false with identity for negative indices, when no part applies, or when the
        /// product is exactly identity.
        /// </summary>
        public bool GetBlockOffsetMatrix(int floorIndex, int blockIndex, out Matrix result)
        {
            if (floorIndex >= 0 && blockIndex >= 0)
            {
                result = Matrix.Identity;
                bool isSetResult = false;

                int floorType = (int)floorList[floorIndex].type;

                FloorCollisionList floorCollisionList = floorCollision[floorType];

                if (floorList[floorIndex].block[blockIndex].moveEnable)
                {
                    Matrix.Multiply(ref result, ref floorList[floorIndex].block[blockIndex].moveOffsetMatrix, out result);
                    isSetResult = true;
                }

                ObjectType objectType = floorTypeList[floorType].mesh[blockIndex].objectType;
                // A floor with no offset array contributes no type offset. Types whose slot is
                // null are skipped the same way.
                Matrix? matrix = floorList[floorIndex].objectTypeOffsetMatrix == null ? default(Matrix?) : floorList[floorIndex].objectTypeOffsetMatrix[(int)objectType];

                if (matrix.HasValue)
                {
                    result = Matrix.Multiply(result, matrix.Value);
                    isSetResult = true;
                }

                if (floorList[floorIndex].editOffsetRotY != 0f)
                {
                    result = Matrix.Multiply(result, Matrix.CreateRotationY(floorList[floorIndex].editOffsetRotY));
                    isSetResult = true;
                }
                // An exact match: a swing passing exactly through zero with nothing else set
                // reports false. That still matches identity, so callers that skip the transform
                // place the block the same way.
                if (result == Matrix.Identity)
                    isSetResult = false;

                return isSetResult;
            }
            else
            {
                result = Matrix.Identity;
                return false;
            }
        }

        public bool GetPlaneOffsetMatrix(int floorIndex, FloorCollisionList.Plane plane, out Matrix result)
        {
            // A null plane or negative floor returns identity and false. Otherwise the plane is
            // resolved to its block and handled by GetBlockOffsetMatrix.
            if (floorIndex >= 0 && plane != null)
            {
                int floorType = (int)floorList[floorIndex].type;

                FloorCollisionList floorCollisionList = floorCollision[floorType];

                return GetBlockOffsetMatrix(floorIndex, plane.block.index, out result);
            }
            else
            {
                result = Matrix.Identity;
                return false;
            }
        }



        // 視覚的ポジションのみ
        public bool GetBlockOffsetMatrixOne(int floorIndex, int blockIndex, out Matrix result)
        {
            // Builds this frame's move and type matrix and last frame's from the Prev copies, and
            // returns current × inverse(previous). editOffsetRotY is left out. For a floor type
            // rotating from 10° to 12° about Y, the result is a 2° Y rotation. Returns false on
            // negative indices, when nothing applies, or when the result is exactly identity.
            if (floorIndex >= 0 && blockIndex >= 0)
            {
                bool isSetResult = false;
                Matrix matrix = Matrix.Identity;
                Matrix matrixPrev = Matrix.Identity;

                int floorType = (int)floorList[floorIndex].type;

                FloorCollisionList floorCollisionList = floorCollision[floorType];

                if (floorList[floorIndex].block[blockIndex].moveEnable)
                {
                    matrix *= floorList[floorIndex].block[blockIndex].moveOffsetMatrix;
                    // moveEnable gates both matrices, so a block that has just started moving uses
                    // whatever moveOffsetMatrixPrev held before its first move.
                    matrixPrev *= floorList[floorIndex].block[blockIndex].moveOffsetMatrixPrev;

                    isSetResult = true;
                }

                ObjectType objectType = floorTypeList[floorType].mesh[blockIndex].objectType;
                Matrix? floorMatrix = floorList[floorIndex].objectTypeOffsetMatrix == null ? default(Matrix?) : floorList[floorIndex].objectTypeOffsetMatrix[(int)objectType];

                if (floorMatrix.HasValue)
                {
                    matrix *= floorMatrix.Value;
                    isSetResult = true;
                }

                // The previous type matrix comes from the Prev array, which UpdateFloorOffset
                // fills just before overwriting the current one.
                Matrix? floorMatrixPrev = floorList[floorIndex].objectTypeOffsetMatrixPrev == null ? default(Matrix?) : floorList[floorIndex].objectTypeOffsetMatrixPrev[(int)objectType];

                if (floorMatrixPrev.HasValue)
                {
                    matrixPrev *= floorMatrixPrev.Value;
                    isSetResult = true;
                }

                // With nothing applied, the previous matrix is identity and its inverse is
                // identity too, so the result is just the current matrix.
                matrixPrev = Matrix.Invert(matrixPrev);

                result = matrix * matrixPrev;

                if (result == Matrix.Identity)
                    isSetResult = false;

                return isSetResult;
            }
            else
            {
                result = Matrix.Identity;
                return false;
            }
        }
        public bool GetPlaneOffsetMatrixOne(int floorIndex, FloorCollisionList.Plane plane, out Matrix result)
        {
            // The same resolution as GetPlaneOffsetMatrix, but returns the frame-to-frame change
            // from GetBlockOffsetMatrixOne.
            if (floorIndex >= 0 && plane != null)
            {
                int floorType = (int)floorList[floorIndex].type;

                FloorCollisionList floorCollisionList = floorCollision[floorType];

                return GetBlockOffsetMatrixOne(floorIndex, plane.block.index, out result);
            }
            else
            {
                result = Matrix.Identity;
                return false;
            }
        }




        /// <summary>
        /// Reports how far the floor's contents move below and above rest this frame. Both outputs
        /// start at 0, so minY ≤ 0 ≤ maxY. Moving enabled blocks only raise maxY, while the four
        /// vertically moving type slots can affect either bound. No bounds check is made on
        /// floorIndex.
        /// </summary>
        public bool GetFloorUpDownOffsetMatrix(int floorIndex, out float minY, out float maxY)
        {
            minY = maxY = 0f;

            ObjectType objectType;

            bool isSet = false;

            foreach (Floor.Block block in floorList[floorIndex].block)
            {
                if (block.enable && block.moveEnable)
                {
                    isSet = true;
                    // A block below rest does not lower minY here; only its upward offset can
                    // widen the range.
                    maxY = Math.Max(maxY, block.moveOffsetMatrix.Translation.Y);
                }
            }

            if (floorList[floorIndex].objectTypeOffsetMatrix != null)
            {
                // Steps through the enum values from Frame up to, but not including, Total, using
                // the switch as a filter.
                for (objectType = ObjectType.Frame; (int)objectType < (int)ObjectType.Total; objectType++)
                {
                    switch (objectType)
                    {
                        default:
                            // Inside a switch within a for loop, continue moves to the next enum
                            // value, so only the four listed types reach the check below.
                            continue;
                        case ObjectType.RoundTripUpFloor:
                        case ObjectType.RoundTripDownFloor:
                        case ObjectType.InfinityRightFloor:
                        case ObjectType.InfinityLeftFloor:
                            break;
                    }

                    // A slot is read whether or not any block on this floor uses that object type.
                    if (floorList[floorIndex].objectTypeOffsetMatrix[(int)objectType].HasValue)
                    {
                        isSet = true;

                        Vector3 translation = floorList[floorIndex].objectTypeOffsetMatrix[(int)objectType].Value.Translation;

                        minY = Math.Min(minY, translation.Y);
                        maxY = Math.Max(maxY, translation.Y);
                    }
                }
            }

            // If every contributor sits exactly at 0, as at a sine zero crossing with no raised
            // block, the result is false and the caller's box is left unchanged.
            if (isSet && minY == 0f && maxY == 0f)
                isSet = false;

            return isSet;
        }

        /// <summary>
        /// Sums one block's vertical offset: its move translation if moving, plus the floor's
        /// matrix for the mesh's type when that type moves vertically. A disabled block gives 0 and
        /// false. Unlike the floor version, a total of 0 still returns true once any part applied.
        /// The type branch reads the slot through .Value, so it expects objectTypeOffsetMatrix to
        /// be non-null with that type's slot filled.
        /// </summary>
        public bool GetBlockUpDownOffsetMatrix(int floorIndex, int blockIndex, out float transY)
        {
            transY = 0f;

            int floorType = (int)floorList[floorIndex].type;

            bool isSet = false;

            Floor.Block block = floorList[floorIndex].block[blockIndex];

            if (block.enable)
            {
                if (block.moveEnable)
                {
                    isSet = true;
                    transY += block.moveOffsetMatrix.Translation.Y;
                }

                // Yaw-only types such as the rotating and swinging floors are skipped; their
                // rotation never changes Y.
                switch (floorTypeList[floorType].mesh[blockIndex].objectType)
                {
                    case ObjectType.RoundTripUpFloor:
                    case ObjectType.RoundTripDownFloor:
                    case ObjectType.InfinityRightFloor:
                    case ObjectType.InfinityLeftFloor:
                        {
                            isSet = true;

                            Vector3 translation = floorList[floorIndex].objectTypeOffsetMatrix[(int)floorTypeList[floorType].mesh[blockIndex].objectType].Value.Translation;

                            transY += translation.Y;
                        }
                        break;
                }
            }

            return isSet;
        }
    }
}
