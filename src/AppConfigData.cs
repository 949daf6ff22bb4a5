/*
 * Stores the app's settings (the account list, main window position and size, several flags, and
 * command and path strings) and saves or loads them as XML files named after the running
 * executable. The plain path writes and reads the object directly with XmlSerializer. The
 * encrypted path sends that same XML through a DES CryptoStream whose provider
 * CryptoUtil.CreateProvider builds from a caller-supplied key. A file written with
 * CryptoFileSerialize can only be read back by CryptoFileDeserialize with the same key string.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using System.Xml.Serialization;

namespace TorraTo.ROWebLogin
{
	/// <summary>
	/// ぐんほアカウント情報などを保持するクラスです
	/// </summary>
	public class AppConfigData
	{
		/// <summary>
		///  保有しているぐんほアカウントのデータです
		/// </summary>
		public List<GunghoAccountData> GunghoAccounts { get; set; }

		/// <summary>
		/// ROWebLoginの左上隅座標です
		/// </summary>
		public System.Drawing.Point MainFormLocaiton { get; set; }

		/// <summary>
		/// ROWebLoginの大きさです
		/// </summary>
		public System.Drawing.Size MainFormSize { get; set; }

		/// <summary>
		/// ここ最近に利用したユドル専用か否かです
		/// </summary>
		public bool IsUrdrWorld { get; set; }

		/// <summary>
		/// アカウントパスワード情報を暗号化保存するか否かです
		/// </summary>
		public bool IsConfigCrypto { get; set; }

		/// <summary>
		/// ＲＯクライアントのメモ帳を書き換えた際に実行するコマンドです
		/// </summary>
		public string OnPatchClientExecOperate { get; set; }

		/// <summary>
		/// ROクライアントが終了した際に実行するコマンドです
		/// </summary>
		public string OnGameClientTerminateOperate { get; set; }

		/// <summary>
		/// 管理者権限でゲームクライアントを起動するか否かのデフォルトです
		/// </summary>
		public bool IsAutoAdminExec { get; set; }

		/// <summary>
		/// クライアント記録には無い明示的なパスからのゲーム起動を許可します
		/// </summary>
		public string ExplicitRagPath { get; set; }

		/// <summary>
		/// ログイン時にWebBrowserのCookieを全て削除するか否かです
		/// </summary>
		public bool IsAutoLogoutExec { get; set; }

		/// <summary>
		/// XmlSerializer needs this public parameterless constructor, and deserialization starts
		/// from these values, so any element missing from a saved file keeps its default here, such
		/// as IsAutoAdminExec staying true and GunghoAccounts staying null.
		/// </summary>
		public AppConfigData()
		{
			// Callers reading an old or empty config must be ready for a null account list, not an
			// empty one.
			this.GunghoAccounts = null;
			this.MainFormLocaiton = new System.Drawing.Point();
			this.MainFormSize = new System.Drawing.Size();
			this.IsUrdrWorld = false;
			this.IsConfigCrypto = false;
			this.OnPatchClientExecOperate = null;
			this.OnGameClientTerminateOperate = null;
			this.IsAutoAdminExec = true;
			this.ExplicitRagPath = null;
			this.IsAutoLogoutExec = false;
		}

		private static string GetBaseFileName()
		{
			string exeFileName = System.Reflection.Assembly.GetExecutingAssembly().Location;

			// Only the text after the last dot is cut, so a Location ending in ROWebLogin.exe
			// gives a base ending in ROWebLogin, which becomes the .xml or .dat name.
			int index = exeFileName.LastIndexOf('.');
			// LastIndexOf returns -1 when there is no dot and 0 when the path starts with one, and
			// both would leave no usable base name.
			if (index <= 0)
			{
				throw new Exception("実行ファイル名が正しく取得できませんでした");
			}
			return exeFileName.Substring(0, index);
		}

		private void XmlSerialize(Stream stream)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(AppConfigData));
			serializer.Serialize(stream, this);
		}

		private static AppConfigData XmlDeserialize(Stream stream)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(AppConfigData));
			return (AppConfigData)serializer.Deserialize(stream);
		}

		/// <summary>
		/// AppConfigDataをXMLファイルにシリアライズします
		/// </summary>
		public void XmlFileSerialize()
		{
			this.XmlFileSerialize(GetBaseFileName() + ".xml");
		}

		/// <summary>
		/// AppConfigDataをXMLファイルにシリアライズします
		/// </summary>
		/// <param name="fileName">ファイル名です</param>
		public void XmlFileSerialize(string fileName)
		{
			// FileMode.Create truncates an existing file, so a serialization failure partway
			// through can leave an incomplete config on disk.
			using (Stream stream = new FileStream(fileName, FileMode.Create))
			{
				this.XmlSerialize(stream);
			}
		}

		/// <summary>
		/// XMLファイルをデシリアライズしてAppConfigDataのインスタンス生成します
		/// </summary>
		/// <returns>XMLファイルをデシリアライズして生成したAppConfigDataのインスタンスです</returns>
		public static AppConfigData XmlFileDeserialize()
		{
			return XmlFileDeserialize(GetBaseFileName() + ".xml");
		}

		/// <summary>
		/// XMLファイルをデシリアライズしてAppConfigDataのインスタンス生成します
		/// </summary>
		/// <param name="fileName">ファイル名です</param>
		/// <returns>XMLファイルをデシリアライズして生成したAppConfigDataのインスタンスです</returns>
		public static AppConfigData XmlFileDeserialize(string fileName)
		{
			// FileMode.Open throws when the file does not exist, so a first run without a saved
			// config surfaces as an exception that callers must handle.
			using (Stream stream = new FileStream(fileName, FileMode.Open))
			{
				return XmlDeserialize(stream);
			}
		}

		/// <summary>
		/// Nesting matters: the CryptoStream is disposed before the encryptor, and that disposal
		/// writes the final padded block, so the file would be incomplete if the encryptor went
		/// first.
		/// </summary>
		private void CryptoSerialize(Stream stream, string key)
		{
			DESCryptoServiceProvider provider = CryptoUtil.CreateProvider(key);
			using (ICryptoTransform encryptor = provider.CreateEncryptor())
			{
				using (CryptoStream outStream = new CryptoStream(stream, encryptor, CryptoStreamMode.Write))
				{
					this.XmlSerialize(outStream);
				}
			}
		}

		/// <summary>
		/// 暗号化ストリームをデシリアライズしてAppConfigDataのインスタンス生成します
		/// </summary>
		/// <param name="stream">暗号化済みの文字列ストリーム</param>
		/// <param name="key">ストリームの暗号化に利用したキー</param>
		/// <returns>暗号化ストリームをデシリアライズして生成したAppConfigDataのインスタンスです</returns>
		public static AppConfigData CryptoDeserialize(Stream stream, string key)
		{
			// The provider is rebuilt from the key string, so decryption yields readable XML only
			// when this key matches the one given to CryptoSerialize.
			DESCryptoServiceProvider provider = CryptoUtil.CreateProvider(key);
			using (ICryptoTransform decryptor = provider.CreateDecryptor())
			{
				using (CryptoStream inStream = new CryptoStream(stream, decryptor, CryptoStreamMode.Read))
				{
					// Deserialize reads the whole stream before the using blocks dispose the
					// decryptor and CryptoStream, so returning from inside them is safe.
					return XmlDeserialize(inStream);
				}
			}
		}

		/// <summary>
		/// AppConfigDataを暗号化ファイルにシリアライズします
		/// </summary>
		/// <param name="key">暗号化キー</param>
		public void CryptoFileSerialize(string key)
		{
			// Encrypted settings go to a .dat file beside the executable, separate from the plain
			// .xml file, so the two formats never overwrite each other.
			this.CryptoFileSerialize(GetBaseFileName() + ".dat", key);
		}

		/// <summary>
		/// AppConfigDataを暗号化ファイルにシリアライズします
		/// </summary>
		/// <param name="fileName">ファイル名です</param>
		/// <param name="key">暗号化キー</param>
		public void CryptoFileSerialize(string fileName, string key)
		{
			using (Stream stream = new FileStream(fileName, FileMode.Create))
			{
				this.CryptoSerialize(stream, key);
			}
		}

		/// <summary>
		/// 暗号化ファイルをデシリアライズしてAppConfigDataのインスタンス生成します
		/// </summary>
		/// <param name="key">暗号キーです</param>
		/// <returns>暗号化ファイルをデシリアライズして生成したAppConfigDataのインスタンスです</returns>
		public static AppConfigData CryptoFileDeserialize(string key)
		{
			return CryptoFileDeserialize(GetBaseFileName() + ".dat", key);
		}

		/// <summary>
		/// 暗号化ファイルをデシリアライズしてAppConfigDataのインスタンス生成します
		/// </summary>
		/// <param name="fileName">ファイル名です</param>
		/// <param name="key">暗号キーです</param>
		/// <returns>暗号化ファイルをデシリアライズして生成したAppConfigDataのインスタンスです</returns>
		public static AppConfigData CryptoFileDeserialize(string fileName, string key)
		{
			using (Stream stream = new FileStream(fileName, FileMode.Open))
			{
				return CryptoDeserialize(stream, key);
			}
		}
	}
}
