/*
 * Confirmation dialog that shows an authentication code in large type and asks whether to place
 * the call. The caller sets AuthCode before showing it; the call button returns OK, and Cancel or
 * Esc returns Cancel.
 */
using System;
using System.Windows.Forms;

namespace TorraTo.ROWebLogin
{
	/// <summary>
	/// IVR認証の認証コードを表示して発信の確認を行うFormオブジェクトです
	/// </summary>
	public class IVRAuthConfirmForm : Form
	{
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.Label authCodeLabel;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		/// <summary>
		/// IVR認証の確認を行うFormオブジェクトを初期化します
		/// </summary>
		public IVRAuthConfirmForm()
		{
			this.InitializeComponent();
		}

		#region Windows フォーム デザイナで生成されたコード

		private void InitializeComponent()
		{
			this.messageLabel = new System.Windows.Forms.Label();
			this.authCodeLabel = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// messageLabel
			// 
			this.messageLabel.Location = new System.Drawing.Point(12, 12);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(240, 36);
			this.messageLabel.Text = "電話による認証を行います。\r\n発信後、次の認証コードを入力してください。";
			// 
			// authCodeLabel
			// 
			this.authCodeLabel.Font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont.FontFamily, 18F);
			this.authCodeLabel.Location = new System.Drawing.Point(12, 50);
			this.authCodeLabel.Name = "authCodeLabel";
			this.authCodeLabel.Size = new System.Drawing.Size(240, 32);
			this.authCodeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(94, 92);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 0;
			this.okButton.Text = "発信";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(175, 92);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 1;
			this.cancelButton.Text = "キャンセル";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// IVRAuthConfirmForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(264, 127);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.authCodeLabel);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "IVRAuthConfirmForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "電話認証";
			this.ResumeLayout(false);
		}

		#endregion

		/// <summary>
		/// 表示する認証コードを取得または設定します
		/// </summary>
		public string AuthCode
		{
			get { return this.authCodeLabel.Text; }
			set { this.authCodeLabel.Text = value; }
		}
	}
}
