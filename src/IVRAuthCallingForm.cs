/*
 * Status window that shows a code in large type while a phone call is under way. It has no control
 * box or buttons, so the user cannot close it; the caller sets AuthCode and closes it.
 */
using System;
using System.Windows.Forms;

namespace TorraTo.ROWebLogin
{
	/// <summary>
	/// IVR認証の発信中に認証コードを表示するFormオブジェクトです
	/// </summary>
	public class IVRAuthCallingForm : Form
	{
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.Label authCodeLabel;

		/// <summary>
		/// IVR認証の発信中を表示するFormオブジェクトを初期化します
		/// </summary>
		public IVRAuthCallingForm()
		{
			this.InitializeComponent();
		}

		#region Windows フォーム デザイナで生成されたコード

		private void InitializeComponent()
		{
			this.messageLabel = new System.Windows.Forms.Label();
			this.authCodeLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// messageLabel
			// 
			this.messageLabel.Location = new System.Drawing.Point(12, 12);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(240, 36);
			this.messageLabel.Text = "発信中です。電話の案内に従って\r\n次の認証コードを入力してください。";
			// 
			// authCodeLabel
			// 
			this.authCodeLabel.Font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont.FontFamily, 18F);
			this.authCodeLabel.Location = new System.Drawing.Point(12, 50);
			this.authCodeLabel.Name = "authCodeLabel";
			this.authCodeLabel.Size = new System.Drawing.Size(240, 32);
			this.authCodeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// IVRAuthCallingForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(264, 94);
			this.ControlBox = false;
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.authCodeLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "IVRAuthCallingForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "電話認証 発信中";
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
