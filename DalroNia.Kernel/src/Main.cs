/*
 * Main is a page base class that renders through StringTemplate. OnInit runs the site-wide checks,
 * records the start time, verifies the user and checks forum access. A page then calls Using to
 * pick a template, Set to fill its attributes and AddStep to build the breadcrumb; Output finishes
 * the page and writes the rendered text.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using Antlr.StringTemplate;

using DalroNia.Provider;
using DalroNia.Kernel.Handlers;
using DalroNia.Kernel.Entity;


namespace DalroNia.Kernel
{
	public class Main : BasePage
	{
        /// <summary>
        /// Only Using assigns this field, and Set and Output dereference it, so Using must be
        /// called before either.
        /// </summary>
        private StringTemplate st;

		public string TemplateName
		{
            get
            {
                // A new Template is built on every read; GetInstance uses this Identifier to
                // choose the template group.
                return new Template().Identifier;
            }
        }

        private ArrayList navigations;
        public ArrayList Navigations
        {
            get
            {
                if (navigations == null)
                    navigations = new ArrayList();
                return navigations;
            }
        }

        public CreditCollection Credits
        {
            get
            {
                return UtilityHandler.GetCredits();
            }
        }

        public Anchor First
        {
            get
            {
                return new Anchor(Settings.Basis.ForumName, UtilityHandler.Url("~/Default.aspx"));
            }
        }

        /// <summary>
        /// The title is the last breadcrumb's text, or the forum name when no step was added. After
        /// AddStep("用户中心", ...) and AddStep("修改资料", ...), the title is "修改资料".
        /// </summary>
        public string Title
        {
            get
            {
                if (Navigations.Count > 0)
                    return ((Anchor)Navigations[Navigations.Count - 1]).Text;

                return First.Text;
            }
        }

        public bool IsGet
        {
            get
            {
                return Fetch.IsGet;
            }
        }

        public bool IsPost
        {
            get
            {
                return Fetch.IsPost;
            }
        }

        private Property property;
        public Property Property
        {
            get
            {
                if (property == null)
                    property = new Property();
                return property;
            }
        }

        private DateTime startTime;
        public DateTime StartTime
        {
            get
            {
                return startTime;
            }
            set
            {
                startTime = value;
            }
        }

        private double processTime;
        public double ProcessTime
        {
            get
            {
                return processTime;
            }
        }

        public int Queries
        {
            get
            {
                return conn.Queries;
            }
        }

        /// <summary>
        /// 提示
        /// </summary>
        /// <param name="message"></param>
        public void Prompt(string message)
        {
            // Passes null title, links and autojump, with showback true.
            Prompt(message, null, null, null, true);
        }

        /// <summary>
        /// 提示
        /// </summary>
        /// <param name="message"></param>
        public void Prompt(string message, string title, string links, string autojump, bool showback)
        {
            UtilityHandler.Prompt(message, title, links, autojump, showback);
        }

        public string Url(string url)
        {
            return UtilityHandler.Url(url);
        }

        /// <summary>
        /// 产生响应
        /// </summary>
        public void Output()
        {
            // Finish runs before the template is rendered, so ProcessTime is already set when the
            // template reads it through main.
            Finish();

            UtilityHandler.Output(st.ToString());
        }

        /// <summary>
        /// 取得模板实例
        /// </summary>
        public StringTemplate GetInstance(string name)
        {
            // Every instance gets the page itself as "main" and the user's administrator flag, so
            // templates reach page properties such as Title and Navigations through main.
            StringTemplateGroup stg = UtilityHandler.GetTemplateGroup(TemplateName);

            StringTemplate inst = stg.GetInstanceOf(name);
            inst.SetAttribute("main", this);
            inst.SetAttribute("isadministrator", user.IsAdministrator);

            return inst;
        }

        /// <summary>
        /// 加载模板
        /// </summary>
        public void Using(string template)
        {
            st = GetInstance(template);
        }

        /// <summary>
        /// With a single value, the compiler picks this overload over the params one below.
        /// </summary>
        public void Set(string name, object val)
        {
            st.SetAttribute(name, val);
        }

        /// <summary>
        /// aggrSpec follows StringTemplate's aggregate syntax, such as "link.{text,url}", with the
        /// values in the order the names are listed.
        /// </summary>
        public void Set(string aggrSpec, params object[] values)
        {
            st.SetAttribute(aggrSpec, values);
        }

        /// <summary>
        /// 为快捷导航添加一个链接
        /// </summary>
        /// <param name="text"></param>
        /// <param name="url"></param>
        public void AddStep(string text, string url)
        {
            // Steps appear in the order they are added, and the last one becomes Title. The URL
            // goes through UtilityHandler.Url, like First's "~/Default.aspx".
            Navigations.Add(new Anchor(text, Url(url)));
        }

        /// <summary>
        /// 取得请求值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string Get(string key)
        {
            return Fetch.Get(key);
        }

        /// <summary>
        /// 取得请求值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public int GetInt(string key)
        {
            string v = Get(key);
            // Parsing is tried even after IsNumeric passes. If Int32.Parse throws, for instance
            // OverflowException on a value beyond Int32 range, b stays false and the code falls
            // through to the prompt; if Prompt returns, the caller gets 0.
            if (Text.IsNumeric(v))
            {
                Int32 result = 0;
                bool b = false;
                try
                {
                    result = Int32.Parse(v);
                    b = true;
                }
                catch
                {
                    b = false;
                }
                if (b)
                    return result;
            }
            Prompt("参数无效！");
            return 0;
        }

        /// <summary>
        /// 取得请求值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetSafety(string key)
        {
            // Text.IsSafety decides; a value that fails gets the same prompt GetInt uses.
            string v = Get(key);
            if (!Text.IsSafety(v))
                Prompt("参数无效！");

            return v;
        }

        /// <summary>
        /// 取得 Post 值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string Post(string key)
        {
            return Fetch.Post(key);
        }

        /// <summary>
        /// 转义处理防止SQL注入攻击
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public string SqlEncode(string text)
        {
            return Text.SqlEncode(text);
        }

        /// <summary>
        /// 文本模式处理字串
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public string TextEncode(string text)
        {
            return Text.TextEncode(text);
        }

        /// <summary>
        /// 网页模式处理字串
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public string HtmlEncode(string text)
        {
            return Text.HtmlEncode(text);
        }

        /// <summary>
        /// 资源回收
        /// </summary>
        protected override void Finish()
        {
            // Milliseconds since startTime, which OnInit sets: a start at 12:00:00.000 and Finish
            // at 12:00:00.250 give 250.
            processTime = DateTime.Now.Subtract(startTime).TotalMilliseconds;

            base.Finish();
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Response.End stops the request after the redirect, so nothing below runs for a site
            // that is not installed.
            if (!Settings.Basis.Installed)
            {
                Response.Redirect("/Install/Default.aspx");
                Response.End();
            }

            if (Settings.Basis.ServiceDown)
            {
                Ubb ubb=UtilityHandler.GetUbb();

                // The links argument lists text,url pairs separated by '|'; the final false turns
                // off showback.
                Prompt(ubb.Ubb2Html(Settings.Basis.ReasonOfServiceDown), null, "信息返回页,index.aspx|用户登入页,user/login.aspx", null, false);
            }

            if (Fetch.IsPostFromOtherSite)
            {
                Prompt("页面请求方式非法！");
            }

            // The start time is taken after the install, service and post-origin checks, so
            // ProcessTime does not include them.
            startTime = DateTime.Now;

            // 当用户进入时检测用户特权
            user.VerifyStatus();

            // 是否能访问论坛
            CheckAction(user.NormalPermission.AllowAccessForum);
        }

        /// <summary>
        /// 检测用户操作权限
        /// </summary>
        public void CheckAction(bool allow)
        {
            UserHandler.CheckAction(allow);
        }
	}
}
