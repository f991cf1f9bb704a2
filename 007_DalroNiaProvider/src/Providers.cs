using System;
using System.Web;
using System.Web.Caching;

namespace DalroNia.Provider
{
	/// <summary>
	/// 应用程序缓存
	/// </summary>
	public static class CacheProvider
	{
		public static object Get(string key)
		{
			return HttpRuntime.Cache[key];
		}

		/// <summary>
		/// 写入缓存，dependency 可为 null
		/// </summary>
		public static void Set(string key, object value, CacheDependency dependency)
		{
			HttpRuntime.Cache.Insert(key, value, dependency);
		}

		public static void Remove(string key)
		{
			HttpRuntime.Cache.Remove(key);
		}
	}

	/// <summary>
	/// Cookie 读写
	/// </summary>
	public static class CookieProvider
	{
		/// <summary>
		/// 取得请求中的 Cookie，没有时为 null
		/// </summary>
		public static HttpCookie Get(string name)
		{
			return HttpContext.Current.Request.Cookies[name];
		}

		/// <summary>
		/// 新建 Cookie（须调用 Save 才写入响应）
		/// </summary>
		public static HttpCookie Set(string name)
		{
			return new HttpCookie(name);
		}

		/// <summary>
		/// 把 Cookie 写入响应
		/// </summary>
		public static void Save(HttpCookie cookie)
		{
			HttpContext.Current.Response.Cookies.Set(cookie);
		}

		/// <summary>
		/// 使 Cookie 过期
		/// </summary>
		public static void Remove(string name)
		{
			Remove(new HttpCookie(name));
		}

		/// <summary>
		/// 使 Cookie 过期
		/// </summary>
		public static void Remove(HttpCookie cookie)
		{
			cookie.Expires = DateTime.Now.AddYears(-1);
			Save(cookie);
		}
	}

	/// <summary>
	/// 会话状态
	/// </summary>
	public static class SessionProvider
	{
		public static object Get(string key)
		{
			return HttpContext.Current.Session[key];
		}

		public static void Set(string key, object value)
		{
			HttpContext.Current.Session[key] = value;
		}

		public static void Remove(string key)
		{
			HttpContext.Current.Session.Remove(key);
		}

		public static void RemoveAll()
		{
			HttpContext.Current.Session.RemoveAll();
		}
	}
}
