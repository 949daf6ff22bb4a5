/*
 * Small window whose only content is a WebBrowser filling the client area; the field is public so
 * the caller loads pages into it and handles its events.
 */
using System;
using System.Windows.Forms;

namespace TorraTo.ROWebLogin
{
	/// <summary>
	/// LoadPrgAxによるクライアント起動のためのWebBrowserを表示するFormオブジェクトです
	/// </summary>
	public class BrowserForm : Form
	{
		/// <summary>
		/// LoadPrgAxを読み込むWebBrowserです
		/// </summary>
		public System.Windows.Forms.WebBrowser webBrowser1;

		/// <summary>
		/// WebBrowserを表示するFormオブジェクトを初期化します
		/// </summary>
		public BrowserForm()
		{
			this.InitializeComponent();
		}

		#region Windows フォーム デザイナで生成されたコード

		private void InitializeComponent()
		{
			this.webBrowser1 = new System.Windows.Forms.WebBrowser();
			this.SuspendLayout();
			// 
			// webBrowser1
			// 
			this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webBrowser1.Name = "webBrowser1";
			// 
			// BrowserForm
			// 
			this.ClientSize = new System.Drawing.Size(240, 60);
			this.Controls.Add(this.webBrowser1);
			this.Name = "BrowserForm";
			this.Text = "ROWebLogin";
			this.ResumeLayout(false);
		}

		#endregion
	}
}
