using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Xunit;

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
					using (HttpWebResponse res = Send("/Install/Default.aspx"))
						if (res.StatusCode == HttpStatusCode.OK)
							return; // nginx answers 502 until the Mono server listens
				}
				catch (WebException) { }
				Thread.Sleep(200);
			}
			Dispose();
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

		/// <summary>GET when body is null, else POST it (url-encoded, or multipart with the given boundary); with the cookies and referrer given.</summary>
		public HttpWebResponse Send(string path, CookieContainer cookies = null, byte[] body = null, string boundary = null, string referrer = null, int timeout = 120000)
		{
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + Port + path);
			req.CookieContainer = cookies;
			req.AllowAutoRedirect = false;
			req.Timeout = timeout;
			if (referrer != null)
				req.Referer = referrer;
			if (body != null)
			{
				req.Method = "POST";
				req.ContentType = boundary == null ? "application/x-www-form-urlencoded" : "multipart/form-data; boundary=" + boundary;
				using (Stream s = req.GetRequestStream())
					s.Write(body, 0, body.Length);
			}
			try
			{
				return (HttpWebResponse)req.GetResponse();
			}
			catch (WebException e) when (e.Response != null)
			{
				return (HttpWebResponse)e.Response;
			}
		}

		/// <summary>What the page answers: GET, or POST of the url-encoded form when one is given.</summary>
		public string Text(string path, CookieContainer cookies = null, string form = null, string referrer = null)
		{
			return Read(Send(path, cookies, form == null ? null : Encoding.UTF8.GetBytes(form), null, referrer));
		}

		public static string Read(HttpWebResponse res)
		{
			using (res)
			using (StreamReader reader = new StreamReader(res.GetResponseStream()))
				return reader.ReadToEnd();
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
				string path = "/Install/Install.aspx?action=" + steps[i] + query;
				answers[i] = i > 0 && steps[i - 1] == "init" ? Again(path) : Text(path);
				if (steps[i] == "init" || steps[i] == "delete")
					Restarted(); // init wrote web.config, delete removed the installer's assembly
			}
			return answers;
		}

		/// <summary>Sends a GET until the site answers it with nothing, as the installer's steps do when they succeed, for a minute at most:
		/// after init wrote web.config, the old site, or none, may answer until the site has restarted. Returns the last answer.</summary>
		string Again(string path)
		{
			string answer = null;
			for (int tries = 0; answer != "" && tries < 60; tries++)
			{
				if (tries > 0)
					Thread.Sleep(1000);
				try
				{
					answer = Read(Send(path, timeout: 15000));
				}
				catch (WebException e)
				{
					answer = e.Message;
				}
			}
			return answer;
		}

		/// <summary>Waits while the site restarts after a change to web.config or bin/: a request that reaches the
		/// Mono server during the restart may get no answer, so each try gives up after a while.</summary>
		public void Restarted()
		{
			Thread.Sleep(3000);
			for (int i = 0; i < 8; i++)
				try
				{
					Send("/index.aspx", timeout: 15000).Close();
					return;
				}
				catch (WebException) { }
		}

		/// <summary>Replaces text in a file of the site copy, such as "Settings/access.config".</summary>
		public void Edit(string file, string from, string to)
		{
			string path = Path.Combine(Root, file);
			File.WriteAllText(path, File.ReadAllText(path).Replace(from, to));
		}

		/// <summary>Posts the login page's form; returns its answer.</summary>
		public string Login(CookieContainer cookies, string name, string password)
		{
			return Text("/login.aspx", cookies, "logintype=name&username=" + Uri.EscapeDataString(name) + "&password=" + Uri.EscapeDataString(password));
		}

		/// <summary>Logs the member in and enters the password at /manage.aspx (F37), opening the management session that the admin pages (/admin/) ask for; returns manage.aspx's answer.</summary>
		public string Manage(CookieContainer cookies, string name = "站长", string password = "secret1")
		{
			Login(cookies, name, password);
			return Text("/manage.aspx", cookies, "password=" + Uri.EscapeDataString(password));
		}

		/// <summary>Adds a member to the database, the password as the site keeps it (MD5).</summary>
		public void AddMember(string name, string password, int credit0 = 10, int credit1 = 0)
		{
			Scalar("insert into dn_Member (Username, Password, Email, JoinIp, Credit0, Credit1) values (@p0, @p1, 'm@x', '127.0.0.1', @p2, @p3)", name, Md5(password), credit0, credit1);
		}

		public static string Md5(string text)
		{
			using (var md5 = System.Security.Cryptography.MD5.Create())
				return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
		}

		/// <summary>Fills in the first post form of a page (its hidden fields kept, the given ones set) and sends it where it says, the page as referrer;
		/// html is the page as fetched earlier, when the form was opened before a change.</summary>
		public string Submit(string page, CookieContainer who, string[] fields, string fileName = null, byte[] file = null, string html = null)
		{
			html = html ?? Text(page, who);
			Match form = Regex.Match(html, "<form method=\"post\" action=\"([^\"]*)\"( enctype=\"multipart/form-data\")?[^>]*>(.*?)</form>", RegexOptions.Singleline);
			Assert.True(form.Success, html);
			var values = new Dictionary<string, string>();
			foreach (Match m in Regex.Matches(form.Groups[3].Value, "<input type=\"hidden\" name=\"([^\"]*)\" value=\"([^\"]*)\" />"))
				values[m.Groups[1].Value] = HttpUtility.HtmlDecode(m.Groups[2].Value);
			for (int i = 0; i < fields.Length; i += 2)
				values[fields[i]] = fields[i + 1];
			string action = HttpUtility.HtmlDecode(form.Groups[1].Value), referrer = new Uri("http://127.0.0.1:" + Port + page).AbsoluteUri;
			if (form.Groups[2].Value == "")
				return Text(action, who, Form(values), referrer);
			string boundary = "----dalronia" + Guid.NewGuid().ToString("N");
			var data = new MemoryStream();
			var text = new StringBuilder();
			foreach (var kv in values)
				text.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + kv.Key + "\"\r\n\r\n" + kv.Value + "\r\n");
			if (fileName != null)
				text.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"m_attach_1\"; filename=\"" + fileName + "\"\r\nContent-Type: text/plain\r\n\r\n");
			byte[] head = Encoding.UTF8.GetBytes(text.ToString());
			data.Write(head, 0, head.Length);
			if (fileName != null)
				data.Write(file, 0, file.Length);
			byte[] end = Encoding.UTF8.GetBytes((fileName != null ? "\r\n" : "") + "--" + boundary + "--\r\n");
			data.Write(end, 0, end.Length);
			return Read(Send(action, who, data.ToArray(), boundary, referrer));
		}

		static string Form(Dictionary<string, string> values)
		{
			var body = new List<string>();
			foreach (var kv in values)
				body.Add(HttpUtility.UrlEncode(kv.Key) + "=" + HttpUtility.UrlEncode(kv.Value));
			return string.Join("&", body);
		}

		/// <summary>Posts an admin page back to itself as a browser does: every field of the page as it shows it
		/// (checked boxes, selected options, text), the given ones set (posted names such as "ctl01$ForumName"; null removes one).</summary>
		public string Postback(string page, CookieContainer who, params string[] fields)
		{
			string html = Text(page, who);
			var values = new Dictionary<string, string>();
			foreach (Match m in Regex.Matches(html, "<input([^>]*)>"))
			{
				string tag = m.Groups[1].Value, name = Attribute(tag, "name"), type = Attribute(tag, "type") ?? "text";
				if (name != null && type != "submit" && type != "button" && type != "image" && (type != "checkbox" && type != "radio" || tag.Contains("checked")))
					values[name] = HttpUtility.HtmlDecode(Attribute(tag, "value") ?? (type == "checkbox" ? "on" : ""));
			}
			foreach (Match m in Regex.Matches(html, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
				values[m.Groups[1].Value] = HttpUtility.HtmlDecode(m.Groups[2].Value);
			foreach (Match m in Regex.Matches(html, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
			{
				Match option = Regex.Match(m.Groups[2].Value, "<option[^>]*selected[^>]*>");
				if (!option.Success)
					option = Regex.Match(m.Groups[2].Value, "<option[^>]*>");
				if (option.Success)
					values[m.Groups[1].Value] = HttpUtility.HtmlDecode(Attribute(option.Value, "value") ?? "");
			}
			for (int i = 0; i < fields.Length; i += 2)
				if (fields[i + 1] == null)
					values.Remove(fields[i]);
				else
					values[fields[i]] = fields[i + 1];
			return Text(page, who, Form(values), "http://127.0.0.1:" + Port + page);
		}

		static string Attribute(string tag, string name)
		{
			Match m = Regex.Match(tag, "\\b" + name + "=\"([^\"]*)\"");
			return m.Success ? m.Groups[1].Value : null;
		}

		/// <summary>Posts a new topic in board 1 through the post page; returns its id.</summary>
		public int NewTopic(CookieContainer who, string title, string content, params string[] more)
		{
			var fields = new List<string> { "title", title, "content", content };
			fields.AddRange(more);
			Assert.Contains(Post.TopicPosted, Submit("/post.aspx?" + Post.BoardKey + "=1", who, fields.ToArray()));
			return Int("select max(Id) from dn_Topic where Title = '" + title + "'");
		}

		/// <summary>Runs SQL on the database file the stand-in keeps for the installed choice; values are bound to @p0, @p1, ...</summary>
		public object Scalar(string sql, params object[] values)
		{
			string file = Path.Combine(Root, "data", File.Exists(Path.Combine(Root, "data", "db.ascx")) ? "db.ascx" : "forum.db");
			using (var conn = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + file + ";Journal Mode=WAL;Default Timeout=30"))
			{
				conn.Open();
				using (var cmd = conn.CreateCommand())
				{
					cmd.CommandText = sql;
					for (int i = 0; i < values.Length; i++)
						cmd.Parameters.AddWithValue("@p" + i, values[i]);
					return cmd.ExecuteScalar();
				}
			}
		}

		public int Int(string sql)
		{
			return Convert.ToInt32(Scalar(sql));
		}

		public void Dispose()
		{
			Process.Start("kill", "-TERM " + process.Id).WaitForExit();
			process.WaitForExit(20000);
		}
	}

	/// <summary>A class fixture's site, prepared by Setup; stopped with the fixture, or at once when Setup throws (xunit disposes no fixture whose constructor threw).</summary>
	public abstract class SiteFixture : IDisposable
	{
		public readonly Site Site = new Site();

		protected SiteFixture()
		{
			try
			{
				Setup();
			}
			catch
			{
				Site.Dispose();
				throw;
			}
		}

		/// <summary>Installs the site (administrator 站长, password secret1) and adds what the tests want; the fixture's own fields are already set.</summary>
		protected abstract void Setup();

		public void Dispose()
		{
			Site.Dispose();
		}
	}

	/// <summary>The post page's query keys, poll tag and "multiple" value, and its answers to a new topic and a reply, as _Post.cs writes them.</summary>
	public static class Post
	{
		public const string BoardKey = "\u93c2\u7248\u57cc", TopicKey = "\u93c2\u6408\u7edd";
		public const string VoteTag = "\u60d6\u5a34m_vote=1;1;0;\u5a34", Multiple = "\u7035\u94bd";
		public const string TopicPosted = "\u93cb\u52eb\u7561\u934f\u72bb\u66d8\u93c6\u20ac\u935a\u5c7e\u574e\u6d42";
		public const string ReplyPosted = "\u93cb\u52eb\u7561\u934f\u72bb\u66d8\u935a\u5c7c\u59f8\u67de\u20ac\u637c\u59dd\u9353";
	}
}
