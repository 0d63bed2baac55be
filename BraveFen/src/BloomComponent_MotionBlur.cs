/*
 * Bloom with motion blur but no depth of field. It owns two 256x256 velocity render targets and
 * swaps their roles each frame. A counter's parity decides which target is current: Begin clears
 * it, ChangePass(1) binds it for velocity drawing, and End passes it and the other target to the
 * combine shader as the current and last frame's velocities. The counter advances after the base
 * End, so each frame must run Begin, drawing and End in that order.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace BraveFen
{
    /// <summary>
    /// MotionBlurを実装する場合のみ使用
    /// </summary>
    public class BloomComponent_MotionBlur : BloomComponent
    {
        /// <summary>
        /// Current velocity target on even frames, and the last frame's on odd frames.
        /// </summary>
        RenderTarget2D pixelVelocityTexture1;
        RenderTarget2D pixelVelocityTexture2;
        /// <summary>
        /// Number of completed End calls; parity selects the current target, and 0 marks the first
        /// frame.
        /// </summary>
        uint pixelVelocityTextureCount = 0;

        /// <summary>
        /// Blur spacing sent to MotionBlurCount in Create and whenever SetMotionBlur is called.
        /// </summary>
        float motionBlurConst = 4;

        public BloomComponent_MotionBlur(string settingName)
            : base(settingName)
        {
            // Matches the preset by name; with no match the index ends at PresetSettings.Length.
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

        public BloomComponent_MotionBlur(int settingIndex)
            : base(settingIndex)
        {
            Create(settingIndex);
        }

        protected override void Create(int settingIndex)
        {
            base.Create(settingIndex);

            //エフェクトの切り替え
            bloomCombineEffect.CurrentTechnique = bloomCombineEffect.Techniques["BloomCombine_MotionBlur"];

            // Velocity targets copy the back buffer's surface format, depth format and multisample
            // count.
            SurfaceFormat format = BraveFen.presentationParameters.BackBufferFormat;
            DepthFormat depthFormat = BraveFen.presentationParameters.DepthStencilFormat;

            int width = 256;
            int height = 256;
            // PreserveContents lets this target keep its data across render target switches until
            // it is read as the last frame's velocity.
            pixelVelocityTexture1 = new RenderTarget2D(BraveFen.game.GraphicsDevice, width, height, false, format, depthFormat, BraveFen.presentationParameters.MultiSampleCount, RenderTargetUsage.PreserveContents);
            pixelVelocityTexture2 = new RenderTarget2D(BraveFen.game.GraphicsDevice, width, height, false, format, depthFormat, BraveFen.presentationParameters.MultiSampleCount, RenderTargetUsage.PreserveContents);

            SetMotionBlur(motionBlurConst);
        }

        ~BloomComponent_MotionBlur()
        {
            pixelVelocityTexture1.Dispose();
            pixelVelocityTexture2.Dispose();
        }

        public void SetMotionBlur(float blurconst)
        {
            motionBlurConst = blurconst;
            bloomCombineEffect.Parameters["MotionBlurCount"].SetValue(motionBlurConst);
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

            // Advanced after drawing so the next Begin selects the other target.
            pixelVelocityTextureCount++;
        }

        /// <summary>
        /// Change full-scale HDR canvas pass.
        /// </summary>
        /// <param name="pass">pass index number.</param>
        public void ChangePass(int pass)
        {
            // Pass 0 draws to the scene target; pass 1 draws to this frame's velocity target.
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
