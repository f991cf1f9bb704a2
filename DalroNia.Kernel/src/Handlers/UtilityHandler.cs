/*
 * Collects shared helpers for the forum kernel. It keeps per-thread Random and Ubb instances, and
 * offers cache-backed lookups that query a forum table only on a cache miss and otherwise return
 * the cached DataTable. Prompt builds a message page from link, back and redirect settings. It
 * fills the "header" template from GetTemplateGroup and passes the text to Output, which expands
 * include markers through Url and IncludeControl, substitutes template variables, then writes and
 * ends the response. CheckActionSpan throttles non-admin users by timestamps kept in one cookie
 * via WriteCookieValue, calling Prompt when an action comes too soon. Other members log actions,
 * rebuild the board tree file and drop its caches, format sizes, read credit settings, save votes
 * and move a user's records between ids.
 */
using System;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Net;
using System.Web;
using System.Xml;

using Antlr.StringTemplate;

using DalroNia.Provider;
using static DalroNia.Kernel.DALFactory.DataAccess;
using DalroNia.Kernel.Entity;

namespace DalroNia.Kernel.Handlers
{
    /// <summary>
    /// 核心功能中的工具类
    /// </summary>
    public class UtilityHandler
    {
        /// <summary>
        /// 全局使用的随机数对象（每个线程一个）
        /// </summary>
        /// <returns>System.Random</returns>
        [ThreadStatic]
        private static System.Random random = null;
        /// <summary>
        /// The backing field is ThreadStatic, so each thread lazily creates its own Random on first
        /// call and reuses it afterwards; threads never share one instance.
        /// </summary>
        public static Random GetRandom()
        {
            if (random == null)
            {
                random = new Random();
            }
            return random;
        }

        /// <summary>
        /// 获得UBB对象
        /// </summary>
        /// <returns>DalroNia.Provider.Ubb</returns>
        [ThreadStatic]
        private static DalroNia.Provider.Ubb ubb = null;
        /// <summary>
        /// Like GetRandom, the Ubb is created once per thread and then handed to every later caller
        /// on that thread.
        /// </summary>
        public static Ubb GetUbb()
        {
            if (ubb == null)
            {
                ubb = new Ubb();
            }
            // Reset runs on every fetch, not only after creation, because the same instance is
            // reused by successive callers on the thread.
            ubb.Reset();
            return ubb;
        }

        /// <summary>
        /// 获得模版组实例
        /// </summary>
        public static StringTemplateGroup GetTemplateGroup(string template)
        {
            // The mapped physical path of common/styles/<template> serves both as the cache key
            // and as the file dependency, so a change at that path drops the entry and the next
            // call builds a fresh group.
            string path = Fetch.MapPath("common/styles/" + template);
            object obj = CacheProvider.Get(path);

            if (obj == null)
            {
                StringTemplateGroup result = new StringTemplateGroup(template, path);

                CacheProvider.Set(path, result, new System.Web.Caching.CacheDependency(path));
                return result;
            }
            else
            {
                return (StringTemplateGroup)obj;
            }
        }

        /// <summary>
        /// 获得友情链接
        /// </summary>
        public static DataTable GetFriendLinks(Connection conn)
        {
            // Cached with no dependency, so the links are only re-read after the entry is removed
            // or evicted; rows come sorted by SortId, then by Id.
            object obj = CacheProvider.Get("$velsarix.forum.friendlinks");
            if (obj == null)
            {
                DataTable result = conn.ExecuteQuery("SELECT Id, [Text], Url, Logo, SortId FROM [<@'@>Link](nolock) ORDER BY SortId ASC,Id ASC");
                CacheProvider.Set("$velsarix.forum.friendlinks", result, null);
                return result;
            }
            else
            {
                return (DataTable)obj;
            }
        }

        /// <summary>
        /// 获得版块权限许可列表
        /// </summary>
        public static DataTable GetPermitList(Connection conn)
        {
            // Same miss-then-cache pattern as GetFriendLinks; the whole permit table is held in
            // one cached DataTable ordered by Id.
            object obj = CacheProvider.Get("$velsarix.providers.fileupload.filepermit");
            if (obj == null)
            {
                DataTable result = conn.ExecuteQuery("SELECT Id, UID, GroupId, BoardId, Permission, Expirty FROM [<@'@>Permit](nolock) ORDER BY Id ASC");
                CacheProvider.Set("$velsarix.providers.fileupload.filepermit", result, null);
                return result;
            }
            else
            {
                return (DataTable)obj;
            }
        }

        /// <summary>
        /// 强制用户登录
        /// </summary>
        public static void RequireLogin()
        {
            // Only the presence of the user-key cookie is checked here; Prompt then renders the
            // login page and ends the response through Output.
            if (CookieProvider.Get(CookieKey.UserKey) == null)
            {
                UtilityHandler.Prompt("请先登录社区，如果你没有社区的帐号，请注册。", null, "立刻登录", "/login", true);
            }
        }

        /// <summary>
        /// 检查用户两次操作的时间间隔
        /// </summary>
        public static void CheckActionSpan(User user, ActionSpanEnum actionSpan)
        {
            // Administrators skip every interval check.
            if (user.IsAdmin)
            {
                return;
            }

            // The enum name becomes the sub-key inside the shared cookie, so each action type
            // keeps its own timestamp; enum values not listed below pass without any check.
            string key = actionSpan.ToString();
            switch (actionSpan)
            {
                case ActionSpanEnum.Visit:
                    {
                        // WriteCookieValue returns false only when the last stamp is too recent,
                        // and it does not restamp in that case, so a rejected attempt does not
                        // restart the wait.
                        if (!WriteCookieValue(Settings.Access.VisitSpan, key))
                        {
                            UtilityHandler.Prompt(string.Format("两次访问的间隔不能小于 {0} 秒！", Settings.Access.VisitSpan), null, "返回上一页,$referer", null, true);
                        }
                    }
                    break;
                case ActionSpanEnum.Post:
                    {
                        if (!WriteCookieValue(Settings.Access.PostSpan, key))
                        {
                            UtilityHandler.Prompt(string.Format("两次发帖的间隔不能小于 {0} 秒！", Settings.Access.PostSpan), null, "返回上一页,$referer", null, true);
                        }
                    }
                    break;
                case ActionSpanEnum.Search:
                    {
                        if (!WriteCookieValue(Settings.Access.SearchSpan, key))
                        {
                            UtilityHandler.Prompt(string.Format("两次搜索的间隔不能小于 {0} 秒！", Settings.Access.SearchSpan), null, "返回上一页,$referer", null, true);
                        }
                    }
                    break;
            }
        }


        /// <summary>
        /// 写Cookie记录
        /// </summary>
        private static bool WriteCookieValue(int span, string key)
        {
            // All throttled actions share this one cookie, with one sub-value per action key
            // holding the last allowed time as local "yyyy-MM-dd HH:mm:ss".
            HttpCookie actionSpanCookie = CookieProvider.Get("$velsarix.sys.actionspan");
            if (actionSpanCookie == null)
            {
                // No cookie yet means this is the first tracked action, so it is stamped and
                // allowed.
                actionSpanCookie = CookieProvider.Set("$velsarix.sys.actionspan");
                actionSpanCookie.Values[key] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                CookieProvider.Save(actionSpanCookie);
                return true;
            }

            // The cookie exists but this action has no stamp yet, which is treated the same as a
            // first action.
            if (actionSpanCookie.Values[key] == null || actionSpanCookie.Values[key] == string.Empty)
            {
                actionSpanCookie.Values[key] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                CookieProvider.Save(actionSpanCookie);
                return true;
            }

            DateTime now = DateTime.Now;

            // The stored text is parsed back into a DateTime. For example, with span 30 and a
            // stamp of 10:00:00, a request at 10:00:20 gives 20 seconds and is refused; one at
            // 10:00:31 is allowed and restamped.
            TimeSpan t = now.Subtract(DateTime.Parse(actionSpanCookie.Values[key]));

            // The comparison is strict, so exactly span seconds after the stamp is still refused.
            if (t.TotalSeconds > span)
            {
                actionSpanCookie.Values[key] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                CookieProvider.Save(actionSpanCookie);
                return true;
            }
            return false;
        }

        /// <summary>
        /// HTTP提交XmlDocument对象到指定的url
        /// </summary>
        /// <param name="xmlDoc">要提交的xml文档对象</param>
        /// <param name="url">要提交到的URL</param>
        /// <returns>System.Xml.XmlDocument返回的xml文档对象</returns>
        public static XmlDocument XmlHttpSend(XmlDocument xmlDoc, string url)
        {
            // Sends the document's InnerXml as a POST body and parses the reply as XML; network,
            // HTTP or parse errors are not caught and reach the caller.
            WebRequest request = WebRequest.Create(url);
            request.Method = "POST";
            string parameter = xmlDoc.InnerXml;
            // The request body is encoded with the platform default encoding, while the reply
            // below is read as UTF-8.
            Encoding encoding = Encoding.Default;
            byte[] dataBytes = encoding.GetBytes(parameter);
            Stream requestStream = request.GetRequestStream();
            requestStream.Write(dataBytes, 0, dataBytes.Length);
            requestStream.Close();
            WebResponse response = request.GetResponse();
            requestStream = response.GetResponseStream();
            StreamReader streamReader = new StreamReader(requestStream, Encoding.GetEncoding("UTF-8"));
            string receiveXmlStr = streamReader.ReadToEnd();
            streamReader.Close();
            response.Close();
            XmlDocument responseDoc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities that the reply
            // refers to.
            responseDoc.XmlResolver = null;
            responseDoc.LoadXml(receiveXmlStr);
            return responseDoc;
        }

        /// <summary>
        /// Shorthand for the default title, no extra links, no redirect and a back link.
        /// </summary>
        public static void Prompt(string message)
        {
            Prompt(message, null, null, null, true);
        }
        /// <summary>
        /// links holds entries split by '|', each "text,url" or "text,url,target"; for example
        /// "Home,/index.aspx,_blank|Back,$referer" gives two links, the second pointing at the
        /// referrer. autojump is "E" for no redirect, "W" for the message page, or a URL.
        /// </summary>
        public static void Prompt(string message, string title, string links, string autojump, bool showback)
        {
            string siteUrl = "";

            // A null or empty title falls back to the built-in default title.
            if (title == null || title == "")
            {
                title = "VELSARIX提示信息";
            }

            // The current Template's Identifier picks the style folder whose group supplies the
            // "header" template.
            Template template = new Template();
            StringTemplateGroup tgroup = GetTemplateGroup(template.Identifier);
            StringTemplate t = tgroup.GetInstanceOf("header");

            string[] linkSpecs;
            string addonLink = "";
            if (links != null && links != "")
            {
                linkSpecs = links.Split('|');
                for (int i = 0; i < linkSpecs.Length; i++)
                {
                    string[] linkFields = linkSpecs[i].Split(',');
                    // Entries without a comma carry no URL and are skipped.
                    if (linkFields.Length <= 1)
                    {
                        continue;
                    }
                    // A URL of "$referer" is replaced with the request's referrer, and the entry
                    // is dropped below when that comes back empty.
                    if (linkFields[1].Trim() == "$referer")
                    {
                        linkFields[1] = Fetch.Referrer;
                    }
                    if (string.IsNullOrEmpty(linkFields[1]))
                    {
                        continue;
                    }

                    // The URL first goes through Url's reverse rewrite rules and is then
                    // HTML-attribute encoded.
                    string link = string.Concat("<p>&bull; <a href=\"", HttpUtility.HtmlAttributeEncode(Url(linkFields[1])), "\"");
                    // A target is added only when the entry has exactly three fields; with four or
                    // more, no target is written.
                    if (linkFields.Length == 3)
                    {
                        link = string.Concat(link, " target='", linkFields[2].Trim(), "'");
                    }
                    // A text of "$referer" shows the encoded referrer address itself; any other
                    // text is placed trimmed between the anchor tags.
                    if (linkFields[0].Trim() == "$referer")
                    {
                        linkFields[0] = DalroNia.Provider.Text.TextEncode(Fetch.Referrer);
                    }
                    link = string.Concat(link, ">", linkFields[0].Trim(), "</a></p>");
                    addonLink += link;
                }
            }

            string _autojump = "";
            string backAction = "";


            // A null autojump falls to the default branch and yields no redirect; "W" is rewritten
            // here and then passed through Url again below.
            switch (autojump)
            {
                case "E":
                    {
                        _autojump = "";
                    }
                    break;
                case "W":
                    {
                        _autojump = Url("/showmessage.aspx");
                    }
                    break;
                default:
                    {
                        if (autojump != null)
                        {
                            _autojump = autojump;
                        }
                        else
                        {
                            _autojump = "";
                        }
                    }
                    break;

            }
            if (showback)
            {
                backAction = "<p><a href=\"javascript:history.back();\">点击这里返回上一页</a></p>";
            }


            // The redirect script waits Settings.Style.DelayOfMessageShow before navigating, and
            // setTimeout reads that value as milliseconds.
            if (_autojump != string.Empty)
            {
                siteUrl = "<script>setTimeout(\"window.location.href='" + Url(_autojump) + "'\", " + Settings.Style.DelayOfMessageShow + ");</script>";
            }
            else
            {
                siteUrl = "";
            }


            // These attribute names must match the ones the "header" template reads.
            t.SetAttribute("template", template);
            t.SetAttribute("title", title);
            t.SetAttribute("message", message);
            t.SetAttribute("addon", addonLink);
            t.SetAttribute("back", backAction);
            t.SetAttribute("autojump", _autojump);
            t.SetAttribute("siteurl", siteUrl);

            // The navigation trail holds a single entry titled like the page, which goes back in
            // browser history.
            Main m = new Main();
            m.Navigations.Add(new Anchor(title, "javascript:history.back();"));

            t.SetAttribute("main", m);

            // Output ends the response, so Prompt is always the last step of the request that
            // calls it.
            Output(t.ToString());
        }


        /// <summary>
        /// 输出信息
        /// </summary>
        /// <param name="content">输出的内容</param>
        public static void Output(string content)
        {
            // Two marker forms are expanded in order: #INCLUDE FILE="x"# becomes Url(x), and
            // #INCLUDECONTROL FILE="name" ARGS="..."# becomes the rendered control. Because '.'
            // does not match newlines, a marker must sit on one line.
            content = Regex.Replace(content, "#INCLUDE FILE=\"(.*?)\"#", new MatchEvaluator(ReplaceUrl), RegexOptions.IgnoreCase | RegexOptions.Compiled);
            content = Regex.Replace(content, "#INCLUDECONTROL FILE=\"(.*?)\" ARGS=\"(.*?)\"#", new MatchEvaluator(IncludeControl), RegexOptions.IgnoreCase | RegexOptions.Compiled);

            Template t = new Template();
            // Two fixed placeholder tokens are replaced with text built around the current
            // template's Identifier.
            content = content.Replace("<%$COMMON_TEMPLATE_VARS_UID%>", "00000000000000000000000000000000" + t.Identifier);
            content = content.Replace("<%$L_TEMPLATE_VARS_UID%>", "SOF_STRING_LB" + t.Identifier + "_SOF_STRING_RB");

            // Every template variable replaces its "<%$key%>" token; tokens with no matching key
            // stay in the output.
            foreach (System.Collections.DictionaryEntry de in t.Vars())
            {
                content = content.Replace("<%$" + de.Key.ToString() + "%>", de.Value.ToString());
            }
            // Writing is followed by Fetch.End, so Output must be the final step of a page.
            Fetch.Write(content);
            Fetch.End();
        }
        /// <summary>
        /// Tries the reverse rewrite rules in order and returns the first match's replacement, with
        /// ".aspx" anywhere in the result swapped for the configured extension. For example,
        /// LookFor "^/topic\.aspx\?id=(\d+)$" with SendTo "/topic-$1.aspx" and extension ".html"
        /// turns "/topic.aspx?id=5" into "/topic-5.html". Unmatched URLs come back unchanged.
        /// </summary>
        public static string Url(string url)
        {
            RewriterRuleCollection rules = DalroNia.Provider.Settings.Rewriter.ReverseRules;

            for (int i = 0; i < rules.Count; i++)
            {
                // A new case-insensitive Regex is built for each rule on every call.
                Regex lookFor = new Regex(rules[i].LookFor, RegexOptions.IgnoreCase);
                if (lookFor.IsMatch(url) == true)
                {
                    return lookFor.Replace(url, rules[i].SendTo).Replace(".aspx", Settings.Rewriter.Extension);
                }
            }

            return url;
        }
        /// <summary>
        /// Group 1 is the quoted FILE value of an #INCLUDE marker.
        /// </summary>
        private static string ReplaceUrl(Match m)
        {
            return Url(m.Groups[1].Value);
        }
        /// <summary>
        /// Parses ARGS for "id=word", which gives the namespace, and "class=word", which gives the
        /// control's parameter string. For example, ARGS="id=Foo class=bar" yields namespace Foo
        /// and parameters "bar". Since \w stops at a dot, a dotted namespace cannot be given this
        /// way.
        /// </summary>
        private static string IncludeControl(Match m)
        {
            string controlName = m.Groups[1].Value;
            string controlArgs = "";
            string controlNamespace = "";
            string args = m.Groups[2].Value;
            if (args != null && args != "" && args != string.Empty)
            {
                Match id = Regex.Match(args, "id=(\\w*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (id.Success)
                {
                    controlNamespace = id.Groups[1].Value;
                }
                Match c = Regex.Match(args, "class=(\\w*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (c.Success)
                {
                    controlArgs = c.Groups[1].Value;
                }
            }
            return IncludeControlHandler(controlName, controlArgs, controlNamespace);
        }
        private static string IncludeControlHandler(string controlName, string controlArgs, string controlNamespace)
        {
            // Without an id, controls are looked up in DalroNia.Kernel.Controls.
            if (controlNamespace == string.Empty)
            {
                controlNamespace = "DalroNia.Kernel.Controls";
            }
            string type = controlNamespace + "." + controlName;

            // If creation yields null, the marker becomes empty text; an object that is not a Part
            // makes the cast throw.
            Part p = (Part)Reflection.CreateObject(type, controlNamespace);
            if (p == null)
            {
                return "";
            }
            p.SetParameters(controlArgs);
            return p.ToString();
        }

        /// <summary>
        /// 获得版块表单
        /// </summary>
        public static DataTable GetBoardList(Connection conn)
        {
            // Same cache pattern as the other lookups; RewriteBoardStructureCache removes this
            // key, so the next call re-queries after boards change.
            object obj = CacheProvider.Get("$velsarix.forum.boardlist");

            DataTable dt;
            if (obj != null)
            {
                dt = (DataTable)obj;
            }
            else
            {
                dt = DataService.GetBoardList(conn);
                CacheProvider.Set("$velsarix.forum.boardlist", dt, null);
            }
            return dt;
        }

        /// <summary>
        /// 获得版块主题表单
        /// </summary>
        public static DataTable GetSubjectList(Connection conn)
        {
            // Subjects are cached under their own key with no dependency, so they refresh only
            // after removal or eviction.
            object obj = CacheProvider.Get("$velsarix.sys.subjects");

            DataTable dt;
            if (obj != null)
            {
                dt = (DataTable)obj;
            }
            else
            {
                dt = DataService.GetBoardSubjectList(conn);
                CacheProvider.Set("$velsarix.sys.subjects", dt, null);
            }
            return dt;
        }

        /// <summary>
        /// 获得论坛版主列表
        /// </summary>
        public static DataTable GetModeratorList(Connection conn)
        {
            object obj = CacheProvider.Get("$velsarix.forum.moderators");
            if (obj == null)
            {
                // Board id 0 is passed to load the moderator list that is cached for the whole
                // forum.
                DataTable moderatorTable = DataService.GetBoardModeratorListByBoardId(0, conn);
                CacheProvider.Set("$velsarix.forum.moderators", moderatorTable, null);
                return moderatorTable;
            }
            else
            {
                return (DataTable)obj;
            }
        }

        /// <summary>
        /// 获得论坛置顶帖
        /// </summary>
        public static DataTable GetToppedTopics(Connection conn)
        {
            object obj = CacheProvider.Get("$velsarix.forum.topped");
            if (obj != null)
            {
                // The cast uses 'as', so a non-DataTable stored under this key would come back as
                // null instead of throwing.
                return obj as DataTable;
            }
            DataTable toppedTopics = DataService.GetToppedTopics(conn);
            CacheProvider.Set("$velsarix.forum.topped", toppedTopics, null);
            return toppedTopics;
        }

        /// <summary>
        /// 获得等级列表
        /// </summary>
        public static DataTable GetLevelList(Connection conn)
        {
            object obj = DalroNia.Provider.CacheProvider.Get("$velsarix.forum.levels");

            if (obj != null)
            {
                return (DataTable)obj;
            }
            else
            {
                // Levels are cached sorted by Post in descending order.
                DataTable dt = conn.ExecuteQuery("SELECT Id, Name, Star, Post FROM [<@'@>Level](nolock) ORDER BY Post DESC");
                CacheProvider.Set("$velsarix.forum.levels", dt, null);
                return dt;
            }
        }

        /// <summary>
        /// 获得随机广告列表
        /// </summary>
        public static DataTable GetRandomAdvertise(Connection conn)
        {
            object obj = DalroNia.Provider.CacheProvider.Get("RandomAdvertise");
            if (obj == null)
            {
                // Expiry is filtered only when the query runs, so an ad that expires after caching
                // stays in the cached table until the entry is refreshed.
                DataTable rowResult = conn.ExecuteQuery("SELECT Id, Name, Content FROM [<@'@>Advertise](nolock) where (Expirty IS NULL) OR (Expirty >= getdate())");
                CacheProvider.Set("RandomAdvertise", rowResult, null);
                return rowResult;
            }
            else
            {
                return (DataTable)obj;
            }
        }

        /// <summary>
        /// 记录具有写操作的动作，如用户积分操作、管理员与版主管理行为等
        /// </summary>
        public static void Log(string action, int uid, string username, bool forsystem, Connection conn)
        {
            // Action, username and the client IP are SqlEncoded; the time comes from the
            // database's getdate(), and forsystem is stored as '1' or '0'.
            conn.ExecuteNonQuery("INSERT INTO [<@'@>Log]([Action],[UID],[Username],[Ip],[AddTime],[ForSystem]) VALUES ('" + DalroNia.Provider.Text.SqlEncode(action) + "'," + uid + ",'" + DalroNia.Provider.Text.SqlEncode(username) + "','" + DalroNia.Provider.Text.SqlEncode(Fetch.UserIp) + "',getdate(),'" + (forsystem ? "1" : "0") + "')");
        }

        /// <summary>
        /// 重写版块结构缓存文件
        /// </summary>
        public static void RewriteBoardStructureCache(Connection conn)
        {
            //更新编辑器结构XML
            int currentCatid = -1;
            // Each category node is first written with the placeholder text in treeIndent, which
            // is later replaced by that category's board names joined with CRLF.
            string treeOptions = string.Empty;
            string treeIndent = "BID-XID";

            StringBuilder treeAllBoards = new StringBuilder();
            // Rows come straight from DataService, not from the cache, so the file reflects
            // current data.
            DataTable dt = DataService.GetBoardList(conn);

            foreach (DataRow dr in dt.Rows)
            {
                // A new category starts a node. Rows must be grouped by CategoryId; a category
                // that reappears later gets a second node. The starting value of -1 makes the
                // first row always open a node.
                if (currentCatid != (int)dr["CategoryId"])
                {
                    currentCatid = (int)dr["CategoryId"];
                    // This fills the previous category's placeholder; on the first row the builder
                    // is empty, so nothing changes. For rows (1,A), (1,B), (2,C), category 1
                    // receives "A\r\nB\r\n\r\n".
                    treeAllBoards.Replace(treeIndent, treeOptions + "\r\n");
                    treeOptions = string.Empty;
                    treeAllBoards.Append("<tree text=\"" + treeIndent + "\" bid=\"" + dr["CategoryId"].ToString() + "\" parentbid=\"0\" value=\"-\" fruit=\"公共节点\">\r\n");
                }

                treeOptions = treeOptions + dr["BoardName"].ToString() + "\r\n";
                // Rows with ParentId below 1 are marked "折叠节点"; all other rows are marked "版块".
                string layer = (int)dr["ParentId"] < 1 ? "折叠节点" : "版块";

                treeAllBoards.Append(string.Concat("<tree bid=\"", dr["Id"].ToString(), "\" fruit=\"", layer, "\" text=\"", dr["boardname"].ToString(), "\" />\r\n"));
            }

            // The last category's placeholder is filled after the loop, since no later category
            // change triggers it.
            treeAllBoards.Replace(treeIndent, treeOptions + "\r\n");
            string physicalTreeIndent = Fetch.MapPath("common/styles/default/treeOptions.xml");
            // The file is overwritten rather than appended and written as UTF-8.
            using (StreamWriter objSw = new StreamWriter(physicalTreeIndent, false, Encoding.UTF8))
            {
                objSw.Write(treeAllBoards.ToString());
                objSw.Close();
            }

            // Dropping these keys, including the board list read by GetBoardList, makes later
            // readers rebuild from the new data.
            CacheProvider.Remove("$mivibex.norranix.cache.tree.boards");
            CacheProvider.Remove("$velsarix.norranix.board.quickjump");
            CacheProvider.Remove("$velsarix.forum.boardlist");
        }

        /// <summary>
        /// 获得论坛版块权限
        /// </summary>
        public static Restrict GetBoardRestrict(int boardid, Connection conn)
        {
            // Unlike GetBoard, an unknown boardid leaves Select empty, and indexing [0] throws.
            Board board = new Board(GetBoardList(conn).Select(string.Concat("Id=", boardid))[0]);
            return board.Restrict;
        }

        /// <summary>
        /// 把附件长度转换为 KB,MB, GB这样的单位
        /// </summary>
        public static string ParseSize(int size)
        {
            // Zero is shown as "0K", while other small values use a "b" suffix.
            if (size == 0)
            {
                return "0K";
            }

            // Values of 1048576 bytes and up are shown in MB with two decimals, for example
            // 3145728 as "3.00MB". Values from 1024 up are shown in KB, for example 1536 as
            // "1.50KB". Smaller or negative sizes print as "<n>b".
            double dec = (double)size / 1048576;
            if (dec >= 1)
            {
                return dec.ToString("0.00") + "MB";
            }

            dec = (double)size / 1024;
            if (dec >= 1)
            {
                return dec.ToString("0.00") + "KB";
            }

            return size + "b";
        }

        /// <summary>
        /// 获得积分设置列表
        /// </summary>
        public static CreditCollection GetCredits()
        {
            // The parsed XmlDocument is cached with a file dependency on credits.config, and a
            // fresh CreditCollection is built from it on every call.
            CreditCollection credits = new CreditCollection();
            object obj = CacheProvider.Get("$velsarix.sys.credits");
            XmlDocument doc = null;
            if (obj == null)
            {
                string path = Fetch.MapPath("Settings/credits.config");
                doc = new XmlDocument();
                doc.Load(path);
                CacheProvider.Set("$velsarix.sys.credits", doc, new System.Web.Caching.CacheDependency(path));
            }
            else
            {
                doc = (XmlDocument)obj;
            }

            // Each child node needs Field, Name, Unit, Rate and Enabled elements. A missing one
            // throws a NullReferenceException, and Rate must parse as int and Enabled as bool or
            // parsing throws.
            XmlNodeList nodes = doc.DocumentElement.ChildNodes;
            for (int i = 0; i < nodes.Count; i++)
            {
                Credit credit = new Credit();
                credit.Field = nodes[i].SelectSingleNode("Field").InnerText;
                credit.Name = nodes[i].SelectSingleNode("Name").InnerText;
                credit.Unit = nodes[i].SelectSingleNode("Unit").InnerText;
                credit.Rate = int.Parse(nodes[i].SelectSingleNode("Rate").InnerText);
                credit.Enabled = bool.Parse(nodes[i].SelectSingleNode("Enabled").InnerText);
                credits.Add(credit);
            }
            return credits;
        }

        /// <summary>
        /// 把数据行转换为版块对象数组
        /// </summary>
        public static Board[] RowsToBoards(DataRow[] rows)
        {
            // Boards keep the order of the rows; an empty array gives an empty result.
            Board[] boards = new Board[rows.Length];
            for (int i = 0; i < boards.Length; i++)
            {
                boards[i] = new Board(rows[i]);
            }
            return boards;
        }

        /// <summary>
        /// 获得指定版块
        /// </summary>
        public static Board GetBoard(int boardid, Connection conn)
        {
            Board board = null;
            DataTable dt = GetBoardList(conn);
            // The lookup runs against the cached board list; null is returned when no row has that
            // Id.
            DataRow[] rows = dt.Select(string.Concat("Id=", boardid));
            if (rows.Length > 0)
            {
                board = new Board(rows[0]);
            }
            return board;
        }

        /// <summary>
        /// 获得投票
        /// </summary>
        public static Vote GetVote(int voteid, Connection conn)
        {
            Vote vote = null;
            // Returns null when no vote has that id; otherwise only the first row is used.
            string sql = string.Concat("SELECT * FROM [<@'@>Vote](nolock) WHERE id=", voteid);
            DataTable dt = conn.ExecuteQuery(sql);
            if (dt.Rows.Count > 0)
            {
                vote = new Vote(dt.Rows[0]);
            }
            return vote;
        }

        /// <summary>
        /// 保存投票
        /// </summary>
        public static void SaveVote(Vote v, Connection conn)
        {
            string tickets = "";
            // Counts are joined with commas and the trailing comma is trimmed, so {3,0,5} is
            // stored as "3,0,5". An empty Tickets array makes Substring get a length of -1 and
            // throw.
            for (int i = 0; i < v.Tickets.Length; i++)
            {
                tickets = tickets + v.Tickets[i].ToString() + ",";
            }
            tickets = tickets.Substring(0, tickets.Length - 1);

            string sql = string.Concat("UPDATE [<@'@>Vote] SET users='", DalroNia.Provider.Text.SqlEncode(v.Users), "', tickets='", tickets, "' WHERE id=", v.Id);
            conn.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// 转移用户数据
        /// </summary>
        public static void TransferUser(int sourceUID, int destUID, string destUsername, Connection conn)
        {
            // The name is encoded once and reused in every statement below.
            destUsername = DalroNia.Provider.Text.SqlEncode(destUsername);

            // Each UPDATE moves one kind of reference from sourceUID to destUID. Tables that store
            // a name also get destUsername, and both sides of Friend and Adoration relations are
            // moved.
            conn.ExecuteNonQuery("UPDATE [<@'@>Reply](nolock) SET AuthorId=" + destUID + ", AuthorName='" + destUsername + "' WHERE AuthorId=" + sourceUID);
            conn.ExecuteNonQuery("UPDATE [<@'@>Topic](nolock) SET authorid=" + destUID + ", AuthorName='" + destUsername + "' WHERE authorid = " + sourceUID);
            conn.ExecuteNonQuery("UPDATE [<@'@>Topic](nolock) SET LastReplyUID=" + destUID + ", LastReplyAuthor='" + destUsername + "' WHERE LastReplyUID = " + sourceUID);
            conn.ExecuteNonQuery("UPDATE [<@'@>Board](nolock) SET LastTopicUID=" + destUID + ", LastTopicAuthor='" + destUsername + "' WHERE LastTopicUID = " + sourceUID);
            conn.ExecuteNonQuery("UPDATE [<@'@>Log](nolock) SET uid=" + destUID + ", username='" + destUsername + "' WHERE uid = " + sourceUID);
            conn.ExecuteNonQuery("UPDATE [<@'@>Attach](nolock) SET uid=" + destUID + ", username='" + destUsername + "' WHERE uid = " + sourceUID);
            conn.ExecuteNonQuery("UPDATE [<@'@>Message](nolock) SET SenderId=" + destUID + ", SenderName='" + destUsername + "' WHERE SenderId = " + sourceUID);
            conn.ExecuteNonQuery("UPDATE [<@'@>Adoration](nolock) SET IdolaterId=" + destUID + " WHERE IdolaterId = " + sourceUID);
            conn.ExecuteNonQuery("UPDATE [<@'@>Favourite](nolock) SET UID=" + destUID + " WHERE UID = " + sourceUID);
            conn.ExecuteNonQuery("UPDATE [<@'@>Friend](nolock) SET FriendId=" + destUID + " WHERE FriendId = " + sourceUID);
            conn.ExecuteNonQuery("UPDATE [<@'@>Friend](nolock) SET UID=" + destUID + " WHERE UID = " + sourceUID);
            conn.ExecuteNonQuery("UPDATE [<@'@>Permit](nolock) SET uid=" + destUID + " WHERE uid = " + sourceUID);
            conn.ExecuteNonQuery("UPDATE [<@'@>Online](nolock) SET uid=" + destUID + ", username='" + destUsername + "' WHERE uid = " + sourceUID);
            conn.ExecuteNonQuery("UPDATE [<@'@>Adoration](nolock) SET IdolId=" + destUID + " WHERE IdolId = " + sourceUID);
            conn.ExecuteNonQuery("UPDATE [<@'@>Moderator](nolock) SET uid=" + destUID + ", username='" + destUsername + "' WHERE uid = " + sourceUID);
            conn.ExecuteNonQuery("UPDATE [<@'@>Conferred](nolock) SET uid=" + destUID + ", username='" + destUsername + "' WHERE uid = " + sourceUID);
            conn.ExecuteNonQuery("UPDATE [<@'@>Transaction](nolock) SET SellerId=" + destUID + ", Seller='" + destUsername + "' WHERE SellerId = " + sourceUID);
            conn.ExecuteNonQuery("UPDATE [<@'@>Transaction](nolock) SET BuyerId=" + destUID + ", Buyer='" + destUsername + "' WHERE BuyerId = " + sourceUID);
            conn.ExecuteNonQuery("UPDATE [<@'@>Manager](nolock) SET uid=" + destUID + ", username='" + destUsername + "' WHERE uid = " + sourceUID);
            conn.ExecuteNonQuery("UPDATE [<@'@>Message](nolock) SET RecipientId=" + destUID + ", RecipientName='" + destUsername + "' WHERE RecipientId = " + sourceUID);
        }
    }
}
