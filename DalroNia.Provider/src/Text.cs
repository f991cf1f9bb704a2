/*
 * Static string helpers: quoting text for SQL literals, pattern checks on input, conversion
 * between IPv4 text and integers, width-aware truncation, MD5 digests and tokens, HTML and URL
 * encoding, and reading a UTF-8 file. Len and Left share one width rule (any char above 255 counts
 * as 2), so Left cuts where Len measures. Token builds on MD5 by appending Settings.Basis.Token.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace DalroNia.Provider
{
	/// <summary>
	/// 字符串处理与校验
	/// </summary>
	public static class Text
	{
		/// <summary>
		/// SQL 字符串转义：单引号加倍
		/// </summary>
		public static string SqlEncode(string text)
		{
			// Null becomes an empty string, so callers can always wrap the result in quotes.
			return text == null ? "" : text.Replace("'", "''");
		}

		/// <summary>
		/// 是否整数（可带负号）
		/// </summary>
		public static bool IsNumeric(string text)
		{
			return text != null && Regex.IsMatch(text, @"^-?\d+$");
		}

		/// <summary>
		/// 是否逗号分隔的整数列表，如 1,2,3
		/// </summary>
		public static bool IsNumericList(string text)
		{
			// Rejects spaces and stray commas: "1,-2,3" matches, while "1," and "1, 2" do not.
			return text != null && Regex.IsMatch(text, @"^-?\d+(,-?\d+)*$");
		}

		/// <summary>
		/// 是否不含引号、尖括号、分号、反斜杠
		/// </summary>
		public static bool IsSafety(string text)
		{
			return text != null && text.IndexOfAny(new char[] { '\'', '"', '<', '>', ';', '\\' }) < 0;
		}

		/// <summary>
		/// 是否电子邮件地址
		/// </summary>
		public static bool IsEmail(string text)
		{
			return text != null && Regex.IsMatch(text, @"^[\w.+-]+@[\w-]+(\.[\w-]+)+$");
		}

		/// <summary>
		/// IPv4 地址转整数，无效时为 0
		/// </summary>
		public static long Ip2Int(string ip)
		{
			if (ip == null)
				return 0;
			string[] parts = ip.Trim().Split('.');
			if (parts.Length != 4)
				return 0;
			long result = 0;
			foreach (string part in parts)
			{
				int n;
				// int.TryParse allows surrounding spaces and a sign, so " 1" passes, while "256"
				// or "-1" makes the whole result 0.
				if (!int.TryParse(part, out n) || n < 0 || n > 255)
					return 0;
				result = result * 256 + n;
			}
			return result;
		}

		/// <summary>
		/// 整数转 IPv4 地址
		/// </summary>
		public static string Int2Ip(long ip)
		{
			// Inverse of Ip2Int: the shifts take octets from high to low, so 3232235778 yields
			// 192.168.1.2.
			return ((ip >> 24) & 255) + "." + ((ip >> 16) & 255) + "." + ((ip >> 8) & 255) + "." + (ip & 255);
		}

		/// <summary>
		/// 显示宽度：双字节字符计 2
		/// </summary>
		public static int Len(string text)
		{
			if (text == null)
				return 0;
			int length = 0;
			foreach (char c in text)
				length += c > 255 ? 2 : 1;
			return length;
		}

		/// <summary>
		/// 按显示宽度截取左边部分
		/// </summary>
		public static string Left(string text, int length)
		{
			return Left(text, length, false);
		}

		/// <summary>
		/// 按显示宽度截取左边部分，被截断时可加省略号
		/// </summary>
		public static string Left(string text, int length, bool ellipsis)
		{
			if (text == null)
				return "";
			// Text that already fits is returned whole, with no ellipsis even when ellipsis is
			// true.
			if (Len(text) <= length)
				return text;
			int width = 0;
			int i = 0;
			// Stops at the first char that would push the width past length, so i counts the chars
			// that fit. For "ab中文" with length 3 the widths run 1, 2, 4, giving "ab". The "..." is
			// added beyond length.
			for (; i < text.Length; i++)
			{
				width += text[i] > 255 ? 2 : 1;
				if (width > length)
					break;
			}
			return text.Substring(0, i) + (ellipsis ? "..." : "");
		}

		/// <summary>
		/// MD5 摘要（UTF-8，小写十六进制）
		/// </summary>
		public static string MD5(string text)
		{
			byte[] hash;
			using (MD5 md5 = System.Security.Cryptography.MD5.Create())
			{
				// Null hashes as the empty string; each byte becomes two lowercase hex digits, 32
				// characters in all.
				hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text == null ? "" : text));
			}
			StringBuilder sb = new StringBuilder();
			foreach (byte b in hash)
				sb.Append(b.ToString("x2"));
			return sb.ToString();
		}

		/// <summary>
		/// 比较已存密码与输入密码的摘要（不分大小写）
		/// </summary>
		public static bool ComparePassword(string stored, string given)
		{
			// Ignoring case lets an uppercase stored hex digest match MD5's lowercase output; if
			// either side is null the result is false.
			return stored != null && given != null && string.Compare(stored, given, StringComparison.OrdinalIgnoreCase) == 0;
		}

		/// <summary>
		/// 令牌：内容加论坛密钥（Basis.Token）的 MD5
		/// </summary>
		public static string Token(string text)
		{
			return MD5(text + Settings.Basis.Token);
		}

		/// <summary>
		/// HTML 编码
		/// </summary>
		public static string HtmlEncode(string text)
		{
			return HttpUtility.HtmlEncode(text == null ? "" : text);
		}

		/// <summary>
		/// 文本模式：HTML 编码并把换行转为 &lt;br /&gt;
		/// </summary>
		public static string TextEncode(string text)
		{
			// Encoding runs first so the inserted <br /> tags are not escaped. CRLF is folded to
			// LF so a Windows newline leaves no stray carriage return.
			return HtmlEncode(text).Replace("\r\n", "\n").Replace("\n", "<br />");
		}

		/// <summary>
		/// URL 编码
		/// </summary>
		public static string UrlEncode(string text)
		{
			return HttpUtility.UrlEncode(text == null ? "" : text);
		}

		/// <summary>
		/// 读取文件内容，文件不存在时为空串
		/// </summary>
		public static string Read(string path)
		{
			if (!File.Exists(path))
				return "";
			return File.ReadAllText(path, Encoding.UTF8);
		}
	}
}
