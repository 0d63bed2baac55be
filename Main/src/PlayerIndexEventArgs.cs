/*
 * Event data that carries which controller's player raised a menu or key event. It is set once in
 * the constructor and read-only afterwards through PlayerIndex.
 */
using System;
using Microsoft.Xna.Framework;

namespace Main
{
    /// <summary>
    /// マルチプレイ中にスクリーン上で実行されているキーイベントのハンドラ。
    /// 上のメニュー選択イベントのために使用されるイベントパラメータ
    /// 操作プレイヤを識別する。
    /// </summary>    
    public class PlayerIndexEventArgs : EventArgs
    {
        PlayerIndex playerIndex;

        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
        }
    }
}
