/*
 * Extends the motion blur post-process with depth-of-field settings. It scales six base sample
 * offsets to the scene's texel size, sends them to the effect as TwelveKernel, and records a focal
 * plane from the focus distance. SetDepthOfField stores the values and recomputes both.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace BraveFen
{
    public class MotionBlur_DepthofField : MotionBlur
    {

        public Vector2 [] TwelveKernel;         // なんか変な配列
        public Vector4 FocalPlane;              // 特徴的な焦点面？

        private Vector2[] TwelveKernelBase2 =  new Vector2[] {                       // 値を8にもあげればブラーの効果は高くなるが重くなるのでワイは6で
                                        new Vector2(+0f, 1f),
                                        new Vector2(1f, -1f),
                                        new Vector2(-1f, 1f),
                                        new Vector2(-1f, -1f),
                                        new Vector2(-1f / 2, -1f / 2),
                                        new Vector2(1f / 2, 1f / 2),
                                    };
        public float blurConst=4f;      // ブラーの倍率
        public float focalDistance =300; // 焦点面までの距離
        public float HyperFocalDistance=0.01f;  // 被写界深度の設定
        public float MaxBlurFactor = 12f / 14f; //からシーン(?)

        /// <summary>
        /// The base constructor has already created sceneRenderTarget and the effect, and
        /// TwelveKernel is allocated before SetDepthOfField; UpdateTechniqueSpecificVariables needs
        /// both.
        /// </summary>
        public MotionBlur_DepthofField()
        {
            // 配列の初期化
            TwelveKernel = new Vector2[TwelveKernelBase2.Length];
            FocalPlane = Vector4.One;

            SetDepthOfField(blurConst, focalDistance, HyperFocalDistance);
        }

        public void SetDepthOfField(float blur,float focal,float focaldistance)
        {
            blurConst = blur;
            focalDistance = focal;
            HyperFocalDistance = focaldistance;

            UpdateTechniqueSpecificVariables();

        }

        protected void UpdateTechniqueSpecificVariables()
        {
            // 画面のサイズで
            float widthFac = blurConst / sceneRenderTarget.Width;
            float heightFac = blurConst / sceneRenderTarget.Height;
            // Each base offset is multiplied by blurConst over the target size; with blurConst 4
            // and a 1280 by 720 scene, (1, -1) becomes about (0.003125, -0.00556).
            for (int i = 0; i < TwelveKernelBase2.Length; i++)
            {
                TwelveKernel[i] = TwelveKernelBase2[i];
                TwelveKernel[i].X *= widthFac;
                TwelveKernel[i].Y *= heightFac;
            }

            // The plane z = focalDistance, written as normal and distance; a focalDistance of 300
            // gives (0, 0, 1, -300).
            FocalPlane = new Vector4(0, 0, 1, -focalDistance);
            motionBlurEffect.Parameters["TwelveKernel"].SetValue(TwelveKernel);
        }
    }
}
