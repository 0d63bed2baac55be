/*
 * Point lights that fade out over a timer. SetTimer stores the start time and duration for an
 * enabled slot and sets its brightness rate back to 1. Update, called once per frame, recomputes
 * each enabled slot's rate from elapsed game time and turns off any slot whose rate leaves the 0
 * to 1 range. The OutputEnableLight overrides pack the enabled slots into a destination light set
 * with their color scaled by rate, so a fading slot dims until it is dropped. All three arrays are
 * indexed by the same slot numbers as the base light arrays.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BraveFen
{
    /// <summary>
    /// 演出に向いている光源
    /// </summary>
    public class AsEffectPointLight : AsPointLight
    {
        /// <summary>
        /// Game time in seconds at which each slot's fade began, as written by SetTimer.
        /// </summary>
        public double[] startTotalSeconds;
        /// <summary>
        /// Fade length for each slot; Update divides elapsed seconds by this.
        /// </summary>
        public TimeSpan[] timer;
        /// <summary>
        /// Fraction of full brightness left for each slot, from 1 at SetTimer down to 0 at the end
        /// of the timer.
        /// </summary>
        public float[] rate;        //ratioだけど気にしない

        public AsEffectPointLight()
        {
            // Sized to LightMax so slot i here lines up with slot i of the inherited enable,
            // position, attenuate and color arrays.
            startTotalSeconds = new double[AsPointLight.LightMax];
            timer = new TimeSpan[AsPointLight.LightMax];
            rate = new float[AsPointLight.LightMax];
        }

        /// <summary>
        /// タイマーの設定(重複設定不可)
        /// </summary>
        /// <param name="index"></param>
        /// <param name="gameTime"></param>
        /// <param name="timerTime"></param>
        public void SetTimer(int index, GameTime gameTime, TimeSpan timerTime)
        {
            //ライトが無効なら設定しない
            if (!enable[index])
            {
                // A disabled slot is ignored, so enable the slot before calling SetTimer;
                // otherwise it keeps its old start time, timer and rate.
                return;
            }

            startTotalSeconds[index] = gameTime.TotalGameTime.TotalSeconds;
            timer[index] = timerTime;
            // Full brightness at the start; Update lowers it from the next frame on.
            rate[index] = 1;
        }

        public void Update(GameTime gameTime)
        {
            for (int i = 0; i < LightMax; i++)
            {
                //ライトが有効ならして減衰の処理
                if (enable[i])
                {
                    //割合 = 1 - (現在の時間 - 開始時間) / 終了時間 
                    rate[i] = 1 - (float)((gameTime.TotalGameTime.TotalSeconds - startTotalSeconds[i]) / timer[i].TotalSeconds);

                    //0%以下か100%以上になったら無効化
                    if (rate[i] < 0 || 1 < rate[i])
                    {
                        // The slot stays off until something enables it again and calls SetTimer;
                        // a rate above 1 arises only when the current time is earlier than the
                        // stored start.
                        enable[i] = false;
                    }
                }
            }
        }

        /// <summary>
        /// All AsLighting set. "enable==false" is unset.
        /// </summary>
        /// <param name="dst">A destination</param>
        /// <returns>Count of use</returns>
        public override int OutputEnableLight(ref AsPointLight dst)
        {
            int dstI = 0;

            //outputs when it is enable
            for (int i = 0; i < AsPointLight.LightMax; i++)
            {
                if (enable[i])
                {
                    dst.enable[dstI] = enable[i];
                    dst.position[dstI] = position[i];
                    dst.attenuate[dstI] = attenuate[i];
                    // Scales all four components, including the light amount in w, so a rate of
                    // 0.25 gives a quarter of the color and a quarter of the intensity.
                    dst.color[dstI] = color[i] * rate[i];       //指数を減らす

                    dstI++;
                }
            }

            //rest is no use
            for (int i = dstI; i < LightMax; i++)
            {
                dst.enable[i] = false;
            }

            //count
            return dstI;
        }

        /// <summary>
        /// Same as the overload above, but skips lights whose sphere, with radius attenuate.W,
        /// misses the given sphere; those that pass are faded by rate the same way.
        /// </summary>
        public override int OutputEnableLight(ref AsPointLight dst, ref BoundingSphere sphere)
        {
            BoundingSphere pointSphere = new BoundingSphere();
            int dstI = 0;

            //outputs when it is enable
            for (int i = 0; i < AsPointLight.LightMax; i++)
            {
                if (enable[i])
                {
                    //set pointlight sphere
                    pointSphere.Center = position[i];
                    pointSphere.Radius = attenuate[i].W;

                    if (pointSphere.Intersects(sphere))
                    {
                        dst.enable[dstI] = enable[i];
                        dst.position[dstI] = position[i];
                        dst.attenuate[dstI] = attenuate[i];
                        dst.color[dstI] = color[i] * rate[i];       //指数を減らす

                        dstI++;
                    }
                }
            }

            //rest is no use
            for (int i = dstI; i < LightMax; i++)
            {
                dst.enable[i] = false;
            }

            //count
            return dstI;
        }
    }
}
