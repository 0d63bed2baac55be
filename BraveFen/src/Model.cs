/*
 * Wraps an XNA Model with a position, rotation and scale, works out its bounds, and draws it.
 * AsModel reads each mesh part's vertex positions back from its vertex buffer, using a struct
 * whose VertexDeclaration matches the buffer element by element, and builds an axis-aligned box
 * and a sphere from them. AsSkinnedModel needs SkinningData in Model.Tag, hands animation to an
 * AnimationPlayer and forwards clip control to it. Update must run each frame before Draw so the
 * player's bone transforms move forward.
 */
using SkinnedModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace BraveFen
{
    public class AsModel
    {
        /// <summary>
        /// Source model; bounds and drawing are both taken from its meshes.
        /// </summary>
        public Model model;
        /// <summary>
        /// In model space: bone transforms are applied but the world matrix is not.
        /// </summary>
        public BoundingSphere BoundingSphere { get; protected set; }
        /// <summary>
        /// Set only by the AsModel(Model) constructor; AsSkinnedModel leaves it at its default.
        /// </summary>
        public BoundingBox BoundingBox { get; protected set; }
        /// <summary>
        /// One absolute transform per bone, indexed by bone Index; copied once at construction and
        /// never refreshed afterwards.
        /// </summary>
        public Matrix[] absoluteBoneTransforms;
        public Vector3 pos;
        /// <summary>
        /// Radians; WorldMatrix reads X as pitch, Y as yaw and Z as roll.
        /// </summary>
        public Vector3 rot;
        public Vector3 scale;


        /// <summary>
        /// Layout for GetData copies. Field order and sizes must match the declared byte offsets:
        /// Vector3 is 12 bytes, Vector2 8, Color and Byte4 4, so this stride is 24.
        /// </summary>
        public struct MqVertexPositionNormal
        {

            public Vector3 Position;
            public Vector3 Normal;


            public static VertexDeclaration VertexDeclaration
            {
                get
                {
                    VertexElement[] elements = new VertexElement[2];
                    elements[0] = new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0);
                    // Normal starts right after the three position floats, at 12.
                    elements[1] = new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0);
                    return new VertexDeclaration(elements);
                }
            }
        }
        /// <summary>
        /// Color follows the normal at 24, giving a 28-byte stride.
        /// </summary>
        public struct MqVertexPositionNormalColor
        {

            public Vector3 Position;
            public Vector3 Normal;
            public Color Color;


            public static VertexDeclaration VertexDeclaration
            {
                get
                {
                    VertexElement[] elements = new VertexElement[3];
                    elements[0] = new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0);
                    elements[1] = new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0);
                    elements[2] = new VertexElement(24, VertexElementFormat.Color, VertexElementUsage.Color, 0);
                    return new VertexDeclaration(elements);
                }
            }
        }
        /// <summary>
        /// Texture coordinate at 24, giving a 32-byte stride.
        /// </summary>
        public struct MqVertexPositionNormalTextureCoordinate
        {

            public Vector3 Position;
            public Vector3 Normal;
            public Vector2 TextureCoordinate;


            public static VertexDeclaration VertexDeclaration
            {
                get
                {
                    VertexElement[] elements = new VertexElement[3];
                    elements[0] = new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0);
                    elements[1] = new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0);
                    elements[2] = new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0);
                    return new VertexDeclaration(elements);
                }
            }
        }
        /// <summary>
        /// Color sits after the 8-byte texture coordinate at 32, giving a 36-byte stride.
        /// </summary>
        public struct MqVertexPositionNormalTextureCoordinateColor
        {

            public Vector3 Position;
            public Vector3 Normal;
            public Vector2 TextureCoordinate;
            public Color Color;


            public static VertexDeclaration VertexDeclaration
            {
                get
                {
                    VertexElement[] elements = new VertexElement[4];
                    elements[0] = new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0);
                    elements[1] = new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0);
                    elements[2] = new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0);
                    elements[3] = new VertexElement(32, VertexElementFormat.Color, VertexElementUsage.Color, 0);
                    return new VertexDeclaration(elements);
                }
            }
        }
        /// <summary>
        /// Tangent at 32 and binormal at 44, giving a 56-byte stride.
        /// </summary>
        public struct MqVertexPositionNormalTextureCoordinateTangentBinormal
        {

            public Vector3 Position;
            public Vector3 Normal;
            public Vector2 TextureCoordinate;
            public Vector3 Tangent;
            public Vector3 Binormal;


            public static VertexDeclaration VertexDeclaration
            {
                get
                {
                    VertexElement[] elements = new VertexElement[5];
                    elements[0] = new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0);
                    elements[1] = new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0);
                    elements[2] = new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0);
                    elements[3] = new VertexElement(32, VertexElementFormat.Vector3, VertexElementUsage.Tangent, 0);
                    elements[4] = new VertexElement(44, VertexElementFormat.Vector3, VertexElementUsage.Binormal, 0);
                    return new VertexDeclaration(elements);
                }
            }
        }
        /// <summary>
        /// Color at 32 pushes tangent to 36 and binormal to 48, giving a 60-byte stride.
        /// </summary>
        public struct MqVertexPositionNormalTextureCoordinateColorTangentBinormal
        {

            public Vector3 Position;
            public Vector3 Normal;
            public Vector2 TextureCoordinate;
            public Color Color;
            public Vector3 Tangent;
            public Vector3 Binormal;


            public static VertexDeclaration VertexDeclaration
            {
                get
                {
                    VertexElement[] elements = new VertexElement[6];
                    elements[0] = new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0);
                    elements[1] = new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0);
                    elements[2] = new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0);
                    elements[3] = new VertexElement(32, VertexElementFormat.Color, VertexElementUsage.Color, 0);
                    elements[4] = new VertexElement(36, VertexElementFormat.Vector3, VertexElementUsage.Tangent, 0);
                    elements[5] = new VertexElement(48, VertexElementFormat.Vector3, VertexElementUsage.Binormal, 0);
                    return new VertexDeclaration(elements);
                }
            }
        }
        /// <summary>
        /// Four byte blend indices at 36 and float weights at 40, giving a 56-byte stride; no
        /// branch of GetVertexPositionList tests this layout.
        /// </summary>
        public struct MqVertexPositionNormalTextureCoordinateColorBlend
        {

            public Vector3 Position;
            public Vector3 Normal;
            public Vector2 TextureCoordinate;
            public Color Color;
            public Microsoft.Xna.Framework.Graphics.PackedVector.Byte4 BlendIndices;
            public Vector4 BlendWeight;


            public static VertexDeclaration VertexDeclaration
            {
                get
                {
                    VertexElement[] elements = new VertexElement[6];
                    elements[0] = new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0);
                    elements[1] = new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0);
                    elements[2] = new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0);
                    elements[3] = new VertexElement(32, VertexElementFormat.Color, VertexElementUsage.Color, 0);
                    elements[4] = new VertexElement(36, VertexElementFormat.Byte4, VertexElementUsage.BlendIndices, 0);
                    elements[5] = new VertexElement(40, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 0);
                    return new VertexDeclaration(elements);
                }
            }
        }

        /// <summary>
        /// Leaves model, absoluteBoneTransforms and bounds unset; AsSkinnedModel's constructor runs
        /// this one implicitly.
        /// </summary>
        public AsModel()
        {
            pos = Vector3.Zero;
            rot = Vector3.Zero;
            scale = Vector3.One;
        }
        /// <summary>
        /// Bone transforms are copied first because the bounds loop below places each part's
        /// vertices with them.
        /// </summary>
        public AsModel(Model m)
        {
            //もでるセット
            model = m;

            //行列配列取得
            absoluteBoneTransforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(absoluteBoneTransforms);

            //BoundingSphere&BoundingBox(AABB)を作るための処理
            BoundingSphere = new BoundingSphere();
            // Min starts at MaxValue and max at MinValue so the first vertex replaces both; with
            // no vertices at all, min stays above max.
            Vector3 minVertice = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 maxVertice = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    Vector3[] vertexPosList = GetVertexPositionList(meshPart);
                    // Transforms in place by the mesh's parent bone, so the bounds match where the
                    // mesh is drawn in model space.
                    Vector3.Transform(vertexPosList, ref absoluteBoneTransforms[mesh.ParentBone.Index], vertexPosList);

                    foreach(Vector3 vertexV3 in vertexPosList)
                    {
                        if (minVertice.X > vertexV3.X)
                            minVertice.X = vertexV3.X;
                        if (minVertice.Y > vertexV3.Y)
                            minVertice.Y = vertexV3.Y;
                        if (minVertice.Z > vertexV3.Z)
                            minVertice.Z = vertexV3.Z;

                        if (maxVertice.X < vertexV3.X)
                            maxVertice.X = vertexV3.X;
                        if (maxVertice.Y < vertexV3.Y)
                            maxVertice.Y = vertexV3.Y;
                        if (maxVertice.Z < vertexV3.Z)
                            maxVertice.Z = vertexV3.Z;
                    }

                }
            }
            // minとmaxの中心座標を出して、バウンディングスフィアを作る
            Vector3 bsSize = (maxVertice - minVertice) / 2;
            // Center is the box midpoint and radius is half its diagonal. For min (-1,0,-2) and
            // max (3,4,2), bsSize is (2,2,2), the center is (1,2,0) and the radius is √12 ≈ 3.46,
            // so the sphere encloses the box.
            BoundingSphere = new BoundingSphere(minVertice + bsSize, bsSize.Length());
            BoundingBox = new BoundingBox(minVertice, maxVertice);

            //pos・rot・scale初期化
            pos = Vector3.Zero;
            rot = Vector3.Zero;
            scale = Vector3.One;
        }

        /// <summary>
        /// Virtual so subclasses can place the model differently; AsModel.Draw calls it once per
        /// frame.
        /// </summary>
        public virtual Matrix WorldMatrix()
        {
            // Row-vector order applies scale, then rotation, then translation. With scale 2 and
            // pos (0,0,5), local (1,0,0) becomes (2,0,0), is rotated, then moved by (0,0,5).
            return Matrix.CreateScale(scale) * Matrix.CreateFromYawPitchRoll(rot.Y, rot.X, rot.Z) * Matrix.CreateTranslation(pos);
        }

        /// <summary>
        /// Draws one part with its own effect, whose matrices the caller must already have set, as
        /// Draw does.
        /// </summary>
        public virtual void DrawMeshPart(ModelMeshPart meshPart)
        {
            GraphicsDevice device = meshPart.Effect.GraphicsDevice;
            device.Indices = meshPart.IndexBuffer;
            // The part's VertexOffset is applied here, which is why the base vertex passed below
            // is 0.
            device.SetVertexBuffer(meshPart.VertexBuffer, meshPart.VertexOffset);

            // draw
            foreach (EffectPass pass in meshPart.Effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Draws PrimitiveCount triangles starting at StartIndex, with vertex indices in 0
                // to NumVertices within the offset buffer, once per effect pass.
                device.DrawIndexedPrimitives(
                    PrimitiveType.TriangleList,
                    0,
                    0,
                    meshPart.NumVertices,
                    meshPart.StartIndex,
                    meshPart.PrimitiveCount);
            }
        }

        /// <summary>
        /// Sets every effect of a mesh before drawing that mesh's parts, because parts of one mesh
        /// can share an effect.
        /// </summary>
        public virtual void Draw(Matrix view, Matrix projection)
        {
            Matrix world = WorldMatrix();
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach(Effect effect in mesh.Effects)
                {
                    // An explicit cast, so an effect that does not implement IEffectMatrices
                    // raises InvalidCastException here.
                    IEffectMatrices effectMat = (IEffectMatrices)effect;
                    // Bone first, then instance world: this places the mesh inside the model, then
                    // the model in the scene.
                    effectMat.World = absoluteBoneTransforms[mesh.ParentBone.Index] * world;
                    effectMat.View = view;
                    effectMat.Projection = projection;
                }

                foreach(ModelMeshPart meshPart in mesh.MeshParts)
                {
                    DrawMeshPart(meshPart);
                }
            }
        }

        /// <summary>
        /// Equal only when both have the same count and each element matches at the same index in
        /// offset, format, usage and usage index, so a reordered layout does not match.
        /// </summary>
        public bool VertexDeclarationCheck(VertexDeclaration a_vd, VertexDeclaration b_vd)
        {
            VertexElement[] a_ve = a_vd.GetVertexElements();
            VertexElement[] b_ve = b_vd.GetVertexElements();
            if (a_ve.Length != b_ve.Length)
                return false;
            //セマンティック名の一致比較
            for (int i = 0; i < a_ve.Length; i++)
            {
                if (a_ve[i] != b_ve[i])
                    return false;
            }
            return true;
        }

        /// <summary> MeshPartから、頂点の座標一覧を抜き出す </summary>
        public Vector3[] GetVertexPositionList(ModelMeshPart meshPart)
        {
            // Each branch below copies the whole buffer into the matching struct array, then keeps
            // only positions. The first layout that matches wins.
            Vector3[] vertexPosList = null;

            //セマンティック名と数の一致比較
            if (VertexDeclarationCheck(meshPart.VertexBuffer.VertexDeclaration, MqVertexPositionNormal.VertexDeclaration))
            {
                // Reads every vertex in the buffer, including any outside this part's
                // VertexOffset/NumVertices range.
                var vertex = new MqVertexPositionNormal[meshPart.VertexBuffer.VertexCount];
                meshPart.VertexBuffer.GetData(vertex);
                vertexPosList = new Vector3[meshPart.VertexBuffer.VertexCount];
                for (int i = 0; i < meshPart.VertexBuffer.VertexCount; i++)
                {
                    vertexPosList[i] = vertex[i].Position;
                }
            }
            else if (VertexDeclarationCheck(meshPart.VertexBuffer.VertexDeclaration, MqVertexPositionNormalColor.VertexDeclaration))
            {
                var vertex = new MqVertexPositionNormalColor[meshPart.VertexBuffer.VertexCount];
                meshPart.VertexBuffer.GetData(vertex);
                vertexPosList = new Vector3[meshPart.VertexBuffer.VertexCount];
                for (int i = 0; i < meshPart.VertexBuffer.VertexCount; i++)
                {
                    vertexPosList[i] = vertex[i].Position;
                }

            }
            else if (VertexDeclarationCheck(meshPart.VertexBuffer.VertexDeclaration, MqVertexPositionNormalTextureCoordinate.VertexDeclaration))
            {
                var vertex = new MqVertexPositionNormalTextureCoordinate[meshPart.VertexBuffer.VertexCount];
                meshPart.VertexBuffer.GetData(vertex);
                vertexPosList = new Vector3[meshPart.VertexBuffer.VertexCount];
                for (int i = 0; i < meshPart.VertexBuffer.VertexCount; i++)
                {
                    vertexPosList[i] = vertex[i].Position;
                }

            }
            else if (VertexDeclarationCheck(meshPart.VertexBuffer.VertexDeclaration, MqVertexPositionNormalTextureCoordinateColor.VertexDeclaration))
            {
                var vertex = new MqVertexPositionNormalTextureCoordinateColor[meshPart.VertexBuffer.VertexCount];
                meshPart.VertexBuffer.GetData(vertex);
                vertexPosList = new Vector3[meshPart.VertexBuffer.VertexCount];
                for (int i = 0; i < meshPart.VertexBuffer.VertexCount; i++)
                {
                    vertexPosList[i] = vertex[i].Position;
                }

            }
            else if (VertexDeclarationCheck(meshPart.VertexBuffer.VertexDeclaration, MqVertexPositionNormalTextureCoordinateTangentBinormal.VertexDeclaration))
            {
                var vertex = new MqVertexPositionNormalTextureCoordinateTangentBinormal[meshPart.VertexBuffer.VertexCount];
                meshPart.VertexBuffer.GetData(vertex);
                vertexPosList = new Vector3[meshPart.VertexBuffer.VertexCount];
                for (int i = 0; i < meshPart.VertexBuffer.VertexCount; i++)
                {
                    vertexPosList[i] = vertex[i].Position;
                }

            }
            else if (VertexDeclarationCheck(meshPart.VertexBuffer.VertexDeclaration, MqVertexPositionNormalTextureCoordinateColorTangentBinormal.VertexDeclaration))
            {
                var vertex = new MqVertexPositionNormalTextureCoordinateColorTangentBinormal[meshPart.VertexBuffer.VertexCount];
                meshPart.VertexBuffer.GetData(vertex);
                vertexPosList = new Vector3[meshPart.VertexBuffer.VertexCount];
                for (int i = 0; i < meshPart.VertexBuffer.VertexCount; i++)
                {
                    vertexPosList[i] = vertex[i].Position;
                }

            }
            //残りは(ブレンド情報が入ってるやつ)
            else
            {
                // Reached when no layout above matches, such as buffers carrying blend indices and
                // weights, so construction fails for those models.
                throw new ArgumentNullException("頂点構造が一致しませんでした");
            }

            // Never null on return, since every non-throwing branch assigns it.
            return vertexPosList;
        }
    }

    /// <summary>
    /// Skinned variant: bones come from the AnimationPlayer each frame instead of the fixed
    /// absoluteBoneTransforms.
    /// </summary>
    public class AsSkinnedModel : AsModel
    {

        /// <summary>
        /// Holds clip state; every StartClip overload and most properties below forward to it.
        /// </summary>
        public AnimationPlayer animationPlayer;
        /// <summary>
        /// Taken from Model.Tag; clip names used by StartClip and CheckClip are keys into its
        /// AnimationClips.
        /// </summary>
        public SkinningData skinningData;
        /// <summary>
        /// Shared 1x1 white texture, created at most once per instance.
        /// </summary>
        Texture2D whiteTexture;
        
        /// <summary>
        /// The base parameterless constructor runs, so absoluteBoneTransforms and BoundingBox are
        /// not filled here.
        /// </summary>
        public AsSkinnedModel(Model m)
        {
            //もでるセット
            model = m;
            // An as-cast, so a Tag of another type yields null and the exception below.
            skinningData = model.Tag as SkinningData;
            if (skinningData == null)
            {
                throw new InvalidOperationException("このモデルのTagにはSkinningDataが設定されていません。\nプロセッサにSkinnedModelProcessorを指定してください");
            }


            //テクスチャ白色化
            foreach (ModelMesh mesh in model.Meshes)
            {
                //メッシュエフェクト全てから、
                foreach (SkinnedEffect effect in mesh.Effects)
                {
                    //テクスチャが設定されているか
                    if (effect.Texture == null)
                    {
                        //なかったら白テクスチャ
                        if (whiteTexture == null)
                        {
                            //白テクスチャがなかったら、さくせい
                            whiteTexture = new Texture2D(BraveFen.game.GraphicsDevice, 1, 1);
                            // Created from BraveFen.game.GraphicsDevice, so that device must exist
                            // before any untextured skinned model is built.
                            whiteTexture.SetData(new[] { Color.White });
                        }
                        // Untextured effects get the white texture so they render with their
                        // material color instead of no texture.
                        effect.Texture = whiteTexture;
                    }
                }

            }

            // Must exist before a clip can be started just below.
            animationPlayer = new AnimationPlayer(skinningData);

            //Animation取得
            if (skinningData.AnimationClips.Count > 0)
            {
                // Starts whichever clip the collection enumerates first; a model with no clips
                // gets a player with nothing started.
                var emrE = skinningData.AnimationClips.GetEnumerator();
                emrE.MoveNext();
                AnimationClip clip = emrE.Current.Value;
                animationPlayer.StartClip(clip);
            }

            //BoundingSphereを作るための処理
            BoundingSphere = new BoundingSphere();
            // Starts from a default sphere at the origin with zero radius, so the merged result
            // also contains the origin. The meshes' own spheres are used without bone or animation
            // transforms.
            foreach (ModelMesh mesh in model.Meshes)
            {
                BoundingSphere = BoundingSphere.CreateMerged(BoundingSphere, mesh.BoundingSphere);
            }

            //pos・rot・scale初期化
            pos = Vector3.Zero;
            rot = Vector3.Zero;
            scale = Vector3.One;
        }

        /// <summary>
        /// Advances the player by this frame's elapsed time; call it before Draw each frame.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            //ここにアニメーションは
            animationPlayer.Update(gameTime.ElapsedGameTime, true, Matrix.Identity);
        }

        /// <summary>
        /// The world matrix is built inline rather than through WorldMatrix, so an override of
        /// WorldMatrix does not move skinned models.
        /// </summary>
        public override void Draw(Matrix view, Matrix projection)
        {
            Matrix world = Matrix.CreateScale(scale) * Matrix.CreateFromYawPitchRoll(rot.Y, rot.X, rot.Z) * Matrix.CreateTranslation(pos);

            // Skin transforms from the player replace absoluteBoneTransforms for skinned drawing.
            Matrix[] bones = animationPlayer.GetSkinTransformsInterpolation();

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (SkinnedEffect effect in mesh.Effects)
                {
                    effect.SetBoneTransforms(bones);
                    // Turned on every draw, so lighting changes made elsewhere are reset here.
                    effect.EnableDefaultLighting();
                    effect.World = world;
                    effect.View = view;
                    effect.Projection = projection;
                }
                // mesh.Draw issues the part draws itself, so DrawMeshPart is not used on this
                // path.
                mesh.Draw();
            }
        }

        /// <summary>
        /// Clip looked up by key in AnimationClips; the name must exist there.
        /// </summary>
        public void StartClip(string name)
        {
            animationPlayer.StartClip(skinningData.AnimationClips[name]);
        }

        public void StartClip(string name, TimeSpan InterpolationTime)
        {
            animationPlayer.StartClip(skinningData.AnimationClips[name], InterpolationTime);
        }

        /// <summary>
        /// Looks up three clips by name, all of which must exist, and passes the extra two to the
        /// player with the main clip.
        /// </summary>
        public void StartClip(string name, TimeSpan InterpolationTime, string minusName, string plusName)
        {
            animationPlayer.StartClip(
                skinningData.AnimationClips[name],
                InterpolationTime,
                skinningData.AnimationClips[minusName],
                skinningData.AnimationClips[plusName]
                );
        }

        public void StartClip(AnimationClip clip)
        {
            animationPlayer.StartClip(clip);
        }

        public void StartClip(AnimationClip clip, TimeSpan InterpolationTime)
        {
            animationPlayer.StartClip(clip, InterpolationTime);
        }

        public void StartClip(AnimationClip clip, TimeSpan InterpolationTime, AnimationClip minusClip, AnimationClip plusClip)
        {
            animationPlayer.StartClip(clip, InterpolationTime, minusClip, plusClip);
        }

        /// <summary>
        /// Compares the current clip with the named one by reference equality.
        /// </summary>
        public bool CheckClip(string name)
        {
            return animationPlayer.currentClipValue == skinningData.AnimationClips[name];
        }

        /// <summary>
        /// Forwards to the player with no other state change here.
        /// </summary>
        public void StartInterpolation(TimeSpan InterpolationTime) { animationPlayer.StartInterpolation(InterpolationTime); }
        public void SetInterpolationFlag(bool enable) { animationPlayer.SetInterpolationFlag(enable); }

        /// <summary>
        /// Read-only views of the player's current clip and time.
        /// </summary>
        public AnimationClip currentClipValue { get { return animationPlayer.currentClipValue; } }
        public TimeSpan currentTimeValue { get { return animationPlayer.currentTimeValue; } }
        /// <summary>
        /// Read and written straight through to the player.
        /// </summary>
        public bool LoopEnable { get { return animationPlayer.LoopEnable; } set { animationPlayer.LoopEnable = value; } }
        /// <summary>
        /// Fraction of the current clip played. For example, 750 ms into a 1500 ms clip gives 0.5.
        /// A zero-length clip yields NaN or Infinity from the double division, and no current clip
        /// throws NullReferenceException.
        /// </summary>
        public double EndMotionRate
        {
            get
            {
                TimeSpan timeSpan = animationPlayer.currentTimeValue;
                return timeSpan.TotalMilliseconds / animationPlayer.currentClipValue.Duration.TotalMilliseconds;
            }
        }
        /// <summary>
        /// Taken from the player as is.
        /// </summary>
        public bool EndMotion { get { return animationPlayer.EndMotion; } }
        /// <summary>
        /// Read and written straight through to the player.
        /// </summary>
        public float SynthesisInterpolationRate { get { return animationPlayer.SynthesisInterpolationRate; } set { animationPlayer.SynthesisInterpolationRate = value; } }

    }
}
