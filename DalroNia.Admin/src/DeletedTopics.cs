/*
 * Admin control for deleted topics, meaning those whose deleted flag is non-zero. On postback,
 * Operate restores or purges the checked ids. Each load then sizes the pager and lists one page of
 * deleted topics, joined to their board names and ordered by last reply time. Restore puts back
 * board topic and reply counts, member delete counts, credits and site statistics, sending board
 * updates in one batch per board. Remove deletes attachment files, then the topics' replies,
 * attachment rows and the topic rows themselves.
 */
using System;
using System.Data;
using System.IO;
using System.Web.UI.WebControls;
using DalroNia.Kernel;
using DalroNia.Kernel.Handlers;
using DalroNia.Provider;

namespace DalroNia.Admin
{
    /// <summary>
    /// List 的摘要说明。
    /// </summary>
    public class DeletedTopics : BaseControl
    {
        protected Repeater list;
        protected Pager pager;
        protected Span result;

        #region 初始化页码导航
        /// <summary>
        /// 初始化页码导航
        /// </summary>
        private void InitializePageIndex()
        {
            // The count of deleted topics is queried only when the pager does not already report a
            // total.
            if (!pager.GetTotal())
            {
                pager.Total = (int)conn.ExecuteScalar("select count(1) from [<@'@>topic] where deleted<>0");
            }
            pager.Calculate();
        }
        #endregion

        #region 显示主题列表
        /// <summary>
        /// 显示主题列表
        /// </summary>
        private void RepeatTopics()
        {
            String tSql;

            // The right outer join keeps topics whose board row no longer exists. Their boardname
            // comes back null, which Roll shows as empty text.
            tSql = "select top " + pager.Per +
                " <@'@>topic.id, boardid, title, authorid, authorname, <@'@>topic.issuetime, <@'@>topic.replies, boardname from [<@'@>board] right outer" +
                " join [<@'@>topic] on <@'@>board.id = <@'@>topic.boardid where deleted<>0 ";

            if (pager.CurrentPage > 1)
            {
                // Keyset paging on lastreplytime: this page starts below the oldest time among the
                // first PreviousRecords deleted topics in descending order.
                tSql += " and <@'@>topic.lastreplytime < (select min(lastreplytime) from (select top " + pager.PreviousRecords + " lastreplytime" +
                    " from [<@'@>topic] where deleted<>0 order by lastreplytime desc) as Previous ) ";
            }

            tSql += " order by <@'@>topic.lastreplytime desc";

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
            Anchor title = e.Item.FindControl("title") as Anchor;
            Anchor board = e.Item.FindControl("board") as Anchor;
            Anchor name = e.Item.FindControl("name") as Anchor;
            Span addtime = e.Item.FindControl("addtime") as Span;
            Span replies = e.Item.FindControl("replies") as Span;

            primarykey.Text = "<input type='checkbox' name='primarykey' class='smallbox' value='" + item["id"] + "' />";
            title.Text = Text.Left(item["title"].ToString(), 48, true);
            title.Href = "../topic.aspx?id=" + item["id"];
            board.Text = Text.Left(item["boardname"].ToString(), 14);
            board.Href = "../board.aspx?boardid=" + item["boardid"];
            name.Text = Text.TextEncode(item["authorname"].ToString());
            name.Href = "member.aspx?action=alter&uid=" + item["authorid"];
            addtime.Text = ((DateTime)item["issuetime"]).ToString("g");
            replies.Text = ((int)item["replies"]).ToString();
        }
        #endregion

        #region 还原
        /// <summary>
        /// 还原
        /// </summary>
        /// <param name="idList"></param>
        private void Restore(String idList)
        {
            // Ordering by boardid groups each board's topics together, so the loop can send one
            // counter update per board instead of one per topic.
            string tSql = "select boardid, authorid, authorname, replies from [<@'@>topic] where id in (" + idList + ") and deleted<>0 order by boardid asc";

            DataTable topics = conn.ExecuteQuery(tSql);
            // 65535 marks that no board has been seen yet, so the first row opens a group without
            // flushing one.
            int currentBoardId = 65535;
            int topicCount = 0;
            int replyCount = 0;
            int affectedReplies = 0;

            foreach (DataRow item in topics.Rows)
            {
                conn.ExecuteNonQuery("update [<@'@>member] set deletes=deletes-1 where uid=" + item["authorid"]);
                UserHandler.CalculateCredits((int)item["authorid"], Kernel.Action.NewTopic, conn);
                // affectedReplies sums replies across all topics for the site statistic, while
                // replyCount covers only the current board group.
                affectedReplies += (int)item["replies"];
                // A change of board flushes the finished group. For rows on boards 3, 3 and 5 with
                // 2, 4 and 1 replies, board 3 gets topics+2 and replies+6 when board 5 is reached.
                // The update after the loop then gives board 5 topics+1 and replies+1.
                if (currentBoardId != (int)item["boardid"])
                {
                    if (currentBoardId != 65535)
                    {
                        conn.ExecuteNonQuery("update [<@'@>board] set topics=topics+" + topicCount + ", replies=replies + " + replyCount + " where id = " + currentBoardId);
                    }
                    currentBoardId = (int)item["boardid"];
                    topicCount = 1;
                    replyCount = (int)item["replies"];
                }
                else
                {
                    topicCount++;
                    replyCount += (int)item["replies"];
                }
            }
            // Flushes the last board group, which the loop never writes itself.
            conn.ExecuteNonQuery("update [<@'@>board] set topics=topics+" + topicCount + ", replies=replies + " + replyCount + " where id = " + currentBoardId);

            // Clears the flag only on rows still deleted; this count is what the topic statistic
            // grows by.
            int affectedTopicRows = conn.ExecuteNonQuery("update [<@'@>topic] set deleted=0 where id in (" + idList + ") and deleted<>0");

            Settings.Statistic.Topics += affectedTopicRows;
            Settings.Statistic.Replies += affectedReplies;
            Settings.Statistic.Save();
            CacheProvider.Remove("BoardList");
            CacheProvider.Remove("Categories");
            CacheProvider.Remove("ToppedTopics");

            result.Text = " 操作完毕， " + affectedTopicRows + "个主题和相关" + affectedReplies + "篇回帖被还原到论坛中。";
        }
        #endregion

        #region 删除
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="idList"></param>
        private void Remove(String idList)
        {
            // Each attachment path of the selected topics is passed to File.Delete under the
            // uploads folder.
            IDataReader reader = conn.ExecuteReader("select attachpath from [<@'@>attach] where topicid in (" + idList + ")");
            while (reader.Read())
            {
                try
                {
                    File.Delete(Fetch.MapPath("//uploads/" + reader[0]));
                }
                catch
                {
                } // 由于可能文件根本不存在，所以最安全的做法是忽略掉异常
            }
            reader.Close();

            // Dependent replies and attachment rows are deleted by topicid before the topic rows
            // themselves.
            int affectedRows = conn.ExecuteNonQuery("delete from [<@'@>reply] where topicid in (" + idList + ")");
            int affectedAttachRows = conn.ExecuteNonQuery("delete from [<@'@>attach] where topicid in (" + idList + ")");
            int affectedTopicRows = conn.ExecuteNonQuery("delete from [<@'@>topic] where id in (" + idList + ") and deleted<>0");
            result.Text = "操作完毕，" + affectedTopicRows + "个主题及相关" + affectedRows + "篇回复、" + affectedAttachRows + "个附件被彻底删除";
        }
        #endregion

        #region 操作
        /// <summary>
        /// 操作
        /// </summary>
        private void Operate()
        {
            String idList = Fetch.Post("primarykey");
            // Empty or non-numeric selections stop here; every query below concatenates idList
            // directly.
            if (idList == string.Empty || !Text.IsNumericList(idList))
            {
                result.Text = "没有选中任何记录";
                return;
            }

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
            // Operate runs only on postback and before listing, so the list reflects what it
            // changed.
            if (IsPostBack)
            {
                Operate();
            }
            InitializePageIndex();
            RepeatTopics();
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
