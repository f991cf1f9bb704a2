using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DalroNia.Tests
{
	/// <summary>A fresh copy of the site, started as the README does (./start), on ports of its own.</summary>
	public class Site : IDisposable
	{
		public readonly int Port;
		public readonly string Root;
		readonly Process process;

		public Site()
		{
			Port = FreePort();
			string repo = Repo();
			string run = Path.Combine(Path.GetTempPath(), "dalronia-test-" + Port);
			Root = Path.Combine(run, "site");
			ProcessStartInfo psi = new ProcessStartInfo("bash", "\"" + Path.Combine(repo, "start") + "\"");
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.EnvironmentVariables["NO_BUILD"] = "1";
			psi.EnvironmentVariables["PORT"] = Port.ToString();
			psi.EnvironmentVariables["FCGI_PORT"] = FreePort().ToString();
			psi.EnvironmentVariables["SMTP_PORT"] = FreePort().ToString();
			psi.EnvironmentVariables["RUN_DIR"] = run;
			process = Process.Start(psi);
			for (int i = 0; i < 600; i++)
			{
				try
				{
					using (HttpWebResponse res = Get("/Install/Default.aspx"))
						if (res.StatusCode == HttpStatusCode.OK)
							return; // nginx answers 502 until the Mono server listens
				}
				catch (WebException) { }
				Thread.Sleep(200);
			}
			throw new Exception("the site did not start on port " + Port);
		}

		static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		static string Repo()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "start")))
				dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			return dir;
		}

		public HttpWebResponse Get(string path)
		{
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + Port + path);
			req.AllowAutoRedirect = false;
			req.Timeout = 120000;
			try
			{
				return (HttpWebResponse)req.GetResponse();
			}
			catch (WebException e) when (e.Response != null)
			{
				return (HttpWebResponse)e.Response;
			}
		}

		/// <summary>Runs the installer's actions in the wizard's order; returns what each answered.</summary>
		public string[] Install(string dbtype, string forumName, string admin, string password)
		{
			string query = "&ForumName=" + Uri.EscapeDataString(forumName) + "&tableprefix=dn_&Token=t0ken&dbtype=" + dbtype
				+ "&server=localhost&dbname=forum&uid=sa&pwd=pw&Admin=" + Uri.EscapeDataString(admin) + "&Password=" + Uri.EscapeDataString(password);
			string[] steps = { "detect&file=basis", "init", "connect", "createtables", "initgroup", "initstructure", "inituser", "initlevel", "dal", "delete" };
			string[] answers = new string[steps.Length];
			for (int i = 0; i < steps.Length; i++)
			{
				answers[i] = Text("/Install/Install.aspx?action=" + steps[i] + query);
				if (steps[i] == "init")
					Thread.Sleep(3000); // the site restarts to read the web.config that init wrote
			}
			return answers;
		}

		public string Text(string path)
		{
			using (HttpWebResponse res = Get(path))
			using (StreamReader reader = new StreamReader(res.GetResponseStream()))
				return reader.ReadToEnd();
		}

		/// <summary>The database file the stand-in keeps for the installed choice.</summary>
		public object Scalar(string sql)
		{
			string file = Path.Combine(Root, "data", File.Exists(Path.Combine(Root, "data", "db.ascx")) ? "db.ascx" : "forum.db");
			using (var conn = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + file + ";Journal Mode=WAL;Default Timeout=30"))
			{
				conn.Open();
				using (var cmd = conn.CreateCommand())
				{
					cmd.CommandText = sql;
					return cmd.ExecuteScalar();
				}
			}
		}

		public void Dispose()
		{
			Process.Start("kill", "-TERM " + process.Id).WaitForExit();
			process.WaitForExit(20000);
		}
	}
}
