using System;

namespace TorraTo.ROWebLogin
{
	/// <summary>
	/// ワンタイムパスワード認証時のイベント
	/// </summary>
	public class OTPAuthEventArgs : EventArgs
	{
		/// <summary>
		/// ワンタイムパスワード認証時のイベント
		/// </summary>
		public OTPAuthEventArgs()
			: base()
		{
		}

		/// <summary>
		/// ワンタイムパスワードです
		/// </summary>
		public string OTP { get; set; }
	}
}
