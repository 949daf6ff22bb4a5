using System;
using System.Windows.Forms;

namespace TorraTo.ROWebLogin
{
	/// <summary>
	/// ワンタイムパスワードを入力するFormオブジェクトです
	/// </summary>
	public class OtpInputForm : TextInputForm
	{
		/// <summary>
		/// ワンタイムパスワードを入力するFormオブジェクトを初期化します
		/// </summary>
		public OtpInputForm()
			: base("ワンタイムパスワード認証", "トークンに表示されたワンタイムパスワードを入力してください", false)
		{
		}

		/// <summary>
		/// 入力されたワンタイムパスワードを取得します
		/// </summary>
		public string Otp
		{
			get { return this.InputText; }
		}
	}
}
