/*
 * Dialog that shows a captcha image and collects the typed text plus a flag for keeping the
 * result. The caller sets CaptchaImage, and optionally SaveCookie, before showing it, then reads
 * CaptchaText and SaveCookie once it returns OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TorraTo.ROWebLogin
{
	/// <summary>
	/// 画像認証の文字を入力するFormオブジェクトです
	/// </summary>
	public class ImageAuthInputForm : Form
	{
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.PictureBox captchaPictureBox;
		private System.Windows.Forms.TextBox captchaTextBox;
		private System.Windows.Forms.CheckBox saveCookieCheckBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		/// <summary>
		/// 画像認証の文字を入力するFormオブジェクトを初期化します
		/// </summary>
		public ImageAuthInputForm()
		{
			this.InitializeComponent();
		}

		#region Windows フォーム デザイナで生成されたコード

		private void InitializeComponent()
		{
			this.messageLabel = new System.Windows.Forms.Label();
			this.captchaPictureBox = new System.Windows.Forms.PictureBox();
			this.captchaTextBox = new System.Windows.Forms.TextBox();
			this.saveCookieCheckBox = new System.Windows.Forms.CheckBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.captchaPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// messageLabel
			// 
			this.messageLabel.AutoSize = true;
			this.messageLabel.Location = new System.Drawing.Point(12, 12);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Text = "画像に表示されている文字を入力してください";
			// 
			// captchaPictureBox
			// 
			this.captchaPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.captchaPictureBox.Location = new System.Drawing.Point(14, 32);
			this.captchaPictureBox.Name = "captchaPictureBox";
			this.captchaPictureBox.Size = new System.Drawing.Size(236, 60);
			this.captchaPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			// 
			// captchaTextBox
			// 
			this.captchaTextBox.Location = new System.Drawing.Point(14, 100);
			this.captchaTextBox.Name = "captchaTextBox";
			this.captchaTextBox.Size = new System.Drawing.Size(236, 19);
			this.captchaTextBox.TabIndex = 0;
			// 
			// saveCookieCheckBox
			// 
			this.saveCookieCheckBox.AutoSize = true;
			this.saveCookieCheckBox.Location = new System.Drawing.Point(14, 126);
			this.saveCookieCheckBox.Name = "saveCookieCheckBox";
			this.saveCookieCheckBox.TabIndex = 1;
			this.saveCookieCheckBox.Text = "次回から画像認証を省略する";
			this.saveCookieCheckBox.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(94, 152);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 2;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(175, 152);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "キャンセル";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// ImageAuthInputForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(264, 187);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.captchaPictureBox);
			this.Controls.Add(this.captchaTextBox);
			this.Controls.Add(this.saveCookieCheckBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ImageAuthInputForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "画像認証";
			((System.ComponentModel.ISupportInitialize)(this.captchaPictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		/// <summary>
		/// 表示する認証画像を取得または設定します
		/// </summary>
		public Image CaptchaImage
		{
			get { return this.captchaPictureBox.Image; }
			// The picture box zooms the image to fit 236 by 60 while keeping its aspect ratio, so
			// any image size is accepted.
			set { this.captchaPictureBox.Image = value; }
		}

		/// <summary>
		/// 入力された認証文字を取得します
		/// </summary>
		public string CaptchaText
		{
			get { return this.captchaTextBox.Text; }
		}

		/// <summary>
		/// 認証状態を保存するか否かを取得または設定します
		/// </summary>
		public bool SaveCookie
		{
			get { return this.saveCookieCheckBox.Checked; }
			set { this.saveCookieCheckBox.Checked = value; }
		}
	}
}
