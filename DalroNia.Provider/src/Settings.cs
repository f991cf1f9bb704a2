/*
 * Holds the forum's configuration as ten section objects, each read from Settings/<name>.config
 * under the site root. Each static getter loads its section on first access through
 * SettingsSection.Load and keeps it in a static field, so later edits to the file are not reread
 * through these getters. Load deserializes the file with Serializer when the file exists.
 * Otherwise it builds the section with its parameterless constructor, whose assignments are the
 * defaults. Save writes a section back under the name passed to its base constructor. That name
 * must equal the one its getter loads so that one file is both read and written.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DalroNia.Provider
{
	/// <summary>
	/// 论坛设置，各节保存在站点 Settings/&lt;节名&gt;.config
	/// </summary>
	public static class Settings
	{
		/// <summary>
		/// Null until the matching getter first runs; the same holds for each section field below.
		/// </summary>
		private static AccessSettings _access;
		private static AttachSettings _attach;
		private static BasisSettings _basis;
		private static RewriterSettings _rewriter;
		private static ServiceSettings _service;
		private static StatisticSettings _statistic;
		private static StyleSettings _style;
		private static TaxSettings _tax;
		private static TimeSettings _time;
		private static VerifierSettings _verifier;

		/// <summary>
		/// 在线列表的模板名
		/// </summary>
		public static string OnlinePath
		{
			get
			{
				// A fixed template name, not read from any file.
				return "online";
			}
		}

		public static AccessSettings Access
		{
			get
			{
				// "access" must match the name AccessSettings passes to its base constructor, or
				// Save would write a different file than this getter reads.
				if (_access == null)
					_access = (AccessSettings)SettingsSection.Load(typeof(AccessSettings), "access");
				return _access;
			}
		}

		public static AttachSettings Attach
		{
			get
			{
				if (_attach == null)
					_attach = (AttachSettings)SettingsSection.Load(typeof(AttachSettings), "attach");
				return _attach;
			}
		}

		public static BasisSettings Basis
		{
			get
			{
				// Connection.CreateCommand reads TablePrefix through this getter for every
				// command, so the basis section is loaded by the first SQL statement at the
				// latest.
				if (_basis == null)
					_basis = (BasisSettings)SettingsSection.Load(typeof(BasisSettings), "basis");
				return _basis;
			}
		}

		public static RewriterSettings Rewriter
		{
			get
			{
				if (_rewriter == null)
					_rewriter = (RewriterSettings)SettingsSection.Load(typeof(RewriterSettings), "rewriter");
				return _rewriter;
			}
		}

		public static ServiceSettings Service
		{
			get
			{
				if (_service == null)
					_service = (ServiceSettings)SettingsSection.Load(typeof(ServiceSettings), "service");
				return _service;
			}
		}

		public static StatisticSettings Statistic
		{
			get
			{
				if (_statistic == null)
					_statistic = (StatisticSettings)SettingsSection.Load(typeof(StatisticSettings), "statistic");
				return _statistic;
			}
		}

		public static StyleSettings Style
		{
			get
			{
				if (_style == null)
					_style = (StyleSettings)SettingsSection.Load(typeof(StyleSettings), "style");
				return _style;
			}
		}

		public static TaxSettings Tax
		{
			get
			{
				if (_tax == null)
					_tax = (TaxSettings)SettingsSection.Load(typeof(TaxSettings), "tax");
				return _tax;
			}
		}

		public static TimeSettings Time
		{
			get
			{
				if (_time == null)
					_time = (TimeSettings)SettingsSection.Load(typeof(TimeSettings), "time");
				return _time;
			}
		}

		public static VerifierSettings Verifier
		{
			get
			{
				if (_verifier == null)
					_verifier = (VerifierSettings)SettingsSection.Load(typeof(VerifierSettings), "verifier");
				return _verifier;
			}
		}
	}

	/// <summary>
	/// 设置节基类：读取与保存 Settings/&lt;name&gt;.config
	/// </summary>
	public abstract class SettingsSection
	{
		private string _name;

		/// <summary>
		/// The name chosen by each subclass fixes the file that Save writes.
		/// </summary>
		protected SettingsSection(string name)
		{
			_name = name;
		}

		private static string GetPath(string name)
		{
			// MapPath strips the leading slashes, so "basis" maps to <site
			// root>/Settings/basis.config.
			return Fetch.MapPath("//Settings/" + name + ".config");
		}

		/// <summary>
		/// 读取设置节，文件不存在时为默认值
		/// </summary>
		internal static object Load(Type type, string name)
		{
			string path = GetPath(name);
			// A missing file is not an error: the constructor defaults are returned, and nothing
			// is written until Save.
			if (File.Exists(path))
				return Serializer.LoadFromXml(type, path);
			// Every section class declares a public parameterless constructor, which
			// CreateInstance requires.
			return Activator.CreateInstance(type);
		}

		/// <summary>
		/// 写回配置文件
		/// </summary>
		public void Save()
		{
			// Serializes the object itself, with its runtime section type, to the file named at
			// construction.
			Serializer.SaveToXml(this, GetPath(_name));
		}
	}

	/// <summary>
	/// 注册与访问控制
	/// </summary>
	public class AccessSettings : SettingsSection
	{
		public AccessSettings() : base("access")
		{
			// These defaults apply only when access.config is missing.
			EnabledRegistration = true;
			// A comma-separated list of names; the default reserves four.
			ReserveUsername = "admin,administrator,管理员,版主";
			MaxLengthOfUsername = 20;
			// With these defaults a username may be 3 to 20 in length.
			MinLengthOfUsername = 3;
			ActivateMode = 0;
			// The default subject and body hold the tokens {$BBSName}, {$Username} and
			// {$ActivateURL}; the text is stored with the tokens unchanged.
			EmailSubject = "{$BBSName} 帐号激活";
			EmailBody = "{$Username}，您好！\n欢迎注册 {$BBSName}，请访问以下地址激活您的帐号：\n{$ActivateURL}";
			PasswordGetBackMode = 0;
			WaitMinutesToPostAfterReg = 0;
			MaxReeditDelayHours = 24;
			ReeditEffectMinutes = 5;
			CreditsForNewRegister = 10;
			UserTimeOut = 20;
			// The three interval spans default to 0 seconds.
			VisitSpan = 0;
			PostSpan = 0;
			SearchSpan = 0;
			SendWelcomeMessage = false;
			WelcomeMessage = "欢迎您加入本论坛！";
		}

		public bool EnabledRegistration { get; set; }
		public string ReserveUsername { get; set; }
		public int MaxLengthOfUsername { get; set; }
		public int MinLengthOfUsername { get; set; }
		/// <summary>0 注册即激活，1 邮件激活，2 人工审核</summary>
		public int ActivateMode { get; set; }
		public string EmailSubject { get; set; }
		public string EmailBody { get; set; }
		/// <summary>0 回答问题后直接重设，1 邮件发送验证码</summary>
		public int PasswordGetBackMode { get; set; }
		public int WaitMinutesToPostAfterReg { get; set; }
		public int MaxReeditDelayHours { get; set; }
		public int ReeditEffectMinutes { get; set; }
		public int CreditsForNewRegister { get; set; }
		/// <summary>在线超时（分钟）</summary>
		public int UserTimeOut { get; set; }
		/// <summary>两次访问的间隔（秒）</summary>
		public int VisitSpan { get; set; }
		/// <summary>两次发帖的间隔（秒）</summary>
		public int PostSpan { get; set; }
		/// <summary>两次搜索的间隔（秒）</summary>
		public int SearchSpan { get; set; }
		public bool SendWelcomeMessage { get; set; }
		public string WelcomeMessage { get; set; }
	}

	/// <summary>
	/// 附件
	/// </summary>
	public class AttachSettings : SettingsSection
	{
		public AttachSettings() : base("attach")
		{
			// A relative path with a trailing slash.
			AttachSaveAt = "attach/";
			AttachSaveMode = 2;
			AllowUploadTotalPerDay = 10240;
			AllowUploadCountPerDay = 10;
			AllowAttachSize = 1024;
			// Allowed extensions with a leading dot, separated by "|".
			AllowAttachType = ".jpg|.gif|.jpeg|.png|.rar|.zip|.txt";
			ProtectAttachLinks = false;
			EnableAddLogo = false;
			AddLogoMod = 0;
			LogoPlace = 0;
			KeepPics = false;
			// By the comment on KeppPicsSize this reads as height 600, width 800.
			KeppPicsSize = "600, 800";
			AddText = "DalroNia";
			AddTextInfo = "10, 10";
			AddTextFace = "Arial";
			AddTextSize = 12;
			// A hex color string.
			AddTextColor = "#FFFFFF";
			LogoPath = "images/logo.gif";
			LogoPlace0 = "10, 10";
			LogoPathW = 88;
			LogoPathH = 31;
			MaxUploadImageWidth = 600;
		}

		public string AttachSaveAt { get; set; }
		public int AttachSaveMode { get; set; }
		public int AllowUploadTotalPerDay { get; set; }
		public int AllowUploadCountPerDay { get; set; }
		public int AllowAttachSize { get; set; }
		public string AllowAttachType { get; set; }
		public bool ProtectAttachLinks { get; set; }
		public bool EnableAddLogo { get; set; }
		public int AddLogoMod { get; set; }
		public int LogoPlace { get; set; }
		public bool KeepPics { get; set; }
		/// <summary>"高, 宽"</summary>
		public string KeppPicsSize { get; set; }
		public string AddText { get; set; }
		/// <summary>"宽, 高"</summary>
		public string AddTextInfo { get; set; }
		public string AddTextFace { get; set; }
		public int AddTextSize { get; set; }
		public string AddTextColor { get; set; }
		public string LogoPath { get; set; }
		/// <summary>"宽, 高"</summary>
		public string LogoPlace0 { get; set; }
		public int LogoPathW { get; set; }
		public int LogoPathH { get; set; }
		public int MaxUploadImageWidth { get; set; }
	}

	/// <summary>
	/// 基本信息
	/// </summary>
	public class BasisSettings : SettingsSection
	{
		public BasisSettings() : base("basis")
		{
			SerialNumber = "";
			ForumName = "DalroNia 论坛";
			CompanyName = "";
			CopyRight = "";
			ICP = "";
			Prefix = "";
			// Default key for Text.Token until basis.config holds another.
			Token = "dalronia";
			ServiceDown = false;
			ReasonOfServiceDown = "论坛正在维护，请稍后访问。";
			Bulletin = "";
			// False until a saved basis.config sets it.
			Installed = false;
			// Default table prefix; Connection.CreateCommand puts it in place of the placeholder
			// in every SQL statement.
			TablePrefix = "dn_";
		}

		public string SerialNumber { get; set; }
		public string ForumName { get; set; }
		public string CompanyName { get; set; }
		public string CopyRight { get; set; }
		public string ICP { get; set; }
		public string Prefix { get; set; }
		/// <summary>论坛密钥，用于 Text.Token</summary>
		public string Token { get; set; }
		public bool ServiceDown { get; set; }
		public string ReasonOfServiceDown { get; set; }
		public string Bulletin { get; set; }
		public bool Installed { get; set; }
		/// <summary>数据表名前缀，替换 SQL 中的 &lt;@'@&gt;</summary>
		public string TablePrefix { get; set; }
	}

	/// <summary>
	/// 地址重写
	/// </summary>
	public class RewriterSettings : SettingsSection
	{
		public RewriterSettings() : base("rewriter")
		{
			Extension = ".aspx";
			// Both rule lists start empty, not null, so callers can iterate them with no file
			// present.
			Rules = new RewriterRuleCollection();
			ReverseRules = new RewriterRuleCollection();
		}

		/// <summary>生成地址时替换 ".aspx" 的扩展名</summary>
		public string Extension { get; set; }
		/// <summary>友好地址到页面地址</summary>
		public RewriterRuleCollection Rules { get; set; }
		/// <summary>页面地址到友好地址</summary>
		public RewriterRuleCollection ReverseRules { get; set; }
	}

	/// <summary>
	/// 重写规则
	/// </summary>
	public class RewriterRule
	{
		/// <summary>
		/// Pattern and target of one rule; which direction applies depends on the list that holds
		/// it.
		/// </summary>
		public string LookFor { get; set; }
		public string SendTo { get; set; }
	}

	/// <summary>
	/// 重写规则列表
	/// </summary>
	public class RewriterRuleCollection : List<RewriterRule>
	{
	}

	/// <summary>
	/// 邮件服务
	/// </summary>
	public class ServiceSettings : SettingsSection
	{
		public ServiceSettings() : base("service")
		{
			ServiceMail = "admin@forum.example";
			PasswordOfServiceMail = "";
			// Defaults to the local host in the "host" form, with no port.
			SmtpServerAddress = "127.0.0.1";
		}

		public string ServiceMail { get; set; }
		public string PasswordOfServiceMail { get; set; }
		/// <summary>"主机" 或 "主机:端口"</summary>
		public string SmtpServerAddress { get; set; }
	}

	/// <summary>
	/// 论坛统计
	/// </summary>
	public class StatisticSettings : SettingsSection
	{
		public StatisticSettings() : base("statistic")
		{
			// All counters start at zero and the text fields empty when statistic.config is
			// missing.
			Members = 0;
			Topics = 0;
			Replies = 0;
			TodayTopics = 0;
			Today = "";
			MaxOnlines = 0;
			MaxOnlineTime = "";
			NewUID = 0;
			NewUserName = "";
		}

		public int Members { get; set; }
		public int Topics { get; set; }
		public int Replies { get; set; }
		public int TodayTopics { get; set; }
		/// <summary>统计所属日期 "yyyy/M/d"</summary>
		public string Today { get; set; }
		public int MaxOnlines { get; set; }
		public string MaxOnlineTime { get; set; }
		public int NewUID { get; set; }
		public string NewUserName { get; set; }
	}

	/// <summary>
	/// 界面风格
	/// </summary>
	public class StyleSettings : SettingsSection
	{
		public StyleSettings() : base("style")
		{
			DefaultTemplate = "default";
			ShowFriendLink = true;
			// 6 is 2 | 4 in the bitmask, so by default online users show on both the index and
			// board pages.
			OnlineUsersShowAt = 6;
			OnlineUsersShowMode = 4;
			// Page sizes match Pager's default Per of 20.
			TopicPageSize = 20;
			ReplyPageSize = 20;
			MemberPageSize = 20;
			EnabledQuickPost = true;
			// 3000 ms, a three-second delay.
			DelayOfMessageShow = 3000;
			MaxLengthOfLastTopicTitleAtIndex = 30;
			MaxLengthOfTopicTitleAtBoard = 60;
			NewTopicLimitHours = 24;
			HotTopicReplies = 10;
			ShowFloatUserInfo = false;
		}

		public string DefaultTemplate { get; set; }
		public bool ShowFriendLink { get; set; }
		/// <summary>位掩码：2 首页，4 版块</summary>
		public int OnlineUsersShowAt { get; set; }
		public int OnlineUsersShowMode { get; set; }
		public int TopicPageSize { get; set; }
		public int ReplyPageSize { get; set; }
		public int MemberPageSize { get; set; }
		public bool EnabledQuickPost { get; set; }
		/// <summary>提示页自动跳转的延时（毫秒）</summary>
		public int DelayOfMessageShow { get; set; }
		public int MaxLengthOfLastTopicTitleAtIndex { get; set; }
		public int MaxLengthOfTopicTitleAtBoard { get; set; }
		public int NewTopicLimitHours { get; set; }
		public int HotTopicReplies { get; set; }
		public bool ShowFloatUserInfo { get; set; }
	}

	/// <summary>
	/// 交易税率
	/// </summary>
	public class TaxSettings : SettingsSection
	{
		public TaxSettings() : base("tax")
		{
			// Four separate TaxStrategy objects, so changing one leaves the others unchanged.
			Transfer = new TaxStrategy();
			Topic = new TaxStrategy();
			Attach = new TaxStrategy();
			Position = new TaxStrategy();
		}

		public TaxStrategy Transfer { get; set; }
		public TaxStrategy Topic { get; set; }
		public TaxStrategy Attach { get; set; }
		public TaxStrategy Position { get; set; }
	}

	/// <summary>
	/// 税率策略：超过 Stage 用 HigherRate，否则 LowerRate（百分比），Highest/Lowest 为 0 表示不限
	/// </summary>
	public class TaxStrategy
	{
		public TaxStrategy()
		{
			// Every strategy starts with the same values, including no upper or lower limit.
			Stage = 100;
			HigherRate = 10;
			LowerRate = 5;
			Highest = 0;
			Lowest = 0;
		}

		public int Stage { get; set; }
		public int HigherRate { get; set; }
		public int LowerRate { get; set; }
		public int Highest { get; set; }
		public int Lowest { get; set; }
	}

	/// <summary>
	/// 时间格式
	/// </summary>
	public class TimeSettings : SettingsSection
	{
		public TimeSettings() : base("time")
		{
			// Custom .NET format strings; HH is the 24-hour clock.
			DateFormat = "yyyy-MM-dd";
			TimeFormat = "HH:mm";
			TimeZone = 8;
		}

		public string DateFormat { get; set; }
		public string TimeFormat { get; set; }
		public int TimeZone { get; set; }
	}

	/// <summary>
	/// 验证码
	/// </summary>
	public class VerifierSettings : SettingsSection
	{
		public VerifierSettings() : base("verifier")
		{
			// 0 sets no bit of the mask, so no form uses a code by default; 5 would enable
			// registration and posting.
			EnabledCode = 0;
			// The image size defaults to 60 by 20.
			Width = 60;
			Height = 20;
			FontFamily = "Arial";
			FontSize = 12;
			Bold = true;
			Italic = false;
			Impurity = 10;
		}

		/// <summary>位掩码：1 注册，2 登录，4 发帖，8 短消息，16 修改资料</summary>
		public int EnabledCode { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
		public string FontFamily { get; set; }
		public int FontSize { get; set; }
		public bool Bold { get; set; }
		public bool Italic { get; set; }
		public int Impurity { get; set; }
	}
}
