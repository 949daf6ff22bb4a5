/*
 * Base for one-line prompt dialogs. Subclasses pass a title, a message and a masking flag to the
 * protected constructor and expose InputText under their own property name. OK and Cancel close it
 * through their DialogResult.
 */
using System;
using System.Windows.Forms;

namespace TorraTo.ROWebLogin
{
	/// <summary>
	/// 1行の文字列を入力するFormオブジェクトの基底クラスです
	/// </summary>
	public class TextInputForm : Form
	{
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.TextBox inputTextBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		/// <summary>
		/// 1行の文字列を入力するFormオブジェクトを初期化します
		/// </summary>
		/// <param name="title">タイトルです</param>
		/// <param name="message">入力を求めるメッセージです</param>
		/// <param name="isSecret">入力を伏せ字にするか否かです</param>
		protected TextInputForm(string title, string message, bool isSecret)
		{
			this.InitializeComponent();
			// These assignments follow InitializeComponent because the controls they set do not
			// exist before it runs.
			this.Text = title;
			this.messageLabel.Text = message;
			this.inputTextBox.UseSystemPasswordChar = isSecret;
		}

		#region Windows フォーム デザイナで生成されたコード

		private void InitializeComponent()
		{
			this.messageLabel = new System.Windows.Forms.Label();
			this.inputTextBox = new System.Windows.Forms.TextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// messageLabel
			// 
			this.messageLabel.AutoSize = true;
			this.messageLabel.Location = new System.Drawing.Point(12, 12);
			this.messageLabel.Name = "messageLabel";
			// 
			// inputTextBox
			// 
			this.inputTextBox.Location = new System.Drawing.Point(14, 34);
			this.inputTextBox.Name = "inputTextBox";
			this.inputTextBox.Size = new System.Drawing.Size(316, 19);
			this.inputTextBox.TabIndex = 0;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(174, 64);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(255, 64);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "キャンセル";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// PassPhraseInputForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(344, 99);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.inputTextBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TextInputForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		/// <summary>
		/// 入力された文字列を取得します
		/// </summary>
		protected string InputText
		{
			get { return this.inputTextBox.Text; }
		}
	}
}
