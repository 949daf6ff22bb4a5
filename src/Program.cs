/*
 * Entry point that runs the main window on an STA thread, as Windows Forms requires, until that
 * window closes.
 */
using System;
using System.Windows.Forms;

namespace TorraTo.ROWebLogin
{
	/// <summary>
	/// アプリケーションの開始点を持つクラスです
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです
		/// </summary>
		/// <param name="args">最初の引数はワンショット起動するアトラクションIDです</param>
		[STAThread]
		public static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			MainForm mainForm = new MainForm();
			if( args.Length > 0 )
			{
				// Only the first argument is used; any others are ignored.
				mainForm.OneShotAccount = args[0];
			}
			Application.Run(mainForm);
		}
	}
}
