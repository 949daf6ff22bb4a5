/*
 * Keeps a list of web accounts, each with its sub-accounts, logs in to the web service on a
 * BackgroundWorker and then starts the game client with the credentials it got back. Load reads
 * the settings file, asking for a passphrase while the file is marked encrypted, fills the combo
 * box, the list box and the tray submenu, and starts a login at once when OneShotAccount matches a
 * stored sub-account. The login button, a list double-click and the tray submenu all go through
 * StartLoginWorker; DoWork fetches the account data and a one-time password, and
 * RunWorkerCompleted rebinds the lists and launches the client. The web object raises its
 * authentication prompts on the worker thread, and each handler moves itself onto the UI thread
 * with Invoke before it shows a modal dialog. A 1000 ms timer watches the client processes and
 * windows so it can close, minimize or restore this window as the settings say, and FormClosing
 * writes appConfig back to disk.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;

#endregion

namespace TorraTo.ROWebLogin
{
	/// <summary>
	/// クライアントにログインするためのUIを構成するFormオブジェクトです
	/// </summary>
	public class MainForm : Form
	{
		/// <summary>
		/// アプリケーションロガーを表すデリゲート。
		/// </summary>
		/// <param name="message">ログメッセージ。</param>
		public delegate void AddMessageDelegate(string message);

		/// <summary>
		/// ログインワーカーの引数情報。
		/// </summary>
		private class LoginWorkerArgs
		{
			/// <summary>
			/// ガンホーアカウントのパスワードを記録するか否かを取得または設定します。
			/// </summary>
			public bool SavePassword { get; set; }
			/// <summary>
			/// Urdrクライアントを起動するか否かを取得または設定します。
			/// </summary>
			public bool IsUrdrWorld { get; set; }
			/// <summary>
			/// ターゲットとなるガンホーアカウントを取得または設定します。
			/// </summary>
			public GunghoAccountData TargetGunghoAccount { get; set; }
			/// <summary>
			/// ターゲットとなるアトラクションアカウントを取得または設定します。
			/// </summary>
			public AttractionAccountData TargetAttractionAccount { get; set; }
		}

		/// <summary>
		/// ウインドウ列挙時にウインドウ数分呼び出されるコールバック関数
		/// </summary>
		/// <param name="hWnd">ウインドウ・ハンドル。</param>
		/// <param name="lParam">作成者から関数に渡される32bitの値</param>
		/// <returns>0:ループ中止, 1:ループ継続</returns>
		private delegate int EnumerateWindowsCallback(IntPtr hWnd, int lParam);

		/// <summary>
		/// ID Lock認証コード入力処理を表すデリゲート。
		/// </summary>
		private delegate void IDLockAuthDelegate(object sender, IDLockAuthEventArgs e);

		/// <summary>
		/// IVR認証の発信開始・終了処理を表すデリゲート。
		/// </summary>
		private delegate void IVRAuthCallDelegate(object sender, EventArgs e);

		/// <summary>
		/// IVR認証の確認処理を表すデリゲート。
		/// </summary>
		private delegate void IVRAuthConfirmDelegate(object sender, IVRAuthConfirmEventArgs e);

		/// <summary>
		/// 画像認証コード入力処理を表すデリゲート。
		/// </summary>
		private delegate void ImageAuthDelegate(object sender, ImageAuthEventArgs e);

		/// <summary>
		/// クライアント起動処理を表すデリゲート。
		/// </summary>
		private delegate void KickClientDelegate(string command, string args, AttractionAccountData account);

		/// <summary>
		/// LoadPrgAxによるクライアント起動処理を表すデリゲート。
		/// </summary>
		private delegate void KickClientWithLoadPrgAxDelegate(string gameCode, string coding, string attractionId, string password);

		/// <summary>
		/// OTP認証コード入力処理を表すデリゲート。
		/// </summary>
		private delegate void OTPAuthDelegate(object sender, OTPAuthEventArgs e);

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.ComboBox gunghoIdComboBox;
		private System.Windows.Forms.ListBox attractionIdListBox;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TextBox messageTextBox;
		private System.Windows.Forms.Button loginButton;
		private System.Windows.Forms.Button deleteIdButton;
		private System.Windows.Forms.Button addIdButton;
		private System.Windows.Forms.CheckBox urdrCheckBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button configButton;
		/// <summary>
		/// Ticks every 1000 ms once started; SetTimerStateByConfig is the only place that starts or
		/// stops it, apart from the Stop in FormClosing.
		/// </summary>
		private System.Windows.Forms.Timer clientCheckTimer;
		private System.Windows.Forms.NotifyIcon taskTrayIcon;
		private System.Windows.Forms.Label versionLabel;
		private System.Windows.Forms.Label expiryDateLabel;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
		private System.Windows.Forms.Button logoutButton;

		/// <summary>
		/// アプリケーションの設定情報。
		/// </summary>
		/// <remarks>
		/// Mono scales the form inside InitializeComponent, before Load; the size handlers then write here.
		/// </remarks>
		private AppConfigData appConfig = new AppConfigData();
		/// <summary>
		/// Web通信処理オブジェクト。
		/// </summary>
		private WebGSComm webGSComm;
		/// <summary>
		/// 設定ファイル暗号化のパスフレーズ。
		/// </summary>
		private string cryptoPassPhrase;
		/// <summary>
		/// タスクトレイメニュー。
		/// </summary>
		private ContextMenuStrip taskTrayMenu;
		/// <summary>
		/// タスクトレイメニューのログイン項目。
		/// </summary>
		private ToolStripMenuItem taskTrayLoginMenuItem;
		/// <summary>
		/// ログイン処理を行うワーカー。
		/// </summary>
		private BackgroundWorker loginWorker;
		/// <summary>
		/// パッチクライアントが起動中か否か。
		/// </summary>
		private bool isPatchClientExecuting;
		/// <summary>
		/// ゲームクライアントが起動中か否か。
		/// </summary>
		private bool isGameClientExecuting;
		/// <summary>
		/// 異常終了か否か。
		/// </summary>
		private bool isAbnormalTerminate;
		/// <summary>
		/// IVR認証コード。
		/// </summary>
		private string ivrAuthCode;
		/// <summary>
		/// IVR認証発信中フォーム。
		/// </summary>
		private IVRAuthCallingForm ivrAuthCalling;
		/// <summary>
		/// クライアントウインドウ検索用コールバック。
		/// </summary>
		private EnumerateWindowsCallback clientWindowEnumerator;

		/// <summary>
		/// クライアントにログインするためのUI部品を保持するオブジェクトを初期化する
		/// </summary>
		public MainForm( )
		{
			this.InitializeComponent( );
			// The web object raises these authentication events on the worker thread during a
			// login, so every handler below re-enters itself through Invoke.
			this.webGSComm = new WebGSComm();
			this.webGSComm.OTPAuth += new EventHandler<OTPAuthEventArgs>(this.webGSComm_OTPAuth);
			this.webGSComm.IDLockAuth += new EventHandler<IDLockAuthEventArgs>(this.webGSComm_IDLockAuth);
			this.webGSComm.ImageAuth += new EventHandler<ImageAuthEventArgs>(this.webGSComm_ImageAuth);
			this.webGSComm.IVRAuthConfirm += new EventHandler<IVRAuthConfirmEventArgs>(this.webGSComm_IVRAuthConfirm);
			this.webGSComm.IVRAuthBeginCall += new EventHandler<EventArgs>(this.webGSComm_IVRAuthBeginCall);
			this.webGSComm.IVRAuthEndCall += new EventHandler<EventArgs>(this.webGSComm_IVRAuthEndCall);
			this.loginWorker = new BackgroundWorker();
			this.loginWorker.DoWork += new DoWorkEventHandler(this.loginWorker_DoWork);
			this.loginWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.loginWorker_RunWorkerCompleted);
			// The callback is kept in a field rather than created at the EnumWindows call, so the
			// delegate stays reachable for as long as the form lives while native code calls back
			// through it.
			this.clientWindowEnumerator = new MainForm.EnumerateWindowsCallback(this.ClientWindowEnumerator);
		}

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override void Dispose(bool disposing)
		{
			// components owns the timer and the tray icon, because both were created with it in
			// InitializeComponent.
			if( disposing && this.components != null )
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows フォーム デザイナで生成されたコード

		/// <summary>
		/// Lays out a three-column table: 200 px for the account lists, 160 px for the button
		/// panel, which spans the first three rows, and the rest. Its rows are 24, 118 and 20 px,
		/// and the last row takes the remaining height for the read-only log box across all
		/// columns. It also wires every control event and the form's Load, SizeChanged,
		/// LocationChanged, Resize and FormClosing events to the handlers below.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.gunghoIdComboBox = new System.Windows.Forms.ComboBox();
			this.attractionIdListBox = new System.Windows.Forms.ListBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.logoutButton = new System.Windows.Forms.Button();
			this.versionLabel = new System.Windows.Forms.Label();
			this.configButton = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.urdrCheckBox = new System.Windows.Forms.CheckBox();
			this.deleteIdButton = new System.Windows.Forms.Button();
			this.addIdButton = new System.Windows.Forms.Button();
			this.loginButton = new System.Windows.Forms.Button();
			this.messageTextBox = new System.Windows.Forms.TextBox();
			this.expiryDateLabel = new System.Windows.Forms.Label();
			this.clientCheckTimer = new System.Windows.Forms.Timer(this.components);
			this.taskTrayIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.tableLayoutPanel1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 3;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 160F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.gunghoIdComboBox, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.attractionIdListBox, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.panel1, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.messageTextBox, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.expiryDateLabel, 0, 2);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 4;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 118F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(364, 163);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// gunghoIdComboBox
			// 
			this.gunghoIdComboBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gunghoIdComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.gunghoIdComboBox.FormattingEnabled = true;
			this.gunghoIdComboBox.Location = new System.Drawing.Point(3, 3);
			this.gunghoIdComboBox.Name = "gunghoIdComboBox";
			this.gunghoIdComboBox.Size = new System.Drawing.Size(194, 20);
			this.gunghoIdComboBox.TabIndex = 0;
			this.gunghoIdComboBox.SelectedIndexChanged += new System.EventHandler(this.gunghoIdComboBox_SelectedIndexChanged);
			// 
			// attractionIdListBox
			// 
			this.attractionIdListBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.attractionIdListBox.FormattingEnabled = true;
			this.attractionIdListBox.ItemHeight = 12;
			this.attractionIdListBox.Location = new System.Drawing.Point(3, 27);
			this.attractionIdListBox.Name = "attractionIdListBox";
			this.attractionIdListBox.Size = new System.Drawing.Size(194, 112);
			this.attractionIdListBox.TabIndex = 1;
			this.attractionIdListBox.SelectedIndexChanged += new System.EventHandler(this.attractionIdListBox_SelectedIndexChanged);
			this.attractionIdListBox.DoubleClick += new System.EventHandler(this.attractionIdListBox_DoubleClick);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.logoutButton);
			this.panel1.Controls.Add(this.versionLabel);
			this.panel1.Controls.Add(this.configButton);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.urdrCheckBox);
			this.panel1.Controls.Add(this.deleteIdButton);
			this.panel1.Controls.Add(this.addIdButton);
			this.panel1.Controls.Add(this.loginButton);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(203, 3);
			this.panel1.Name = "panel1";
			this.tableLayoutPanel1.SetRowSpan(this.panel1, 3);
			this.panel1.Size = new System.Drawing.Size(154, 156);
			this.panel1.TabIndex = 2;
			// 
			// logoutButton
			// 
			this.logoutButton.Location = new System.Drawing.Point(5, 82);
			this.logoutButton.Name = "logoutButton";
			this.logoutButton.Size = new System.Drawing.Size(60, 30);
			this.logoutButton.TabIndex = 2;
			this.logoutButton.Text = "ログアウト";
			this.logoutButton.UseVisualStyleBackColor = true;
			this.logoutButton.Click += new System.EventHandler(this.logoutButton_Click);
			// 
			// versionLabel
			// 
			this.versionLabel.Location = new System.Drawing.Point(3, 6);
			this.versionLabel.Name = "versionLabel";
			this.versionLabel.Size = new System.Drawing.Size(144, 17);
			this.versionLabel.TabIndex = 0;
			this.versionLabel.Text = "99.99.9999.9999";
			this.versionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.versionLabel.MouseClick += new System.Windows.Forms.MouseEventHandler(this.versionLabel_MouseClick);
			// 
			// configButton
			// 
			this.configButton.Location = new System.Drawing.Point(71, 82);
			this.configButton.Name = "configButton";
			this.configButton.Size = new System.Drawing.Size(76, 30);
			this.configButton.TabIndex = 4;
			this.configButton.Text = "設定";
			this.configButton.UseVisualStyleBackColor = true;
			this.configButton.Click += new System.EventHandler(this.configButton_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(1, 127);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(54, 12);
			this.label1.TabIndex = 5;
			this.label1.Text = "GunghoID";
			// 
			// urdrCheckBox
			// 
			this.urdrCheckBox.AutoSize = true;
			this.urdrCheckBox.Location = new System.Drawing.Point(3, 62);
			this.urdrCheckBox.Name = "urdrCheckBox";
			this.urdrCheckBox.Size = new System.Drawing.Size(131, 16);
			this.urdrCheckBox.TabIndex = 3;
			this.urdrCheckBox.Text = "Urdrクライアントの起動";
			this.urdrCheckBox.UseVisualStyleBackColor = true;
			// 
			// deleteIdButton
			// 
			this.deleteIdButton.Location = new System.Drawing.Point(107, 118);
			this.deleteIdButton.Name = "deleteIdButton";
			this.deleteIdButton.Size = new System.Drawing.Size(40, 30);
			this.deleteIdButton.TabIndex = 7;
			this.deleteIdButton.Text = "削除";
			this.deleteIdButton.UseVisualStyleBackColor = true;
			this.deleteIdButton.Click += new System.EventHandler(this.deleteIdButton_Click);
			// 
			// addIdButton
			// 
			this.addIdButton.Location = new System.Drawing.Point(64, 118);
			this.addIdButton.Name = "addIdButton";
			this.addIdButton.Size = new System.Drawing.Size(40, 30);
			this.addIdButton.TabIndex = 6;
			this.addIdButton.Text = "追加";
			this.addIdButton.UseVisualStyleBackColor = true;
			this.addIdButton.Click += new System.EventHandler(this.addIdButton_Click);
			// 
			// loginButton
			// 
			this.loginButton.Location = new System.Drawing.Point(3, 26);
			this.loginButton.Name = "loginButton";
			this.loginButton.Size = new System.Drawing.Size(144, 30);
			this.loginButton.TabIndex = 1;
			this.loginButton.Text = "ログイン";
			this.loginButton.UseVisualStyleBackColor = true;
			this.loginButton.Click += new System.EventHandler(this.loginButton_Click);
			// 
			// messageTextBox
			// 
			this.tableLayoutPanel1.SetColumnSpan(this.messageTextBox, 3);
			this.messageTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.messageTextBox.Location = new System.Drawing.Point(3, 165);
			this.messageTextBox.MaxLength = 65535;
			this.messageTextBox.Multiline = true;
			this.messageTextBox.Name = "messageTextBox";
			this.messageTextBox.ReadOnly = true;
			this.messageTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.messageTextBox.Size = new System.Drawing.Size(358, 1);
			this.messageTextBox.TabIndex = 4;
			this.messageTextBox.WordWrap = false;
			// 
			// expiryDateLabel
			// 
			this.expiryDateLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.expiryDateLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.expiryDateLabel.Location = new System.Drawing.Point(3, 142);
			this.expiryDateLabel.Name = "expiryDateLabel";
			this.expiryDateLabel.Size = new System.Drawing.Size(194, 20);
			this.expiryDateLabel.TabIndex = 3;
			this.expiryDateLabel.Text = "有効期限";
			this.expiryDateLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// clientCheckTimer
			// 
			this.clientCheckTimer.Interval = 1000;
			this.clientCheckTimer.Tick += new System.EventHandler(this.clientCheckTimer_Tick);
			// 
			// taskTrayIcon
			// 
			this.taskTrayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("taskTrayIcon.Icon")));
			this.taskTrayIcon.Text = "ROWebLogin";
			this.taskTrayIcon.DoubleClick += new System.EventHandler(this.taskTrayIcon_DoubleClick);
			// 
			// folderBrowserDialog
			// 
			this.folderBrowserDialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
			// 
			// MainForm
			// 
			this.AcceptButton = this.loginButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(364, 163);
			this.Controls.Add(this.tableLayoutPanel1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(380, 200);
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "ROWebLogin";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.SizeChanged += new System.EventHandler(this.MainForm_SizeChanged);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
			this.Resize += new System.EventHandler(this.MainForm_Resize);
			this.LocationChanged += new System.EventHandler(this.MainForm_LocationChanged);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		/// <summary>
		/// 一時IDを取得または設定します。
		/// </summary>
		public string OneShotAccount
		{
			// Load reads this. When it matches a stored sub-account Id, Load selects that account
			// and clicks login. A successful launch then closes the form, and RunWorkerCompleted
			// clears the value in its finally block.
			get;
			set;
		}

		/// <summary>
		/// メッセージログにメッセージを追加する
		/// </summary>
		/// <param name="message">追加するメッセージテキスト。</param>
		public void AddMessage(string message)
		{
			// From a worker thread the method calls itself through Invoke, which blocks until the
			// UI thread has appended the text.
			if( this.InvokeRequired == true )
			{
				object[] param = {
					message,
				};
				this.Invoke(new AddMessageDelegate(this.AddMessage), param);
			}
			else
			{
				// No line break is added here, so callers end each message with "\r\n" themselves.
				this.messageTextBox.Text += message;
				// Moves the caret to the end of the text and scrolls to it, so the newest message
				// stays in view.
				this.messageTextBox.SelectionStart = this.messageTextBox.Text.Length;
				this.messageTextBox.SelectionLength = 0;
				this.messageTextBox.ScrollToCaret();
			}
		}

		/// <summary>
		/// ガンホー, アトラクションIDの一覧を、appConfig変数から
		/// GUI各部品に再設定する。
		/// </summary>
		private void SetAccountDataToControls()
		{
			// Drops the old binding so the combo box reads the list again; callers have just
			// changed the same list instance in place.
			this.gunghoIdComboBox.DataSource = null;
			// A new BindingContext, so Mono does not keep the list's old count after a removal.
			this.gunghoIdComboBox.BindingContext = new BindingContext();
			this.gunghoIdComboBox.DataSource = this.appConfig.GunghoAccounts;
			this.gunghoIdComboBox.DisplayMember = "Id";
			this.gunghoIdComboBox.ValueMember = "Id";

			// Rebuilds the tray submenu as one flat list of every sub-account of every account.
			// Each item is tagged with its AttractionAccountData so the click handler can find the
			// owning account; accounts whose AttractionAccounts is null add no items.
			this.taskTrayLoginMenuItem.DropDownItems.Clear();
			foreach( GunghoAccountData ga in this.appConfig.GunghoAccounts )
			{
				if( ga.AttractionAccounts != null )
				{
					foreach( AttractionAccountData aa in ga.AttractionAccounts )
					{
						ToolStripMenuItem menuItem = new ToolStripMenuItem(aa.IdAndName);
						menuItem.Tag = aa;
						this.taskTrayLoginMenuItem.DropDownItems.Add(menuItem);
					}
				}
			}
		}

		/// <summary>
		/// 管理者権限で実行しているか否かを返す
		/// </summary>
		/// <returns>管理者権限で実行している場合 true, さもなくば false。</returns>
		private bool IsAdmin()
		{
			var currentId = WindowsIdentity.GetCurrent();
			var principal = new WindowsPrincipal(currentId);
			// Checks membership by the group name string.
			return principal.IsInRole(@"BUILTIN\Administrators");
		}

		/// <summary>
		/// 実行中のOS情報を取得し、Windows Vistaか否かを返す。
		/// </summary>
		/// <returns>Windows Vistaで実行している場合 true, さもなくば false。</returns>
		private bool IsVista()
		{
			OperatingSystem osInfo = Environment.OSVersion;
			// Any major version of 6 or higher counts, so later Windows versions also return true;
			// the only use is deciding whether to request elevation.
			if( osInfo.Version.Major >= 6 )
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// 指定したコマンドを実行する
		/// </summary>
		/// <param name="command">実行するコマンド。</param>
		/// <param name="args">コマンドに引き渡すコマンドライン引数。</param>
		/// <param name="account">起動するクライアントのアカウント情報。</param>
		/// <exception cref="TorraTo.ROWebLogin.AppException">起動しない旨がユーザーに指示された場合にスローされます。</exception>
		private void KickClient(string command, string args, AttractionAccountData account)
		{
			// When called off the UI thread the method runs there through Invoke, and an
			// AppException thrown on that side comes back to the caller through Invoke.
			if( this.InvokeRequired == true )
			{
				object[] param = { command, args, account };
				this.Invoke(new KickClientDelegate(this.KickClient), param);
			}
			else
			{
				// A folder set explicitly in the settings takes precedence over the registry
				// lookup below.
				string dir = this.appConfig.ExplicitRagPath;

				// 未設定ならレジストリからフォルダパスを取得
				if( string.IsNullOrEmpty(dir) == true )
				{
					string regDir = null;
					// The "HG:" prefix of InternalId picks a different current-user key. A missing
					// key or RagPath value leaves dir null, and the prompt loop below then takes
					// over.
					if( account.InternalId.StartsWith("HG:") == true )
					{
						regDir = @"Software\Gravity\RagnarokOnline_HG";
					}
					else
					{
						regDir = @"Software\Gravity\RagnarokOnline";
					}
					using( RegistryKey regKey = Registry.CurrentUser.OpenSubKey(regDir) )
					{
						if( regKey != null )
						{
							dir = (string)regKey.GetValue("RagPath", null);
						}
					}
				}

				bool isPrepareOk = false;

				bool isPrepareRetry = true;
				// dir is accepted only when the folder exists and holds the command file. A
				// trailing backslash is stripped first, so a folder ending in "\" still joins to a
				// single separator before the file name.
				while( isPrepareRetry == true )
				{
					if( string.IsNullOrEmpty(dir) == false )
					{
						if( dir.EndsWith("\\") == true )
						{
							dir = dir.Substring(0, dir.Length - 1);
						}
						if( Directory.Exists(dir) == true && File.Exists(dir + "\\" + command) == true )
						{
							isPrepareOk = true;
							isPrepareRetry = false;
						}
					}

					// Answering No throws and aborts the launch. Yes opens the folder dialog;
					// cancelling that dialog leaves dir unchanged, so the loop asks again. No is
					// the only way out without a valid folder.
					if( isPrepareOk == false )
					{
						DialogResult result = MessageBox.Show("クライアントのセットアップ先が確認できませんでした。\r\nRagnarokOnlineのセットアップ先を手動で指定しますか？", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
						if( result == DialogResult.No )
						{
							throw new AppException("クライアントのセットアップ先が確認できないため、起動を中止しました。");
						}

						// フォルダブラウザダイアログ
						this.folderBrowserDialog.ShowNewFolderButton = false;
						this.folderBrowserDialog.Description = "RagnarokOnlineがセットアップされているフォルダを指定してください";
						DialogResult res = this.folderBrowserDialog.ShowDialog();
						if( res == DialogResult.OK )
						{
							dir = this.folderBrowserDialog.SelectedPath;
						}
					}
				}

				System.Diagnostics.ProcessStartInfo info =
					new ProcessStartInfo();
				info.FileName = command;
				info.WorkingDirectory = dir;
				info.Arguments = args;
				// Elevation is requested only when the setting is on, IsVista is true and the
				// process is not already in the administrators group.
				if( this.appConfig.IsAutoAdminExec == true &&
					this.IsVista() == true && this.IsAdmin() == false )
				{
					info.Verb = "runas";
				}

				this.AddMessage( "KickClient: command=[" + info.FileName + "] path=[" + info.WorkingDirectory + "]\r\n" );

				// Any exception from starting the process reaches the outer catch in
				// loginWorker_RunWorkerCompleted, which logs it and shows it.
				System.Diagnostics.Process.Start(info);
			}
		}

		/// <summary>
		/// 指定したコマンドを実行する
		/// </summary>
		/// <param name="gameCode">LoginPrgAxに指定するGameCode</param>
		/// <param name="coding">LoginPrgAxに指定するCoding</param>
		/// <param name="attractionId">LoginPrgAxに指定するアトラクションアカウント名</param>
		/// <param name="password">LoginPrgAxに指定するアトラクションアカウントのパスワード</param>
		private void KickClientWithLoadPrgAx( string gameCode, string coding, string attractionId, string password )
		{
			// Opens a browser form, navigates to a blank page and then writes a page into it. The
			// page holds an object element whose param elements carry the game code, the account
			// id and the password.
			if( this.InvokeRequired == true )
			{
				object[] param = { gameCode, coding, attractionId, password };
				this.Invoke(new KickClientWithLoadPrgAxDelegate(this.KickClientWithLoadPrgAx), param);
			}
			else
			{
				BrowserForm webForm = new BrowserForm();
				webForm.Show();

				// LoadPrgAxLocalを呼び出す
				WebBrowser webBrowser = webForm.webBrowser1;
				webBrowser.Navigate("about:blank");

				StringBuilder html = new StringBuilder();
				html.Append("<html><body>\n");
				html.Append("<font color=\"blue\" size=\"2\">RagnarokOnline 起動中</font><br>\n");
				html.Append("<object id=\"LoadPrgAx\" codebase=\"https://member.gungho.jp/nhn/LoadPrgAx.CAB#version=1,0,0,18\" classid=\"CLSID:53F4962A-8E27-4601-8B01-79A82B4D7FC9\" width=\"1\" height=\"1\">\n");
				// The Coding parameter is added only when coding is non-empty.
				if( string.IsNullOrEmpty(coding) == false )
				{
					html.Append("<param name=\"Coding\" value=\"HG\" />\n");
				}
				html.Append("<param name=\"GameCode\" value=\"");
				html.Append(gameCode);
				html.Append("\" />\n");
				html.Append("<param name=\"AttractionID\" value=\"");
				html.Append(attractionId);
				html.Append("\" />\n");
				html.Append("<param name=\"Password\" value=\"");
				html.Append(password);
				html.Append("\" />\n");
				html.Append("</object>\n");
				html.Append("</body></html>\n");
				webBrowser.Document.Write(html.ToString());
			}
		}

		/// <summary>
		/// 設定情報に基づいてタイマーの起動状態を設定する。
		/// </summary>
		private void SetTimerStateByConfig()
		{
			// The timer runs only while at least one of the two client-watch settings is
			// non-empty; Load and the config dialog handler both call this.
			if( string.IsNullOrEmpty(this.appConfig.OnPatchClientExecOperate) == true &&
				string.IsNullOrEmpty(this.appConfig.OnGameClientTerminateOperate) == true )
			{
				this.clientCheckTimer.Stop();
			}
			else
			{
				this.clientCheckTimer.Start();
			}
		}

		/// <summary>
		/// SavePassword starts true, and only an account with no stored password brings up the
		/// prompt. The typed password is written into the shared account object from appConfig, and
		/// DoWork's finally blanks it again when the user chose not to save it.
		/// </summary>
		private void StartLoginWorker(LoginWorkerArgs workerArgs)
		{
			// ガンホーアカウントのパスワードがnullならば
			// 入力ダイアログをポップアップする
			workerArgs.SavePassword = true;
			if( string.IsNullOrEmpty(workerArgs.TargetGunghoAccount.Password) == true )
			{
				using( AddIdForm enterPassForm = new AddIdForm() )
				{
					enterPassForm.Location = this.appConfig.MainFormLocaiton;
					enterPassForm.Id = workerArgs.TargetGunghoAccount.Id;
					enterPassForm.Password = "";
					enterPassForm.IsOtpEnable = workerArgs.TargetGunghoAccount.IsOtpEnable;
					// ダイアログ表示中にトレイメニューから別のログインが始まっていれば何もしない
					if( enterPassForm.ShowDialog() != DialogResult.OK || this.loginWorker.IsBusy == true )
					{
						return;
					}

					workerArgs.TargetGunghoAccount.Password = enterPassForm.Password;
					workerArgs.TargetGunghoAccount.IsOtpEnable = enterPassForm.IsOtpEnable;
					if( enterPassForm.SavePassword == false )
					{
						workerArgs.SavePassword = false;
					}
				}
			}

			// Urdrクライアントで起動するか否かを取得
			workerArgs.IsUrdrWorld = this.urdrCheckBox.Checked;

			// パスワード情報を入力し終わったらネットワーク処理を呼び出し
			this.gunghoIdComboBox.Enabled = false;
			// All inputs stay disabled until loginWorker_RunWorkerCompleted turns them back on.
			// The logout button comes back only if the web object reports a login.
			this.attractionIdListBox.Enabled = false;
			this.addIdButton.Enabled = false;
			this.deleteIdButton.Enabled = false;
			this.configButton.Enabled = false;
			this.loginButton.Enabled = false;
			this.logoutButton.Enabled = false;
			this.urdrCheckBox.Enabled = false;
			// Callers check IsBusy first, because RunWorkerAsync throws InvalidOperationException
			// on a worker that is still running.
			this.loginWorker.RunWorkerAsync(workerArgs);
		}

		private void MainForm_Load(object sender, System.EventArgs e)
		{
			FileVersionInfo appVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
			// The label shows the file version of the running assembly.
			this.versionLabel.Text = "ver. " + appVersionInfo.FileVersion;

			// タスクトレイ
			this.taskTrayMenu = new ContextMenuStrip();
			// taskTrayMenu_ItemClicked matches items by their Text, so the literal texts added
			// here must stay identical to the ones compared there.
			this.taskTrayMenu.ItemClicked += new ToolStripItemClickedEventHandler(this.taskTrayMenu_ItemClicked);
			this.taskTrayIcon.ContextMenuStrip = this.taskTrayMenu;
			this.taskTrayLoginMenuItem = new ToolStripMenuItem("ログイン");
			this.taskTrayLoginMenuItem.DropDownItemClicked += new ToolStripItemClickedEventHandler(this.taskTrayLoginMenuItem_DropDownItemClicked);
			this.taskTrayMenu.Items.Add(this.taskTrayLoginMenuItem);
			this.taskTrayMenu.Items.Add("-");
			this.taskTrayMenu.Items.Add("元のサイズに戻す");
			this.taskTrayMenu.Items.Add("終了");


			// appConfig変数の最初の生成を試行
			try
			{
				// If this or anything else in the try fails, apart from a cancelled passphrase
				// prompt, the general catch below starts with an empty configuration.
				this.appConfig = AppConfigData.XmlFileDeserialize();

				// もし暗号化していたら、暗号化フォームをポップアップしてアプリケーションのパスワードを入力させる
				while( this.appConfig.IsConfigCrypto == true )
				{
					using( PassPhraseInputForm appPassForm = new PassPhraseInputForm() )
					{
						appPassForm.Location = this.appConfig.MainFormLocaiton;
						if( appPassForm.ShowDialog() != DialogResult.OK )
						{
							throw new PasswordRequireException();
						}
						this.cryptoPassPhrase = appPassForm.PassPhrase;
					}
					try
					{
						this.appConfig = AppConfigData.CryptoFileDeserialize(this.cryptoPassPhrase);
						break;
					}
					catch
					{
						// ループを継続してもう１回
					}
				}
			}
			catch( PasswordRequireException )
			{
				// パスワード要求中止
				this.isAbnormalTerminate = true;
				// isAbnormalTerminate makes FormClosing skip saving, so a cancelled prompt does
				// not overwrite the stored files with defaults.
				this.Close( );
				return;
			}
			catch
			{
				// 新たに作る
				this.appConfig = new AppConfigData( );
				// The rest of the form iterates GunghoAccounts without null checks, so a fresh
				// configuration needs an empty list.
				this.appConfig.GunghoAccounts = new List<GunghoAccountData>( );
			}

			// window状態をappConfigから取得
			this.Location = this.appConfig.MainFormLocaiton;
			// Each dimension is clamped to the minimum. A stored size of 0 by 0, for example,
			// becomes 380 by 200.
			this.Size = new Size(Math.Max(this.appConfig.MainFormSize.Width, this.MinimumSize.Width), Math.Max(this.appConfig.MainFormSize.Height, this.MinimumSize.Height));

			// Urdr対応をチェックボックスに設定
			this.urdrCheckBox.Checked = this.appConfig.IsUrdrWorld;

			// account情報を各ボタンに設定する
			this.SetAccountDataToControls();

			// appConfig変数を元にタイマー再定義
			this.SetTimerStateByConfig();

			// Logout stays disabled until a login leaves the web object logged in.
			this.logoutButton.Enabled = false;

			// ワンショット起動
			GunghoAccountData ga = null;
			AttractionAccountData aa = null;
			// Searches every account's sub-accounts by Id, and the first match wins. The inner
			// break only leaves the inner loop, which is why the outer loop checks ga again.
			if(string.IsNullOrEmpty(this.OneShotAccount) == false)
			{
				foreach(GunghoAccountData tga in this.appConfig.GunghoAccounts)
				{
					if(tga.AttractionAccounts != null)
					{
						foreach(AttractionAccountData taa in tga.AttractionAccounts)
						{
							if(taa.Id == this.OneShotAccount)
							{
								ga = tga;
								aa = taa;
								break;
							}
						}
					}
					if(ga != null)
					{
						break;
					}
				}
				if(ga == null)
				{
					// アカウントが見つからない場合は通常のログインに切り替える
					this.OneShotAccount = null;
				}
			}

			if(ga != null)
			{
				this.gunghoIdComboBox.SelectedValue = ga.Id;
			}
			// Both handlers are called directly so the sub-account list and the button text get
			// refreshed even when the selection did not change. The combo box goes first because
			// its handler rebinds the list box and resets its selection.
			this.gunghoIdComboBox_SelectedIndexChanged(null, null);
			if(aa != null)
			{
				this.attractionIdListBox.SelectedValue = aa.Id;
			}
			this.attractionIdListBox_SelectedIndexChanged(null, null);

			// OneShotAccount is non-empty here only when the search found the account, so login
			// starts with that sub-account selected.
			if(string.IsNullOrEmpty(this.OneShotAccount) == false)
			{
				this.loginButton_Click(null, null);
			}
		}

		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Stopping the timer first keeps a tick from acting while the form is closing.
			this.clientCheckTimer.Stop();

			if( this.isAbnormalTerminate == true )
			{
				return;
			}

			// Urdr対応状態をappConfigに記録
			this.appConfig.IsUrdrWorld = this.urdrCheckBox.Checked;

			try
			{
				// An encrypted configuration also writes a plain stub that holds only the
				// encryption flag and the window location. The next Load can then see the flag and
				// place the passphrase dialog before anything is decrypted, and the full data goes
				// to the encrypted file.
				if( this.appConfig.IsConfigCrypto == true )
				{
					AppConfigData dummyData = new AppConfigData();
					dummyData.IsConfigCrypto = true;
					dummyData.MainFormLocaiton = this.appConfig.MainFormLocaiton;
					dummyData.XmlFileSerialize();
					this.appConfig.CryptoFileSerialize(this.cryptoPassPhrase);
				}
				else
				{
					this.appConfig.XmlFileSerialize();
				}
			}
			catch( System.Exception ex )
			{
				// A failed save is only reported; closing still goes ahead.
				MessageBox.Show("設定の保存中にエラーが発生しました：" + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			this.loginWorker.Dispose();
		}

		// ウインドウをタスクトレイに飛ばす
		private void MainForm_Resize(object sender, EventArgs e)
		{
			// Minimizing hides the form and shows the tray icon instead. taskTrayIcon_DoubleClick
			// reverses both.
			if( this.WindowState == FormWindowState.Minimized )
			{
				this.Visible = false;
				this.taskTrayIcon.Visible = true;
			}
			else
			{
				// Only a window already shown comes back; Mono resizes the form in its constructor.
				if( this.Visible == false && this.IsHandleCreated == true )
				{
					this.Visible = true;
				}
			}
		}

		private void MainForm_LocationChanged(object sender, EventArgs e)
		{
			// Windows reports -32000 as the position of a minimized window, so this check keeps
			// the last real position.
			if( this.Location.X != -32000 && this.Location.Y != -32000 )
			{
				this.appConfig.MainFormLocaiton = this.Location;
			}
		}

		private void MainForm_SizeChanged(object sender, EventArgs e)
		{
			// Sizes smaller than the minimum in either dimension are never recorded.
			if( this.Size.Height >= this.MinimumSize.Height &&
				this.Size.Width >= this.MinimumSize.Width )
			{
				this.appConfig.MainFormSize = Size;
			}
		}

		private void loginButton_Click(object sender, EventArgs e)
		{
			// A click while the worker is running asks it to cancel and starts nothing new.
			if( this.loginWorker.IsBusy == true )
			{
				this.loginWorker.CancelAsync();
				return;
			}

			LoginWorkerArgs workerArgs = new LoginWorkerArgs();

			// 選択されているガンホーアカウントを取得し、存在しない場合はリターンする
			workerArgs.TargetGunghoAccount = (GunghoAccountData)this.gunghoIdComboBox.SelectedItem;
			// Nothing happens without a selected account. A null sub-account puts the worker in
			// fetch-only mode, which only refreshes the sub-account list.
			if( workerArgs.TargetGunghoAccount == null )
			{
				return;
			}

			// 選択されているアトラクションアカウントを取得する。存在しない場合はnullが入る。
			workerArgs.TargetAttractionAccount = (AttractionAccountData)this.attractionIdListBox.SelectedItem;

			// ログインワーカースレッドを起動
			this.StartLoginWorker(workerArgs);
		}

		private void addIdButton_Click(object sender, EventArgs e)
		{
			// IDとパスワード追加Formを使用して、IDとパスワードを入力させる
			using( AddIdForm addForm = new AddIdForm() )
			{
				addForm.Id = "";
				addForm.Password = "";
				addForm.Location = this.appConfig.MainFormLocaiton;
				if( addForm.ShowDialog() != DialogResult.OK )
				{
					return;
				}

				GunghoAccountData newAccount = new GunghoAccountData();
				newAccount.Id = addForm.Id;
				// A password that is not saved is stored as empty, so StartLoginWorker asks for it
				// at every login.
				if( addForm.SavePassword == true )
				{
					newAccount.Password = addForm.Password;
				}
				else
				{
					newAccount.Password = "";
				}
				newAccount.IsOtpEnable = addForm.IsOtpEnable;

				// 入力したアカウントを設定情報に追加
				this.appConfig.GunghoAccounts.Add(newAccount);

				// アカウントリストを再設定して追加したアカウントを選択状態にする
				this.SetAccountDataToControls();
				this.gunghoIdComboBox.SelectedValue = newAccount.Id;
			}
		}

		private void deleteIdButton_Click(object sender, EventArgs e)
		{
			// 未選択なら削除できないのでリターン
			GunghoAccountData selectedAccount = (GunghoAccountData)this.gunghoIdComboBox.SelectedItem;
			if( selectedAccount == null )
			{
				return;
			}

			// 削除確認
			if( MessageBox.Show("ガンホーID " + selectedAccount.Id + " を一覧から削除しますか？", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes )
			{
				return;
			}

			// ガンホーアカウントを消してリストを再表示。最後のアカウントを選択状態にする
			this.appConfig.GunghoAccounts.Remove(selectedAccount);
			this.SetAccountDataToControls();
			// After a removal the last remaining account gets selected. With an empty list, Count
			// - 1 is -1 and the selection is cleared.
			this.gunghoIdComboBox.SelectedIndex = this.gunghoIdComboBox.Items.Count - 1;
		}

		private void gunghoIdComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The old sub-account binding is dropped first, so an empty combo box leaves the list
			// box empty as well.
			this.attractionIdListBox.DataSource = null;
			this.attractionIdListBox.SelectedIndex = -1;
			if( this.gunghoIdComboBox.SelectedIndex < 0 )
			{
				// 未選択状態なら、削除ボタンはdisableする
				this.deleteIdButton.Enabled = false;
				return;
			}

			// 選択状態なら、削除ボタンはリセットして、ガンホーIDに関連付けられたアトラクションIDリストを
			// アトラクションID選択リストに設定する。
			this.deleteIdButton.Enabled = true;
			GunghoAccountData ga = (GunghoAccountData)this.gunghoIdComboBox.SelectedItem;
			// AttractionAccounts can be null for an account that has never been fetched, and the
			// list box then stays empty. The final -1 means switching accounts never leaves a
			// sub-account selected.
			this.attractionIdListBox.DataSource = ga.AttractionAccounts;
			this.attractionIdListBox.DisplayMember = "IdAndName";
			this.attractionIdListBox.ValueMember = "Id";
			this.attractionIdListBox.SelectedIndex = -1;
		}

		private void attractionIdListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// With no selection the button switches to the fetch-only caption; with a selection it
			// shows the login caption and the expiry date.
			this.expiryDateLabel.Text = "";
			if( this.attractionIdListBox.SelectedIndex < 0 )
			{
				// 未選択状態なら、ログインするボタンをアトラクション取得ボタンに名称に変更する
				this.loginButton.Text = "アトラクションID取得";
			}
			else
			{
				this.loginButton.Text = "ログイン";
				AttractionAccountData attractionAccount = (AttractionAccountData)this.attractionIdListBox.SelectedItem;
				string expiryDateString = attractionAccount.ExpiryDateString;
				if( string.IsNullOrEmpty(expiryDateString) == false )
				{
					// "利用期限 ： 2009/04/14 17:34:24(JST)   "
					// ↓
					// "2009/04/14 17:34:24"
					Regex re = new Regex("^利用期限 ： (.+)\\(.+\\)");
					Match match = re.Match(expiryDateString);
					if(match.Success == true)
					{
						this.expiryDateLabel.Text = match.Groups[ 1 ].Value;
					}
					else
					{
						this.expiryDateLabel.Text = expiryDateString;
					}
				}
			}
		}

		/// <summary>
		/// アトラクションアカウント選択リストでダブルクリックがされると、
		/// 現在の状態に従って、ログインまたはアトラクションID取得を行う。
		/// </summary>
		private void attractionIdListBox_DoubleClick(object sender, EventArgs e)
		{
			// The double-click is ignored while nothing is selected or while a login runs, so it
			// can only start a login and never a fetch-only request.
			if( this.attractionIdListBox.SelectedIndex < 0 ||
				this.loginButton.Enabled == false )
			{
				return;
			}
			this.loginButton_Click(sender, e);
		}

		private void configButton_Click(object sender, EventArgs e)
		{
			// 設定変更ダイアログ。
			using( ConfigForm configForm = new ConfigForm() )
			{
				// The dialog edits the same appConfig object in place. The passphrase is read back
				// so the save in FormClosing uses whatever the dialog left behind.
				configForm.CryptoPassPhrase = this.cryptoPassPhrase;
				configForm.AppConfig = this.appConfig;
				configForm.ShowDialog();
				this.cryptoPassPhrase = configForm.CryptoPassPhrase;
			}
			this.SetTimerStateByConfig();
		}

		private void loginWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			LoginWorkerArgs workerArgs = (LoginWorkerArgs)e.Argument;
			// Result holds the args from the start, so the completion handler gets them even after
			// the early return. An exception replaces them, and the handler tells the two cases
			// apart by type.
			e.Result = workerArgs;

			try
			{
				// アトラクションアカウントの取得
				this.webGSComm.AccountData = workerArgs.TargetGunghoAccount;
				// The lookup below reads TargetGunghoAccount.AttractionAccounts as it stands after
				// this call.
				this.webGSComm.GetAttractionAccountData();

				// アトラクションアカウントが指定されていないならトップページに戻る
				if( workerArgs.TargetAttractionAccount == null )
				{
					return;
				}

				// 指定できるアトラクションIDがガンホーアカウントに1つもなかったらエラーにする
				bool findTarget = false;
				foreach( AttractionAccountData adt in workerArgs.TargetGunghoAccount.AttractionAccounts )
				{
					// Matching uses InternalId rather than the object reference. The target is
					// then replaced with the freshly fetched object, so the launch reads that
					// object's data.
					if( adt.InternalId == workerArgs.TargetAttractionAccount.InternalId )
					{
						// 指定したアトラクションアカウントをワークスレッドの中で取得したデータで初期化し直す
						workerArgs.TargetAttractionAccount = adt;
						findTarget = true;
						break;
					}
				}
				if( findTarget == false )
				{
					throw new AppException("指定されたアトラクションIDは存在しませんでした");
				}

				// ワンタイムパスワードの取得
				this.webGSComm.GetOneTimePassword(workerArgs.TargetAttractionAccount.InternalId, workerArgs.IsUrdrWorld);
			}
			catch( System.Exception ex )
			{
				e.Result = ex;
			}
			finally
			{
				// ガンホーパスワードは記録しない設定だったら流出しないように消しておく
				if( workerArgs.SavePassword == false )
				{
					workerArgs.TargetGunghoAccount.Password = "";
				}
			}
		}

		private void loginWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			try
			{
				this.gunghoIdComboBox.Enabled = true;
				this.attractionIdListBox.Enabled = true;
				// The list selection is cleared here and restored further down from args.
				this.attractionIdListBox.SelectedItem = null;
				this.addIdButton.Enabled = true;
				this.deleteIdButton.Enabled = true;
				this.configButton.Enabled = true;
				this.loginButton.Enabled = true;
				this.urdrCheckBox.Enabled = true;

				// 例外発生時は
				if( e.Result is Exception )
				{
					Exception err = (Exception)e.Result;
					StringBuilder sb = new StringBuilder();
					sb.Append("例外発生1: ");
					sb.Append(err.Message);
					sb.Append("\r\n");
					this.AddMessage(sb.ToString());
					this.AddMessage(" *Source=" + err.Source + "\r\n");
					this.AddMessage(" *StackTrace=" + err.StackTrace + "\r\n");
					MessageBox.Show(sb.ToString(), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}

				// 引数情報を受け取る
				LoginWorkerArgs args = null;
				if( e.Result is LoginWorkerArgs )
				{
					args = (LoginWorkerArgs)e.Result;
				}
				if( args == null )
				{
					return;
				}

				// ガンホーアカウントとアトラクションアカウントを設定し直す
				this.SetAccountDataToControls();
				this.gunghoIdComboBox.SelectedValue = args.TargetGunghoAccount.Id;
				if( args.TargetAttractionAccount != null )
				{
					this.attractionIdListBox.SelectedValue = args.TargetAttractionAccount.Id;
				}
				else
				{
					// On the fetch-only path the first fetched sub-account is selected, and the
					// session is logged out when automatic logout is on; no client is started.
					this.attractionIdListBox.Focus();
					if( this.attractionIdListBox.Items.Count > 0 )
					{
						this.attractionIdListBox.SelectedIndex = 0;
					}
					if( this.appConfig.IsAutoLogoutExec == true )
					{
						this.webGSComm.Logout();
					}
					return;
				}

				// 有効期限切れの場合は警告する
				if( args.TargetAttractionAccount.Expired == true )
				{
					// The default button is No, so pressing Enter by accident does not start the
					// client.
					DialogResult result = MessageBox.Show("アトラクションIDの有効期限が切れています。\r\nクライアントを起動しますか？", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
					if( result == DialogResult.No )
					{
						return;
					}
				}

				// ああ、これでやっとプロセスが起動できるよ'`,､('∀`) '`,､
				string ragExe = null;
				if( args.IsUrdrWorld == true )
				{
					ragExe = "RagnarokUrdr.exe";
				}
				else
				{
					ragExe = "Ragnarok.exe";
				}

				// コマンドラインパラメーターを初期化
				StringBuilder launchArgs = new StringBuilder();

				// コマンドラインパラメーター(旧方式)
				launchArgs.Append("-w -u:");
				launchArgs.Append(args.TargetAttractionAccount.Id);
				launchArgs.Append(" -p:");
				launchArgs.Append(args.TargetAttractionAccount.Password);

				// クライアントを起動
				this.KickClient(ragExe, launchArgs.ToString(), args.TargetAttractionAccount);

				// Logout処理
				if( this.appConfig.IsAutoLogoutExec == true )
				{
					this.webGSComm.Logout();
				}

				// ワンショット起動
				if(string.IsNullOrEmpty(this.OneShotAccount) == false)
				{
					// In one-shot mode the window closes once the client has been started.
					this.Close();
				}
			}
			catch( System.Exception ex )
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("例外発生2: ");
				sb.Append(ex.Message);
				sb.Append("\r\n");
				this.AddMessage(sb.ToString());
				this.AddMessage(" *Source=" + ex.Source + "\r\n");
				this.AddMessage(" *StackTrace=" + ex.StackTrace + "\r\n");
				MessageBox.Show(sb.ToString(), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				// ワンショット起動を消去して通常のマスター状態に戻す
				this.OneShotAccount = null;
				
				// ログイン中ならログアウトボタンを有効にする
				if(this.webGSComm.IsLoggedIn == true)
				{
					// The logout button reflects the web object's state, including after errors.
					this.logoutButton.Enabled = true;
				}
			}
		}

		/// <summary>
		/// 起動系ウインドウを捕捉するためのコールバック関数
		/// </summary>
		/// <param name="hWnd">ウインドウ・ハンドル。</param>
		/// <param name="lParam">作成者から関数に渡される32bitの値</param>
		/// <returns>0:ループ中止, 1:ループ継続</returns>
		private int ClientWindowEnumerator(IntPtr hWnd, int lParam)
		{
			// Holds up to 0xfff characters of title. The first visible window whose full title
			// equals the fixed string sets the flag and stops the enumeration by returning 0.
			StringBuilder windowText = new StringBuilder(0xfff);

			// ウインドウが可視状態でタイトルの取得に成功して、それが'Ragnarok'だったら
			if( MainForm.IsWindowVisible(hWnd) != 0 &&
				MainForm.GetWindowText(hWnd, windowText, 0xfff) != 0 &&
				windowText.ToString() == "Ragnarok" )
			{
				this.isGameClientExecuting = true;
				// これ以上は見ないよ
				return 0;
			}
			// 次のウインドウを探してきてね
			return 1;
		}

		/// <summary>
		/// クライアントの起動・終了を監視して設定に応じた操作を行う
		/// </summary>
		private void clientCheckTimer_Tick(object sender, EventArgs e)
		{
			// ゲーム起動中かどうか調べて変数にセット！
			int gameProcessCount = Process.GetProcessesByName("RAGNAROK").Length;
			// The second process name is counted only when the first one has no running process.
			if( gameProcessCount == 0 )
			{
				gameProcessCount = Process.GetProcessesByName("RAGNAROKURDR").Length;
			}
			// Works on transitions only. Counts 0, 1, 1, 0 over four ticks set the flag on the
			// second tick and run OnPatchClientExecOperate once, do nothing on the third and clear
			// the flag on the fourth.
			if( this.isPatchClientExecuting == true )
			{
				// 起動中（前）
				if( gameProcessCount == 0 )
				{
					// 起動中じゃない（後）になったので実行済みフラグをクリアするよ
					this.isPatchClientExecuting = false;
				}
			}
			else
			{
				// 起動中じゃない（前）
				if( gameProcessCount > 0 )
				{
					// 起動中（後）になったので実行フラグをセットするよ
					this.isPatchClientExecuting = true;

					// アプリケーション終了設定なら
					switch( this.appConfig.OnPatchClientExecOperate )
					{
					// Only these two values do anything; any other setting leaves the window
					// alone.
					case "Terminate":
						this.Close();
						break;
					case "Minimize":
						this.WindowState = FormWindowState.Minimized;
						break;
					}
				}
			}

			// クライアントウインドウ検査
			bool lastFlag = this.isGameClientExecuting;
			// The flag is reset before enumerating, so only a match found on this tick sets it
			// again. A change from true to false runs OnGameClientTerminateOperate.
			this.isGameClientExecuting = false;
			MainForm.EnumWindows(this.clientWindowEnumerator, 0);
			if( lastFlag == true )
			{
				// 前回の検査ではクライアントが起動していた
				if( this.isGameClientExecuting == false )
				{
					// 今回は起動していない。次の２パターンが考えられる
					// (1) クライアントが終了した。
					// (2) 最小化されたウインドウに対しては検索されない(>_<)
					switch( this.appConfig.OnGameClientTerminateOperate )
					{
					case "Normalize":
						// クライアントが終了した
						this.WindowState = FormWindowState.Normal;
						// Goes through the same restore path as the tray icon, so the form becomes
						// visible again, returns to its saved location and the tray icon
						// disappears.
						this.taskTrayIcon_DoubleClick(null, null);
						break;
					}
				}
			}
			else
			{
				// 前回の検査ではクライアントが起動していなかった
				// this.isGameClientExecuting == true
				// 今回は起動している。次の２パターンが考えられる
				// (1) クライアントが起動した。
				// (2) 最小化されたウインドウに対しては検索されない(>_<)
				// 特に操作はしない…
			}
		}

		// タスクトレイアイコンをクリックしたときの処理
		private void taskTrayIcon_DoubleClick(object sender, EventArgs e)
		{
			this.Visible = true;
			this.WindowState = FormWindowState.Normal;
			// Restores the last position that MainForm_LocationChanged recorded.
			this.Location = this.appConfig.MainFormLocaiton;
			this.taskTrayIcon.Visible = false;
		}

		// タスクトレイメニューを処理
		private void taskTrayMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			ToolStripItem clickItem = e.ClickedItem;
			// The texts are compared with the literals added in MainForm_Load. The login item and
			// the separator are handled elsewhere or not at all.
			if( clickItem.Text == "元のサイズに戻す" )
			{
				this.taskTrayIcon_DoubleClick(null, null);
			}
			else if( clickItem.Text == "終了" )
			{
				this.Close();
			}
		}

		private void taskTrayLoginMenuItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			ToolStripMenuItem clickMenuItem = e.ClickedItem as ToolStripMenuItem;
			if( clickMenuItem == null )
			{
				return;
			}

			// ログイン処理の実行中は何もしない
			if( clickMenuItem.Tag == null || this.loginWorker.IsBusy == true )
			{
				return;
			}

			LoginWorkerArgs workerArgs = new LoginWorkerArgs();

			// 選択されているアトラクションアカウントを取得する。
			workerArgs.TargetAttractionAccount = (AttractionAccountData)clickMenuItem.Tag;

			// そのアトラクションアカウントにひも付くガンホーアカウントを探す
			workerArgs.TargetGunghoAccount = null;
			// The owning account is found by list membership. When the lists have been rebuilt
			// since the menu was made and the tagged object is no longer in them, the click is
			// ignored.
			foreach( GunghoAccountData gunghoAccount in this.appConfig.GunghoAccounts )
			{
				if( gunghoAccount.AttractionAccounts != null &&
					gunghoAccount.AttractionAccounts.Contains(workerArgs.TargetAttractionAccount) == true )
				{
					workerArgs.TargetGunghoAccount = gunghoAccount;
					break;
				}
			}
			if( workerArgs.TargetGunghoAccount == null )
			{
				return;
			}

			// パスワード情報を入力し終わったらネットワーク処理を呼び出し
			this.StartLoginWorker(workerArgs);
		}

		private void logoutButton_Click( object sender, EventArgs e )
		{
			this.webGSComm.Logout();
			// The button is enabled only if the web object still reports a login after the call.
			this.logoutButton.Enabled = this.webGSComm.IsLoggedIn;
		}

		/// <summary>
		/// OTP認証コード入力処理。
		/// </summary>
		/// <param name="sender">イベントの発生元オブジェクト</param>
		/// <param name="e">イベントの引数。</param>
		private void webGSComm_OTPAuth(object sender, OTPAuthEventArgs e)
		{
			// Invoke blocks the worker until the dialog closes, so e.OTP is set before the web
			// object goes on; cancelling leaves e.OTP as it was.
			if( this.InvokeRequired == true )
			{
				object[] param = { sender, e };
				this.Invoke(new OTPAuthDelegate(this.webGSComm_OTPAuth), param);
			}
			else
			{
				using( OtpInputForm otpInputForm = new OtpInputForm() )
				{
					otpInputForm.TopMost = true;
					if( otpInputForm.ShowDialog() == DialogResult.OK )
					{
						e.OTP = otpInputForm.Otp;
					}
				}
			}
		}

		/// <summary>
		/// 画像認証コード入力処理。
		/// </summary>
		/// <param name="sender">イベントの発生元オブジェクト</param>
		/// <param name="e">イベントの引数。</param>
		private void webGSComm_ImageAuth(object sender, ImageAuthEventArgs e)
		{
			if( this.InvokeRequired == true )
			{
				object[] param = { sender, e };
				this.Invoke(new ImageAuthDelegate(this.webGSComm_ImageAuth), param);
			}
			else
			{
				using(ImageAuthInputForm form = new ImageAuthInputForm())
				{
					// The checkbox starts from e.SaveAuthState, and the text and the checkbox are
					// written back to e only when the dialog returns OK.
					form.CaptchaImage = e.CaptchaImage;
					form.SaveCookie = e.SaveAuthState;
					if(form.ShowDialog() == DialogResult.OK)
					{
						e.CaptchaText = form.CaptchaText;
						e.SaveAuthState = form.SaveCookie;
					}
				}
			}
		}

		/// <summary>
		/// アイディーロック認証コード入力処理。
		/// </summary>
		/// <param name="sender">イベントの発生元オブジェクト</param>
		/// <param name="e">イベントの引数。</param>
		private void webGSComm_IDLockAuth(object sender, IDLockAuthEventArgs e)
		{
			// Same pattern as the OTP prompt: the worker waits, and e.AuthCode is set only when
			// the dialog returns OK.
			if( this.InvokeRequired == true )
			{
				object[] param = { sender, e };
				this.Invoke(new IDLockAuthDelegate(this.webGSComm_IDLockAuth), param);
			}
			else
			{
				using( IDLockAuthCodeInputForm idLockInputForm = new IDLockAuthCodeInputForm() )
				{
					idLockInputForm.TopMost = true;
					if( idLockInputForm.ShowDialog() == DialogResult.OK )
					{
						e.AuthCode = idLockInputForm.AuthCode;
					}
				}
			}
		}

		// IVR認証振り込み電話番号入力イベントハンドラ。
		private void webGSComm_IVRAuthConfirm(object sender, IVRAuthConfirmEventArgs e)
		{
			if( this.InvokeRequired == true )
			{
				object[] param = { sender, e };
				this.Invoke(new IVRAuthConfirmDelegate(this.webGSComm_IVRAuthConfirm), param);
			}
			else
			{
				// The code is kept for the calling dialog that webGSComm_IVRAuthBeginCall opens;
				// anything but OK cancels the process.
				this.ivrAuthCode = e.AuthCode;
				using(IVRAuthConfirmForm ivrAuthConfirmForm = new IVRAuthConfirmForm())
				{
					ivrAuthConfirmForm.AuthCode = e.AuthCode;
					if(ivrAuthConfirmForm.ShowDialog() != DialogResult.OK)
					{
						e.Cancel = true;
					}
				}
			}
		}

		// IVR認証振り込み開始イベントハンドラ。
		private void webGSComm_IVRAuthBeginCall(object sender, EventArgs e)
		{
			if(this.InvokeRequired == true)
			{
				object[ ] param = { sender, e };
				this.Invoke(new IVRAuthCallDelegate(this.webGSComm_IVRAuthBeginCall), param);
			}
			else
			{
				// Any calling dialog still open is disposed first. The new one is modeless and
				// owned by this form, and it shows "(不明)" when no code has been kept.
				if(this.ivrAuthCalling != null && this.ivrAuthCalling.IsDisposed == false)
				{
					this.ivrAuthCalling.Dispose();
				}
				this.ivrAuthCalling = new IVRAuthCallingForm();
				this.ivrAuthCalling.Owner = this;
				this.ivrAuthCalling.AuthCode = (this.ivrAuthCode == null)? "(不明)": this.ivrAuthCode;
				this.ivrAuthCalling.Show();
			}
		}

		// IVR認証振り込み終了イベントハンドラ。
		private void webGSComm_IVRAuthEndCall(object sender, EventArgs e)
		{
			if(this.InvokeRequired == true)
			{
				object[ ] param = { sender, e };
				this.Invoke(new IVRAuthCallDelegate(this.webGSComm_IVRAuthEndCall), param);
			}
			else
			{
				// Clears the kept code and closes and disposes the calling dialog that
				// webGSComm_IVRAuthBeginCall opened.
				this.ivrAuthCode = null;
				this.ivrAuthCalling.Close();
				this.ivrAuthCalling.Dispose();
				this.ivrAuthCalling = null;
			}
		}

		private void versionLabel_MouseClick(object sender, MouseEventArgs e)
		{
		}

		/// <summary>
		/// EnumWindows calls the callback once for each top-level window and stops when the
		/// callback returns 0.
		/// </summary>
		[DllImport("user32", EntryPoint="EnumWindows")]
		private static extern int EnumWindows(EnumerateWindowsCallback lpEnumFunc, int lParam);
		/// <summary>
		/// GetWindowText returns the number of characters copied, or 0 when the window has no
		/// title; CharSet.Auto selects the wide-character export on Windows NT systems.
		/// </summary>
		[DllImport("user32", CharSet=CharSet.Auto, EntryPoint="GetWindowText")]
		private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);
		/// <summary>
		/// Returns nonzero for a visible window.
		/// </summary>
		[DllImport("user32", EntryPoint = "IsWindowVisible")]
		private static extern int IsWindowVisible(IntPtr hWnd);
	}
}
