/*
 * Stores up to LightMax point lights as parallel arrays indexed by slot. OutputEnableLight copies
 * the enabled slots, in slot order, to the front of a destination light set, marks the remaining
 * destination slots disabled, and returns how many it copied. The overload with a bounding sphere
 * copies only those lights whose range sphere touches it.
 */
using Microsoft.Xna.Framework;

namespace BraveFen
{
    public class AsPointLight
    {
        /// <summary>
        /// Every array here holds this many slots, and a destination passed to OutputEnableLight
        /// needs arrays at least this long.
        /// </summary>
        public const int LightMax = 2;

        public bool[] enable;               //ライトが有効か
        public Vector3[] position;          //ライトの位置
        public Vector4[] attenuate;         //ライトの減衰(x:定数 y:一次 z:二次 w:半径)
        public Vector4[] color;             //ライトの色(w:光量)

        public AsPointLight()
        {
            //配列
            enable = new bool[LightMax];
            position = new Vector3[LightMax];
            attenuate = new Vector4[LightMax];
            color = new Vector4[LightMax];

            for (int i = 0; i < AsPointLight.LightMax; i++)
            {
                position[i] = new Vector3(0.0f, 0.0f, 0.0f);
                // Default attenuation: constant 0, linear 0.02, quadratic 0.001, range radius 300.
                // enable is left false, so every slot starts off.
                attenuate[i] = new Vector4(0.0f, 0.02f, 0.001f, 300);
                color[i] = Vector4.One;
            }
        }

        /// <summary>
        /// All AsLighting set. "enable==false" is unset.
        /// </summary>
        /// <param name="dst">A destination</param>
        /// <returns>Count of use</returns>
        public virtual int OutputEnableLight(ref AsPointLight dst)
        {
            // Next free destination slot; it also becomes the count that is returned.
            int dstI = 0;

            //outputs when it is enable
            for (int i = 0; i < AsPointLight.LightMax; i++)
            {
                // Example: enable = {false, true} copies slot 1 into destination slot 0, then
                // disables destination slot 1 and returns 1.
                if (enable[i])
                {
                    dst.enable[dstI] = enable[i];
                    dst.position[dstI] = position[i];
                    dst.attenuate[dstI] = attenuate[i];
                    dst.color[dstI] = color[i];

                    dstI++;
                }
            }

            //rest is no use
            for (int i = dstI; i < LightMax; i++)
            {
                // Clears leftover entries from an earlier call, so a light that is now off does
                // not stay lit in the destination; only enable is reset, and the other fields keep
                // their old values.
                dst.enable[i] = false;
            }

            //count
            return dstI;
        }

        public virtual int OutputEnableLight(ref AsPointLight dst, ref BoundingSphere sphere)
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
                    // The w component of the attenuation doubles as the light's range for this
                    // culling test.
                    pointSphere.Radius = attenuate[i].W;

                    // Lights outside the sphere are skipped, so the returned count can be lower
                    // than the number of enabled slots.
                    if (pointSphere.Intersects(sphere))
                    {
                        dst.enable[dstI] = enable[i];
                        dst.position[dstI] = position[i];
                        dst.attenuate[dstI] = attenuate[i];
                        dst.color[dstI] = color[i];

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
