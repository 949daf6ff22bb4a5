using System;
using System.Collections.Generic;

namespace TorraTo.ROWebLogin
{
	/// <summary>
	/// ガンホーIDの情報を保持するクラスです
	/// </summary>
	public class GunghoAccountData
	{
		/// <summary>
		/// ガンホーIDです
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		/// ガンホーIDのパスワードです。保存しない場合は空文字です
		/// </summary>
		public string Password { get; set; }

		/// <summary>
		/// ワンタイムパスワードを利用するか否かです
		/// </summary>
		public bool IsOtpEnable { get; set; }

		/// <summary>
		/// このガンホーIDに属するアトラクションアカウントです
		/// </summary>
		public List<AttractionAccountData> AttractionAccounts { get; set; }

		public GunghoAccountData()
		{
			this.Id = null;
			this.Password = null;
			this.IsOtpEnable = false;
			this.AttractionAccounts = null;
		}
	}
}
