using System;
using System.Drawing;

namespace TorraTo.ROWebLogin
{
	/// <summary>
	/// 画像認証時のイベント
	/// </summary>
	public class ImageAuthEventArgs : EventArgs
	{
		/// <summary>
		/// 画像認証時のイベント
		/// </summary>
		public ImageAuthEventArgs()
			: base()
		{
		}

		/// <summary>
		/// 認証画像です
		/// </summary>
		public Image CaptchaImage { get; set; }

		/// <summary>
		/// 認証画像に記載された認証文字です
		/// </summary>
		public string CaptchaText { get; set; }

		/// <summary>
		/// 認証状態を保存するかどうかです
		/// </summary>
		public bool SaveAuthState { get; set; }
	}
}
