/*
 * Exception type that carries only an optional message and adds no data of its own.
 */
using System;

namespace TorraTo.ROWebLogin
{
	/// <summary>
	/// パスフレーズの入力が中止された場合にスローされる例外です
	/// </summary>
	public class PasswordRequireException : Exception
	{
		public PasswordRequireException() { }
		public PasswordRequireException(string message) : base(message) { }
	}
}
