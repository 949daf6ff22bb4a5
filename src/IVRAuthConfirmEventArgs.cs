using System;

namespace TorraTo.ROWebLogin {

	/// <summary>
	/// IVR認証の認証コード入出力イベント
	/// </summary>
	public class IVRAuthConfirmEventArgs : EventArgs {

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public IVRAuthConfirmEventArgs() {
			this.AuthCode = null;
			// A handler that leaves Cancel untouched lets verification proceed; AuthCode stays
			// null unless set.
			this.Cancel = false;
		}

		/// <summary>
		/// 認証コード
		/// </summary>
		/// <remarks>
		/// 認証コード入出力機能から設定する
		/// </remarks>
		public string AuthCode { get; set; }

		/// <summary>
		/// 認証キャンセルフラグ
		/// </summary>
		/// <remarks>
		/// 認証コード入出力機能から設定する
		/// </remarks>
		public bool Cancel { get; set; }
	}
}
