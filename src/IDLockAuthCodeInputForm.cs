using System;
using System.Windows.Forms;

namespace TorraTo.ROWebLogin
{
	/// <summary>
	/// IDロック解除の認証コードを入力するFormオブジェクトです
	/// </summary>
	public class IDLockAuthCodeInputForm : Form
	{
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.TextBox authCodeTextBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		/// <summary>
		/// 認証コードを入力するFormオブジェクトを初期化します
		/// </summary>
		public IDLockAuthCodeInputForm()
		{
			this.InitializeComponent();
		}

		#region Windows フォーム デザイナで生成されたコード

		private void InitializeComponent()
		{
			this.messageLabel = new System.Windows.Forms.Label();
			this.authCodeTextBox = new System.Windows.Forms.TextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// messageLabel
			// 
			this.messageLabel.AutoSize = true;
			this.messageLabel.Location = new System.Drawing.Point(12, 12);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Text = "登録メールアドレスに届いた認証コードを入力してください";
			// 
			// authCodeTextBox
			// 
			this.authCodeTextBox.Location = new System.Drawing.Point(14, 34);
			this.authCodeTextBox.Name = "authCodeTextBox";
			this.authCodeTextBox.Size = new System.Drawing.Size(236, 19);
			this.authCodeTextBox.TabIndex = 0;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(94, 64);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(175, 64);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "キャンセル";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// IDLockAuthCodeInputForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(264, 99);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.authCodeTextBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "IDLockAuthCodeInputForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "IDロック認証";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		/// <summary>
		/// 入力された認証コードを取得します
		/// </summary>
		public string AuthCode
		{
			get { return this.authCodeTextBox.Text; }
		}
	}
}
