/*
 * Tests WebGSComm directly against the shared member site process. Comm builds a fresh instance
 * for one account. Answering subscribes handlers that answer each challenge with the code the site
 * printed after a mark, and that log the IVR events into raised, which xUnit starts empty for each
 * test. The tests cover list parsing, launch passwords, each challenge, cancellation, site error
 * messages and how sessions are reused or ended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace TorraTo.ROWebLogin.Tests
{
	[Collection("site")]
	public class WebGSCommTests
	{
		private readonly MemberSite site;
		private readonly List<string> raised = new List<string>();

		public WebGSCommTests(MemberSite site)
		{
			this.site = site;
		}

		private WebGSComm Comm(string id, string password, bool isOtpEnable = false)
		{
			WebGSComm comm = new WebGSComm();
			comm.AccountData = new GunghoAccountData { Id = id, Password = password, IsOtpEnable = isOtpEnable };
			return comm;
		}

		/// <summary>Answers every challenge with the code the site printed for it.</summary>
		private WebGSComm Answering(WebGSComm comm, int mark, bool saveAuthState = false)
		{
			// No mark is passed, so the newest token line for the ID is used.
			comm.OTPAuth += (s, e) => e.OTP = this.site.Printed("[OTP token " + comm.AccountData.Id + "]");
			comm.IDLockAuth += (s, e) => e.AuthCode = this.site.Printed("[mail to " + comm.AccountData.Id + "]", mark);
			comm.ImageAuth += (s, e) =>
			{
				Assert.Equal(120, e.CaptchaImage.Width);
				e.CaptchaText = this.site.Printed("[captcha for " + comm.AccountData.Id + "]", mark);
				e.SaveAuthState = saveAuthState;
			};
			// Records only the length of the code shown, so the expected entries do not depend on
			// the code itself.
			comm.IVRAuthConfirm += (s, e) => this.raised.Add("confirm " + e.AuthCode.Length);
			comm.IVRAuthBeginCall += (s, e) => this.raised.Add("begin");
			comm.IVRAuthEndCall += (s, e) => this.raised.Add("end");
			return comm;
		}

		[Fact]
		public void FetchListsTheAttractionAccountsAndTheLaunchPasswordIsTheSites()
		{
			WebGSComm comm = this.Comm("plainuser", "plainpass");
			comm.GetAttractionAccountData();

			Assert.True(comm.IsLoggedIn);
			List<AttractionAccountData> accounts = comm.AccountData.AttractionAccounts;
			Assert.Equal(new[] { "roplayer1 (メイン)", "[期限切れ] roplayer2 (倉庫)", "hgplayer (HG)" }, accounts.Select(a => a.IdAndName));
			Assert.Equal("HG:2000001", accounts[ 2 ].InternalId);
			Assert.Equal("利用期限 ： 2027/04/14 17:34:24(JST)", accounts[ 0 ].ExpiryDateString);

			int mark = this.site.Mark;
			// Asking for the Urdr world makes the site print an urdr launch line. Only the account
			// with this internal ID gets the password, so the first account keeps null.
			comm.GetOneTimePassword("HG:2000001", true);
			Assert.Equal(this.site.Printed("[launch hgplayer urdr]", mark), accounts[ 2 ].Password);
			Assert.Null(accounts[ 0 ].Password);
		}

		[Theory]
		[InlineData("otpuser", "otppass", true)]
		[InlineData("lockuser", "lockpass", false)]
		[InlineData("captchauser", "captchapass", false)]
		[InlineData("ivruser", "ivrpass", false)]
		public void EachChallengeAnsweredCompletesTheLogin(string id, string password, bool isOtpEnable)
		{
			WebGSComm comm = this.Answering(this.Comm(id, password, isOtpEnable), this.site.Mark);
			comm.GetAttractionAccountData();

			Assert.True(comm.IsLoggedIn);
			Assert.Single(comm.AccountData.AttractionAccounts);
			// Only the IVR login raises events, in the order confirm, begin, end, with a
			// four-character code.
			Assert.Equal(id == "ivruser" ? new[] { "confirm 4", "begin", "end" } : new string[0], this.raised);
		}

		[Fact]
		public void ACancelledChallengeEndsTheLoginWithAnError()
		{
			// The OTP and lock instances have no handlers, so their codes stay null and the login
			// is cancelled.
			WebGSComm otp = this.Comm("otpuser", "otppass", true);
			WebGSComm idLock = this.Comm("lockuser", "lockpass");
			WebGSComm captcha = this.Comm("captchauser", "captchapass");
			captcha.ImageAuth += (s, e) => e.CaptchaText = null;
			WebGSComm ivr = this.Comm("ivruser", "ivrpass");
			ivr.IVRAuthConfirm += (s, e) => e.Cancel = true;
			ivr.IVRAuthBeginCall += (s, e) => this.raised.Add("begin");

			foreach( WebGSComm comm in new[] { otp, idLock, captcha, ivr } )
			{
				Assert.Throws<AppException>(() => comm.GetAttractionAccountData());
				Assert.False(comm.IsLoggedIn);
				// Login throws before the list is assigned, so the list stays null.
				Assert.Null(comm.AccountData.AttractionAccounts);
			}
			// The IVR cancel comes before BeginCall, so nothing is recorded.
			Assert.Empty(this.raised);
		}

		[Fact]
		public void WrongPasswordOrCodeShowsTheSitesMessage()
		{
			AppException password = Assert.Throws<AppException>(() => this.Comm("plainuser", "wrong").GetAttractionAccountData());
			Assert.Equal("ガンホーIDまたはパスワードが正しくありません。", password.Message);

			WebGSComm idLock = this.Comm("lockuser", "lockpass");
			idLock.IDLockAuth += (s, e) => e.AuthCode = "000000x";
			AppException code = Assert.Throws<AppException>(() => idLock.GetAttractionAccountData());
			Assert.Equal("認証コードが正しくありません。", code.Message);
		}

		[Fact]
		public void ASavedCaptchaStateIsNotAskedAgain()
		{
			WebGSComm comm = this.Answering(this.Comm("captchauser", "captchapass"), this.site.Mark, true);
			comm.GetAttractionAccountData();
			comm.Logout();
			// The cookies remain after Logout, so with the state saved, the second login must not
			// ask for the captcha; this handler fails the test if it does.
			comm.ImageAuth += (s, e) => { throw new InvalidOperationException("asked again"); };

			comm.GetAttractionAccountData();
			Assert.True(comm.IsLoggedIn);
		}

		[Fact]
		public void AnotherIdsSessionIsNotReusedAndLogoutEndsTheSession()
		{
			WebGSComm comm = this.Comm("plainuser", "plainpass");
			comm.GetAttractionAccountData();
			int mark = this.site.Mark;
			// A different ID makes the next fetch log out plainuser's session before logging in as
			// lockuser.
			comm.AccountData = new GunghoAccountData { Id = "lockuser", Password = "lockpass" };
			this.Answering(comm, mark);

			comm.GetAttractionAccountData();
			Assert.Equal("lockplayer", comm.AccountData.AttractionAccounts.Single().Id);
			this.site.Printed("[site] plainuser logged out", mark);

			comm.Logout();
			Assert.False(comm.IsLoggedIn);
			// No new login happens here after Logout, so the site's request to log in comes back
			// as an AppException.
			Assert.Equal("ログインしてください。", Assert.Throws<AppException>(() => comm.GetOneTimePassword("1000021", false)).Message);
		}
	}
}
