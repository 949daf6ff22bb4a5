/*
 * Drives MainForm end to end against the member site process shared through the site collection,
 * covering settings storage, ID management, challenge dialogs, client launches and the window
 * monitor. The constructor clears the settings files and kills client processes before each test,
 * and Dispose kills the processes and disposes every open form afterwards. Start writes a settings
 * file and opens the window, and Login clicks the login button and waits for the worker. Modal
 * dialogs are answered by Ui.Answer timers, which must be queued before the click that opens them.
 * Codes the site prints are read back with Printed after a mark taken beforehand.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace TorraTo.ROWebLogin.Tests
{
	/// <summary>
	/// Every class in this collection shares one MemberSite, and the assembly turns off parallel
	/// runs because the settings files and client processes are machine wide.
	/// </summary>
	[Collection("site")]
	public class MainFormTests : IDisposable
	{
		private static readonly string ClientFolder = Path.Combine(MemberSite.Stubs, "bin");
		private readonly MemberSite site;

		public MainFormTests(MemberSite site)
		{
			this.site = site;
			Machine.ClearSettings();
			Machine.KillClients();
		}

		public void Dispose()
		{
			Machine.KillClients();
			// The list is copied with ToList first because disposing a form removes it from
			// Application.OpenForms during the loop.
			foreach( Form form in Application.OpenForms.Cast<Form>().ToList() )
				form.Dispose();
		}

		/// <summary>Saves settings with the given IDs (id:password) and opens the main window.</summary>
		private static MainForm Start(Action<AppConfigData> change, params string[] ids)
		{
			AppConfigData config = new AppConfigData();
			// Each entry is split at colons. "plainuser:" gives an empty password, a second colon
			// cuts the password off, and an entry without a colon throws.
			config.GunghoAccounts = ids.Select(i => new GunghoAccountData { Id = i.Split(':')[ 0 ], Password = i.Split(':')[ 1 ] }).ToList();
			config.ExplicitRagPath = MainFormTests.ClientFolder;
			if( change != null )
				change(config);
			config.XmlFileSerialize(Machine.BaseName + ".xml");
			MainForm form = new MainForm();
			form.Show();
			return form;
		}

		/// <summary>Clicks the login button for the ID and waits for the worker to end.</summary>
		private static void Login(MainForm form, string id = null)
		{
			if( id != null )
				Ui.Get<ComboBox>(form, "gunghoIdComboBox").SelectedValue = id;
			Ui.Click(form, "loginButton");
			// Waits until the button is enabled and the worker is idle at the same time; after 30
			// seconds WaitUntil throws TimeoutException.
			Ui.WaitUntil(() => Ui.Get<Button>(form, "loginButton").Enabled && Ui.Get<BackgroundWorker>(form, "loginWorker").IsBusy == false);
		}

		private static string Messages(MainForm form)
		{
			return Ui.Get<TextBox>(form, "messageTextBox").Text;
		}

		[Fact]
		public void FirstStartOpensAtMinimumSizeAndTheWindowIsRestoredAtTheNextStart()
		{
			// There is no Start call, so with the settings cleared the first window opens at its
			// minimum size. Closing it saves the position, size and Urdr box, which the second
			// window must restore.
			using( MainForm form = new MainForm() )
			{
				form.Show();
				Assert.StartsWith("ver. 1.0", Ui.Get<Label>(form, "versionLabel").Text);
				Assert.Equal(form.MinimumSize, form.Size);
				form.Location = new Point(30, 40);
				form.Size = new Size(420, 260);
				Ui.Get<CheckBox>(form, "urdrCheckBox").Checked = true;
				form.Close();
			}
			using( MainForm form = new MainForm() )
			{
				form.Show();
				Assert.Equal(new Point(30, 40), form.Location);
				Assert.Equal(new Size(420, 260), form.Size);
				Assert.True(Ui.Get<CheckBox>(form, "urdrCheckBox").Checked);
			}
		}

		[Fact]
		public void AnAddedIdIsListedAndSelectedAndDeletedAfterTheQuestion()
		{
			using( MainForm form = Start(null, "plainuser:plainpass") )
			{
				ComboBox ids = Ui.Get<ComboBox>(form, "gunghoIdComboBox");
				// Queued before the click because the dialog is modal: PerformClick does not
				// return until the dialog closes, and the timer answers it from the dialog's
				// message loop.
				Ui.Answer<AddIdForm>(DialogResult.OK, f => { f.Id = "otpuser"; f.Password = "otppass"; f.IsOtpEnable = true; });
				Ui.Click(form, "addIdButton");
				Assert.Equal("otpuser", ids.SelectedValue);
				Assert.True(((GunghoAccountData)ids.SelectedItem).IsOtpEnable);

				// Answering No must keep both IDs. Only Yes removes the selected ID and moves the
				// selection to the one that remains.
				Ui.Answer<Form>(DialogResult.No, null, "MessageBoxForm");
				Ui.Click(form, "deleteIdButton");
				Assert.Equal(2, ids.Items.Count);
				Ui.Answer<Form>(DialogResult.Yes, null, "MessageBoxForm");
				Ui.Click(form, "deleteIdButton");
				Assert.Equal(new[] { "plainuser" }, ids.Items.Cast<GunghoAccountData>().Select(a => a.Id));
				Assert.Equal(0, ids.SelectedIndex);
			}
		}

		[Fact]
		public void SettingsAreSavedEncryptedAndTheNextStartAsksThePassPhraseUntilRight()
		{
			using( MainForm form = Start(null, "plainuser:plainpass") )
			{
				// Left open with None so the action can drive it. The first OK, with encryption
				// checked and no pass phrase, brings up a message box and keeps the dialog open.
				// The second OK, after the pass phrase and other settings are filled in, closes
				// it.
				Ui.Answer<ConfigForm>(DialogResult.None, f =>
				{
					Ui.Get<CheckBox>(f, "cryptoCheckBox").Checked = true;
					Ui.Answer<Form>(DialogResult.OK, null, "MessageBoxForm");
					Ui.Click(f, "okButton");
					Assert.Equal(DialogResult.None, f.DialogResult);
					Ui.Get<TextBox>(f, "passPhraseTextBox").Text = "secret";
					Ui.Get<ComboBox>(f, "patchClientComboBox").SelectedIndex = 2;
					Ui.Get<ComboBox>(f, "gameClientComboBox").SelectedIndex = 1;
					Ui.Get<CheckBox>(f, "autoLogoutCheckBox").Checked = true;
					Ui.Click(f, "okButton");
				});
				Ui.Click(form, "configButton");
				form.Close();
			}
			// With encryption on, the XML file no longer holds the account ID. The .dat bytes are
			// kept to show that a cancelled start leaves them unchanged.
			Assert.DoesNotContain("plainuser", File.ReadAllText(Machine.BaseName + ".xml"));
			byte[] saved = File.ReadAllBytes(Machine.BaseName + ".dat");

			Ui.Answer<PassPhraseInputForm>(DialogResult.Cancel);
			using( MainForm form = new MainForm() )
			{
				form.Show();
				Ui.WaitUntil(() => form.Visible == false);
			}
			Assert.Equal(saved, File.ReadAllBytes(Machine.BaseName + ".dat"));

			// The answer types a wrong phrase, then queues a second answer for the prompt that is
			// shown again, which gives the right phrase. That timer finds the new prompt because
			// the first one has closed by the time it ticks.
			Ui.Answer<PassPhraseInputForm>(DialogResult.OK, f =>
			{
				Ui.Get<TextBox>(f, "inputTextBox").Text = "wrong";
				Ui.Answer<PassPhraseInputForm>(DialogResult.OK, g => Ui.Get<TextBox>(g, "inputTextBox").Text = "secret");
			});
			using( MainForm form = new MainForm() )
			{
				form.Show();
				AppConfigData config = Ui.Get<AppConfigData>(form, "appConfig");
				Assert.Equal("plainuser", config.GunghoAccounts.Single().Id);
				Assert.Equal(new object[] { true, "Minimize", "Normalize", true, true }, new object[] { config.IsConfigCrypto, config.OnPatchClientExecOperate, config.OnGameClientTerminateOperate, config.IsAutoLogoutExec, config.IsAutoAdminExec });
				Assert.True(Ui.Get<System.Windows.Forms.Timer>(form, "clientCheckTimer").Enabled);
			}
		}

		[Fact]
		public void AnIdSavedWithoutPasswordAsksForItAndForgetsItAfterTheLogin()
		{
			using( MainForm form = Start(null, "plainuser:") )
			{
				// The ID was saved with an empty password, so login asks through AddIdForm with
				// the ID filled in. Unchecking save leaves the password empty again after the
				// login.
				Ui.Answer<AddIdForm>(DialogResult.OK, f =>
				{
					Assert.Equal("plainuser", f.Id);
					f.Password = "plainpass";
					Ui.Get<CheckBox>(f, "savePasswordCheckBox").Checked = false;
				});
				Login(form);
				GunghoAccountData account = Ui.Get<AppConfigData>(form, "appConfig").GunghoAccounts.Single();
				Assert.Equal(3, account.AttractionAccounts.Count);
				Assert.Equal("", account.Password);
				// The label holds only the date and time, while the full expiry text checked in
				// WebGSCommTests carries more text around it.
				Assert.Equal("2027/04/14 17:34:24", Ui.Get<Label>(form, "expiryDateLabel").Text);
			}
		}

		[Fact]
		public void DoubleClickingAnAttractionStartsTheClientWithTheSitesPassword()
		{
			using( MainForm form = Start(null, "plainuser:plainpass") )
			{
				Login(form);
				// Taken before the launch so that Printed ignores launch lines from earlier tests.
				int mark = this.site.Mark;
				ListBox attractions = Ui.Get<ListBox>(form, "attractionIdListBox");
				// OnDoubleClick is protected, so it is invoked through reflection on the list with
				// its default selection.
				typeof(Control).GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(attractions, new object[] { EventArgs.Empty });
				Ui.WaitUntil(() => Ui.Get<Button>(form, "loginButton").Enabled);

				string password = this.site.Printed("[launch roplayer1 normal]", mark);
				// The launch password the site printed must reach the client as -p:. The last
				// element is the client's working folder, read by Machine.Client.
				Assert.Equal(new[] { "-w", "-u:roplayer1", "-p:" + password, MainFormTests.ClientFolder }, Machine.Client("Ragnarok"));
			}
		}

		[Fact]
		public void TheClientFolderComesFromTheRegistryKeyOfTheInternalIdAndUrdrStartsRagnarokUrdr()
		{
			string folder = Path.Combine(Path.GetTempPath(), "RagnarokOnline_HG");
			Directory.CreateDirectory(folder);
			File.Copy(Path.Combine(MainFormTests.ClientFolder, "RagnarokUrdr.exe"), Path.Combine(folder, "RagnarokUrdr.exe"), true);
			// With ExplicitRagPath cleared in Start, this registry value is the only source for
			// the client folder.
			using( RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Gravity\RagnarokOnline_HG") )
				key.SetValue("RagPath", folder + "\\");
			try
			{
				using( MainForm form = Start(c => c.ExplicitRagPath = null, "plainuser:plainpass") )
				{
					Login(form);
					ListBox attractions = Ui.Get<ListBox>(form, "attractionIdListBox");
					bool asked = false;
					// Selecting the second attraction and logging in shows a message box, and
					// answering No must start no client.
					Ui.Answer<Form>(DialogResult.No, f => asked = true, "MessageBoxForm");
					attractions.SelectedIndex = 1;
					Login(form);
					Assert.True(asked);
					Assert.Empty(Process.GetProcessesByName("Ragnarok"));

					Ui.Get<CheckBox>(form, "urdrCheckBox").Checked = true;
					attractions.SelectedIndex = 2;
					Login(form);
					// With the Urdr box checked, the third attraction starts the Urdr client with
					// the registry folder as its working folder.
					Assert.Equal(folder, Machine.Client("RagnarokUrdr").Last());
				}
			}
			finally
			{
				// Deleted in finally so that a failing assertion does not leave the key for later
				// tests; the temporary folder stays.
				Registry.CurrentUser.DeleteSubKey(@"Software\Gravity\RagnarokOnline_HG");
			}
		}

		[Fact]
		public void OneShotStartLogsInStartsTheClientAndClosesAndAnUnknownIdStartsNormally()
		{
			// The empty using only saves settings that already hold roplayer1, so the one-shot run
			// can find that ID.
			using( Start(c => c.GunghoAccounts[ 0 ].AttractionAccounts = new[] { new AttractionAccountData { Id = "roplayer1", InternalId = "1000001" } }.ToList(), "plainuser:plainpass") )
			{
			}
			int mark = this.site.Mark;
			Program.Main(new[] { "roplayer1" });
			Assert.Equal("-p:" + this.site.Printed("[launch roplayer1 normal]", mark), Machine.Client("Ragnarok")[ 2 ]);

			using( MainForm form = new MainForm() )
			{
				// An ID that is not in the settings is cleared from OneShotAccount, and the window
				// stays open for normal use.
				form.OneShotAccount = "nosuch";
				form.Show();
				Assert.True(Ui.Get<Button>(form, "loginButton").Enabled);
				Assert.Null(form.OneShotAccount);
				Assert.True(form.Visible);
			}
		}

		[Fact]
		public void TheMonitorMinimisesOncePerClientStartAndNormalisesWhenTheClientWindowCloses()
		{
			using( MainForm form = Start(c => { c.OnPatchClientExecOperate = "Minimize"; c.OnGameClientTerminateOperate = "Normalize"; }) )
			{
				// The client is started outside the form, so the monitor alone must notice it,
				// minimise the window and show the tray icon.
				Process client = Process.Start(Path.Combine(MainFormTests.ClientFolder, "Ragnarok.exe"));
				Ui.WaitUntil(() => form.Visible == false);
				Assert.Equal(FormWindowState.Minimized, form.WindowState);
				Assert.True(Ui.Get<NotifyIcon>(form, "taskTrayIcon").Visible);

				form.WindowState = FormWindowState.Normal;
				Ui.WaitUntil(() => form.Visible);
				// After the user restores the window while the same client still runs, the monitor
				// must not minimise it again.
				Thread.Sleep(2500);
				Ui.WaitUntil(() => true);
				Assert.True(form.Visible);

				form.WindowState = FormWindowState.Minimized;
				// Killing the client while the window is minimised must bring the window back in
				// the normal state.
				client.Kill();
				Ui.WaitUntil(() => form.Visible);
				Assert.Equal(FormWindowState.Normal, form.WindowState);
			}
		}

		[Fact]
		public void TheTrayMenuLogsInRestoresTheWindowAndQuits()
		{
			using( MainForm form = Start(c => c.GunghoAccounts[ 0 ].AttractionAccounts = new[] { new AttractionAccountData { Id = "roplayer1", InternalId = "1000001" } }.ToList(), "plainuser:plainpass") )
			{
				form.WindowState = FormWindowState.Minimized;
				Ui.WaitUntil(() => form.Visible == false);
				ContextMenuStrip menu = Ui.Get<ContextMenuStrip>(form, "taskTrayMenu");
				ToolStripMenuItem login = (ToolStripMenuItem)menu.Items[ 0 ];
				// The saved attraction has no name, so its menu text ends in empty parentheses.
				Assert.Equal("roplayer1 ()", login.DropDownItems[ 0 ].Text);
				login.DropDownItems[ 0 ].PerformClick();
				login.DropDownItems[ 0 ].PerformClick();
				Assert.Equal("-u:roplayer1", Machine.Client("Ragnarok")[ 1 ]);

				// A second login from the tray while the first one's password dialog is open.
				Ui.Get<AppConfigData>(form, "appConfig").GunghoAccounts[ 0 ].Password = null;
				// Answered with None so the action sets DialogResult itself after typing the
				// password. It then queues an answer for another password dialog and clicks the
				// tray entry again while this dialog is still open.
				Ui.Answer<AddIdForm>(DialogResult.None, f =>
				{
					f.Password = "plainpass";
					f.DialogResult = DialogResult.OK;
					Ui.Answer<AddIdForm>(DialogResult.OK, g => g.Password = "plainpass");
					login.DropDownItems[ 0 ].PerformClick();
				});
				login.DropDownItems[ 0 ].PerformClick();
				Ui.WaitUntil(() => Ui.Get<BackgroundWorker>(form, "loginWorker").IsBusy == false);

				// OnItemClicked is protected. Invoking it with the third item must restore the
				// window, and with the fourth it must end the program, which the last wait accepts
				// as disposed or hidden.
				MethodInfo itemClicked = typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.Instance | BindingFlags.NonPublic);
				itemClicked.Invoke(menu, new object[] { new ToolStripItemClickedEventArgs(menu.Items[ 2 ]) });
				Ui.WaitUntil(() => form.Visible && form.WindowState == FormWindowState.Normal);
				itemClicked.Invoke(menu, new object[] { new ToolStripItemClickedEventArgs(menu.Items[ 3 ]) });
				Ui.WaitUntil(() => form.IsDisposed || form.Visible == false);
			}
		}

		[Fact]
		public void EachChallengeDialogCompletesTheLoginAndTheLogoutButtonEndsTheSession()
		{
			using( MainForm form = Start(c => c.GunghoAccounts[ 2 ].IsOtpEnable = true, "lockuser:lockpass", "ivruser:ivrpass", "otpuser:otppass", "captchauser:captchapass") )
			{
				int mark = this.site.Mark;
				Button logout = Ui.Get<Button>(form, "logoutButton");
				// The lock code is the last word of the mail line the site printed after the mark.
				Ui.Answer<IDLockAuthCodeInputForm>(DialogResult.OK, f => Ui.Get<TextBox>(f, "inputTextBox").Text = this.site.Printed("[mail to lockuser]", mark));
				Login(form, "lockuser");
				Assert.True(logout.Enabled);
				Ui.Click(form, "logoutButton");
				Assert.False(logout.Enabled);
				// Printed throws TimeoutException when no such line appears, so this call is
				// itself the assertion.
				this.site.Printed("[site] lockuser logged out", mark);

				string calling = null;
				// The calling dialog is left open while its code and the confirm dialog's code are
				// recorded. The pattern then requires both to be the same four digits.
				Ui.Answer<IVRAuthConfirmForm>(DialogResult.OK, f => Ui.Answer<IVRAuthCallingForm>(DialogResult.None, g => calling = g.AuthCode + "=" + f.AuthCode));
				Login(form, "ivruser");
				Assert.Matches("^([0-9]{4})=\\1$", calling);
				Assert.Empty(Application.OpenForms.OfType<IVRAuthCallingForm>());

				// No mark is passed here, so the newest token line ever printed for otpuser is
				// used.
				Ui.Answer<OtpInputForm>(DialogResult.OK, f => Ui.Get<TextBox>(f, "inputTextBox").Text = this.site.Printed("[OTP token otpuser]"));
				Login(form, "otpuser");
				// Prefixing the image width makes the first answer wrong, so the site's rejection
				// is expected in the message box and in the log.
				Ui.Answer<ImageAuthInputForm>(DialogResult.OK, f => Ui.Get<TextBox>(f, "captchaTextBox").Text = f.CaptchaImage.Width + this.site.Printed("[captcha for captchauser]", mark));
				Ui.Answer<Form>(DialogResult.OK, null, "MessageBoxForm");
				Login(form, "captchauser");
				Assert.Contains("画像認証の文字が正しくありません。", Messages(form));

				// A fresh mark keeps the retry from reusing the captcha line of the failed
				// attempt.
				int again = this.site.Mark;
				Ui.Answer<ImageAuthInputForm>(DialogResult.OK, f => Ui.Get<TextBox>(f, "captchaTextBox").Text = this.site.Printed("[captcha for captchauser]", again));
				Login(form, "captchauser");
				foreach( string id in new[] { "lockuser", "ivruser", "otpuser", "captchauser" } )
					this.site.Printed("[site] " + id + " logged in", mark);
				Assert.Single(Ui.Get<ListBox>(form, "attractionIdListBox").Items);
			}
		}

		[Fact]
		public void ACancelledChallengeOrAWrongPasswordShowsTheErrorAndAutoLogoutEndsEachSession()
		{
			// Auto logout is on, so each successful login must end with the logout button disabled
			// and a logout line from the site.
			using( MainForm form = Start(c => c.IsAutoLogoutExec = true, "lockuser:lockpass", "plainuser:wrong") )
			{
				int mark = this.site.Mark;
				Ui.Answer<IDLockAuthCodeInputForm>(DialogResult.Cancel);
				Ui.Answer<Form>(DialogResult.OK, null, "MessageBoxForm");
				Login(form, "lockuser");
				Assert.Contains("例外発生1: IDロックの認証コードの入力が中止されました", Messages(form));

				Ui.Answer<Form>(DialogResult.OK, null, "MessageBoxForm");
				Login(form, "plainuser");
				Assert.Contains("例外発生1: ガンホーIDまたはパスワードが正しくありません。", Messages(form));

				// The password is fixed in the loaded settings, so the retry succeeds without
				// reopening the window.
				Ui.Get<AppConfigData>(form, "appConfig").GunghoAccounts[ 1 ].Password = "plainpass";
				Login(form, "plainuser");
				Assert.Equal(3, Ui.Get<ListBox>(form, "attractionIdListBox").Items.Count);
				Assert.False(Ui.Get<Button>(form, "logoutButton").Enabled);
				this.site.Printed("[site] plainuser logged out", mark);
			}
		}
	}
}
