/*
 * Depth-of-field bloom with motion blur that owns two 256x256 velocity render targets and swaps
 * their roles each frame. The parity of a frame counter picks which target is this frame's: Begin
 * clears it, ChangePass(1) binds it for drawing velocities, and ChangePass(0) goes back to the
 * scene target. End binds this frame's target and the other one as the last frame's to the combine
 * shader, runs the base End, and then advances the counter. Each frame therefore calls Begin, then
 * draws with ChangePass, then calls End. UpdateTechniqueSpecificVariables replaces the kernel taps
 * with four scaled offsets.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace BraveFen
{
    /// <summary>
    /// MotionBlur効果を実装した被写界深度シェーダ
    /// </summary>
    public class BloomComponent_DepthOfField_MotionBlur : BloomComponent_DepthOfField
    {
        /// <summary>
        /// Serves as the current frame's velocity target when the counter is even, and as last
        /// frame's when it is odd.
        /// </summary>
        RenderTarget2D pixelVelocityTexture1;
        RenderTarget2D pixelVelocityTexture2;
        /// <summary>
        /// Frames finished so far; only its parity and the value 0 matter.
        /// </summary>
        uint pixelVelocityTextureCount = 0;

        // Offsets for the twelve kernel used in the depth of field blur.
        Vector2[] TwelveKernelBase2 =
        {
            new Vector2(0,  1),
            new Vector2(1, -1),
            new Vector2(-1, 1),
            new Vector2(-1, -1),
        };

        /// <summary>
        /// Spacing sent to MotionBlurCount; it is larger than the default in the other motion-blur
        /// classes.
        /// </summary>
        float motionBlurConst = 8;

        /// <summary>
        /// Create from setting name.
        /// </summary>
        /// <param name="settingName"></param>
        public BloomComponent_DepthOfField_MotionBlur(string settingName)
            : base(settingName)
        {
            // Preset lookup by name; an unmatched name leaves settingIndex at
            // PresetSettings.Length.
            int settingIndex = 0;
            for (; settingIndex < BloomSettings.PresetSettings.Length; settingIndex++)
            {
                if (settingName == BloomSettings.PresetSettings[settingIndex].Name)
                {
                    break;
                }
            }

            Create(settingIndex);
        }

        /// <summary>
        /// Create from setting number.
        /// </summary>
        /// <param name="settingIndex"></param>
        public BloomComponent_DepthOfField_MotionBlur(int settingIndex)
            : base(settingIndex)
        {
            Create(settingIndex);
        }

        protected override void Create(int settingIndex)
        {
            base.Create(settingIndex);

            //エフェクトの切り替え
            bloomCombineEffect.CurrentTechnique = bloomCombineEffect.Techniques["BloomCombine_DepthOfFiled_MotionBlur"];

            // The velocity targets take their surface format, depth format and multisample count
            // from the back buffer.
            SurfaceFormat format = BraveFen.presentationParameters.BackBufferFormat;
            DepthFormat depthFormat = BraveFen.presentationParameters.DepthStencilFormat;

            // Fixed size, independent of the screen resolution.
            int width = 256;
            int height = 256;
            // PreserveContents keeps a target's data when other render targets are bound, so this
            // frame's velocities can still be read as the last frame's on the next frame.
            pixelVelocityTexture1 = new RenderTarget2D(BraveFen.game.GraphicsDevice, width, height, false, format, depthFormat, BraveFen.presentationParameters.MultiSampleCount, RenderTargetUsage.PreserveContents);
            pixelVelocityTexture2 = new RenderTarget2D(BraveFen.game.GraphicsDevice, width, height, false, format, depthFormat, BraveFen.presentationParameters.MultiSampleCount, RenderTargetUsage.PreserveContents);

            SetMotionBlur(motionBlurConst);
            // Set after the base setup, so it overrides any value the base sets.
            MaxBlurFactor = 0.8f;
        }

        ~BloomComponent_DepthOfField_MotionBlur()
        {
            pixelVelocityTexture1.Dispose();
            pixelVelocityTexture2.Dispose();
        }

        public void SetMotionBlur(float blurconst)
        {
            motionBlurConst = blurconst;
            bloomCombineEffect.Parameters["MotionBlurCount"].SetValue(motionBlurConst);
        }

        /// <summary>
        /// Update the kernel taps which need to be recalculated when the
        /// render target size is changed.
        /// </summary>
        protected override void UpdateTechniqueSpecificVariables()
        {
            // Example: blurConst 2 with a 1280-wide target gives widthOffset 0.0015625, so the
            // base tap (1, -1) becomes (0.0015625, -heightOffset) in texture coordinates.
            float widthOffset = blurConst / sceneRenderTarget.Width;
            float heightOffset = blurConst / sceneRenderTarget.Height;

            for (int pair = 0; pair < TwelveKernelBase2.Length; ++pair)
            {
                TwelveKernel[pair] = TwelveKernelBase2[pair];
                TwelveKernel[pair].X *= widthOffset;
                TwelveKernel[pair].Y *= heightOffset;
            }

            // Plane with its normal along +Z and the focal distance as its w term.
            FocalPlane = new Vector4(0.0f, 0.0f, 1.0f, focalDistance);

            bloomCombineEffect.Parameters["TwelveKernel"].SetValue(TwelveKernel);
        }

        public override void Begin()
        {
            //move to the new frame
            if (pixelVelocityTextureCount == 0)
            {
                //set default to pixelVelocityTexture2
                BraveFen.game.GraphicsDevice.SetRenderTarget(pixelVelocityTexture1);
                BraveFen.game.GraphicsDevice.Clear(new Color(0, 0, 0, 0));

                BraveFen.game.GraphicsDevice.SetRenderTarget(pixelVelocityTexture2);
                BraveFen.game.GraphicsDevice.Clear(new Color(0, 0, 0, 0));
            }

            //switch the velocity buffer
            if (pixelVelocityTextureCount % 2 == 0)
            {
                //set pixelVelocity as the current velocity for this frame
                BraveFen.game.GraphicsDevice.SetRenderTarget(pixelVelocityTexture1);
                BraveFen.game.GraphicsDevice.Clear(new Color(0, 0, 0, 0));
            }
            else
            {
                //set pixelVelocity as the current velocity for this frame
                BraveFen.game.GraphicsDevice.SetRenderTarget(pixelVelocityTexture2);
                BraveFen.game.GraphicsDevice.Clear(new Color(0, 0, 0, 0));
            }

            base.Begin();
        }

        /// <summary>
        /// End bloom effect and draw the result.
        /// </summary>
        public override void End()
        {
            //switch the velocity buffer
            BraveFen.game.GraphicsDevice.SetRenderTarget(sceneRenderTarget);
            if (pixelVelocityTextureCount % 2 == 0)
            {
                bloomCombineEffect.Parameters["CurFrameVelocityTexture"].SetValue(pixelVelocityTexture1);
                bloomCombineEffect.Parameters["LastFrameVelocityTexture"].SetValue(pixelVelocityTexture2);
            }
            else
            {
                bloomCombineEffect.Parameters["CurFrameVelocityTexture"].SetValue(pixelVelocityTexture2);
                bloomCombineEffect.Parameters["LastFrameVelocityTexture"].SetValue(pixelVelocityTexture1);
            }

            base.End();

            // Advanced only after drawing, so Begin, ChangePass and End in one frame all agree on
            // which target is current.
            pixelVelocityTextureCount++;
        }

        /// <summary>
        /// Change full-scale HDR canvas pass.
        /// </summary>
        /// <param name="pass">pass index number.</param>
        public void ChangePass(int pass)
        {
            // Pass 0 is the scene target; pass 1 is this frame's velocity target, chosen by the
            // same parity as Begin and End.
            if (pass == 0)
            {
                BraveFen.game.GraphicsDevice.SetRenderTarget(sceneRenderTarget);
            }
            else if (pass == 1)
            {
                //switch the velocity buffer
                if (pixelVelocityTextureCount % 2 == 0)
                {
                    BraveFen.game.GraphicsDevice.SetRenderTarget(pixelVelocityTexture1);
                }
                else
                {
                    BraveFen.game.GraphicsDevice.SetRenderTarget(pixelVelocityTexture2);
                }
            }
            else
            {
                // Any pass other than 0 or 1 throws.
                throw new ArgumentNullException();
            }
        }
    }
}
