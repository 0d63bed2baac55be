/*
 * Keeps one loaded texture with public transform fields that callers set directly, then draws it
 * in its own SpriteBatch Begin/End pair.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace BraveFen {

    public class AsSprite2D {
        public Texture2D texture;
        public Vector2 pos;
        public Vector2 center;
        public Rectangle sourceRectangle;
        public Color color = Color.White;
        public float rot;
        public Vector2 scale;
        public float layerDepth;
        public SpriteEffects spriteEffects;
        // コンストラクタ
        public AsSprite2D(string assetName) {
            texture = BraveFen.game.Content.Load<Texture2D>(assetName);
            pos = Vector2.Zero;
            // Uses integer division, so a 65x32 texture gets a pivot of (32,16) for rotation and
            // scaling.
            center = new Vector2(texture.Width / 2, texture.Height / 2);
            sourceRectangle = new Rectangle(0, 0, texture.Width, texture.Height);
            scale = Vector2.One;
        }
        public void Draw() {
            // Must not be called while the shared spriteBatch is already between Begin and End.
            BraveFen.spriteBatch.Begin();
            BraveFen.spriteBatch.Draw(texture, pos, sourceRectangle, color, rot, center, scale, spriteEffects, layerDepth);
            BraveFen.spriteBatch.End();
        }
    }
}
