using Microsoft.Xna.Framework;

namespace BraveFen {
    /// <summary>
    /// The game's message display component; screens move it with position (its right edge).
    /// </summary>
    public class MessageDisplayComponent : DrawableGameComponent {
        public Vector2 position;

        public MessageDisplayComponent(Game game)
            : base(game) {
        }
    }
}
