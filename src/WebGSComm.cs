/*
 * Logs in to a member web site over HTTP, answers the challenge pages it returns by raising events
 * that the caller fills in, and scrapes the attraction account list and launch passwords from the
 * returned HTML with regular expressions. GetAttractionAccountData logs in first when the
 * logged-in ID differs from AccountData.Id, so AccountData must be set before it is called.
 * GetOneTimePassword works on the AttractionAccounts list that this call filled. Every page goes
 * through Request, which turns an error paragraph into an AppException, and Request sits on
 * RequestBytes, which posts when given a form and gets otherwise. One cookie container carries the
 * site session across all calls, while loggedInId alone records which ID is logged in.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace TorraTo.ROWebLogin
{
	/// <summary>
	/// 会員サイトへのログイン、アトラクションアカウントの取得、ワンタイムパスワードの取得を行うクラスです
	/// </summary>
	/// <remarks>
	/// 会員サイトのアドレスは環境変数 MEMBER_SITE_URL で変更できます。
	/// 認証の各イベントは呼び出し元のスレッドで発生します。
	/// </remarks>
	public class WebGSComm
	{
		/// <summary>
		/// 会員サイトのアドレスです
		/// </summary>
		private const string DefaultMemberSiteUrl = "https://member.gungho.jp/";

		/// <summary>
		/// IVR認証の発信完了を待つ最大秒数です
		/// </summary>
		private const int IVRWaitSeconds = 60;

		/// <summary>
		/// Request tests every page against this. The lazy group stops at the first closing tag,
		/// and without RegexOptions.Singleline an error text that spans a line break does not match
		/// at all.
		/// </summary>
		private static readonly Regex ErrorRegex = new Regex("<p class=\"error\">(.*?)</p>");
		private static readonly Regex MemberRegex = new Regex("<p class=\"member\">");
		/// <summary>
		/// The captured word picks the handler in Login, and any page that still carries one of
		/// these forms counts as another challenge.
		/// </summary>
		private static readonly Regex ChallengeRegex = new Regex("<form method=\"post\" action=\"auth/(idlock|captcha|ivr)\">");
		private static readonly Regex CaptchaImageRegex = new Regex("<img class=\"captcha\" src=\"(.*?)\"");
		private static readonly Regex IVRAuthCodeRegex = new Regex("<span class=\"authcode\">(.*?)</span>");
		private static readonly Regex IVRCallingRegex = new Regex("<p class=\"calling\">");
		/// <summary>
		/// The cells must appear in exactly this order and markup, with no whitespace between the
		/// tags; a row written any other way is skipped without any error.
		/// </summary>
		private static readonly Regex AttractionRegex = new Regex("<tr class=\"attraction\"><td class=\"id\">(.*?)</td><td class=\"internal\">(.*?)</td><td class=\"name\">(.*?)</td><td class=\"expiry\">(.*?)</td></tr>");
		/// <summary>
		/// When this finds nothing, Groups[1].Value is an empty string, so the account gets an
		/// empty password instead of an exception.
		/// </summary>
		private static readonly Regex PasswordRegex = new Regex("<p class=\"password\">(.*?)</p>");

		/// <summary>
		/// 会員サイトのアドレス。
		/// </summary>
		private Uri baseUri;
		/// <summary>
		/// 会員サイトとのセッションを保持するCookie。
		/// </summary>
		private CookieContainer cookies;
		/// <summary>
		/// ログイン中のガンホーID。ログインしていなければnull。
		/// </summary>
		private string loggedInId;

		/// <summary>
		/// ワンタイムパスワードの入力を求めるイベントです
		/// </summary>
		public event EventHandler<OTPAuthEventArgs> OTPAuth;
		/// <summary>
		/// IDロック解除の認証コードの入力を求めるイベントです
		/// </summary>
		public event EventHandler<IDLockAuthEventArgs> IDLockAuth;
		/// <summary>
		/// 画像認証の文字の入力を求めるイベントです
		/// </summary>
		public event EventHandler<ImageAuthEventArgs> ImageAuth;
		/// <summary>
		/// IVR認証の認証コードを示して発信の確認を求めるイベントです
		/// </summary>
		public event EventHandler<IVRAuthConfirmEventArgs> IVRAuthConfirm;
		/// <summary>
		/// IVR認証の発信完了待ちの開始を知らせるイベントです
		/// </summary>
		public event EventHandler<EventArgs> IVRAuthBeginCall;
		/// <summary>
		/// IVR認証の発信完了待ちの終了を知らせるイベントです。待ちの結果によらず発生します
		/// </summary>
		public event EventHandler<EventArgs> IVRAuthEndCall;

		/// <summary>
		/// 会員サイトと通信するオブジェクトを初期化します
		/// </summary>
		public WebGSComm()
		{
			string url = Environment.GetEnvironmentVariable("MEMBER_SITE_URL");
			this.baseUri = new Uri(string.IsNullOrEmpty(url) ? WebGSComm.DefaultMemberSiteUrl : url);
			// Logout clears only loggedInId and never this container, so cookies the site set
			// survive into the next login on the same instance.
			this.cookies = new CookieContainer();
			this.loggedInId = null;
			this.AccountData = null;
		}

		/// <summary>
		/// 対象のガンホーアカウントを取得または設定します
		/// </summary>
		public GunghoAccountData AccountData { get; set; }

		/// <summary>
		/// 会員サイトにログインしているか否かを取得します
		/// </summary>
		public bool IsLoggedIn
		{
			get { return this.loggedInId != null; }
		}

		/// <summary>
		/// AccountDataでログインし、アトラクションアカウントの一覧をAccountData.AttractionAccountsに設定します
		/// </summary>
		/// <exception cref="TorraTo.ROWebLogin.AppException">ログインできなかった場合にスローされます。</exception>
		public void GetAttractionAccountData()
		{
			// 別のガンホーIDのセッションは使い回さない
			if( this.loggedInId != this.AccountData.Id )
			{
				// Logout clears loggedInId before it sends anything, so a Login that throws leaves
				// the object logged out, and the next call tries again.
				this.Logout();
				this.Login();
			}

			string page = this.Request("attractions", null);
			List<AttractionAccountData> accounts = new List<AttractionAccountData>();
			// The list replaces AttractionAccounts only at the end. If login or the request
			// throws, the previous list stays in place, and a page with no matching rows gives an
			// empty list, not null.
			foreach( Match match in WebGSComm.AttractionRegex.Matches(page) )
			{
				AttractionAccountData account = new AttractionAccountData();
				account.Id = WebUtility.HtmlDecode(match.Groups[ 1 ].Value);
				account.InternalId = WebUtility.HtmlDecode(match.Groups[ 2 ].Value);
				account.Name = WebUtility.HtmlDecode(match.Groups[ 3 ].Value);
				account.ExpiryDateString = WebUtility.HtmlDecode(match.Groups[ 4 ].Value);
				accounts.Add(account);
			}
			this.AccountData.AttractionAccounts = accounts;
		}

		/// <summary>
		/// 指定したアトラクションアカウントのワンタイムパスワードを取得し、そのアカウントのPasswordに設定します
		/// </summary>
		/// <param name="internalId">アトラクションアカウントの内部IDです</param>
		/// <param name="isUrdrWorld">Urdrクライアント用のパスワードを取得するか否かです</param>
		public void GetOneTimePassword(string internalId, bool isUrdrWorld)
		{
			// No login check happens here; this relies on the session that
			// GetAttractionAccountData opened. Without that session, the site's error page becomes
			// an AppException in Request.
			string page = this.Request("launch", WebGSComm.Form("internalId", internalId, "world", isUrdrWorld ? "urdr" : "normal"));
			string password = WebUtility.HtmlDecode(WebGSComm.PasswordRegex.Match(page).Groups[ 1 ].Value);
			// Every account with this internal ID gets the password, and an unknown ID drops it
			// silently. AttractionAccounts must already be filled, because a null list throws
			// here.
			foreach( AttractionAccountData account in this.AccountData.AttractionAccounts )
			{
				if( account.InternalId == internalId )
				{
					account.Password = password;
				}
			}
		}

		/// <summary>
		/// 会員サイトからログアウトします
		/// </summary>
		public void Logout()
		{
			if( this.IsLoggedIn == false )
			{
				return;
			}
			// This is cleared before the request, so a failing logout still leaves the object
			// treating itself as logged out.
			this.loggedInId = null;
			// Form() with no pairs returns an empty string, not null, so this is a POST with an
			// empty body rather than a GET.
			this.Request("logout", WebGSComm.Form());
		}

		/// <summary>
		/// AccountDataでログインし、会員サイトが求める認証に応じます
		/// </summary>
		private void Login()
		{
			string form = WebGSComm.Form("id", this.AccountData.Id, "password", this.AccountData.Password);
			if( this.AccountData.IsOtpEnable == true )
			{
				OTPAuthEventArgs otpArgs = new OTPAuthEventArgs();
				WebGSComm.Raise(this.OTPAuth, this, otpArgs);
				if( otpArgs.OTP == null )
				{
					throw new AppException("ワンタイムパスワードの入力が中止されました");
				}
				// With id a, password b and code 123456, the body becomes
				// id=a&password=b&otp=123456.
				form += "&" + WebGSComm.Form("otp", otpArgs.OTP);
			}

			// A wrong password comes back as an error paragraph and throws here. The loop below
			// has no limit: each answer page is checked for a further challenge, and the loop ends
			// only when a page has no challenge form or when a handler gives up by throwing.
			string page = this.Request("login", form);
			// 認証を求められる限り応じる
			for( Match challenge = WebGSComm.ChallengeRegex.Match(page); challenge.Success == true; challenge = WebGSComm.ChallengeRegex.Match(page) )
			{
				switch( challenge.Groups[ 1 ].Value )
				{
				case "idlock":
					page = this.AnswerIDLockAuth();
					break;
				case "captcha":
					page = this.AnswerImageAuth(page);
					break;
				default:
					page = this.AnswerIVRAuth(page);
					break;
				}
			}
			// Success is judged by the member marker, not by the absence of a challenge, and
			// loggedInId is set only after this check passes.
			if( WebGSComm.MemberRegex.IsMatch(page) == false )
			{
				throw new AppException("ログインできませんでした");
			}
			this.loggedInId = this.AccountData.Id;
		}

		private string AnswerIDLockAuth()
		{
			IDLockAuthEventArgs args = new IDLockAuthEventArgs();
			WebGSComm.Raise(this.IDLockAuth, this, args);
			if( args.AuthCode == null )
			{
				throw new AppException("IDロックの認証コードの入力が中止されました");
			}
			return this.Request("auth/idlock", WebGSComm.Form("code", args.AuthCode));
		}

		private string AnswerImageAuth(string page)
		{
			ImageAuthEventArgs args = new ImageAuthEventArgs();
			string imagePath = WebUtility.HtmlDecode(WebGSComm.CaptchaImageRegex.Match(page).Groups[ 1 ].Value);
			// RequestBytes is used because the body is binary, so no error check applies to it.
			// The MemoryStream is left open because GDI+ needs the source stream for the whole
			// life of the Image.
			args.CaptchaImage = Image.FromStream(new MemoryStream(this.RequestBytes(imagePath, null)));
			WebGSComm.Raise(this.ImageAuth, this, args);
			if( args.CaptchaText == null )
			{
				throw new AppException("画像認証の入力が中止されました");
			}
			return this.Request("auth/captcha", WebGSComm.Form("text", args.CaptchaText, "save", args.SaveAuthState ? "1" : "0"));
		}

		private string AnswerIVRAuth(string page)
		{
			IVRAuthConfirmEventArgs args = new IVRAuthConfirmEventArgs();
			args.AuthCode = WebUtility.HtmlDecode(WebGSComm.IVRAuthCodeRegex.Match(page).Groups[ 1 ].Value);
			WebGSComm.Raise(this.IVRAuthConfirm, this, args);
			// Cancelling here throws before BeginCall, so neither call event is raised.
			if( args.Cancel == true )
			{
				throw new AppException("電話認証が中止されました");
			}

			// This is raised outside the try, so if a BeginCall handler throws, EndCall is not
			// raised. Once inside the try, the finally raises EndCall even when a request throws.
			WebGSComm.Raise(this.IVRAuthBeginCall, this, EventArgs.Empty);
			try
			{
				// While the page shows the calling marker, it is polled with a GET once a second
				// for at most 60 rounds. This blocks the calling thread for up to about a minute,
				// and the last page is returned as it is, even if it still shows the marker.
				page = this.Request("auth/ivr", WebGSComm.Form("call", "1"));
				// 発信完了の報告を待つ
				for( int i = 0; i < WebGSComm.IVRWaitSeconds && WebGSComm.IVRCallingRegex.IsMatch(page) == true; i++ )
				{
					Thread.Sleep(1000);
					page = this.Request("auth/ivr", null);
				}
			}
			finally
			{
				WebGSComm.Raise(this.IVRAuthEndCall, this, EventArgs.Empty);
			}
			return page;
		}

		/// <summary>
		/// The handler arrives as a parameter, so it cannot become null between the check and the
		/// call. Handlers run synchronously on the caller's thread.
		/// </summary>
		private static void Raise<T>(EventHandler<T> handler, object sender, T args) where T : EventArgs
		{
			if( handler != null )
			{
				handler(sender, args);
			}
		}

		/// <summary>
		/// Takes name and value pairs and escapes both: Form("text", "a b", "save", "1") gives
		/// text=a%20b&amp;save=1. A null value is sent as empty, no pairs give an empty string, and
		/// an odd count throws IndexOutOfRangeException on the last name.
		/// </summary>
		private static string Form(params string[] nameValues)
		{
			StringBuilder form = new StringBuilder();
			for( int i = 0; i < nameValues.Length; i += 2 )
			{
				if( form.Length > 0 )
				{
					form.Append("&");
				}
				form.Append(Uri.EscapeDataString(nameValues[ i ]));
				form.Append("=");
				form.Append(Uri.EscapeDataString(nameValues[ i + 1 ] ?? ""));
			}
			return form.ToString();
		}

		/// <summary>
		/// 会員サイトのページを取得します。ページがエラーを示していればその文言でAppExceptionをスローします
		/// </summary>
		/// <param name="path">会員サイトのアドレスからの相対パスです</param>
		/// <param name="form">POSTするフォームです。nullならGETします</param>
		private string Request(string path, string form)
		{
			// The body is decoded as UTF-8, whatever charset the response declares.
			string page = Encoding.UTF8.GetString(this.RequestBytes(path, form));
			Match error = WebGSComm.ErrorRegex.Match(page);
			if( error.Success == true )
			{
				throw new AppException(WebUtility.HtmlDecode(error.Groups[ 1 ].Value));
			}
			return page;
		}

		private byte[] RequestBytes(string path, string form)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(this.baseUri, path));
			request.CookieContainer = this.cookies;
			if( form != null )
			{
				byte[] body = Encoding.UTF8.GetBytes(form);
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				request.ContentLength = body.Length;
				using( Stream stream = request.GetRequestStream() )
				{
					stream.Write(body, 0, body.Length);
				}
			}
			// GetResponse throws WebException for error status codes, so those reach the caller as
			// WebException rather than AppException. The whole body is buffered in memory.
			using( WebResponse response = request.GetResponse() )
			using( Stream stream = response.GetResponseStream() )
			using( MemoryStream buffer = new MemoryStream() )
			{
				stream.CopyTo(buffer);
				return buffer.ToArray();
			}
		}
	}
}
