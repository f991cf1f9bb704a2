/*
 * Turns forum UBB markup into HTML. The input is HTML-encoded first, so literal angle brackets
 * stay text. Each tag kind is then replaced by its own regex, quotes last in a loop, and newlines
 * become <br />. SimpleHtml instead strips every bracket tag and keeps the encoded text.
 */
using System;
using System.Text.RegularExpressions;

namespace DalroNia.Provider
{
	/// <summary>
	/// UBB 代码转换：先 HTML 编码，再把 [b] [i] [u] [url] [img] [quote] [color] [size] 转为 HTML
	/// </summary>
	public class Ubb
	{
		private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

		/// <summary>
		/// 地址
		/// </summary>
		private const string Address = @"([^\[\]""]+?)";

		/// <summary>
		/// 重置状态（本实现不保存状态）
		/// </summary>
		public void Reset()
		{
		}

		/// <summary>
		/// UBB 转为 HTML
		/// </summary>
		public string Ubb2Html(string ubb)
		{
			string html = Text.HtmlEncode(ubb);

			// The lazy (.*?) with Singleline pairs each opening tag with the nearest closing tag,
			// even across lines; IgnoreCase lets [B]...[/B] match too.
			html = Regex.Replace(html, @"\[b\](.*?)\[/b\]", "<b>$1</b>", Options);
			html = Regex.Replace(html, @"\[i\](.*?)\[/i\]", "<i>$1</i>", Options);
			html = Regex.Replace(html, @"\[u\](.*?)\[/u\]", "<u>$1</u>", Options);
			html = Regex.Replace(html, @"\[url\]" + Address + @"\[/url\]", "<a href=\"$1\" target=\"_blank\">$1</a>", Options);
			html = Regex.Replace(html, @"\[url=" + Address + @"\](.*?)\[/url\]", "<a href=\"$1\" target=\"_blank\">$2</a>", Options);
			html = Regex.Replace(html, @"\[img\]" + Address + @"\[/img\]", "<img src=\"$1\" alt=\"\" />", Options);
			html = Regex.Replace(html, @"\[color=([#\w]+)\](.*?)\[/color\]", "<span style=\"color:$1\">$2</span>", Options);
			html = Regex.Replace(html, @"\[size=(\d)\](.*?)\[/size\]", "<font size=\"$1\">$2</font>", Options);

			// 引用可以嵌套，由内向外替换
			string previous;
			// The inner pattern will not cross another [quote opening, so each pass converts only
			// the innermost quotes. [quote][quote]a[/quote][/quote] converts in two passes, and a
			// third pass finds no change and stops.
			do
			{
				previous = html;
				html = Regex.Replace(html, @"\[quote(?:=[^\]]*)?\]((?:(?!\[quote[\]=]).)*?)\[/quote\]", "<blockquote class=\"quote\">$1</blockquote>", Options);
			}
			while (html != previous);

			return html.Replace("\r\n", "\n").Replace("\n", "<br />");
		}

		/// <summary>
		/// 去掉 UBB 标记的纯文本（HTML 编码，换行为 &lt;BR&gt;）
		/// </summary>
		public string SimpleHtml(string ubb)
		{
			string html = Text.HtmlEncode(ubb);
			// Removes any [word], [word=value] or closing tag, known or not, and keeps the text
			// between them; line breaks use the uppercase <BR> form.
			html = Regex.Replace(html, @"\[/?\w+(=[^\]]*)?\]", "", Options);
			return html.Replace("\r\n", "\n").Replace("\n", "<BR>");
		}
	}
}
