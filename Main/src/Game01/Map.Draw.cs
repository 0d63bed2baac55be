/*
 * Builds and issues the map's per-frame draws. Pillars, start and goal guides, checkpoints, the
 * stopwatch and floor blocks are collected into per-model instance lists, and each list goes out
 * as one instanced draw per mesh part. DrawFront scans floors from a cached window (drawFrontArea)
 * and moves that window as the camera scrolls. DrawPillar reads the window's floor range and
 * offsets to place guides and pillars, so it sees whatever DrawFront last stored. Instance lists,
 * effect matrices and the edit-marker positions that DrawEditCursor reads are all rebuilt only on
 * pass 0. Later passes redraw that same data with another effect pass.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using BraveFen;

namespace Main.Game01
{
    public partial class Map
    {
        /// <summary>
        /// 柱描画
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="pass"></param>
        private void DrawPillar(GameTime gameTime, int pass)
        {
            // Everything inside this block runs on pass 0 only. On any other pass the method jumps
            // straight to the DrawInstance calls and redraws the lists filled by the latest pass 0
            // with a different effect pass.
            if (pass == 0)
            {
                // These flags limit the start and goal effect updates to frames where a start or
                // goal floor lies inside the current window.
                bool startEnable = false;
                bool goalEnable = false;

                // The range floorBegin..floorEnd is inclusive and comes from the window that
                // DrawFront maintains.
                for (int i = drawFrontArea.floorBegin; i <= drawFrontArea.floorEnd; i++)
                {
                    switch (floorList[i].type)
                    {
                        case FloorType.FloorStart:
                            startEnable = true;
                            break;
                        case FloorType.FloorGoal:
                            goalEnable = true;
                            break;
                    }
                }

                // Resetting ObjectCount empties each list logically. Entries are overwritten from
                // index 0 below, and anything past the count is never drawn.
                guidStart.instance.ObjectCount = 0;
                guidGoal.instance.ObjectCount = 0;
                guidCheckPoint.instance.ObjectCount = 0;

                // The stopwatch count is cleared only in TimeAttack, the only mode that fills and
                // draws it. The checkpoint list is cleared in every mode but filled only in
                // ScoreAttack.
                if (Program.game.runData.gameMode == RunData.GameMode.TimeAttack)
                {
                    stopWatch.instance.ObjectCount = 0;
                }

                pillar.instance.ObjectCount = 0;

                // View and projection are fetched once and shared by every model's effects below.
                Matrix view = screen.camera.ViewMatrix();
                Matrix proj = screen.camera.ProjectionMatrix();

                // Camera and depth-of-field parameters live on the model's effects, and
                // DrawInstance later applies those same effects. If this update is skipped for a
                // frame, the start guide keeps whatever values were set last.
                if (startEnable)
                {
                    foreach (ModelMesh mesh in guidStart.model.model.Meshes)
                    {
                        foreach (Effect effect in mesh.Effects)
                        {
                            effect.Parameters["View"].SetValue(view);
                            effect.Parameters["Projection"].SetValue(proj);
                            // The depth-of-field values are read from the bloom component.
                            effect.Parameters["FocalPlane"].SetValue(this.screen.bloom.FocalPlane);
                            effect.Parameters["HyperFocalDistance"].SetValue(this.screen.bloom.HyperFocalDistance);
                        }
                    }
                }

                if (goalEnable)
                {
                    foreach (ModelMesh mesh in guidGoal.model.model.Meshes)
                    {
                        foreach (Effect effect in mesh.Effects)
                        {
                            effect.Parameters["View"].SetValue(view);
                            effect.Parameters["Projection"].SetValue(proj);
                            effect.Parameters["FocalPlane"].SetValue(this.screen.bloom.FocalPlane);
                            effect.Parameters["HyperFocalDistance"].SetValue(this.screen.bloom.HyperFocalDistance);
                        }
                    }
                }

                // Checkpoint effects are updated under the same ScoreAttack condition that later
                // fills and draws checkpoint instances.
                if (Program.game.runData.gameMode == RunData.GameMode.ScoreAttack)
                {
                    foreach (ModelMesh mesh in guidCheckPoint.model.model.Meshes)
                    {
                        foreach (Effect effect in mesh.Effects)
                        {
                            effect.Parameters["View"].SetValue(view);
                            effect.Parameters["Projection"].SetValue(proj);
                            effect.Parameters["FocalPlane"].SetValue(this.screen.bloom.FocalPlane);
                            effect.Parameters["HyperFocalDistance"].SetValue(this.screen.bloom.HyperFocalDistance);
                        }
                    }
                }

                if (Program.game.runData.gameMode == RunData.GameMode.TimeAttack)
                {
                    foreach (ModelMesh mesh in stopWatch.model.model.Meshes)
                    {
                        foreach (Effect effect in mesh.Effects)
                        {
                            effect.Parameters["View"].SetValue(view);
                            effect.Parameters["Projection"].SetValue(proj);
                            effect.Parameters["FocalPlane"].SetValue(this.screen.bloom.FocalPlane);
                            effect.Parameters["HyperFocalDistance"].SetValue(this.screen.bloom.HyperFocalDistance);
                        }
                    }
                }

                // The pillar model is always drawn, so its effects are updated unconditionally.
                foreach (ModelMesh mesh in pillar.model.model.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        effect.Parameters["View"].SetValue(view);
                        effect.Parameters["Projection"].SetValue(proj);
                        effect.Parameters["FocalPlane"].SetValue(this.screen.bloom.FocalPlane);
                        effect.Parameters["HyperFocalDistance"].SetValue(this.screen.bloom.HyperFocalDistance);
                    }
                }

                //------------------------------------------------------------
                // 下層の置き換え

                // 先端の前に置く
                {
                    // When the window starts within the first three floors, extra pillar segments
                    // are stacked below the first one. The count is 3 − floorBegin: floorBegin 0
                    // adds three, floorBegin 2 adds one, and floorBegin 3 or more adds none.
                    if (drawFrontArea.floorBegin < 3)
                    {
                        Vector3 offset = drawFrontArea.offsetBegin;

                        for (int i = 0; i < (3 - drawFrontArea.floorBegin); i++)
                        {
                            // The step comes before placement, so the first added pillar sits one
                            // separation height below offsetBegin rather than on top of the
                            // window's first pillar.
                            offset.Y += -Map.FloorSapalateHeightSize;

                            // Instance positions are scroll-relative: the camera's scrollPos is
                            // subtracted from the map-space offset.
                            pillar.instance.objectInstances[pillar.instance.ObjectCount].Position = offset - screen.camera.scrollPos;
                            pillar.instance.objectInstances[pillar.instance.ObjectCount].Rotate = Quaternion.Identity;
                            pillar.instance.objectInstances[pillar.instance.ObjectCount].Scale = 1.0f;
                            pillar.instance.ObjectCount++;
                        }
                    }
                }

                // フロアに柵を置く
                {
                    // Only offset.Y changes below, so start and goal guides always sit at X = 0, Z
                    // = 0 before scroll.
                    Vector3 offset = Vector3.Zero;

                    {
                        // offset2 walks the pillar column upward from the window's first floor,
                        // one separation height per pillar.
                        Vector3 offset2 = drawFrontArea.offsetBegin;

                        {
                            // scrollY counts floor-size units, the running sum of FloorSize, not
                            // world units. It is multiplied by FloorSapalateHeightSize to get a
                            // world Y.
                            float scrollY = drawFrontArea.sizeBegin;

                            {
                                {
                                    for (int i = drawFrontArea.floorBegin; i <= drawFrontArea.floorEnd; i++)
                                    {
                                        int f = (int)floorList[i].type;
                                        // Worked example: if the window begins at sizeBegin 4 and
                                        // the first floor has FloorSize 2, that floor's guide goes
                                        // at 4 × FloorSapalateHeightSize − scroll Y, and the next
                                        // floor's at 6 × FloorSapalateHeightSize − scroll Y.
                                        offset.Y = scrollY * FloorSapalateHeightSize - this.screen.camera.scrollPos.Y;
                                         
                                        // Only start and goal floors get a guide marker. Every
                                        // floor type, these included, gets pillars in the loop
                                        // that follows.
                                        switch (floorList[i].type)
                                        {
                                            case FloorType.FloorStart:
                                                {
                                                    {
                                                        guidStart.instance.objectInstances[guidStart.instance.ObjectCount].Position = offset;
                                                        guidStart.instance.objectInstances[guidStart.instance.ObjectCount].Rotate = Quaternion.Identity;
                                                        guidStart.instance.objectInstances[guidStart.instance.ObjectCount].Scale = 1.0f;
                                                        guidStart.instance.ObjectCount++;
                                                    }
                                                }
                                                break;
                                            case FloorType.FloorGoal:
                                                {
                                                    {
                                                        {
                                                            guidGoal.instance.objectInstances[guidGoal.instance.ObjectCount].Position = offset;
                                                            guidGoal.instance.objectInstances[guidGoal.instance.ObjectCount].Rotate = Quaternion.Identity;
                                                            guidGoal.instance.objectInstances[guidGoal.instance.ObjectCount].Scale = 1.0f;
                                                            guidGoal.instance.ObjectCount++;
                                                        }                                               
                                                    }
                                                }
                                                break;
                                        }

                                        // One pillar is added per unit of the floor's size, each
                                        // one separation height above the last. This keeps the
                                        // column continuous across floors of different sizes.
                                        for (int j = 0; j < FloorSize[f]; j++)
                                        {
                                            pillar.instance.objectInstances[pillar.instance.ObjectCount].Position = offset2 - this.screen.camera.scrollPos;
                                            pillar.instance.objectInstances[pillar.instance.ObjectCount].Rotate = Quaternion.Identity;
                                            pillar.instance.objectInstances[pillar.instance.ObjectCount].Scale = 1.0f;
                                            pillar.instance.ObjectCount++;

                                            offset2.Y = offset2.Y + FloorSapalateHeightSize;
                                        }
                                        // scrollY advances by the same number of units as pillars
                                        // were just added, so offset and offset2 step together.
                                        scrollY += FloorSize[f];
                                    }

                                    {
                                        {
                                            if (Program.game.runData.gameMode == RunData.GameMode.ScoreAttack)
                                            {
                                                // Checkpoints fall on multiples of
                                                // FloorCheckPointSepalate. With sizeBegin 25 and a
                                                // spacing of 10, i starts at 3 (y = 30). With a
                                                // total size of 100, i stops at 9, so none is placed
                                                // at the very end. A multiple exactly equal to
                                                // sizeBegin is skipped because of the +1.
                                                for (int i = (int)(drawFrontArea.sizeBegin / FloorCheckPointSepalate) + 1; i < floorListTotalSize / FloorCheckPointSepalate; i++)
                                                {
                                                    float y = i * FloorCheckPointSepalate;

                                                    // The loop runs toward the map's total size, and
                                                    // this inclusive range test keeps only checkpoints
                                                    // between sizeBegin and sizeEnd.
                                                    if (y >= drawFrontArea.sizeBegin && y <= drawFrontArea.sizeEnd)
                                                    {
                                                        // SetRemaining receives the checkpoint's position in
                                                        // size units, truncated to int.
                                                        SetRemaining((int)y);

                                                        // X and Z come from the negated scroll position. Y
                                                        // is then raised by i × spacing × separation height,
                                                        // giving the checkpoint's world height.
                                                        guidCheckPoint.instance.objectInstances[guidCheckPoint.instance.ObjectCount].Position = -this.screen.camera.scrollPos;
                                                        guidCheckPoint.instance.objectInstances[guidCheckPoint.instance.ObjectCount].Position.Y += i * (FloorSapalateHeightSize * FloorCheckPointSepalate);
                                                        guidCheckPoint.instance.objectInstances[guidCheckPoint.instance.ObjectCount].Rotate = Quaternion.Identity;
                                                        guidCheckPoint.instance.objectInstances[guidCheckPoint.instance.ObjectCount].Scale = 1.0f;
                                                        guidCheckPoint.instance.ObjectCount++;
                                                    }
                                                }
                                            }

                                            {
                                                {
                                                    // When fewer than eight floors remain after
                                                    // floorEnd, eight more pillars are stacked above the
                                                    // window's end so the column keeps going past the
                                                    // last floor. Example: Count 50 and floorEnd 45
                                                    // leave 5, so 8 pillars are added.
                                                    if (floorList.Count - drawFrontArea.floorEnd < 8)
                                                    {
                                                        // offset2 is reset to the cached end offset, so
                                                        // these pillars start from the window's end rather
                                                        // than wherever the floor loop stopped.
                                                        offset2 = drawFrontArea.offsetEnd;

                                                        for (int i = 0; i < 8; i++)
                                                        {
                                                            offset2.Y += Map.FloorSapalateHeightSize;

                                                            pillar.instance.objectInstances[pillar.instance.ObjectCount].Position = offset2 - screen.camera.scrollPos;
                                                            pillar.instance.objectInstances[pillar.instance.ObjectCount].Rotate = Quaternion.Identity;
                                                            pillar.instance.objectInstances[pillar.instance.ObjectCount].Scale = 1.0f;
                                                            pillar.instance.ObjectCount++;
                                                        }
                                                    }

                                                    if (Program.game.runData.gameMode == RunData.GameMode.TimeAttack)
                                                    {
                                                        // The stopwatch uses a fixed position that ignores
                                                        // camera scroll, and exactly one instance is added
                                                        // per pass-0 frame.
                                                        stopWatch.instance.objectInstances[stopWatch.instance.ObjectCount].Position = new Vector3(0, 112.0f, 0);
                                                        stopWatch.instance.objectInstances[stopWatch.instance.ObjectCount].Rotate = Quaternion.Identity;
                                                        stopWatch.instance.objectInstances[stopWatch.instance.ObjectCount].Scale = 1.0f;
                                                        stopWatch.instance.ObjectCount++;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // DrawInstance returns at once for an empty list, so guides whose floors are outside
            // the window cost no draw call.
            DrawInstance(guidStart, pass);
            DrawInstance(guidGoal, pass);

            // The mode checks match the filling above: checkpoints are drawn only in ScoreAttack
            // and the stopwatch only in TimeAttack.
            if (Program.game.runData.gameMode == RunData.GameMode.ScoreAttack)
            {
                DrawInstance(guidCheckPoint, pass);
            }
            else if (Program.game.runData.gameMode == RunData.GameMode.TimeAttack)
            {
                DrawInstance(stopWatch, pass);
            }

            DrawInstance(pillar, pass);
        }

        /// <summary>
        /// 編集カーソルの描画
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="pass"></param>
        private void DrawEditCursor(GameTime gameTime, int pass)
        {
            // The edit markers are drawn only in Edit run mode with both marker models present.
            // Otherwise nothing is drawn and device states are left untouched.
            if (Program.game.runData.runMode == RunData.RunMode.Edit &&
                editFloorCursorModel != null && editFloorSelectModel != null)
            {
                Matrix view = screen.camera.ViewMatrix();
                Matrix proj = screen.camera.ProjectionMatrix();

                {
                    // model.mesh[i].effect[j] is indexed with the XNA model's mesh and effect
                    // indices, so MapModel's wrapper arrays must mirror that layout one to one.
                    MapModel model = editFloorCursorModel;
                    AsModel asmodel = editFloorCursorModel.model;

                    for (int i = 0; i < asmodel.model.Meshes.Count; i++)
                    {
                        for (int j = 0; j < asmodel.model.Meshes[i].Effects.Count; j++)
                        {
                            // PMD無視
                            model.mesh[i].effect[j].View.SetValue(view);
                            model.mesh[i].effect[j].Projection.SetValue(proj);
                            model.mesh[i].effect[j].FocalPlane.SetValue(this.screen.bloom.FocalPlane);
                            model.mesh[i].effect[j].HyperFocalDistance.SetValue(this.screen.bloom.HyperFocalDistance);
                        }
                    }
                }

                {
                    MapModel model = editFloorSelectModel;
                    AsModel asmodel = editFloorSelectModel.model;

                    for (int i = 0; i < asmodel.model.Meshes.Count; i++)
                    {
                        for (int j = 0; j < asmodel.model.Meshes[i].Effects.Count; j++)
                        {
                            // PMD無視
                            model.mesh[i].effect[j].View.SetValue(view);
                            model.mesh[i].effect[j].Projection.SetValue(proj);
                            model.mesh[i].effect[j].FocalPlane.SetValue(this.screen.bloom.FocalPlane);
                            model.mesh[i].effect[j].HyperFocalDistance.SetValue(this.screen.bloom.HyperFocalDistance);
                        }
                    }
                }

                // Pass 0 blends the markers additively, while other passes draw them opaque. Depth
                // is read but not written and culling is off, so markers don't hide geometry
                // behind them and both faces show.
                if (pass == 0)
                {
                    Program.game.graphics.GraphicsDevice.BlendState = BlendState.Additive;
                }
                else
                {
                    Program.game.graphics.GraphicsDevice.BlendState = BlendState.Opaque;
                }
                Program.game.graphics.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
                Program.game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

                // A zero position means the marker is absent. DrawFront zeroes these on pass 0 and
                // sets them only when it visits the matching cursor floor.
                if (editStartModelPos != Vector3.Zero)
                {
                    // rot is elapsed screen time as a fraction of 60 seconds, giving one full turn
                    // per minute. At 15,000 ms rot is 0.25, so the Y rotation below is π/2.
                    float rot = (float)(screen.screenTimeTotal.TotalMilliseconds / System.TimeSpan.FromSeconds(60).TotalMilliseconds);

                    MapModel model = editFloorSelectModel;
                    AsModel amodel = editFloorSelectModel.model;

                    // The start and end markers share editFloorSelectModel's AsModel, so each
                    // block rewrites pos, rot.Y and rot.Z before building its world matrix.
                    amodel.pos = editStartModelPos;
                    amodel.rot.Y = rot * MathHelper.TwoPi;
                    amodel.rot.Z = 0;

                    // scale.X is reset to 1 before each world matrix is built from this shared
                    // model.
                    amodel.scale.X = 1.0f;

                    Matrix space = amodel.WorldMatrix();

                    // 【シェーダーの設定】
                    for (int i = 0; i < amodel.model.Meshes.Count; i++)
                    {
                        // Each mesh's absolute bone transform is applied before the marker's world
                        // matrix, so mesh-local placement inside the model is kept.
                        Matrix boneSpace = amodel.absoluteBoneTransforms[amodel.model.Meshes[i].ParentBone.Index] * space;

                        for (int j = 0; j < amodel.model.Meshes[i].Effects.Count; j++)
                        {
                            // PMD無視
                            model.mesh[i].effect[j].World.SetValue(boneSpace);
                        }

                        foreach (ModelMeshPart part in amodel.model.Meshes[i].MeshParts)
                        {
                            // The parts are drawn one by one with the effect parameters already
                            // set above, not through the instancing path.
                            amodel.DrawMeshPart(part);
                        }
                    }
                }

                // The end marker reuses the start marker's model, spins the opposite way and is
                // flipped 180° about Z.
                if (editEndModelPos != Vector3.Zero)
                {
                    float rot = (float)(screen.screenTimeTotal.TotalMilliseconds / System.TimeSpan.FromSeconds(60).TotalMilliseconds);

                    MapModel model = editFloorSelectModel;
                    AsModel amodel = editFloorSelectModel.model;

                    amodel.pos = editEndModelPos;
                    // The marker is raised by its own bounding-box height. With a box from Y 0 to
                    // Y 2 it moves up by 2.
                    amodel.pos.Y += amodel.BoundingBox.Max.Y - amodel.BoundingBox.Min.Y;
                    amodel.rot.Y = -rot * MathHelper.TwoPi;
                    amodel.rot.Z = MathHelper.ToRadians(180);

                    amodel.scale.X = 1.0f;

                    Matrix space = amodel.WorldMatrix();

                    // 【シェーダーの設定】
                    for (int i = 0; i < amodel.model.Meshes.Count; i++)
                    {
                        Matrix boneSpace = amodel.absoluteBoneTransforms[amodel.model.Meshes[i].ParentBone.Index] * space;

                        for (int j = 0; j < amodel.model.Meshes[i].Effects.Count; j++)
                        {
                            // PMD無視
                            model.mesh[i].effect[j].World.SetValue(boneSpace);
                        }

                        foreach (ModelMeshPart part in amodel.model.Meshes[i].MeshParts)
                        {
                            amodel.DrawMeshPart(part);
                        }
                    }
                }

                {
                    // anim is time over a 2-second period. scale.Y = 0.7 + 0.3 × |sin(2π·anim)|
                    // stays within 0.7–1.0, and because |sin| repeats every half cycle it peaks
                    // each second: 500 ms gives 1.0 and 1000 ms gives 0.7.
                    float anim = (float)(screen.screenTimeTotal.TotalMilliseconds / System.TimeSpan.FromSeconds(2).TotalMilliseconds);

                    {
                        MapModel model = editFloorCursorModel;
                        AsModel amodel = editFloorCursorModel.model;

                        // The insert cursor has no zero check, unlike the start and end markers,
                        // so it is drawn in every Edit-mode frame.
                        amodel.pos = editModelPos;
                        amodel.rot.Z = 0;
                        amodel.scale.Y = 0.7f + 0.3f * Math.Abs((float)Math.Sin(anim * MathHelper.TwoPi));

                        Matrix space = amodel.WorldMatrix();

                        // 【シェーダーの設定】
                        for (int i = 0; i < amodel.model.Meshes.Count; i++)
                        {
                            Matrix boneSpace = amodel.absoluteBoneTransforms[amodel.model.Meshes[i].ParentBone.Index] * space;

                            for (int j = 0; j < amodel.model.Meshes[i].Effects.Count; j++)
                            {
                                // PMD無視
                                model.mesh[i].effect[j].World.SetValue(boneSpace);
                            }

                            foreach (ModelMeshPart part in amodel.model.Meshes[i].MeshParts)
                            {
                                amodel.DrawMeshPart(part);
                            }
                        }

                        // The default opaque, depth-writing, back-face-culling states are restored
                        // here after the markers are drawn.
                        Program.game.graphics.GraphicsDevice.BlendState = BlendState.Opaque;
                        Program.game.graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                        Program.game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
                    }
                }
            }
        }

        /// <summary>
        /// 前半部描画
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="pass"></param>
        private void DrawFront(GameTime gameTime, int pass)
        {
            // Pass 0 rebuilds the floor block instances and moves the drawFrontArea window. Every
            // pass then draws all floor instance lists.
            if (pass == 0)
            {
                {
                    // Every instance-object list is emptied before the visible floors refill them.
                    for (InstanceObjectType i = InstanceObjectType.InstanceObjectType00; i < InstanceObjectType.Total; i++)
                    {
                        floorInstanceObjectList[(int)i].instance.ObjectCount = 0;
                    }

                    Matrix view = screen.camera.ViewMatrix();
                    Matrix proj = screen.camera.ProjectionMatrix();

                    {
                        // All edit-marker positions are zeroed so DrawEditCursor treats them as
                        // absent unless this scan reaches the cursor floor.
                        editModelPos = Vector3.Zero;

                        editStartModelPos = Vector3.Zero;
                        editEndModelPos = Vector3.Zero;

                        // The scan resumes from the cached window start instead of floor 0, with
                        // offset in world units and scrollY in size units.
                        Vector3 offset = drawFrontArea.offsetBegin;
                        float scrollY = drawFrontArea.sizeBegin;
                        // This flag turns true at the first visible floor. It splits invisible
                        // floors into those before the view, which move the window start, and the
                        // first one after it, which ends the scan.
                        bool breakDrawFirst = false;    // 初回描画済みか

                        // The bound is the full list, but the loop breaks at the first invisible
                        // floor after a visible one.
                        for (int i = drawFrontArea.floorBegin; i < floorList.Count; i++)
                        {
                            int f = (int)floorList[i].type;

                            MapModel floor = floorTypeList[f];
                            AsModel floorModel = floorTypeList[f].model;

                            // A floor's bottom is scrollY × height − scroll Y and its top is the
                            // bottom plus FloorSize × height. The floor is drawn when its top
                            // reaches FloorDispBottom and its bottom is no higher than
                            // FloorDispUp, so partly visible floors count.
                            if ((scrollY * Map.FloorSapalateHeightSize) - screen.camera.scrollPos.Y + Map.FloorSapalateHeightSize * FloorSize[f] >= Map.FloorDispBottom &&
                                (scrollY * Map.FloorSapalateHeightSize) - screen.camera.scrollPos.Y <= Map.FloorDispUp)
                            {
                                // 描画するフロア
                                breakDrawFirst = true;   // 初回描画済みか

                                // The floor model's position is made scroll-relative so its bone
                                // transforms land where the pillars are.
                                floorModel.pos = offset - screen.camera.scrollPos;
                                Matrix space = floorModel.WorldMatrix();

                                // 【シェーダーの設定】
                                for (int i2 = 0; i2 < floorModel.model.Meshes.Count; i2++)
                                {
                                    // Meshes flagged dispDisable and blocks whose enable is false
                                    // are skipped and get no instance slot this frame.
                                    if (!floor.mesh[i2].dispDisable)
                                    {
                                        if (floorList[i].block[i2].enable)
                                        {
                                            Matrix mesh;

                                            // GetBlockOffsetMatrix supplies a per-block matrix,
                                            // applied before the floor's world transform, so each
                                            // block can be moved on its own.
                                            GetBlockOffsetMatrix(i, i2, out mesh);

                                            Matrix boneSpace = floorModel.absoluteBoneTransforms[floorModel.model.Meshes[i2].ParentBone.Index] * (mesh * space);

                                            // A negative instance type would index before the
                                            // start of floorInstanceObjectList, so it throws
                                            // instead.
                                            if ((int)floor.mesh[i2].instanceObjectType < 0)
                                            {
                                                throw new SystemException();
                                            }

                                            ObjectInstanceQuaternion instance = floorInstanceObjectList[(int)floor.mesh[i2].instanceObjectType].instance;

                                            Quaternion quat;

                                            // Only the rotation is taken from boneSpace here. The
                                            // translation is copied separately into Position.
                                            Quaternion.CreateFromRotationMatrix(ref boneSpace, out quat);

                                            // The block records which slot it holds in this
                                            // frame's instance list. Slots are reassigned on every
                                            // pass-0 rebuild.
                                            floorList[i].block[i2].instanceIndex = instance.ObjectCount;
                                            instance.objectInstances[instance.ObjectCount].Position = boneSpace.Translation;
                                            // instanceTrans.Y is added after the full transform,
                                            // so it is a world-space vertical nudge.
                                            instance.objectInstances[instance.ObjectCount].Position.Y += floor.mesh[i2].instanceTrans.Y;
                                            // Concatenate applies the per-mesh Y-axis rotation
                                            // instanceRotY first, then the block's own rotation.
                                            instance.objectInstances[instance.ObjectCount].Rotate = Quaternion.Concatenate(Quaternion.CreateFromAxisAngle(Vector3.UnitY, floor.mesh[i2].instanceRotY), quat);
                                            instance.objectInstances[instance.ObjectCount].Scale = 1.0f;
                                            instance.ObjectCount++;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Invisible floors met before any visible one lie below the view.
                                // When ChangeBegin accepts i, the next scan starts from that
                                // floor's cached offset and size.
                                if (!breakDrawFirst)
                                {
                                    // 描画するフロアがない

                                    if (drawFrontArea.ChangeBegin(i))
                                    {
                                        drawFrontArea.offsetBegin = offset;
                                        drawFrontArea.sizeBegin = scrollY;
                                    }
                                }
                                else
                                {
                                    // At the first invisible floor after visible ones,
                                    // FirstDrawFloorCreate runs for floors from the old floorEnd
                                    // up to i − 1. The window end then moves to i and scanning
                                    // stops. If floorEnd is already at or past i, no floor is
                                    // created.
                                    for (int j = drawFrontArea.floorEnd; j < i; j++)
                                    {
                                        this.FirstDrawFloorCreate(j, gameTime);
                                    }

                                    drawFrontArea.ChangeEnd(i);
                                    drawFrontArea.offsetEnd = offset;
                                    drawFrontArea.sizeEnd = scrollY;
                                    break;
                                }
                            }

                            // Marker positions are recorded for every floor the loop reaches. The
                            // floor that triggers the break is not reached, so a cursor there
                            // leaves its marker at zero.
                            if (screen.editFloorInsertCursor == i)
                            {
                                editModelPos = offset - screen.camera.scrollPos;
                            }

                            if (screen.editFloorEditStartCursor == i)
                            {
                                editStartModelPos = offset - screen.camera.scrollPos;
                            }

                            if (screen.editFloorEditEndCursor == i)
                            {
                                editEndModelPos = offset - screen.camera.scrollPos;
                            }

                            // When the last floor is reached while floors are still visible and
                            // the end has moved past the old floorEnd, floors through the end of
                            // the list are created and the window end is set to the last index.
                            if (breakDrawFirst && drawFrontArea.floorEnd < i && i + 1 >= floorList.Count)
                            {
                                for (int j = drawFrontArea.floorEnd; j < floorList.Count; j++)
                                {
                                    this.FirstDrawFloorCreate(j, gameTime);
                                }

                                drawFrontArea.ChangeEnd(i);
                                drawFrontArea.offsetEnd = offset;
                                drawFrontArea.sizeEnd = scrollY;
                            }


                            // offset and scrollY advance by the same floor size, one in world
                            // units and one in size units. The visibility test relies on them
                            // staying in step.
                            offset.Y += FloorSapalateHeightSize * FloorSize[f];
                            scrollY += Map.FloorSize[f];
                        }
                    }
                }

            }

            // Every floor instance list is drawn on every pass. Lists left empty on pass 0 return
            // early in DrawInstance.
            for (InstanceObjectType i = InstanceObjectType.InstanceObjectType00; i < InstanceObjectType.Total; i++)
            {
                DrawInstance(floorInstanceObjectList[(int)i], pass);
            }
        }

        /// <summary>
        /// リザルトの描画
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="pass"></param>
        private void DrawResult(GameTime gameTime, int pass)
        {
            // DrawResult has no pass check: it sets effect parameters and draws directly on every
            // call.
            Matrix view = screen.camera.ViewMatrix();
            Matrix proj = screen.camera.ProjectionMatrix();

            // The effects take a combined view-projection in addition to a separate view matrix.
            Matrix viewProj = view * proj;

            Matrix space = resultBg.WorldMatrix();

            // 【シェーダーの設定】
            foreach (ModelMesh mesh in resultBg.model.Meshes)
            {
                Matrix meshSpace = resultBg.absoluteBoneTransforms[mesh.ParentBone.Index] * space;

                foreach (Effect effect in mesh.Effects)
                {
                    // The NormalMapping technique is chosen on every call, so whatever technique
                    // was set before is replaced.
                    effect.CurrentTechnique = effect.Techniques["NormalMapping"];
                    effect.Parameters["World"].SetValue(meshSpace);
                    effect.Parameters["View"].SetValue(view);
                    effect.Parameters["ViewProjection"].SetValue(viewProj);
                    effect.Parameters["LightDirection"].SetValue(this.screen.directionalLightVector);
                }

                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    resultBg.DrawMeshPart(part);
                }
            }

            {
                Matrix space2 = resultFloor.WorldMatrix();

                // 【シェーダーの設定】
                for (int i = 0; i < resultFloor.model.Meshes.Count; i++)
                {
                    Matrix offset;

                    // Each result-floor mesh is shifted vertically by a character's Y. In
                    // TimeAttack every mesh follows character 0. In other modes mesh i follows
                    // character i, so screen.character needs at least as many entries as
                    // resultFloor has meshes.
                    if (Program.game.runData.gameMode == RunData.GameMode.TimeAttack)
                    {
                        offset = Matrix.CreateTranslation(0, screen.character[0].pos.Y - 0, 0);
                    }
                    else
                    {
                        offset = Matrix.CreateTranslation(0, screen.character[i].pos.Y - 0, 0);
                    }

                    // The character offset is multiplied last, so it moves the mesh in world space
                    // after the bone and model transforms.
                    Matrix meshSpace = resultFloor.absoluteBoneTransforms[resultFloor.model.Meshes[i].ParentBone.Index] * space2 * offset;

                    foreach (Effect effect in resultFloor.model.Meshes[i].Effects)
                    {
                        effect.CurrentTechnique = effect.Techniques["NormalMapping"];
                        effect.Parameters["World"].SetValue(meshSpace);
                        effect.Parameters["View"].SetValue(view);
                        effect.Parameters["ViewProjection"].SetValue(viewProj);
                        effect.Parameters["LightDirection"].SetValue(this.screen.directionalLightVector);
                    }

                    foreach (ModelMeshPart part in resultFloor.model.Meshes[i].MeshParts)
                    {
                        resultFloor.DrawMeshPart(part);
                    }
                }
            }
        }

        /// <summary>
        /// 簡易高速描画。一連のモデル配置を一気にインスタンシング化する
        /// </summary>
        /// <param name="model"></param>
        /// <param name="pass"></param>
        private void DrawInstance(MapModel model, int pass)
        {
            // Null models, missing instance data or zero instances return before SetData and
            // before any device state changes.
            if (model == null || model.instance == null || model.instance.ObjectCount == 0)
            {
                return;
            }

            // SetData uploads this frame's instances and returns their start offset in the instance
            // vertex buffer, used by the binding.
            int vbStartOffset = model.instance.SetData();

            // Each mesh part becomes its own instanced draw, so the call count is the number of
            // mesh parts, not the number of instances.
            for (int i = 0; i < model.model.model.Meshes.Count; i++)
            {
                ModelMesh mesh = model.model.model.Meshes[i];

                // 0: Essentially every mesh defined in a model has only one ModelMeshPart, but for more complex models it is possible that there might be more.
                for (int j = 0; j < mesh.MeshParts.Count; j++)
                {
                    ModelMeshPart part = mesh.MeshParts[j];

                    // Set the vertex buffer
                    Program.game.GraphicsDevice.SetVertexBuffer(part.VertexBuffer);
                    // Both the geometry's vertex buffer and its index buffer come from the part,
                    // so each part draws its own slice.
                    Program.game.GraphicsDevice.Indices = part.IndexBuffer;

                    // Declare the VertexBufferBindings
                    model.instance.vbBindings[0] = new VertexBufferBinding(part.VertexBuffer, part.VertexOffset);
                    // Binding 1 has an instance frequency of 1, so its per-instance data advances
                    // once per instance while binding 0 supplies the shared geometry.
                    model.instance.vbBindings[1] = new VertexBufferBinding(model.instance.instanceVB.VertexBuffer, vbStartOffset, 1);

                    Program.game.GraphicsDevice.SetVertexBuffers(model.instance.vbBindings);

                    {
                        // pass selects the effect pass by index, so each part's effect needs at
                        // least pass + 1 passes.
                        part.Effect.CurrentTechnique.Passes[pass].Apply();

                        // Draw the whole amount of instances with one single 
                        // draw call with minimal set of states to the Device
                        Program.game.GraphicsDevice.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount, model.instance.ObjectCount);
                    }
                }
            }
        }

        /// <summary>
        /// ブロックの破壊、滅殺か
        /// </summary>
        /// <param name="chara"></param>
        /// <param name="floorIndex"></param>
        /// <param name="plane"></param>
        /// <param name="startTime"></param>
        public void BlockBreak(CharacterBase chara, int floorIndex, FloorCollisionList.Plane plane, TimeSpan startTime)
        {
            // The plane's block index is forwarded to the overload that takes an int block index.
            // Chara, floor index and start time pass through unchanged.
            BlockBreak(chara, floorIndex, plane.block.index, startTime);
        }
    }
}
