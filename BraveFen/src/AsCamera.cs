using Microsoft.Xna.Framework;

namespace BraveFen {
    /// <summary>
    /// A look-at camera. The matrices are built from the fields on every call, so a camera can be
    /// used right after Copy or after its fields are edited, without Update.
    /// </summary>
    public class AsCamera {
        public Vector3 position;
        public Vector3 target;
        public float fieldOfView = MathHelper.PiOver4; // 縦の視野角（ラジアン）
        public float aspectRatio;
        public float nearPlaneDistance = 1.0f;
        public float farPlaneDistance = 10000.0f;

        public AsCamera() {
            aspectRatio = BraveFen.viewport.AspectRatio;
        }

        public virtual void Update(GameTime gameTime) {
        }

        public virtual void Copy(AsCamera src) {
            position = src.position;
            target = src.target;
            fieldOfView = src.fieldOfView;
            aspectRatio = src.aspectRatio;
            nearPlaneDistance = src.nearPlaneDistance;
            farPlaneDistance = src.farPlaneDistance;
        }

        public Matrix ViewMatrix() {
            return Matrix.CreateLookAt(position, target, Vector3.Up);
        }

        public Matrix ProjectionMatrix() {
            return Matrix.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance);
        }

        public Matrix ViewProjectionMatrix() {
            return ViewMatrix() * ProjectionMatrix();
        }

        // ワールド座標を画面上のピクセル位置に変換
        public Vector2 GetScreenPosition(Vector3 pos) {
            Vector3 v = BraveFen.viewport.Project(pos, ProjectionMatrix(), ViewMatrix(), Matrix.Identity);
            return new Vector2(v.X, v.Y);
        }
    }
}
