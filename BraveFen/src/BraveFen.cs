using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace BraveFen {
    /// <summary>
    /// Engine-wide globals. GameStateManagementGame.Initialize fills every field before the first
    /// screen is added; the engine classes read them from then on.
    /// </summary>
    public static class BraveFen {
        // ローカルで遊べる人数（パッドの数）
        public const int MaxLocalGamersNumber = 4;

        public static Game game;
        public static GraphicsDeviceManager graphics;
        public static Viewport viewport;
        public static PresentationParameters presentationParameters;
        public static ScreenManager screenManager;
        public static MessageDisplayComponent messageDisplay;
        public static SpriteBatch spriteBatch;
        public static BasicEffect basicEffect;
        public static AsPad[] pad;
        public static Random random;
        // 縮小サイズ（バックバッファの半分）のレンダーターゲット
        public static RenderTarget2D renderTarget1;
        public static RenderTarget2D renderTarget2;
        // サウンド
        public static AudioEngine audioEngine;
        public static SoundBank soundBank;
        public static WaveBank waveBank;
        // 画面クリア色
        public static Color bgColor;
    }
}
