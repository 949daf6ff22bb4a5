/*
 * Masked single-line prompt for the settings passphrase, read back through PassPhrase; unlike the
 * other prompts, it opens wherever the caller places it.
 */
using System;
using System.Windows.Forms;

namespace TorraTo.ROWebLogin
{
	/// <summary>
	/// 設定ファイル暗号化のパスフレーズを入力するFormオブジェクトです
	/// </summary>
	public class PassPhraseInputForm : TextInputForm
	{
		/// <summary>
		/// パスフレーズを入力するFormオブジェクトを初期化します
		/// </summary>
		public PassPhraseInputForm()
			: base("ROWebLogin パスフレーズ", "設定ファイルのパスフレーズを入力してください", true)
		{
			// 表示位置は呼び出し元がLocationで指定する
			this.StartPosition = FormStartPosition.Manual;
		}

		/// <summary>
		/// 入力されたパスフレーズを取得します
		/// </summary>
		public string PassPhrase
		{
			get { return this.InputText; }
		}
	}
}
