/*
 * Renders the registered models from a light's viewpoint into an offscreen shadow texture. Draw
 * first fits an orthographic light volume around the camera frustum as seen along lightDir. It
 * then binds shadowRenderTarget, clears it, draws each model with the light's view and projection,
 * and restores the back buffer. Add and Remove maintain the list drawn in that pass, and the
 * fitted box is cached between calls.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BraveFen
{
    public class AsShadow
    {

        public enum Setting
        {
            shadowMapWidthHeight= 2048,
            shadowMultiSamplingMove= 4,
            shadowBlur = 1
        }

        // ライト
        public Vector3 lightDir;
        // ライトビュー
        public Matrix lightView;
        // ライトプロジェクション
        public Matrix lightProjection;
        // ライトビュー行列×ライトプロジェクション
        public Matrix lightViewProjection;

        public Vector4 shadowColor;

        // レンダリングターゲット
        public RenderTarget2D shadowRenderTarget;
        // 頂点
        private VertexPositionTexture[] vertex;

        // カメラ情報
        BoundingFrustum cameraFrustum = new BoundingFrustum(Matrix.Identity);
        /// <summary>
        /// Scratch array refilled on every Draw; after the transform loop it holds the eight
        /// frustum corners in light-rotation space.
        /// </summary>
        Vector3[] frustumCorners = new Vector3[BoundingFrustum.CornerCount];
        /// <summary>
        /// Corners and box from the previous call; when all eight corners match, the stored box is
        /// reused instead of being rebuilt from the points.
        /// </summary>
        Vector3[] frustumCornersPrev = new Vector3[BoundingFrustum.CornerCount];
        BoundingBox lightBoxPrev = new BoundingBox();

        List<ListModel> renderModel;

        // コンストラクタ
        public AsShadow(int capacity)
        {
            // 初期化
            lightDir = new Vector3(0, -1, 0.0001f);

            shadowColor = new Vector4(0.8f, 0.8f, 0.8f, 1.0f);

            // The shadow map is 2048 by 2048 and has no depth buffer attached. PreserveContents
            // keeps its pixels after another target is bound, so later passes such as the blur
            // subclass can still sample it.
            shadowRenderTarget = new RenderTarget2D(BraveFen.graphics.GraphicsDevice, 
                (int)Setting.shadowMapWidthHeight, (int)Setting.shadowMapWidthHeight,
                false, SurfaceFormat.Color, DepthFormat.None,
                BraveFen.presentationParameters.MultiSampleCount, RenderTargetUsage.PreserveContents);

            // 頂点初期化
            vertex = new VertexPositionTexture[4]{
                new VertexPositionTexture(new Vector3(-BraveFen.viewport.Width/2, -BraveFen.viewport.Height/2, 0), new Vector2(0.0f, 1.0f)),
                new VertexPositionTexture(new Vector3(-BraveFen.viewport.Width/2,  BraveFen.viewport.Height/2, 0), new Vector2(0.0f, 0.0f)),
                new VertexPositionTexture(new Vector3( BraveFen.viewport.Width/2, -BraveFen.viewport.Height/2, 0), new Vector2(1.0f, 1.0f)),
                new VertexPositionTexture(new Vector3( BraveFen.viewport.Width/2,  BraveFen.viewport.Height/2, 0), new Vector2(1.0f, 0.0f))
            };

            // capacity only presizes the list; more models than that can still be added.
            renderModel = new List<ListModel>(capacity);
        }

        ~AsShadow(){
            shadowRenderTarget.Dispose();
        }

        // モデル登録
        public void Add(AsModel model)
        {
            // There is no duplicate check, so adding the same model twice registers two entries
            // and Remove then takes two calls.
            renderModel.Add(new ListModel(model));
        }

        // モデル登録解除
        public void Remove(AsModel model)
        {
            // Only the first entry whose model matches by == is removed. The break right after
            // Remove is needed because continuing the foreach over a changed list would throw.
            foreach (ListModel l in renderModel)
            {
                if (l.model == model)
                {
                    renderModel.Remove(l);
                    break;
                }
            }
        }


        // 毎ループ
        public void Update()
        {

        }

        public virtual void Draw(Matrix view, Matrix projection)
        {
            // The light matrices are rebuilt before the target is bound, so DrawModel uses this
            // frame's fit.
            UpdateLightViewProjectionMatrix(view, projection, lightDir);
            
            // レンダーターゲットを設定
            BraveFen.graphics.GraphicsDevice.SetRenderTarget(shadowRenderTarget);
            // Cleared to transparent black, so texels that no model covers stay zero in all four
            // channels.
            BraveFen.graphics.GraphicsDevice.Clear(new Color(0f, 0f, 0f, 0f));

            // モデルを視点位置からレンダリング
            DrawModel(view, projection);

            // レンダーターゲットを戻す
            BraveFen.graphics.GraphicsDevice.SetRenderTarget(null);
        }


        /// <summary>
        /// Builds a rotation-only view looking from the origin along lightDir. The default
        /// direction carries a tiny Z component so that it is not parallel to Vector3.Up, which
        /// would leave CreateLookAt without a defined side axis.
        /// </summary>
        private void UpdateLightViewProjectionMatrix(Matrix view, Matrix projection, Vector3 lightDir)
        {
            // ライトビュー変換行列を作成
            Matrix lightRotation = Matrix.CreateLookAt(
                Vector3.Zero,
                lightDir,
                Vector3.Up
                );


            // 視体積からバウンディングエリアを求める
            cameraFrustum.Matrix = view * projection;
            cameraFrustum.GetCorners(frustumCorners);

            // ライトビュー空間に変換
            for (int i = 0; i < frustumCorners.Length; i++)
            {
                Vector3.Transform(
                    ref frustumCorners[i],
                    ref lightRotation,
                    out frustumCorners[i]
                );
            }

            // 視体積が前回と等しいか
            bool changed = false;
            for (int i = 0; i < frustumCorners.Length; i++)
            {
                // The flag becomes true when any corner differs from the previous frame, and only
                // then is the box rebuilt.
                if (frustumCornersPrev[i] != frustumCorners[i])
                {
                    changed = true;
                    break;
                }
            }

            // バウンディングボックス
            BoundingBox lightBox = (changed) ? BoundingBox.CreateFromPoints(frustumCorners) : lightBoxPrev;
            lightBoxPrev = lightBox;

            // 前のフレームの値を更新
            for (int i = 0; i < frustumCorners.Length; i++)
                frustumCornersPrev[i] = frustumCorners[i];

            // バウンディングボックスを元にビュー行列を作成
            Vector3 boxSize = lightBox.Max - lightBox.Min;
            Vector3 halfBoxSize = boxSize * 0.5f;

            Vector3 lightPosition = lightBox.Min + halfBoxSize;
            // The light sits at the box centre in X and Y but at its minimum Z. Near -boxSize.Z
            // and far +boxSize.Z reach a full box depth on either side of that point. Example: Min
            // (-10,-5,-40) and Max (10,5,-2) give size (20,10,38), position (0,0,-40), a 20 by 10
            // window and a depth range from -38 to 38.
            lightPosition.Z = lightBox.Min.Z;

            // The position was found in light-rotation space, so the inverse rotation takes it
            // back to world space before the real view is built.
            lightPosition =
                Vector3.Transform(
                    lightPosition,
                    Matrix.Invert(lightRotation)
                );

            lightView = Matrix.CreateLookAt(
                lightPosition,
                lightPosition + lightDir,
                Vector3.Up
            );

            // 平行投影で射影行列を作成
            lightProjection = Matrix.CreateOrthographic(boxSize.X, boxSize.Y, -boxSize.Z, boxSize.Z);
            lightViewProjection = lightView * lightProjection;
        }

        // 射影光から見たモデルを描画する
        private void DrawModel(Matrix view, Matrix projection)
        {
            foreach (ListModel l in renderModel)
            {
                // Each model's own Draw receives the light matrices in place of the camera's.
                l.model.Draw(lightView, lightProjection); ;
            }
        }

        /// <summary>
        /// Pairs a registered model with a snapshot of the effect bound to each of its mesh parts,
        /// keyed by mesh and indexed by part. For AsAvatarModel the dictionary stays null, so any
        /// reader of effect must handle that case.
        /// </summary>
        public class ListModel
        {
            public AsModel model;
            public Dictionary<ModelMesh, Effect[]> effect;

            public ListModel(AsModel m)
            {
                model = m;
                if (!(m is AsAvatarModel))
                {
                    effect = new Dictionary<ModelMesh, Effect[]>(m.model.Meshes.Count);
                    foreach (ModelMesh mesh in m.model.Meshes)
                    {
                        effect.Add(mesh, new Effect[mesh.MeshParts.Count]);
                        for (int i = 0; i < mesh.MeshParts.Count; i++)
                        {
                            effect[mesh][i] = mesh.MeshParts[i].Effect;
                        }
                    }
                }                
            }
        }
    }
}
