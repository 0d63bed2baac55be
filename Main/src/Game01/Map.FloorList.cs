/*
 * Edits a course's ordered list of floor pieces and rebuilds each floor's runtime state after
 * every change. The insert, replace and remove methods only touch indices strictly after
 * floorListBegin and up to floorListEnd, so the start floor and the goal floor are never
 * overwritten or removed. After each successful edit they call FloorListDataRefresh, which finds
 * the goal again, recomputes the total size and recreates per-floor block and offset-matrix data,
 * and then they update the edit camera scroll. BlockBreak sets up one block's movement, and
 * CreateCourseEditDate renders one thumbnail per floor type and loads the editor cursor models
 * once.
 */
#define JSDEF

namespace Main.Game01
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;

    using BraveFen;
    using SkinnedModel;

    using Microsoft.Xna.Framework.Storage;
    using System.Linq;
    using System.Xml.Serialization;

    public partial class Map
	{
        #region -BlockBreak- ブロックが破壊された時 -

        /// <summary>
        /// ブロックが破壊された時
        /// </summary>
        /// <param name="floorIndex">床のインデックス</param>
        /// <param name="blockIndex">ブロックのインデックス</param>
        public void BlockBreak(CharacterBase chara, int floorIndex, int blockIndex, TimeSpan startTime)
        {
            // Starts the block's break movement: the owning character and both time stamps are set
            // to the start time, and both offset matrices are reset to identity, so movement
            // begins from the block's rest position with no elapsed time.
            var block = floorList[floorIndex].block[blockIndex];
            block.moveEnable = true;
            block.moveChara = chara;
            block.moveStartTime = startTime;
            block.movePrevTime = startTime;
            block.moveOffsetMatrix = Matrix.Identity;
            block.moveOffsetMatrixPrev = Matrix.Identity;
        }

        #endregion

        #region -InsertFloorList- 床を挿入 -

        /// <summary>
        /// 床のリストにアイテムを挿入します、
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="type">Type.</param>
        public bool InsertFloorList(int index, FloorType type)
        {
            // Capacity check uses >=, so the running total must stay strictly below
            // FloorCapacityMax after the new floor is added.
            if (floorListTotalSize + FloorSize[(int)type] >= FloorCapacityMax)
                return false;

            // The index may equal floorListEnd, which inserts just before the goal and pushes it
            // down; for example, with begin 0 and end 4, index 4 is accepted, while index 0 or 5
            // is rejected.
            if (index <= floorListBegin || index > floorListEnd)
                return false;

            floorList.Insert(index, new Floor(type));

            // Inserting shifts later floors, so floorListEnd, the size total and the per-floor
            // blocks must be rebuilt before anything uses them.
            FloorListDataRefresh();
            screen.camera.EditCameraScrollUpdate();
            return true;
        }

        /// <summary>
        /// Inserts a run of floors from edit data at one index, keeping any per-floor Y rotation
        /// and base speed.
        /// </summary>
        public bool InsertFloorList(int index, List<EditCourseData.Floor> typeList)
        {
            var flr = new List<Floor>(typeList.Count);
            foreach (var item in typeList)
            {
                // Stops at the first floor that would reach the capacity limit, so only a leading
                // part of typeList may be inserted.
                if (floorListTotalSize + FloorSize[item.floorType] >= FloorCapacityMax ||
                    index <= floorListBegin || index > floorListEnd)
                    break;
                flr.Add(new Floor((FloorType)item.floorType, item.editOffsetRotY, item.editBaseSpeed));
                // The total is raised here while the loop runs, so each later capacity check
                // includes the floors already accepted; FloorListDataRefresh recomputes it
                // afterwards.
                floorListTotalSize += FloorSize[item.floorType];
            }
            floorList.InsertRange(index, flr);

            FloorListDataRefresh();
            screen.camera.EditCameraScrollUpdate();
            return true;
        }
        #endregion

        #region -ReplaseFloorList- 床を置き換え -

        /// <summary>
        /// 床のリストのアイテムを置き換えます
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="type">Type.</param>
        public bool ReplaseFloorList(int index, FloorType type)
        {
            // Unlike insertion, index must be strictly below floorListEnd, so the goal floor
            // itself cannot be replaced.
            if (index <= floorListBegin || index >= floorListEnd)
                return false;

            // The new Floor has no block data yet; FloorListDataRefresh below builds it.
            floorList[index] = new Floor(type);

            FloorListDataRefresh();
            screen.camera.EditCameraScrollUpdate();
            return true;
        }

        #endregion

        #region -RemoveFloorList- 床を削除 -

        /// <summary>
        /// 床のリストのアイテムを削除します
        /// </summary>
        /// <param name="index">Index.</param>
        public bool RemoveFloorList(int index)
        {
            // Only floors strictly between the start and the goal can be removed.
            if (index <= floorListBegin || index >= floorListEnd)
                return false;

            floorList.RemoveAt(index);

            FloorListDataRefresh();
            screen.camera.EditCameraScrollUpdate();
            return true;
        }

        /// <summary>
        /// Removes up to count floors at the same index, one at a time, without removing the goal.
        /// </summary>
        public bool RemoveFloorList(int index, int count)
        {
            if (index <= floorListBegin || index >= floorListEnd)
                return false;

            for (int i = 0; i < count; i++)
            {
                if (index <= floorListBegin || index >= floorListEnd)
                    break;
                floorList.RemoveAt(index);
                // Each removal moves the goal up one slot, so the end is lowered to match. For
                // example, with begin 0, end 5, index 3 and count 5, two floors are removed (end
                // becomes 4, then 3), and then index 3 >= 3 stops the loop.
                floorListEnd--;
            }

            FloorListDataRefresh();
            screen.camera.EditCameraScrollUpdate();
            return true;
        }

        #endregion 

        #region -FloorListDataRefresh- 床の情報をすべて初期化 -

        /// <summary>
        /// 床の情報をすべて初期化
        /// </summary>
        public void FloorListDataRefresh()
        {
            // Scans backwards for the last FloorGoal and makes it the new end; if no goal is
            // found, floorListEnd keeps its previous value.
            drawFrontArea.Reset();
            for (int i = floorList.Count - 1; i >= floorListBegin; i--)
            {
                if (floorList[i].type == FloorType.FloorGoal)
                {
                    floorListEnd = i;
                    break;
                }
            }

            // Only floors strictly between the start and the goal count toward the capacity total
            // used by the insert checks.
            floorListTotalSize = 0;
            for (int i = floorListBegin + 1; i < floorListEnd; i++)
            {
                floorListTotalSize += FloorSize[(int)floorList[i].type];
            }


            for (int i = 0; i < floorList.Count; i++)
            {
                // Each floor's count and offset matrices are cleared first, so only floors whose
                // type has moving meshes get offset arrays again below.
                floorList[i].count = 0;
                floorList[i].objectTypeOffsetMatrix = null;
                floorList[i].objectTypeOffsetMatrixPrev = null;

                var fc = floorCollision[(int)floorList[i].type];
                for (int j = 0; j < floorTypeList[(int)floorList[i].type].mesh.Length; j++)
                {
                    ObjectType ot = floorTypeList[(int)floorList[i].type].mesh[j].objectType;
                    switch (ot)
                    {
                        case ObjectType.RotateRightFloor:
                        case ObjectType.RotateLeftFloor:
                        case ObjectType.RoundTripRightFloor:
                        case ObjectType.RoundTripLeftFloor:
                        case ObjectType.RoundTripUpFloor:
                        case ObjectType.RoundTripDownFloor:
                        case ObjectType.InfinityRightFloor:
                        case ObjectType.InfinityLeftFloor:
                            // Both arrays have nine slots and are indexed by the ObjectType value,
                            // so these moving-floor types must have values below 9. An array is
                            // created only for a floor whose type has at least one such mesh, and
                            // each slot present starts at identity.
                            if (floorList[i].objectTypeOffsetMatrix == null)
                                floorList[i].objectTypeOffsetMatrix = new Matrix?[9];
                            if (floorList[i].objectTypeOffsetMatrixPrev == null)
                                floorList[i].objectTypeOffsetMatrixPrev = new Matrix?[9];
                            if (!floorList[i].objectTypeOffsetMatrix[(int)ot].HasValue)
                                floorList[i].objectTypeOffsetMatrix[(int)ot] = Matrix.Identity;
                            if (!floorList[i].objectTypeOffsetMatrixPrev[(int)ot].HasValue)
                                floorList[i].objectTypeOffsetMatrixPrev[(int)ot] = Matrix.Identity;
                            break;
                    default:
                        break;
                    }
                }

                var mm = floorTypeList[(int)floorList[i].type];
                var fcl = floorCollision[(int)floorList[i].type];
                // One block is created per collision block of the floor type, which drops any
                // earlier block state, including break movement. Mesh j is read for block j, so
                // the type needs at least as many meshes as collision blocks.
                floorList[i].block = new Floor.Block[fcl.block.Count()];
                for (int j = 0; j < floorList[i].block.Length; j++)
                {
                    floorList[i].block[j] = new Floor.Block();
                    floorList[i].block[j].index = j;
                    // Only blocks whose mesh has effect data get the extra MoveEx state; for all
                    // other blocks it stays null.
                    if (mm.mesh[j].effectData != null)
                        floorList[i].block[j].moveEx = new Floor.Block.MoveEx();
                }
            }
        }

        /// <summary>
        /// Marks every block of every floor from floorListBegin to the end of the list as enabled;
        /// the block arrays must already exist, as built by FloorListDataRefresh.
        /// </summary>
        public void FloorListDataAllEnable()
        {
            for (int i = floorList.Count - 1; i >= floorListBegin; i--)
            {
                for (int j = 0; j < floorList[i].block.Length; j++)
                {
                    floorList[i].block[j].enable = true;
                }
            }
        }

        #endregion

        #region -CreateCourseEditDate-

        public void CreateCourseEditDate()
		{
			// Runs its setup only once; later calls return while the thumbnail data exists.
			if(courseEditData != null)
				return;

			var camera = new AsCamera();

			// One 128x128 render target per floor type; index i also selects floorTypeList[i], so
			// that list needs at least 24 entries.
			courseEditData = new CourseEditData[24];
			for(var i = 0; i < 24; i++)
			{
				courseEditData[i] = new CourseEditData();
				courseEditData[i].floorRenderTexture = new RenderTarget2D(
					Program.game.GraphicsDevice,
					128, 128,
					false,
					SurfaceFormat.Color,
					DepthFormat.Depth24,
					Program.game.presentationParameters.MultiSampleCount,
					RenderTargetUsage.DiscardContents
					);

				Program.game.GraphicsDevice.SetRenderTarget(courseEditData[i].floorRenderTexture);
				// The half-alpha black background stays in the thumbnail wherever no floor mesh is
				// drawn.
				Program.game.GraphicsDevice.Clear(new Color(0f, 0f, 0f, 0.5f));
				Program.game.GraphicsDevice.BlendState = BlendState.Opaque;
				Program.game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
				// Resets the first 16 sampler slots and unbinds their textures, so nothing set by
				// earlier drawing carries into the thumbnail.
				for (var j = 0; j < 16; j++)
				{
					Program.game.GraphicsDevice.SamplerStates[j] = SamplerState.LinearWrap;
					Program.game.GraphicsDevice.Textures[j] = null;
				}
				normalMappingEffect = Program.game.Content.Load<Effect>("Shader/NormalMapping").Clone();

				camera.Copy(screen.camera);
                // Matches the projection to the square target, giving a ratio of 1.
                camera.aspectRatio = (float)courseEditData[i].floorRenderTexture.Width / (float)courseEditData[i].floorRenderTexture.Height;

				Vector3 fwd = camera.target - camera.position;
				fwd.Normalize();
				// Moves the copied camera 2000 units back along its view direction, keeping its
				// aim, so the whole floor fits in the small image.
				camera.position += -fwd * 2000.0f;

				Vector3 delta = camera.target - camera.position;
				delta.Normalize();
				// The light direction is halfway between the view direction and straight down; it
				// is not normalized after the blend.
				delta = Vector3.Lerp(delta, Vector3.Down, 0.5f);

				var mapModel = floorTypeList[i];
				var asModel = floorTypeList[i].model;
				var view = camera.ViewMatrix();
				var proj = camera.ProjectionMatrix();
				var transform = view * proj;
				var srt = Matrix.Identity;

				for (var j = InstanceObjectType.InstanceObjectType00; j < InstanceObjectType.Total; j++)
				{
					// Instance counts are cleared for each thumbnail so that only the current
					// floor type's meshes are drawn.
					floorInstanceObjectList[(int)j].instance.ObjectCount = 0;
				}

				for (var j = 0; j < asModel.model.Meshes.Count; j++)
				{
					if (!mapModel.mesh[j].dispDisable)
					{
                        // Every visible mesh must map to an instance type; a negative value is
                        // treated as a broken floor type and throws.
                        if (mapModel.mesh[j].instanceObjectType < 0)
						    throw new System.SystemException();

						ObjectInstanceQuaternion instance = floorInstanceObjectList[(int)mapModel.mesh[j].instanceObjectType].instance;

						Quaternion orientation;
						Quaternion.CreateFromRotationMatrix(ref srt, out orientation);

						// With srt as identity, each instance sits at the origin, lifted by the
						// mesh's Y offset and turned by its Y rotation.
						instance.objectInstances[instance.ObjectCount].Position = srt.Translation;
						instance.objectInstances[instance.ObjectCount].Position.Y += mapModel.mesh[j].instanceTrans.Y;
						instance.objectInstances[instance.ObjectCount].Rotate = Quaternion.Concatenate(Quaternion.CreateFromAxisAngle(Vector3.UnitY, mapModel.mesh[j].instanceRotY), orientation);
						instance.objectInstances[instance.ObjectCount].Scale = 1.0f;
						instance.ObjectCount++;
					}
				}

				//---use instancing
				for (var j = InstanceObjectType.InstanceObjectType00; j < InstanceObjectType.Total; j++)
				{
					if (floorInstanceObjectList[(int)j].instance.ObjectCount == 0)
						continue;

					var maxShaderPartNum = 0;
					for (var k = 0; k < floorInstanceObjectList[(int)j].model.model.Meshes.Count; k++)
					{
						var mesh = floorInstanceObjectList[(int)j].model.model.Meshes[k];
						maxShaderPartNum = Math.Max(maxShaderPartNum, mesh.MeshParts.Count);
					}

					// Holds each mesh part's original effect so it can be put back after the
					// thumbnail draw; the array is sized by mesh count and the largest part count.
					var effect = new Effect[floorInstanceObjectList[(int)j].model.model.Meshes.Count, maxShaderPartNum];
					for (var k = 0; k < floorInstanceObjectList[(int)j].model.model.Meshes.Count; k++)
					{
						var mesh = floorInstanceObjectList[(int)j].model.model.Meshes[k];
						for (var l = 0; l < mesh.MeshParts.Count; l++)
						{
							var meshPart = mesh.MeshParts[l];
							effect[k, l] = meshPart.Effect;
							// Each part gets its own clone of the normal-mapping effect, which
							// keeps the original texture and normal map so the thumbnail looks
							// like the in-game floor.
							meshPart.Effect = normalMappingEffect.Clone();
							meshPart.Effect.Parameters["Texture"].SetValue((Texture)effect[k, l].Parameters["Texture"].GetValueTexture2D());
							meshPart.Effect.Parameters["NormalMap"].SetValue((Texture)effect[k, l].Parameters["NormalMap"].GetValueTexture2D());
						}
					}

					for (var k = 0; k < floorInstanceObjectList[(int)j].model.model.Meshes.Count; k++)
					{
						var mesh = floorInstanceObjectList[(int)j].model.model.Meshes[k];
						foreach (Effect e in mesh.Effects)
						{
							e.CurrentTechnique = e.Techniques["InstanceQuaternion_NormalMapping"];
							e.Parameters["View"].SetValue(view);
							e.Parameters["ViewProjection"].SetValue(transform);
							e.Parameters["LightDirection"].SetValue(delta);

							e.Parameters["DiffuseColor"].SetValue(Color.White.ToVector4());
							e.Parameters["AmbientColor"].SetValue(new Vector4(0.3f));
						}
					}

					// Draws all instances of this type gathered for the current thumbnail into the
					// bound render target.
					DrawInstance(floorInstanceObjectList[(int)j], 0);

					for (var k = 0; k < floorInstanceObjectList[(int)j].model.model.Meshes.Count; k++)
					{
						var mesh = floorInstanceObjectList[(int)j].model.model.Meshes[k];
						for (var l = 0; l < mesh.MeshParts.Count; l++)
						{
							var meshPart = mesh.MeshParts[l];
							// Puts the original effects back, so normal map rendering of this
							// instance model is not left using the thumbnail's technique, camera
							// and light.
							meshPart.Effect = effect[k, l];
						}
					}
				}
			}
			// Returns drawing to the back buffer once all thumbnails are rendered.
			Program.game.GraphicsDevice.SetRenderTarget(null);

            //---edit cursor
            editFloorCursorModel = new MapModel(new AsModel(Program.game.Content.Load<Model>(@"Game01/FloorEditCursor")), null);
            for (int i = 0; i < editFloorCursorModel.model.model.Meshes.Count; i++)
            {
                for (int j = 0; j < editFloorCursorModel.model.model.Meshes[i].Effects.Count; j++)
                {
                    // Gives each effect of the cursor model the default technique stored for that
                    // mesh and effect.
                    editFloorCursorModel.model.model.Meshes[i].Effects[j].CurrentTechnique =
                        editFloorCursorModel.mesh[i].effect[j].defaultEffectTechnique;
                }
            }

            editFloorSelectModel = new MapModel(new AsModel(Program.game.Content.Load<Model>(@"Game01/FloorEditSelect")), null);
            for (int i = 0; i < editFloorSelectModel.model.model.Meshes.Count; i++)
            {
                for (int j = 0; j < editFloorSelectModel.model.model.Meshes[i].Effects.Count; j++)
                {
                    editFloorSelectModel.model.model.Meshes[i].Effects[j].CurrentTechnique =
                        editFloorSelectModel.mesh[i].effect[j].defaultEffectTechnique;
                }
            }
            // Restarts the cursor timer from zero.
            editFloorCursorModelTime = 0;
		}
		#endregion

        #region -GetRandomValue-

        /// <summary>
        /// Returns a value in [0, 1) from the game's shared random generator; randomType does not
        /// change the result.
        /// </summary>
        private static double GetRandomValue(RadomCreateParamType randomType)
        {
            return Program.game.random.NextDouble();
        }

        #endregion
	}
}
