/*
 * Settings dialog that edits an AppConfigData instance in place. The caller sets CryptoPassPhrase
 * first and then AppConfig, whose setter copies every value into the controls. OK validates the
 * input and writes the controls back into that same instance, while Cancel closes without touching
 * it. Two string tables translate between combo-box positions and the operation names stored in
 * the settings.
 */
using System;
using System.Windows.Forms;

namespace TorraTo.ROWebLogin
{
	/// <summary>
	/// アプリケーションの設定を変更するFormオブジェクトです
	/// </summary>
	public class ConfigForm : Form
	{
		/// <summary>
		/// クライアント起動時の操作。patchClientComboBoxの項目順です。
		/// </summary>
		private static readonly string[] PatchClientExecOperates = { null, "Terminate", "Minimize" };
		/// <summary>
		/// クライアント終了時の操作。gameClientComboBoxの項目順です。
		/// </summary>
		private static readonly string[] GameClientTerminateOperates = { null, "Normalize" };

		private System.Windows.Forms.CheckBox cryptoCheckBox;
		private System.Windows.Forms.Label passPhraseLabel;
		private System.Windows.Forms.TextBox passPhraseTextBox;
		private System.Windows.Forms.Label patchClientLabel;
		private System.Windows.Forms.ComboBox patchClientComboBox;
		private System.Windows.Forms.Label gameClientLabel;
		private System.Windows.Forms.ComboBox gameClientComboBox;
		private System.Windows.Forms.CheckBox autoAdminCheckBox;
		private System.Windows.Forms.Label ragPathLabel;
		private System.Windows.Forms.TextBox ragPathTextBox;
		private System.Windows.Forms.Button ragPathButton;
		private System.Windows.Forms.CheckBox autoLogoutCheckBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;

		/// <summary>
		/// 編集対象の設定情報。
		/// </summary>
		private AppConfigData appConfig;

		/// <summary>
		/// アプリケーションの設定を変更するFormオブジェクトを初期化します
		/// </summary>
		public ConfigForm()
		{
			this.InitializeComponent();
		}

		#region Windows フォーム デザイナで生成されたコード

		private void InitializeComponent()
		{
			this.cryptoCheckBox = new System.Windows.Forms.CheckBox();
			this.passPhraseLabel = new System.Windows.Forms.Label();
			this.passPhraseTextBox = new System.Windows.Forms.TextBox();
			this.patchClientLabel = new System.Windows.Forms.Label();
			this.patchClientComboBox = new System.Windows.Forms.ComboBox();
			this.gameClientLabel = new System.Windows.Forms.Label();
			this.gameClientComboBox = new System.Windows.Forms.ComboBox();
			this.autoAdminCheckBox = new System.Windows.Forms.CheckBox();
			this.ragPathLabel = new System.Windows.Forms.Label();
			this.ragPathTextBox = new System.Windows.Forms.TextBox();
			this.ragPathButton = new System.Windows.Forms.Button();
			this.autoLogoutCheckBox = new System.Windows.Forms.CheckBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.SuspendLayout();
			// 
			// cryptoCheckBox
			// 
			this.cryptoCheckBox.AutoSize = true;
			this.cryptoCheckBox.Location = new System.Drawing.Point(14, 12);
			this.cryptoCheckBox.Name = "cryptoCheckBox";
			this.cryptoCheckBox.TabIndex = 0;
			this.cryptoCheckBox.Text = "設定ファイルを暗号化する";
			this.cryptoCheckBox.UseVisualStyleBackColor = true;
			this.cryptoCheckBox.CheckedChanged += new System.EventHandler(this.cryptoCheckBox_CheckedChanged);
			// 
			// passPhraseLabel
			// 
			this.passPhraseLabel.AutoSize = true;
			this.passPhraseLabel.Location = new System.Drawing.Point(30, 38);
			this.passPhraseLabel.Name = "passPhraseLabel";
			this.passPhraseLabel.Text = "パスフレーズ";
			// 
			// passPhraseTextBox
			// 
			this.passPhraseTextBox.Location = new System.Drawing.Point(130, 35);
			this.passPhraseTextBox.Name = "passPhraseTextBox";
			this.passPhraseTextBox.PasswordChar = '*';
			this.passPhraseTextBox.Size = new System.Drawing.Size(200, 19);
			this.passPhraseTextBox.TabIndex = 1;
			// 
			// patchClientLabel
			// 
			this.patchClientLabel.AutoSize = true;
			this.patchClientLabel.Location = new System.Drawing.Point(12, 68);
			this.patchClientLabel.Name = "patchClientLabel";
			this.patchClientLabel.Text = "クライアント起動時";
			// 
			// patchClientComboBox
			// 
			this.patchClientComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.patchClientComboBox.Items.AddRange(new object[] {
				"何もしない",
				"ROWebLoginを終了する",
				"ROWebLoginを最小化する"});
			this.patchClientComboBox.Location = new System.Drawing.Point(130, 65);
			this.patchClientComboBox.Name = "patchClientComboBox";
			this.patchClientComboBox.Size = new System.Drawing.Size(200, 20);
			this.patchClientComboBox.TabIndex = 2;
			// 
			// gameClientLabel
			// 
			this.gameClientLabel.AutoSize = true;
			this.gameClientLabel.Location = new System.Drawing.Point(12, 96);
			this.gameClientLabel.Name = "gameClientLabel";
			this.gameClientLabel.Text = "クライアント終了時";
			// 
			// gameClientComboBox
			// 
			this.gameClientComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.gameClientComboBox.Items.AddRange(new object[] {
				"何もしない",
				"ROWebLoginを元のサイズに戻す"});
			this.gameClientComboBox.Location = new System.Drawing.Point(130, 93);
			this.gameClientComboBox.Name = "gameClientComboBox";
			this.gameClientComboBox.Size = new System.Drawing.Size(200, 20);
			this.gameClientComboBox.TabIndex = 3;
			// 
			// autoAdminCheckBox
			// 
			this.autoAdminCheckBox.AutoSize = true;
			this.autoAdminCheckBox.Location = new System.Drawing.Point(14, 124);
			this.autoAdminCheckBox.Name = "autoAdminCheckBox";
			this.autoAdminCheckBox.TabIndex = 4;
			this.autoAdminCheckBox.Text = "管理者権限でクライアントを起動する";
			this.autoAdminCheckBox.UseVisualStyleBackColor = true;
			// 
			// ragPathLabel
			// 
			this.ragPathLabel.AutoSize = true;
			this.ragPathLabel.Location = new System.Drawing.Point(12, 152);
			this.ragPathLabel.Name = "ragPathLabel";
			this.ragPathLabel.Text = "クライアントのフォルダ";
			// 
			// ragPathTextBox
			// 
			this.ragPathTextBox.Location = new System.Drawing.Point(130, 149);
			this.ragPathTextBox.Name = "ragPathTextBox";
			this.ragPathTextBox.Size = new System.Drawing.Size(150, 19);
			this.ragPathTextBox.TabIndex = 5;
			// 
			// ragPathButton
			// 
			this.ragPathButton.Location = new System.Drawing.Point(284, 147);
			this.ragPathButton.Name = "ragPathButton";
			this.ragPathButton.Size = new System.Drawing.Size(46, 23);
			this.ragPathButton.TabIndex = 6;
			this.ragPathButton.Text = "参照";
			this.ragPathButton.UseVisualStyleBackColor = true;
			this.ragPathButton.Click += new System.EventHandler(this.ragPathButton_Click);
			// 
			// autoLogoutCheckBox
			// 
			this.autoLogoutCheckBox.AutoSize = true;
			this.autoLogoutCheckBox.Location = new System.Drawing.Point(14, 178);
			this.autoLogoutCheckBox.Name = "autoLogoutCheckBox";
			this.autoLogoutCheckBox.TabIndex = 7;
			this.autoLogoutCheckBox.Text = "ログインのたびに自動でログアウトする";
			this.autoLogoutCheckBox.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(174, 206);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 8;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(255, 206);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 9;
			this.cancelButton.Text = "キャンセル";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// folderBrowserDialog
			// 
			this.folderBrowserDialog.Description = "RagnarokOnlineがセットアップされているフォルダを指定してください";
			this.folderBrowserDialog.ShowNewFolderButton = false;
			// 
			// ConfigForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(344, 241);
			this.Controls.Add(this.cryptoCheckBox);
			this.Controls.Add(this.passPhraseLabel);
			this.Controls.Add(this.passPhraseTextBox);
			this.Controls.Add(this.patchClientLabel);
			this.Controls.Add(this.patchClientComboBox);
			this.Controls.Add(this.gameClientLabel);
			this.Controls.Add(this.gameClientComboBox);
			this.Controls.Add(this.autoAdminCheckBox);
			this.Controls.Add(this.ragPathLabel);
			this.Controls.Add(this.ragPathTextBox);
			this.Controls.Add(this.ragPathButton);
			this.Controls.Add(this.autoLogoutCheckBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConfigForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "設定";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		/// <summary>
		/// 設定ファイル暗号化のパスフレーズを取得または設定します。OKで閉じた場合のみ入力値に変わります
		/// </summary>
		public string CryptoPassPhrase { get; set; }

		/// <summary>
		/// 編集する設定情報を取得または設定します。OKで閉じた場合にこのインスタンスへ書き戻します
		/// </summary>
		public AppConfigData AppConfig
		{
			get { return this.appConfig; }
			set
			{
				// value must not be null, because every line below dereferences it.
				this.appConfig = value;
				this.cryptoCheckBox.Checked = value.IsConfigCrypto;
				// This reads CryptoPassPhrase, so it must be assigned before AppConfig; otherwise
				// the box is filled with whatever the property held earlier.
				this.passPhraseTextBox.Text = this.CryptoPassPhrase;
				this.passPhraseTextBox.Enabled = value.IsConfigCrypto;
				// IndexOf finds null at index 0, and an unknown name yields -1, which Math.Max
				// turns into 0. For example, "Minimize" selects item 2 and an unlisted name
				// selects item 0.
				this.patchClientComboBox.SelectedIndex = Math.Max(0, Array.IndexOf(ConfigForm.PatchClientExecOperates, value.OnPatchClientExecOperate));
				this.gameClientComboBox.SelectedIndex = Math.Max(0, Array.IndexOf(ConfigForm.GameClientTerminateOperates, value.OnGameClientTerminateOperate));
				this.autoAdminCheckBox.Checked = value.IsAutoAdminExec;
				this.ragPathTextBox.Text = value.ExplicitRagPath;
				this.autoLogoutCheckBox.Checked = value.IsAutoLogoutExec;
			}
		}

		private void cryptoCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			this.passPhraseTextBox.Enabled = this.cryptoCheckBox.Checked;
		}

		private void ragPathButton_Click(object sender, EventArgs e)
		{
			this.folderBrowserDialog.SelectedPath = this.ragPathTextBox.Text;
			if( this.folderBrowserDialog.ShowDialog() == DialogResult.OK )
			{
				this.ragPathTextBox.Text = this.folderBrowserDialog.SelectedPath;
			}
		}

		/// <summary>
		/// okButton has no DialogResult of its own, so returning early keeps the dialog open for
		/// correction, and only the assignment at the end closes it.
		/// </summary>
		private void okButton_Click(object sender, EventArgs e)
		{
			// 暗号化する場合、空のパスフレーズでは終了時の保存ができないので受け付けない
			if( this.cryptoCheckBox.Checked == true && string.IsNullOrEmpty(this.passPhraseTextBox.Text) == true )
			{
				MessageBox.Show("暗号化する場合はパスフレーズを入力してください。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			this.appConfig.IsConfigCrypto = this.cryptoCheckBox.Checked;
			this.CryptoPassPhrase = this.passPhraseTextBox.Text;
			// The AppConfig setter leaves a valid index in each combo box, so these lookups stay
			// within their tables.
			this.appConfig.OnPatchClientExecOperate = ConfigForm.PatchClientExecOperates[ this.patchClientComboBox.SelectedIndex ];
			this.appConfig.OnGameClientTerminateOperate = ConfigForm.GameClientTerminateOperates[ this.gameClientComboBox.SelectedIndex ];
			this.appConfig.IsAutoAdminExec = this.autoAdminCheckBox.Checked;
			this.appConfig.ExplicitRagPath = this.ragPathTextBox.Text;
			this.appConfig.IsAutoLogoutExec = this.autoLogoutCheckBox.Checked;
			this.DialogResult = DialogResult.OK;
		}
	}
}
