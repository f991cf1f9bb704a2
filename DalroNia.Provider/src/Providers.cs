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
		/// <summary>数据变动标记：不依赖文件的缓存都依赖它</summary>
		const string DataChanged = "$velsarix.cache.datachanged";

		public static object Get(string key)
		{
			return HttpRuntime.Cache[key];
		}

		/// <summary>
		/// 写入缓存，dependency 可为 null（此时随下一次 Remove 失效）
		/// </summary>
		public static void Set(string key, object value, CacheDependency dependency)
		{
			if (dependency == null)
			{
				HttpRuntime.Cache.Add(DataChanged, DataChanged, null, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);
				dependency = new CacheDependency(null, new string[] { DataChanged });
			}
			HttpRuntime.Cache.Insert(key, value, dependency);
		}

		/// <summary>
		/// 移除缓存；数据有变动，各处以不同的键名移除，故不依赖文件的缓存一并失效
		/// </summary>
		public static void Remove(string key)
		{
			HttpRuntime.Cache.Remove(key);
			HttpRuntime.Cache.Remove(DataChanged);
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
