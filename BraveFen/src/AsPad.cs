/*
 * Turns one Xbox pad's state into per-frame bit masks and filtered analog values, and drives its
 * rumble. Update must run once per frame: it builds a fresh button mask from the D-pad, face
 * buttons and shoulders, and from the left stick and triggers when those options are on. It then
 * compares that mask with the previous frame's mask to derive the press, trig, pull and repeat
 * masks. Rumble power set through SetVibration keeps moving by its per-frame step inside Update.
 * GetLStick2LPad and the connection properties read what the last Update stored.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BraveFen {
    // Xboxパッドのコントローラ補助機能
    public class AsPad {
        public const uint PADLup      = 1 << 0;			// ↑
		public const uint PADLdown    = 1 << 1;			// ↓
		public const uint PADLleft    = 1 << 2;			// ←
		public const uint PADLright   = 1 << 3;			// →
		public const uint PADRup      = 1 << 4;			// Y
		public const uint PADRdown    = 1 << 5;			// A
		public const uint PADRleft    = 1 << 6;			// X
		public const uint PADRright   = 1 << 7;			// B
		public const uint PADLB       = 1 << 8;				// LB
		public const uint PADLT       = 1 << 9;				// LT
		public const uint PADRB       = 1 << 10;			// RB
		public const uint PADRT       = 1 << 11;			// RT
		public const uint PADstart    = 1 << 12;			// start
		public const uint PADselect   = 1 << 13;			// back
		public const uint PADLS       = 1 << 14;			// L-Push
		public const uint PADRS       = 1 << 15;			// R-Push
        // エイリアス
		public const uint PADok       = PADRdown;	// 決定
		public const uint PADcancel   = PADRright;	// キャンセル
        /// <summary>
        /// Y serves as back and X as next, alongside the A/B pair above.
        /// </summary>
        public const uint PADback     = PADRup;
        public const uint PADnext     = PADRleft;
        // 呼び出し側の表記による別名（どれも上のビットと同じ値）
        public static class Buttons {
            public const uint A = PADRdown, B = PADRright, X = PADRleft, Y = PADRup, Start = PADstart, Back = PADselect;
            public const uint LeftShoulder = PADLB, RightShoulder = PADRB, RightThumbstick = PADRS;
            public const uint Up = PADLup, Down = PADLdown, Left = PADLleft, Right = PADLright;
        }
        public static class Button {
            public const uint A = PADRdown, B = PADRright, X = PADRleft, Y = PADRup, Start = PADstart, Back = PADselect;
        }
        public static class LSX {
            public const uint LEFT = PADLleft, RIGHT = PADLright;
        }
        public static class LSY {
            public const uint UP = PADLup, DOWN = PADLdown;
        }
        /// <summary>
        /// The combined masks LeftRight and UpDown give a nonzero result when ANDed with press or
        /// trig if either direction of the pair is set.
        /// </summary>
        public static class key {
            public const uint A = PADRdown, B = PADRright, X = PADRleft, Y = PADRup, Back = PADselect;
            public const uint LeftRight = PADLleft | PADLright, UpDown = PADLup | PADLdown;
        }
        // CPUのパッド（index < 0）が立てるジャンプ・ダッシュ・攻撃のビット
        public const uint KEY_CROSS = PADRdown, KEY_SQUARE = PADRleft, KEY_TRIANGLE = PADRup;

		/// <summary>
		/// Both repeat values count Update calls, not seconds.
		/// </summary>
		private const int REPEAT_FIRST_TIME = 32; // リピート初回
		private const int REPEAT_TIME = 4; // リピート間隔

		/// <summary>
		/// A stick axis must reach half deflection in either direction to count as a direction
		/// button, both in Update and in GetLStick2LPad.
		/// </summary>
		private const float LSTICK_TO_PRESS_RATE = 0.5f;
		private const float TRIG_TO_PRESS_RATE = 0.125f;
		private const float KEYPRESS_TO_ANALOG_RATE = 0.0625f;
		/// <summary>
		/// Any analog reading whose magnitude is below 0.01 is stored as 0, so a resting stick
		/// reports exactly zero.
		/// </summary>
		private const float SEPALETE_ANALOG_PRESS = 0.01f;

		public bool LStick2TrigButton = true; // 方向キー＋Lスティックとして扱う
		public bool Trigger2TrigButton = true; // LT(RT)をLT(RT)ボタンにも入れるかどうか

		public bool enable; // 有効かどうか
		/// <summary>
		/// Holds the previous frame's enable, so IsConnected and IsDisconnected can see the change.
		/// </summary>
		bool enablePrev; // 有効かどうか前回
		public PlayerIndex index; // デバイス番号
		public uint press; // 押している間on
		public uint trig; // 押した瞬間on
		public uint pull; // 離した瞬間on
		public uint repeat; // 押してから一定時間立ったら連射
		public float lsx; // Lスティック（X）
		public float lsy; // Lスティック（Y）
		public float rsx; // Rスティック（X）
		public float rsy; // Rスティック（Y）
		public float lt; // トリガー左
		public float rt; // トリガー右
        /// <summary>
        /// Countdown of Update calls until repeat next copies the held buttons.
        /// </summary>
        private int repeat_time;
        // キーボード入力
        public KeyboardState keyState;

        // 振動処理
        private float vibrationPowerL = 0.0f;
        private float vibrationPowerR = 0.0f;
        private float vibrationFrameAddL = 0.0f;
        private float vibrationFrameAddR = 0.0f;

		public AsPad(PlayerIndex i) { 
            index = i;
        }

		// ゲーム中に使用するパッドの入力の取り込みと、
		// 必要に応じたアナログキー等からボタンイベントへの割り振りを行います。

		public void Update() {
			uint p = 0;

			lsx = 0;
			lsy = 0;
			rsx = 0;
			rsy = 0;
			lt = 0;
            rt = 0;

			// A negative index skips the device query and uses an empty state, which reads as not
			// connected.
			GamePadState s = (index < 0)? new GamePadState() : GamePad.GetState(index);

            // enablePrev must be saved before enable is overwritten, or the connection edges would
            // never be seen.
            enablePrev = enable;
            enable = s.IsConnected;
            if (enable) {
                if (s.DPad.Up == ButtonState.Pressed) p |= PADLup;
                if (s.DPad.Down == ButtonState.Pressed) p |= PADLdown;
                if (s.DPad.Left == ButtonState.Pressed) p |= PADLleft;
                if (s.DPad.Right == ButtonState.Pressed) p |= PADLright;
                // Lスティックを方向ボタンに割り振る
                if (LStick2TrigButton) {
	                if (s.ThumbSticks.Left.X <= -LSTICK_TO_PRESS_RATE) p |= PADLleft;
	                if (s.ThumbSticks.Left.X >= LSTICK_TO_PRESS_RATE) p |= PADLright;
	                if (s.ThumbSticks.Left.Y <= -LSTICK_TO_PRESS_RATE) p |= PADLdown;
	                if (s.ThumbSticks.Left.Y >= LSTICK_TO_PRESS_RATE) p |= PADLup;
                }
			
                if (s.Buttons.Y == ButtonState.Pressed) p |= PADRup;
                if (s.Buttons.A == ButtonState.Pressed) p |= PADRdown;
                if (s.Buttons.X == ButtonState.Pressed) p |= PADRleft;
                if (s.Buttons.B == ButtonState.Pressed) p |= PADRright;
                if (s.Buttons.LeftShoulder == ButtonState.Pressed) p |= PADLB;
                // トリガーをLT/RTボタンに割り振る
                if (Trigger2TrigButton) {
	                // A trigger sets its bit at 0.125 travel or more, so a light squeeze already
	                // counts as a press.
	                if (s.Triggers.Left >= TRIG_TO_PRESS_RATE) p |= PADLT;
	                if (s.Triggers.Right >= TRIG_TO_PRESS_RATE) p |= PADRT;
                }
                if (s.Buttons.RightShoulder == ButtonState.Pressed) p |= PADRB;
                if (s.Buttons.Start == ButtonState.Pressed) p |= PADstart;
                if (s.Buttons.Back == ButtonState.Pressed) p |= PADselect;
                if (s.Buttons.LeftStick == ButtonState.Pressed) p |= PADLS;
                if (s.Buttons.RightStick== ButtonState.Pressed) p |= PADRS;

                lsx = s.ThumbSticks.Left.X;
                if (Math.Abs(lsx) < SEPALETE_ANALOG_PRESS) { lsx = 0; }
                lsy = s.ThumbSticks.Left.Y;
                if (Math.Abs(lsy) < SEPALETE_ANALOG_PRESS) { lsy = 0; }
                rsx = s.ThumbSticks.Right.X;
                if (Math.Abs(rsx) < SEPALETE_ANALOG_PRESS) { rsx = 0; }
                rsy = s.ThumbSticks.Right.Y;
                if (Math.Abs(rsy) < SEPALETE_ANALOG_PRESS) { rsy = 0; }
                lt = s.Triggers.Left;
                if (Math.Abs(lt) < SEPALETE_ANALOG_PRESS) { lt = 0; }
                rt = s.Triggers.Right;
                if (Math.Abs(rt) < SEPALETE_ANALOG_PRESS) { rt = 0; }
            }

            // キーボード
            if (index == 0) {
                // Only pad index 0 reads the keyboard; other instances keep whatever keyState they
                // last held.
                keyState = Keyboard.GetState();
            }

            if (!enable) {
                // パッド無くなったらクリア
                press = 0;
                trig = 0;
                pull = 0;
                repeat = 0;
                lsx = 0;
                lsy = 0;
                rsx = 0;
                rsy = 0;
                lt = 0;
                rt = 0;
                repeat_time = 0;
            }

			uint temp = press;
			press = p;
			// For example, a previous press of 0b0011 and a new mask of 0b0110 give trig 0b0100
			// and pull 0b0001.
			trig = press & ~(temp);
			pull = ~(press) & temp;
			// For example, holding A gives a repeat bit on the first frame, then nothing until the
			// 32nd frame after it, then one bit every 4 frames. Any change in the mask restarts
			// this cycle.
			if(p != temp) {
				// 状態が変化したら一旦連射データは全て削除
				repeat = trig;
				repeat_time = REPEAT_FIRST_TIME;
			} else {
				if (--repeat_time <= 0) {
					repeat = p;
					repeat_time = REPEAT_TIME;
				} else {
					repeat = 0;
				}
			}

            // 振動
            if (enable) {
                // Each frame the step is added and the result is clamped to 0..1. For example, a
                // start of 1.0 with a step of -0.05 fades to silence after 20 frames.
                vibrationPowerL += vibrationFrameAddL;
                vibrationPowerL = MathHelper.Clamp(vibrationPowerL, 0.0f, 1.0f);
                vibrationPowerR += vibrationFrameAddR;
                vibrationPowerR = MathHelper.Clamp(vibrationPowerR, 0.0f, 1.0f);
                GamePad.SetVibration(index, vibrationPowerL, vibrationPowerR);
            }
        }

		/// <summary>
		/// Only the masks and analog values are reset; repeat, repeat_time and rumble are left as
		/// they are.
		/// </summary>
		public void Clear() {
			lsx = lsy = rsx = rsy = lt = rt = 0;
			press = trig = pull = 0;
			lsx = lsy = rsx = rsy = lt = rt = 0;
		}

		// バイブレーションを設定します。
		public void SetVibration(float left, float leftAdd, float right, float rightAdd) {
            vibrationPowerL = left;
            vibrationPowerR = right;
			vibrationFrameAddL = leftAdd;
			vibrationFrameAddR = rightAdd;
            GamePad.SetVibration(index, vibrationPowerL, vibrationPowerR);
		}

		// バイブレーションを停止します。
		public void ClearVibration() {
            vibrationPowerL = 0.0f;
            vibrationPowerR = 0.0f;
			vibrationFrameAddL = 0.0f;
			vibrationFrameAddR = 0.0f;
            GamePad.SetVibration(index, vibrationPowerL, vibrationPowerR);
		}

		// Lスティック入力をテンキー入力と同じ番号で取得します。
		public int GetLStick2LPad() {
			int code = 5;
			if (lsx <= -LSTICK_TO_PRESS_RATE) {
				if (lsy <= -LSTICK_TO_PRESS_RATE) {
					code = 1;
				} else if (lsy >= LSTICK_TO_PRESS_RATE) {
					code = 7;
				} else {
					code = 4;
				}
			} else if (lsx >= LSTICK_TO_PRESS_RATE) {
				if (lsy <= -LSTICK_TO_PRESS_RATE) {
					code = 3;
				} else if (lsy >= LSTICK_TO_PRESS_RATE) {
					code = 9;
				} else {
					code = 6;
				}
			} else {
				if (lsy <= -LSTICK_TO_PRESS_RATE) {
					code = 2;
				} else if (lsy >= LSTICK_TO_PRESS_RATE) {
					code = 8;
				} else {
					code = 5;
				}
			}
			return code;
		}

        /// <summary>
        /// True only on the single Update where the pad went from absent to present.
        /// </summary>
        public bool IsConnected { get {
            return (enable && !enablePrev);
        } }

        /// <summary>
        /// True only on the single Update where the pad went from present to absent.
        /// </summary>
        public bool IsDisconnected { get {
            return (!enable && enablePrev);
        } }
	}
}
