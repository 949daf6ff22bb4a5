using System;
using System.Windows.Forms;

namespace TorraTo.ROWebLogin
{
	/// <summary>
	/// IDロック解除の認証コードを入力するFormオブジェクトです
	/// </summary>
	public class IDLockAuthCodeInputForm : TextInputForm
	{
		/// <summary>
		/// 認証コードを入力するFormオブジェクトを初期化します
		/// </summary>
		public IDLockAuthCodeInputForm()
			: base("IDロック認証", "登録メールアドレスに届いた認証コードを入力してください", false)
		{
		}

		/// <summary>
		/// 入力された認証コードを取得します
		/// </summary>
		public string AuthCode
		{
			get { return this.InputText; }
		}
	}
}
