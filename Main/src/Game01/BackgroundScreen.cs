/*
 * Draws a 3D background model seen from a camera at the origin looking along +Z, lit by a light
 * that turns slowly around the Y axis. LoadContent builds the camera, loads the model and sets the
 * starting light, so it must run before Update or Draw, which both use them. Update keeps the
 * screen updating even while covered and rotates the light. Draw resets device state, then sets
 * each mesh's effect parameters before drawing its mesh parts.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BraveFen;

namespace Main.Game01
{
 /// <summary>
 /// カメラ位置から見た3d画面を表示する
 /// 
 /// ゲームシステムの背景
 /// </summary>
 class BackgroundScreen : GameScreen
 {
  #region 変数クラス定義

  /// <summary>
  /// カメラ
  /// </summary>
  AsCamera camera;

  /// <summary>
  /// シーンの3Dモデル
  /// </summary>
  AsModel model;

  /// <summary>
  /// ライティング方向
  /// </summary>
  Vector3 lightDirection;

  #endregion

  /// <summary>
  /// Constructor.
  /// </summary>
  public BackgroundScreen()
  {

   this.TransitionOnTime = TimeSpan.FromSeconds(0.2);
   this.TransitionOffTime = TimeSpan.FromSeconds(0.2);
  }

  public override void LoadContent()
  {
   camera = new AsCamera();
   camera.position = Vector3.Zero;
   camera.target = Vector3.UnitZ;

   model = new AsModel(Program.game.Content.Load<Model>("Game01/SystemBg"));

   // The light starts pointing mostly down with a small -Z tilt; normalizing (0, -5, -1) gives
   // about (0, -0.981, -0.196).
   lightDirection = new Vector3(0f, -5f, -1f);
   lightDirection.Normalize();
  }

  public override void UnloadContent()
  {
  }

  public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
  {
   // このコンポーネントのアップデート
   // 他の画面に覆われていても更新を続ける
   base.Update(gameTime, otherScreenHasFocus, false);

   camera.Update(gameTime);
   // The step is 0.5 degrees per Update call, not per second, so 720 calls make one full turn and
   // the speed follows the update rate.
   Matrix lightRotation = Matrix.CreateRotationY(MathHelper.ToRadians(0.5f));
   lightDirection = Vector3.Transform(lightDirection, lightRotation);
  }

  public override void Draw(GameTime gameTime)
  {
   GraphicsDevice device = Program.game.GraphicsDevice;

   // reset graphics device状態
   device.DepthStencilState = DepthStencilState.Default;
   // All 16 texture and sampler slots are reset so that state left by another screen does not
   // carry into this draw.
   for (int i = 0; i < 16; i++)
   {
    device.Textures[i] = null;
    device.SamplerStates[i] = SamplerState.LinearWrap;
   }

   // 背景描画時の演算処理
   Matrix coursemodelMatrix = model.WorldMatrix();
   Matrix viewMatrix = camera.ViewMatrix();
   Matrix projectionMatrix = camera.ProjectionMatrix();
   Matrix viewProjectionMatrix = viewMatrix * projectionMatrix;

   // 背景の3Dモデル描画
   foreach (ModelMesh mesh in model.model.Meshes)
   {
    // The bone's absolute transform times the model's world matrix places the mesh in world space.
    Matrix localTransform = model.absoluteBoneTransforms[mesh.ParentBone.Index] * coursemodelMatrix;

    Vector3 dir = lightDirection;
    // The copy sent to the shader always has Z >= 0, while the stored light keeps rotating; for
    // example (0.1, -0.98, -0.17) is sent as (0.1, -0.98, 0.17).
    if (dir.Z < 0)
    {
     dir.Z = -dir.Z;
    }
    foreach (Effect effect in mesh.Effects)
    {
     // Each effect in the model is expected to provide a "NormalMapping" technique and the World,
     // View, ViewProjection and LightDirection parameters.
     effect.CurrentTechnique = effect.Techniques["NormalMapping"];
     effect.Parameters["World"].SetValue(localTransform);
     effect.Parameters["View"].SetValue(viewMatrix);
     effect.Parameters["ViewProjection"].SetValue(viewProjectionMatrix);
     effect.Parameters["LightDirection"].SetValue(dir);
    }

    foreach (ModelMeshPart mp in mesh.MeshParts)
    {
     model.DrawMeshPart(mp);
    }
   }
  }
 }
}
