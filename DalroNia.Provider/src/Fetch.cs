/*
 * Provides static shortcuts over HttpContext.Current for reading query, form, header and URL data
 * and for writing the response. Readers turn a missing value into an empty string, so callers
 * compare with "" instead of testing for null. Get with NotAllowEmpty hands an empty value to
 * Terminator.Throw. MapPath maps site-relative paths onto the application root and falls back to
 * the app domain's base directory when there is no HTTP context. Every member except MapPath needs
 * a current request.
 */
using System;
using System.IO;
using System.Web;

namespace DalroNia.Provider
{
	/// <summary>
	/// Fetch.Get 的取值要求
	/// </summary>
	public enum CheckGetEnum
	{
		MayBeEmpty,
		NotAllowEmpty
	}

	/// <summary>
	/// 当前请求与响应的辅助方法
	/// </summary>
	public static class Fetch
	{
		private static HttpRequest Request
		{
			get
			{
				// HttpContext.Current is null outside a request, so any member using this property
				// fails there.
				return HttpContext.Current.Request;
			}
		}

		/// <summary>
		/// 取得查询字符串的值，不存在时为空串
		/// </summary>
		public static string Get(string key)
		{
			string value = Request.QueryString[key];
			return value == null ? "" : value;
		}

		/// <summary>
		/// 取得查询字符串的值，NotAllowEmpty 时为空则终止
		/// </summary>
		public static string Get(string key, CheckGetEnum check)
		{
			string value = Get(key);
			// A missing key and an empty value are treated alike, since Get(key) already maps null
			// to "".
			if (check == CheckGetEnum.NotAllowEmpty && value == "")
				new Terminator().Throw("参数 " + key + " 不能为空！");
			return value;
		}

		/// <summary>
		/// 取得表单的值，不存在时为空串
		/// </summary>
		public static string Post(string key)
		{
			// Only a missing field triggers the second lookup; a field found with an empty value
			// is returned as is.
			string value = Request.Form[key];
			// Mono 按字节（Latin-1）读取 multipart/form-data 的字段名，ASP.NET 按请求的编码读取
			if (value == null && Request.ContentType.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase))
				value = Request.Form[System.Text.Encoding.GetEncoding(28591).GetString(Request.ContentEncoding.GetBytes(key))];
			return value == null ? "" : value;
		}

		/// <summary>
		/// 取得物理路径："//x"、"/x"、"~/x" 与相对路径均相对于站点根目录
		/// </summary>
		public static string MapPath(string path)
		{
			// HttpRuntime.AppDomainAppPath is used while a request is active, otherwise the app
			// domain's base directory.
			string root = HttpContext.Current != null ? HttpRuntime.AppDomainAppPath : AppDomain.CurrentDomain.BaseDirectory;
			string relative = (path == null ? "" : path).Replace('\\', '/');
			// "~/Settings/basis.config" and "//Settings/basis.config" both become
			// "Settings/basis.config" once the tilde and leading slashes are removed. Backslashes
			// are turned into slashes first, and null is treated as "", which maps to the root
			// itself.
			if (relative.StartsWith("~"))
				relative = relative.Substring(1);
			relative = relative.TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
			// GetFullPath resolves any "." or ".." segments into an absolute path.
			return Path.GetFullPath(Path.Combine(root, relative));
		}

		/// <summary>
		/// 用户 IP
		/// </summary>
		public static string UserIp
		{
			get
			{
				string ip = Request.UserHostAddress;
				return ip == null ? "" : ip;
			}
		}

		/// <summary>
		/// 来源地址，没有时为空串
		/// </summary>
		public static string Referrer
		{
			get
			{
				string referrer = Request.Headers["Referer"];
				return referrer == null ? "" : referrer;
			}
		}

		/// <summary>
		/// 当前请求的完整地址（如 http://host:port/路径?查询字符串，与浏览器的 Referer 同一形式）
		/// </summary>
		public static string CurrentUrl
		{
			get
			{
				// Scheme, host and port come from the parsed URL; path and query come from RawUrl
				// as the client sent them.
				return Request.Url.GetLeftPart(UriPartial.Authority) + Request.RawUrl;
			}
		}

		/// <summary>
		/// 站点地址，如 http://host:port/
		/// </summary>
		public static string SiteAddress
		{
			get
			{
				string path = Request.ApplicationPath;
				// ApplicationPath is "/" for a root application and has no trailing slash for a
				// virtual directory, so "/forum" becomes "/forum/".
				if (!path.EndsWith("/"))
					path += "/";
				return Request.Url.GetLeftPart(UriPartial.Authority) + path;
			}
		}

		/// <summary>
		/// 用户浏览器名称与版本
		/// </summary>
		public static string UserBrowser
		{
			get
			{
				HttpBrowserCapabilities browser = Request.Browser;
				return browser.Browser + " " + browser.Version;
			}
		}

		/// <summary>
		/// 是否 GET 请求
		/// </summary>
		public static bool IsGet
		{
			get
			{
				// The method name is compared exactly, case included.
				return Request.HttpMethod == "GET";
			}
		}

		/// <summary>
		/// 是否 POST 请求
		/// </summary>
		public static bool IsPost
		{
			get
			{
				return Request.HttpMethod == "POST";
			}
		}

		/// <summary>
		/// 是否来自其它站点的 POST（来源主机与本站不同）
		/// </summary>
		public static bool IsPostFromOtherSite
		{
			get
			{
				if (!IsPost)
					return false;
				Uri referrer;
				// A POST with no Referer, or with one that isn't an absolute URI, is not flagged.
				if (!Uri.TryCreate(Referrer, UriKind.Absolute, out referrer))
					return false;
				// Only hosts are compared, ignoring case, so a different scheme or port on the
				// same host counts as this site.
				return string.Compare(referrer.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase) != 0;
			}
		}

		/// <summary>
		/// 输出内容
		/// </summary>
		public static void Write(string content)
		{
			HttpContext.Current.Response.Write(content);
		}

		/// <summary>
		/// 结束响应
		/// </summary>
		public static void End()
		{
			// In classic ASP.NET Response.End stops the request with a ThreadAbortException, so
			// caller code after End does not run.
			HttpContext.Current.Response.End();
		}
	}
}
