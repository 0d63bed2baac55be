/*
 * Holds the active game mode and run mode as a plain struct; the mode select screen sets gameMode
 * on the game's runData before opening play or course selection.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Main.Game01;

namespace Main
{
    /// <summary>
    /// 実行中のゲームモードと実行モードを保持する
    /// </summary>
    public struct RunData
    {
        public enum GameMode
        {
            ScoreAttack,
            TimeAttack,
        }
        /// <summary>
        /// Defaults to ScoreAttack, the first enum member, until a handler sets it.
        /// </summary>
        public GameMode gameMode;

        public enum RunMode
        {
            Game,
            Edit,
            HowToPlay,
        }
        public RunMode runMode;
    }
}
