/*
 * Builds a small HTML notice page, writes it as the whole response of the current HTTP request and
 * ends that request. Both public paths go through End, so the caller's remaining code does not run
 * after them.
 */
using System;
using System.Text;
using System.Web;

namespace DalroNia.Provider
{
	/// <summary>
	/// 输出一个简单的提示页并结束响应
	/// </summary>
	public class Terminator
	{
		/// <summary>
		/// 显示错误信息并结束
		/// </summary>
		public void Throw(string message)
		{
			Throw(null, null, message, null, true);
		}

		/// <summary>
		/// 显示错误信息并结束；信息按原样输出（调用处都不给标题与链接）
		/// </summary>
		public void Throw(string code, string title, string message, string links, bool showback)
		{
			// The code paragraph appears only when code is neither null nor empty; the message
			// follows as given, then the back link when showback is set.
			StringBuilder sb = new StringBuilder();
			if (code != null && code != "")
				sb.Append("<p>代码：").Append(code).Append("</p>");
			sb.Append("<p>").Append(message).Append("</p>");
			if (showback)
				sb.Append("<p><a href=\"javascript:history.back();\">返回上一页</a></p>");
			End("错误", sb.ToString());
		}

		/// <summary>
		/// 弹出提示并返回上一页
		/// </summary>
		public void Alert(string message)
		{
			// JavaScriptStringEncode escapes quotes, backslashes and line breaks so the text fits
			// inside the double-quoted alert argument; history.back then returns the browser to
			// the previous page.
			string script = HttpUtility.JavaScriptStringEncode(message);
			End("提示", "<p>" + message + "</p><script type=\"text/javascript\">alert(\"" + script + "\");history.back();</script>");
		}

		private void End(string title, string body)
		{
			HttpResponse response = HttpContext.Current.Response;
			// Clear drops output already buffered so the notice page stands alone; End then stops
			// the request.
			response.Clear();
			response.ContentType = "text/html";
			response.Write("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\" /><title>" + title + "</title></head><body><h3>" + title + "</h3>" + body + "</body></html>");
			response.End();
		}
	}
}
