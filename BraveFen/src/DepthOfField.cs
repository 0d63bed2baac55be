using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BraveFen {
    /// <summary>
    /// A bloom whose combine pass also blurs by depth: the twelve-tap kernel, scaled to the scene
    /// size, goes to bloomCombineEffect, and FocalPlane / HyperFocalDistance are read by the
    /// shaders that write each pixel's blur amount.
    /// </summary>
    public class BloomComponent_DepthOfField : BloomComponent {
        public Vector2[] TwelveKernel;
        /// <summary>
        /// Six unit-length offsets at 60-degree steps, then six more at length 1.732 (the square
        /// root of 3) set between them. For example, (1.5,0.866) has length sqrt(2.25+0.75).
        /// </summary>
        Vector2[] TwelveKernelBase = new Vector2[12] {
            new Vector2(  1.0f, 0),
            new Vector2(  0.5f,  0.866f),
            new Vector2( -0.5f,  0.866f),
            new Vector2( -1.0f, 0),
            new Vector2( -0.5f, -0.866f),
            new Vector2( 0.5f, -0.866f),
            new Vector2( 1.5f,  0.866f),
            new Vector2( 0, +1.732f),
            new Vector2( -1.5f,  0.866f),
            new Vector2( -1.5f, -0.866f),
            new Vector2( 0, -1.732f),
            new Vector2( 1.5f, -0.866f)
    };

        public float blurConst = 4.0f;
        public float focalDistance = 300.0f;
        public float HyperFocalDistance = 0.01f;
        public Vector4 FocalPlane;
        public float MaxBlurFactor = 12f / 14f;

        public BloomComponent_DepthOfField(string settingName)
            : base(settingName) {
        }

        public BloomComponent_DepthOfField(int settingIndex)
            : base(settingIndex) {
        }

        protected override void Create(int settingIndex) {
            base.Create(settingIndex);

            // Allocated once and refilled in place. It must exist before
            // UpdateTechniqueSpecificVariables runs.
            TwelveKernel = new Vector2[TwelveKernelBase.Length];

            FocalPlane = Vector4.One;

            // 初期化する
            UpdateTechniqueSpecificVariables();
        }

        public void SetDepthOfField(float blur, float focal, float focaldistance) {
            // 変数セット
            blurConst = blur;
            focalDistance = focal;
            HyperFocalDistance = focaldistance;

            // 計算
            UpdateTechniqueSpecificVariables();
        }

        protected virtual void UpdateTechniqueSpecificVariables() {
            // Converts blurConst from pixels to texture coordinates. A blurConst of 4 on a
            // 1280-wide target gives 0.003125 per kernel unit.
            float sampleOffsetX = blurConst / sceneRenderTarget.Width;
            float sampleOffsetY = blurConst / sceneRenderTarget.Height;


            for (int i = 0; i < TwelveKernelBase.Length; i++) {
                TwelveKernel[i] = TwelveKernelBase[i];
                TwelveKernel[i].X *= sampleOffsetX;
                TwelveKernel[i].Y *= sampleOffsetY;
            }
            // View space looks down -Z, so +focalDistance puts the plane (zero blur) at the focal
            // distance in front of the camera.
            FocalPlane = new Vector4(0, 0, 1, focalDistance);

            bloomCombineEffect.Parameters["TwelveKernel"].SetValue(TwelveKernel);
        }
    }
}
