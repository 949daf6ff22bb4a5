/*
 * Carries an authentication code to event handlers through a settable AuthCode property.
 */
using System;

namespace TorraTo.ROWebLogin {

	/// <summary>
	/// 取得した認証番号を格納するクラス
	/// </summary>
	public class IDLockAuthEventArgs : EventArgs{
		public string AuthCode { get; set; }
	}
}
