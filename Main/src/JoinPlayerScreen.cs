using Microsoft.Xna.Framework.Net;

namespace Main
{
	/// <summary>
	/// 参加プレイヤー一覧 (ロビー)
	/// セッションがnullならローカルプレイ
	/// </summary>
	class JoinPlayerScreen : JoinPlayerBaseScreen
	{
		public JoinPlayerScreen(NetworkSession networkSession)
			: base(networkSession)
		{
		}
	}
}
