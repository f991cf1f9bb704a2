namespace DalroNia.Provider
{
	/// <summary>
	/// Cookie 中的布尔值
	/// </summary>
	public static class Boolean
	{
		public const string True = "1";
		public const string False = "0";
	}

	/// <summary>
	/// 提示信息
	/// </summary>
	public static class Prompt
	{
		public const string FailedInitDbCookie = "读取登录信息失败，请清除浏览器 Cookie 后重新登录。";
		public const string NotMatchCookieInfo = "登录信息校验失败，请重新登录。";
	}

	/// <summary>
	/// 派生的默认值
	/// </summary>
	public static class Derivation
	{
		public const string GuestUsername = "游客";
	}

	/// <summary>
	/// 缓存键
	/// </summary>
	public static class CacheKey
	{
		public const string BoardStruct = "$velsarix.forum.boardstruct";
		public const string NewMessages = "$velsarix.forum.newmessages";
	}

	/// <summary>
	/// Cookie 名
	/// </summary>
	public static class CookieKey
	{
		/// <summary>登录 Cookie，与 UserHandler.SaveLogin 写入的同名</summary>
		public const string UserKey = "CV-Login";
	}

	/// <summary>
	/// 格式串
	/// </summary>
	public static class Format
	{
		/// <summary>令牌中的加入时间格式，与 UserHandler.SaveLogin 一致</summary>
		public const string StandardDateTime = "HH:mm:ss";
	}
}
