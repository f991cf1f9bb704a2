/*
 * Admin control for the recycle bin of replies, meaning those whose deleted flag is non-zero. Each
 * load first runs Operate, which reads the checked primarykey ids and either restores them or
 * purges them along with their attachment files. It then sizes the pager and binds one page of
 * deleted replies to the repeater, newest id first. Restore moves back the topic, board and member
 * counters and updates site statistics and caches, while Remove only deletes files and reply rows.
 * Because listing follows the operation, the page shows the state after it.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using DalroNia.Kernel;
using DalroNia.Kernel.Handlers;
using DalroNia.Provider;

namespace DalroNia.Admin
{
    /// <summary>
    /// List 的摘要说明。
    /// </summary>
    public class DeletedReplies : BaseControl
    {
        protected Repeater list;
        protected Pager pager;
        protected Span result;

        #region 初始化页码导航
        private void InitializePageIndex()
        {
            // When GetTotal returns false, the count of deleted replies is queried and assigned
            // before Calculate runs.
            if (!pager.GetTotal())
            {
                pager.Total = (int)conn.ExecuteScalar("select count(1) from [<@'@>reply] where deleted<>0");
            }
            pager.Calculate();
        }
        #endregion

        #region 显示回复列表
        /// <summary>
        /// 显示回复列表
        /// </summary>
        private void RepeatReplies()
        {
            String tSql;

            tSql = "select top " + pager.Per +
                " id, [body], authorid, authorname, topicid, issuetime from [<@'@>reply] where deleted<>0 ";

            // Pages after the first use keyset paging: the subquery takes the first
            // PreviousRecords deleted ids in descending order, and this page lists ids below the
            // smallest of them. If PreviousRecords is 40, the page starts just below the
            // 40th-newest deleted id.
            if (pager.CurrentPage > 1)
            {
                tSql += " and id < (select min(id) from (select top " + pager.PreviousRecords + " id" +
                    " from [<@'@>reply] where deleted<>0 order by id desc) as Previous)";
            }
            tSql += " order by id desc";

            list.DataSource = conn.ExecuteQuery(tSql);
            list.DataBind();
        }
        #endregion

        #region 处理数据行数据绑定时的事件
        /// <summary>
        /// 处理数据行数据绑定时的事件
        /// </summary>
        private void Roll(object sender, RepeaterItemEventArgs e)
        {
            DataRowView item = e.Item.DataItem as DataRowView;
            if (item == null)
            {
                return;
            }

            Span primarykey = e.Item.FindControl("primarykey") as Span;
            Anchor content = e.Item.FindControl("content") as Anchor;
            Anchor topic = e.Item.FindControl("topic") as Anchor;
            Span topicid = e.Item.FindControl("topicid") as Span;
            Anchor name = e.Item.FindControl("name") as Anchor;
            Span addtime = e.Item.FindControl("addtime") as Span;

            primarykey.Text = "<input type='checkbox' name='primarykey' class='smallbox' value='" + item["id"] + "' />";
            // Line breaks are flattened and the body cut with Text.Left to 56 before HTML
            // encoding, so the preview stays on one line.
            content.Text = Text.HtmlEncode(Text.Left(item["body"].ToString().Replace("\r", "").Replace("\n", " "), 56));
            content.Href = "../topic.aspx?id=" + item["topicid"];
            topic.Href = "../topic.aspx?id=" + item["topicid"];
            topicid.Text = item["topicid"].ToString();
            name.Text = (String)item["authorname"];
            name.Href = "member.aspx?action=alter&uid=" + item["authorid"];
            // The "g" format is the current culture's short date plus short time.
            addtime.Text = ((DateTime)item["issuetime"]).ToString("g");
        }
        #endregion


        #region 还原
        private void Restore(String idList)
        {
            // The join with topic supplies each reply's board. Only replies still flagged as
            // deleted are read, so ids already restored do not move the counters again.
            DataTable dtTopics = conn.ExecuteQuery("select <@'@>topic.boardid, <@'@>reply.authorid, <@'@>reply.authorname, <@'@>reply.topicid from [<@'@>reply] inner join [<@'@>topic] on <@'@>reply.topicid=<@'@>topic.id where <@'@>reply.deleted<>0 and <@'@>reply.id in (" + idList + ")");

            // For each restored reply, the topic and board reply counts rise by one and the
            // author's deletes count drops by one. The author's credits are then recalculated as
            // for a new reply.
            foreach (DataRow itemRow in dtTopics.Rows)
            {
                conn.ExecuteNonQuery("update [<@'@>topic] set replies=replies+1 where id = " + itemRow["topicid"]);
                conn.ExecuteNonQuery("update [<@'@>board] set replies=replies+1 where id = " + itemRow["boardid"]);
                conn.ExecuteNonQuery("update [<@'@>member] set deletes=deletes-1 where uid=" + itemRow["authorid"]);
                UserHandler.CalculateCredits((int)itemRow["authorid"], Kernel.Action.NewReply, conn);
            }

            // The number of rows this update touches is what the site reply statistic grows by.
            int affectedRows = conn.ExecuteNonQuery("update [<@'@>reply] set deleted=0 where id in (" + idList + ")");

            Settings.Statistic.Replies += affectedRows;
            Settings.Statistic.Save();
            // The cached topped topics, board list and categories are dropped so they are rebuilt
            // with the new counts.
            CacheProvider.Remove("ToppedTopics");
            CacheProvider.Remove("BoardList");
            CacheProvider.Remove("Categories");

            result.Text = "操作完毕，" + affectedRows + "个回帖已被还原到论坛中。";
        }
        #endregion

        #region 删除
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="idList"></param>
        private void Remove(String idList)
        {
            IDataReader reader = conn.ExecuteReader("select attachpath from [<@'@>attach] where replyid in (" + idList + ")");
            int affectedRows = 0;

            String currentPath;
            // affectedRows counts attachment files removed. It is raised before each delete
            // attempt and lowered again if File.Delete throws; empty paths are skipped without
            // counting.
            while(reader.Read())
            {
                currentPath = reader["attachpath"].ToString();
                if (currentPath == String.Empty)
                {
                    continue;
                }
                try
                {
                    affectedRows++;
                    // File.Delete does not throw for a file that does not exist, so such a path
                    // still counts as removed.
                    System.IO.File.Delete(Fetch.MapPath("//uploads/" + currentPath));
                }
                catch
                {
                    affectedRows--;
                }
            }
            reader.Close();

            // Only rows still flagged as deleted are removed.
            int affectedTopicRows = conn.ExecuteNonQuery("delete from [<@'@>reply] where deleted<>0 and id in (" + idList + ")");
            result.Text = "操作完毕，" + affectedTopicRows + "篇回帖及" + affectedRows + "个相关个附件被彻底删除";
        }
        #endregion

        #region 操作
        /// <summary>
        /// 操作
        /// </summary>
        private void Operate()
        {
            String idList = Fetch.Post("primarykey");
            // Empty or non-numeric lists stop here, and this check is what stands before every
            // later concatenation of idList into SQL.
            if (idList == "" || !Text.IsNumericList(idList))
            {
                result.Text = "没有选中任何记录";
                return;
            }

            // Option 1 restores and option 2 purges permanently; any other value only sets a
            // message.
            if (Fetch.Post("option") == "1")
            {
                Restore(idList);
            }
            else if (Fetch.Post("option") == "2")
            {
                Remove(idList);
            }
            else
            {
                result.Text = "没有指定操作";
                return;
            }
        }
        #endregion

        #region 页面加载处理
        private void Page_Load(object sender, System.EventArgs e)
        {
            Operate();
            InitializePageIndex();
            RepeatReplies();
            Finish();
        }
        #endregion

        #region Web 窗体设计器生成的代码
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器
        /// 修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
            this.list.ItemCreated += new RepeaterItemEventHandler(this.Roll);
        }
        #endregion
    }
}
