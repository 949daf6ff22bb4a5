/*
 * Dialog that collects an account ID, a password and two option flags, and hands them back through
 * properties. The caller fills Id, Password and IsOtpEnable before showing it, then reads all four
 * values after it closes. OK and Cancel close it through their DialogResult, and Enter or Esc
 * trigger those buttons.
 */
using System;
using System.Windows.Forms;

namespace TorraTo.ROWebLogin
{
	/// <summary>
	/// ガンホーIDとパスワードを入力するFormオブジェクトです
	/// </summary>
	public class AddIdForm : Form
	{
		private System.Windows.Forms.Label idLabel;
		private System.Windows.Forms.TextBox idTextBox;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.CheckBox savePasswordCheckBox;
		private System.Windows.Forms.CheckBox otpCheckBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		/// <summary>
		/// ガンホーIDとパスワードを入力するFormオブジェクトを初期化します
		/// </summary>
		public AddIdForm()
		{
			this.InitializeComponent();
		}

		#region Windows フォーム デザイナで生成されたコード

		private void InitializeComponent()
		{
			this.idLabel = new System.Windows.Forms.Label();
			this.idTextBox = new System.Windows.Forms.TextBox();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.savePasswordCheckBox = new System.Windows.Forms.CheckBox();
			this.otpCheckBox = new System.Windows.Forms.CheckBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// idLabel
			// 
			this.idLabel.AutoSize = true;
			this.idLabel.Location = new System.Drawing.Point(12, 15);
			this.idLabel.Name = "idLabel";
			this.idLabel.Text = "ガンホーID";
			// 
			// idTextBox
			// 
			this.idTextBox.Location = new System.Drawing.Point(90, 12);
			this.idTextBox.Name = "idTextBox";
			this.idTextBox.Size = new System.Drawing.Size(160, 19);
			this.idTextBox.TabIndex = 0;
			// 
			// passwordLabel
			// 
			this.passwordLabel.AutoSize = true;
			this.passwordLabel.Location = new System.Drawing.Point(12, 40);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Text = "パスワード";
			// 
			// passwordTextBox
			// 
			this.passwordTextBox.Location = new System.Drawing.Point(90, 37);
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.PasswordChar = '*';
			this.passwordTextBox.Size = new System.Drawing.Size(160, 19);
			this.passwordTextBox.TabIndex = 1;
			// 
			// savePasswordCheckBox
			// 
			this.savePasswordCheckBox.AutoSize = true;
			this.savePasswordCheckBox.Checked = true;
			this.savePasswordCheckBox.Location = new System.Drawing.Point(14, 64);
			this.savePasswordCheckBox.Name = "savePasswordCheckBox";
			this.savePasswordCheckBox.TabIndex = 2;
			this.savePasswordCheckBox.Text = "パスワードを保存する";
			this.savePasswordCheckBox.UseVisualStyleBackColor = true;
			// 
			// otpCheckBox
			// 
			this.otpCheckBox.AutoSize = true;
			this.otpCheckBox.Location = new System.Drawing.Point(14, 86);
			this.otpCheckBox.Name = "otpCheckBox";
			this.otpCheckBox.TabIndex = 3;
			this.otpCheckBox.Text = "ワンタイムパスワードを使用する";
			this.otpCheckBox.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(94, 112);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 4;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(175, 112);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 5;
			this.cancelButton.Text = "キャンセル";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// AddIdForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(264, 147);
			this.Controls.Add(this.idLabel);
			this.Controls.Add(this.idTextBox);
			this.Controls.Add(this.passwordLabel);
			this.Controls.Add(this.passwordTextBox);
			this.Controls.Add(this.savePasswordCheckBox);
			this.Controls.Add(this.otpCheckBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddIdForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "ガンホーIDの入力";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		/// <summary>
		/// ガンホーIDを取得または設定します。設定済みのIDは変更できません
		/// </summary>
		public string Id
		{
			get { return this.idTextBox.Text; }
			set
			{
				this.idTextBox.Text = value;
				// A non-empty ID locks the box, so an existing entry keeps its ID while the
				// password and flags stay editable; null or an empty string leaves the box
				// editable.
				this.idTextBox.ReadOnly = !string.IsNullOrEmpty(value);
			}
		}

		/// <summary>
		/// パスワードを取得または設定します
		/// </summary>
		public string Password
		{
			get { return this.passwordTextBox.Text; }
			set { this.passwordTextBox.Text = value; }
		}

		/// <summary>
		/// パスワードを保存するか否かを取得します
		/// </summary>
		public bool SavePassword
		{
			get { return this.savePasswordCheckBox.Checked; }
		}

		/// <summary>
		/// ワンタイムパスワードを使用するか否かを取得または設定します
		/// </summary>
		public bool IsOtpEnable
		{
			get { return this.otpCheckBox.Checked; }
			set { this.otpCheckBox.Checked = value; }
		}
	}
}
