using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorraTo.ROWebLogin.Tests
{
	/// <summary>
	/// The member-site stand-in (stubs/membersite.py) on a free port, with what it prints.
	/// </summary>
	public sealed class MemberSite : IDisposable
	{
		public static readonly string Stubs = FindStubs();
		private readonly Process process;
		private readonly List<string> lines = new List<string>();

		public MemberSite()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			ProcessStartInfo info = new ProcessStartInfo("python3", "-u \"" + Path.Combine(Stubs, "membersite.py") + "\" " + port);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			this.process = Process.Start(info);
			this.process.OutputDataReceived += (s, e) => { if( e.Data != null ) lock( this.lines ) this.lines.Add(e.Data); };
			this.process.BeginOutputReadLine();
			Environment.SetEnvironmentVariable("MEMBER_SITE_URL", "http://127.0.0.1:" + port + "/");
			this.Printed("[site] member site");
		}

		public int Mark
		{
			get { lock( this.lines ) return this.lines.Count; }
		}

		/// <summary>
		/// The last word of the newest line holding text, waiting for one printed after mark.
		/// </summary>
		public string Printed(string text, int mark = 0)
		{
			for( int i = 0; i < 200; i++ )
			{
				lock( this.lines )
				{
					string line = this.lines.Skip(mark).LastOrDefault(l => l.Contains(text));
					if( line != null )
						return line.Split(' ').Last();
				}
				Thread.Sleep(50);
			}
			throw new TimeoutException("the site printed no " + text);
		}

		public void Dispose()
		{
			this.process.Kill();
		}

		private static string FindStubs()
		{
			for( string dir = Path.GetDirectoryName(typeof(MemberSite).Assembly.Location); dir != null; dir = Path.GetDirectoryName(dir) )
			{
				if( File.Exists(Path.Combine(dir, "stubs", "membersite.py")) )
					return Path.Combine(dir, "stubs");
			}
			throw new DirectoryNotFoundException("stubs");
		}
	}

	[CollectionDefinition("site")]
	public class SiteCollection : ICollectionFixture<MemberSite>
	{
	}

	/// <summary>
	/// Drives forms as a user does: private controls by name, modal dialogs answered from a timer.
	/// </summary>
	public static class Ui
	{
		public static T Get<T>(object owner, string name)
		{
			Type type = owner.GetType();
			while( type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic) == null )
				type = type.BaseType;
			return (T)type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
		}

		public static void WaitUntil(Func<bool> done, int seconds = 30)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while( done() == false )
			{
				if( watch.Elapsed.TotalSeconds > seconds )
					throw new TimeoutException();
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		/// <summary>
		/// When a form of type T (by type name, for Mono's MessageBoxForm) shows, answer runs on it
		/// and the form is closed with result (left open with None).
		/// </summary>
		public static void Answer<T>(DialogResult result, Action<T> answer = null, string typeName = null) where T : Form
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += (s, e) =>
			{
				T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && f.DialogResult == DialogResult.None && (typeName == null || f.GetType().Name == typeName));
				if( form == null )
					return;
				timer.Dispose();
				if( answer != null )
					answer(form);
				if( result != DialogResult.None )
					form.DialogResult = result;
			};
			timer.Start();
		}

		public static void Click(Form form, string button)
		{
			Get<Button>(form, button).PerformClick();
		}
	}

	/// <summary>
	/// The settings files beside the exe, and the stand-in client's processes.
	/// </summary>
	public static class Machine
	{
		public static readonly string BaseName = Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "ROWebLogin");

		public static void ClearSettings()
		{
			File.Delete(BaseName + ".xml");
			File.Delete(BaseName + ".dat");
		}

		public static void KillClients()
		{
			foreach( Process p in Process.GetProcessesByName("Ragnarok").Concat(Process.GetProcessesByName("RagnarokUrdr")) )
			{
				p.Kill();
				p.WaitForExit();
			}
		}

		/// <summary>
		/// The arguments and working folder of the running client named name, read from /proc.
		/// </summary>
		public static string[] Client(string name)
		{
			Process p = null;
			Ui.WaitUntil(() => (p = Process.GetProcessesByName(name).FirstOrDefault()) != null);
			byte[] cwd = new byte[4096];
			int length = readlink("/proc/" + p.Id + "/cwd", cwd, cwd.Length);
			string[] args = File.ReadAllText("/proc/" + p.Id + "/cmdline").TrimEnd('\0').Split('\0');
			return args.Skip(1).Concat(new[] { Encoding.UTF8.GetString(cwd, 0, length) }).ToArray();
		}

		[DllImport("libc")]
		private static extern int readlink(string path, byte[] buffer, int size);
	}
}
