/*
 * Fills the fields of a message page from query values. The title and message are HTML-encoded,
 * and the title falls back to a fixed text when it is empty. The links value is a |-separated list
 * of text,url[,target] entries, each turned into a paragraph holding an anchor; RefHref and
 * RefText stand for the referrer. The autojump value becomes a 3-second meta refresh when it is
 * back or a URL on the request's own host and port, and showback=1 appends a back link.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using DalroNia.Provider;

namespace DalroNia.Admin
{
    /// <summary>
    /// 提示页面
    /// </summary>
    public class Prompt : DalroNia.Kernel.AdminMain
    {
        protected PlaceHolder Holder;
        #region 属性
        /// <summary>
        /// 页面标题
        /// </summary>
        public string PromptTitle;
        /// <summary>
        /// 提示信息
        /// </summary>
        public string Message;
        /// <summary>
        /// 提示下所带的链接
        /// </summary>
        public string Links;
        /// <summary>
        /// 自动跳转
        /// </summary>
        public string AutoJump;
        /// <summary>
        /// 是否允许显示返回
        /// </summary>
        public string ShowBack;
        #endregion

        #region Form Code
        public void Page_Load(object sender, EventArgs e)
        {
            string title = Fetch.Get("title");
            string qlinks = Fetch.Get("links");
            string qmessage = Fetch.Get("message");
            string qjump = Fetch.Get("autojump");
            bool bShowBack = Fetch.Get("showback") == "1";
            Message = Text.HtmlEncode(qmessage);
            PromptTitle = title == null || title == "" ? "系统提示" : Text.HtmlEncode(title);

            if (qlinks != null && qlinks != "")
            {
                // Example: "List,structure.aspx|Home,../index.aspx,_top" gives two anchors, and
                // the second one gets target _top.
                foreach (string m in qlinks.Split('|'))
                {
                    string[] o = m.Split(',');
                    // Entries without a comma are skipped. A target is added only when there are
                    // exactly three parts.
                    if (o.Length > 1)
                    {
                        if (o[1].Trim() == "RefHref")
                            o[1] = Fetch.Referrer;
                        // An empty URL, including one taken from the referrer, drops the entry.
                        if (o[1] != string.Empty && o[1] != null)
                        {
                            string l = "<p><a href='" + Text.HtmlEncode(o[1]) + "'";
                            if (o.Length == 3)
                                l += " target='" + Text.HtmlEncode(o[2].Trim()) + "'";
                            if (o[0].Trim() == "RefText")
                                o[0] = Fetch.Referrer;
                            l += ">" + Text.TextEncode(o[0].Trim()) + "</a></p>\r\n\t\t\t\t";
                            Links += l;
                        }
                    }
                }
            }

            Uri target;
            // The value is accepted when it is back. Otherwise it must contain no control
            // characters or backslashes and must resolve against the request URL to the same
            // authority. For example, list.aspx resolves to the current host and passes, while an
            // absolute URL to another host gives no jump.
            if (qjump != null && qjump != string.Empty && (qjump == "back" || !System.Text.RegularExpressions.Regex.IsMatch(qjump, @"[\x00-\x1f\\]")
                && Uri.TryCreate(Request.Url, qjump, out target) && target.Authority == Request.Url.Authority))
            {
                string u = qjump == "back" ? "javascript:history.back()" : qjump;
                AutoJump = "<meta http-equiv='refresh' content='3; url=" + Text.HtmlEncode(u) + "'>";
            }
            else
                AutoJump = "<!-- no jump -->";

            // The back link is appended after all parsed links, so it always comes last.
            if (bShowBack)
                Links += "<li><a href='javascript:history.back()'>返回上一页</a></li>";
            else
                Links += "<!-- no back -->";
        }
        #endregion

        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
        {
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
            // 不要使用代码编辑器修改它。
            //
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
    }
}
