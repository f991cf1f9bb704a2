/*
 * Provides small ASP.NET controls for page markup, plus two pagers that produce HTML strings.
 * Span, Anchor, Img and Place keep their text properties in ViewState and read a missing entry as
 * an empty string. Pager takes the current page from the page query value. It takes the total
 * either from the total query value through GetTotal or from its Total property. Calculate must
 * run after Total and Per are set and before rendering, because MaxPage stays 1 until then.
 * MiniPager holds no request state and builds a short run of page links from a format string and a
 * topic number.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DalroNia.Provider
{
	/// <summary>
	/// &lt;span&gt;，Text 原样输出
	/// </summary>
	public class Span : WebControl
	{
		public Span() : base(HtmlTextWriterTag.Span)
		{
		}

		public string Text
		{
			get
			{
				object text = ViewState["Text"];
				// A value never set reads as an empty string, not null.
				return text == null ? "" : (string)text;
			}
			set
			{
				ViewState["Text"] = value;
			}
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.Write(Text);
		}
	}

	/// <summary>
	/// 链接 &lt;a&gt;；未设 Text 时输出子控件
	/// </summary>
	public class Anchor : WebControl
	{
		public Anchor() : base(HtmlTextWriterTag.A)
		{
		}

		/// <summary>
		/// Chains to the parameterless constructor so the tag is still &lt;a&gt;.
		/// </summary>
		public Anchor(string text, string url) : this()
		{
			Text = text;
			Href = url;
		}

		public string Text
		{
			get
			{
				object text = ViewState["Text"];
				return text == null ? "" : (string)text;
			}
			set
			{
				ViewState["Text"] = value;
			}
		}

		public string Href
		{
			get
			{
				object href = ViewState["Href"];
				return href == null ? "" : (string)href;
			}
			set
			{
				ViewState["Href"] = value;
			}
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			// Href is always written, so an anchor without one renders href=""; the base call then
			// adds the usual WebControl attributes.
			writer.AddAttribute(HtmlTextWriterAttribute.Href, Href);
			base.AddAttributesToRender(writer);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			// A non-empty Text wins and child controls are not rendered; only an empty Text falls
			// back to them.
			if (Text != "")
				writer.Write(Text);
			else
				base.RenderContents(writer);
		}
	}

	/// <summary>
	/// 图片 &lt;img&gt;
	/// </summary>
	public class Img : WebControl
	{
		public Img() : base(HtmlTextWriterTag.Img)
		{
		}

		public string Src
		{
			get
			{
				object src = ViewState["Src"];
				return src == null ? "" : (string)src;
			}
			set
			{
				ViewState["Src"] = value;
			}
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			// As with Anchor, src is written even when empty.
			writer.AddAttribute(HtmlTextWriterAttribute.Src, Src);
			base.AddAttributesToRender(writer);
		}
	}

	/// <summary>
	/// 占位：InnerText 原样输出，不加标签
	/// </summary>
	public class Place : Control
	{
		public string InnerText
		{
			get
			{
				object text = ViewState["InnerText"];
				return text == null ? "" : (string)text;
			}
			set
			{
				ViewState["InnerText"] = value;
			}
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// base.Render is not called, so child controls of a Place are not output.
			writer.Write(InnerText);
		}
	}

	/// <summary>
	/// 分页：当前页取自查询字符串 page，总数可取自 total
	/// </summary>
	public class Pager : Control
	{
		private int _per = 20;
		/// <summary>
		/// 0 means not yet resolved; the CurrentPage getter fills it from the query string on first
		/// read.
		/// </summary>
		private int _currentPage = 0;
		private int _total = 0;
		private int _maxPage = 1;
		private NameValueCollection _items = new NameValueCollection();

		/// <summary>
		/// 每页记录数
		/// </summary>
		public int Per
		{
			get
			{
				return _per;
			}
			set
			{
				_per = value;
			}
		}

		/// <summary>
		/// 当前页（从 1 开始）
		/// </summary>
		public int CurrentPage
		{
			get
			{
				if (_currentPage < 1)
				{
					// Missing, non-numeric or below-1 values become 1: "?page=abc" and "?page=0"
					// give 1, "?page=3" gives 3. Assigning 0 or less through the setter makes the
					// next read parse the query again.
					if (!int.TryParse(Fetch.Get("page"), out _currentPage) || _currentPage < 1)
						_currentPage = 1;
				}
				return _currentPage;
			}
			set
			{
				_currentPage = value;
			}
		}

		/// <summary>
		/// 记录总数
		/// </summary>
		public int Total
		{
			get
			{
				return _total;
			}
			set
			{
				_total = value;
			}
		}

		/// <summary>
		/// 总页数
		/// </summary>
		public int MaxPage
		{
			get
			{
				return _maxPage;
			}
			set
			{
				_maxPage = value;
			}
		}

		/// <summary>
		/// 当前页之前的记录数
		/// </summary>
		public int PreviousRecords
		{
			get
			{
				// Page 3 with Per 20 gives 40, the number of rows to skip.
				return (CurrentPage - 1) * Per;
			}
		}

		/// <summary>
		/// 从查询字符串 total 取得总数；没有时返回 false，由调用者设置 Total
		/// </summary>
		public bool GetTotal()
		{
			int total;
			// A missing, non-numeric or negative total leaves Total unchanged and returns false.
			if (!int.TryParse(Fetch.Get("total"), out total) || total < 0)
				return false;
			_total = total;
			return true;
		}

		/// <summary>
		/// 计算总页数并校正当前页
		/// </summary>
		public void Calculate()
		{
			// Ceiling division: Total 45 and Per 20 give (45 + 19) / 20 = 3 pages; a zero Total or
			// Per still gives one page.
			_maxPage = _total <= 0 || _per <= 0 ? 1 : (_total + _per - 1) / _per;
			// Only a page past the end is clamped, e.g. ?page=9 with 3 pages becomes 3. Reading
			// CurrentPage here also resolves it from the query when needed.
			if (CurrentPage > _maxPage)
				_currentPage = _maxPage;
		}

		/// <summary>
		/// 页码链接中附加的查询项
		/// </summary>
		public void SetItem(string key, object value)
		{
			// A null value is stored as an empty string so the key still appears in page links.
			_items[key] = value == null ? "" : value.ToString();
		}

		private string PageUrl(int page)
		{
			HttpRequest request = HttpContext.Current.Request;
			// Works on a copy of the query string. SetItem entries overwrite same-named keys, and
			// total and page are set last so they always reflect this pager.
			NameValueCollection query = new NameValueCollection(request.QueryString);
			foreach (string key in _items.Keys)
				query[key] = _items[key];
			query["total"] = _total.ToString();
			query["page"] = page.ToString();

			StringBuilder sb = new StringBuilder(request.Path);
			string separator = "?";
			foreach (string key in query.Keys)
			{
				// Query entries without a key come back with a null key and are dropped.
				if (key == null)
					continue;
				sb.Append(separator).Append(HttpUtility.UrlEncode(key)).Append("=").Append(HttpUtility.UrlEncode(query[key]));
				// Later pairs are joined with the HTML entity because the URL is written inside an
				// href attribute.
				separator = "&amp;";
			}
			return sb.ToString();
		}

		private void AppendLink(StringBuilder sb, int page, string text)
		{
			sb.Append("<a href=\"").Append(PageUrl(page)).Append("\">").Append(text).Append("</a> ");
		}

		/// <summary>
		/// 页码链接 HTML
		/// </summary>
		public override string ToString()
		{
			int current = CurrentPage;
			StringBuilder sb = new StringBuilder();
			sb.Append("<div class=\"pager\"><span class=\"info\">共 ").Append(_total).Append(" 条，第 ").Append(current).Append("/").Append(_maxPage).Append(" 页</span> ");
			// First and previous links appear only past page 1, next and last only before MaxPage.
			if (current > 1)
			{
				AppendLink(sb, 1, "首页");
				AppendLink(sb, current - 1, "上一页");
			}
			// At most four pages on each side: current 7 of 20 gives 3 to 11, current 2 of 3 gives
			// 1 to 3.
			int first = Math.Max(1, current - 4);
			int last = Math.Min(_maxPage, current + 4);
			for (int i = first; i <= last; i++)
			{
				if (i == current)
					sb.Append("<strong>").Append(i).Append("</strong> ");
				else
					AppendLink(sb, i, i.ToString());
			}
			if (current < _maxPage)
			{
				AppendLink(sb, current + 1, "下一页");
				AppendLink(sb, _maxPage, "尾页");
			}
			sb.Append("</div>");
			return sb.ToString();
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write(ToString());
		}
	}

	/// <summary>
	/// 主题列表中的小分页：Url 中的 {0} 为页码，其后接主题编号
	/// </summary>
	public class MiniPager
	{
		private string _url = "";
		private int _topicId;
		private int _per = 20;
		private int _total;

		public string Url
		{
			get
			{
				return _url;
			}
			set
			{
				_url = value;
			}
		}

		public int TopicId
		{
			get
			{
				return _topicId;
			}
			set
			{
				_topicId = value;
			}
		}

		public int Per
		{
			get
			{
				return _per;
			}
			set
			{
				_per = value;
			}
		}

		public int Total
		{
			get
			{
				return _total;
			}
			set
			{
				_total = value;
			}
		}

		private string Link(int page)
		{
			// The page number fills {0} and the topic number is appended directly after, e.g. Url
			// "t.aspx?p={0}&id=" with page 2 and topic 15 gives "t.aspx?p=2&id=15".
			return "<a href=\"" + string.Format(_url, page) + _topicId + "\">" + page + "</a>";
		}

		/// <summary>
		/// 页码链接 HTML，只有一页时为空串
		/// </summary>
		public override string ToString()
		{
			// Ceiling division as in Pager; a Total of 0 gives 0 pages and so an empty string.
			int pages = _per <= 0 ? 1 : (_total + _per - 1) / _per;
			if (pages <= 1)
				return "";
			StringBuilder sb = new StringBuilder("<span class=\"minipager\">[ ");
			// Pages 1 to 4 are always listed: 7 pages give 1 2 3 4 ... 7, 5 pages give 1 2 3 4 5
			// with no ellipsis, and 3 pages give 1 2 3.
			for (int i = 1; i <= pages && i <= 4; i++)
				sb.Append(Link(i)).Append(" ");
			if (pages > 5)
				sb.Append("... ");
			if (pages > 4)
				sb.Append(Link(pages)).Append(" ");
			sb.Append("]</span>");
			return sb.ToString();
		}
	}
}
