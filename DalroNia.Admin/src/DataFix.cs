/*
 * Recounts topics and replies for each board, both overall and for today. It writes the counts
 * into each board row and the overall totals into the statistic settings, then shows a report.
 * FixBoard goes through the boards in category and sort order and runs two aggregate queries per
 * board, adding to running totals. It then puts the summary lines at the top of the report and
 * drops the cached board and category lists.
 */
using System;
using System.Data;
using System.Text;
using System.Web.UI.WebControls;
using DalroNia.Kernel;
using DalroNia.Kernel.DALFactory;
using DalroNia.Provider;

namespace DalroNia.Admin {

    public class DataFix : BaseControl {

        protected Label result;

        public void Page_Load(object sender, EventArgs e) {
            
        }

        protected void FixBoard(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder("");

            DataTable bds = conn.ExecuteQuery("select id from [<@'@>board] order by categoryid asc, sortid asc");
            int totaltopics = 0;
            int totalreplies = 0;
            int todaytopics = 0;
            int boardtopics, boardreplies, boardtodaytopics, boardtodayreplies;

            sb.Append("各版面统计如下 (主题 | 回复)：<br />\r\n");

            foreach (DataRow bd in bds.Rows)
            {
                boardtopics = 0;
                boardreplies = 0;
                boardtodaytopics = 0;
                boardtodayreplies = 0;

                // Counts the board's topics that are not deleted and sums their replies. The
                // subquery fetches the board name for the report. sum yields null when a board has
                // no topics, and the next lines map that to 0.
                string sql = "select count(1), sum(<@'@>topic.replies), (select boardname from [<@'@>board] where id=" + bd[0] + ") as boardname from [<@'@>topic] where boardid = " + bd[0] + " and deleted = 0";

                DataTable dt_result = conn.ExecuteQuery(sql);
                DataRow dr_result = dt_result.Rows[0];
                
                boardtopics = (int)dr_result[0];
                boardreplies = dr_result[1].ToString() == "" ? 0 : int.Parse(dr_result[1].ToString());

                // Unlike the first query, this one has no deleted filter. It counts topics issued
                // from the start of today, using the date formatted as yyyy-MM-dd.
                sql = "select count(1), sum(<@'@>topic.replies) from [<@'@>topic] where boardid = " + bd[0] + " and issuetime >=" + DataAccess.DataService.DateVar(DateTime.Now.ToString("yyyy-MM-dd"));
                totaltopics += boardtopics;
                totalreplies += boardreplies;

                IDataReader rd = conn.ExecuteReader(sql);
                if (rd.Read())
                {
                    boardtodaytopics = rd.GetInt32(0);
                    boardtodayreplies = rd[1].ToString() == "" ? 0 : int.Parse(rd[1].ToString());
                }
                rd.Close();
                // The global today figure adds topics and replies together; for example, 3 topics
                // and 7 replies today add 10.
                todaytopics += boardtodaytopics + boardtodayreplies;

                conn.ExecuteNonQuery("update [<@'@>board] set todaytopics=" + boardtodaytopics + ", todayreplies=" + boardtodayreplies + ", topics=" + boardtopics + ", replies=" + boardreplies + " where id=" + bd[0]);
                sb.AppendFormat("<span style='width:100px'>{0}</span> : &nbsp; {1} | {2} | {3} | {4}<br />\r\n", dr_result["boardname"], boardtopics, boardreplies, boardtodaytopics, boardtodayreplies);
            }

            sb.Append("并已将此结果更新到各个版面的记录");

            // 全局统计
            int members = (int)conn.ExecuteScalar("select count(1) from [<@'@>member] where deleted=0");
            Settings.Statistic.Members = members;
            Settings.Statistic.Topics = totaltopics;
            Settings.Statistic.Replies = totalreplies;
            Settings.Statistic.TodayTopics = todaytopics;
            Settings.Statistic.Save();
            // Each Insert(0, ...) goes in front of the previous one, so the report reads, from the
            // top: today, members, topics, replies, then the total.
            sb.Insert(0, "帖总数: " + (totaltopics+totalreplies) + " 个 &nbsp;(主题数+回帖数)<br />\r\n");
            sb.Insert(0, "回帖数: " + totalreplies + " 篇<br />\r\n");
            sb.Insert(0, "主题数: " + totaltopics + " 个<br />\r\n");
            sb.Insert(0, "会员数: " + members + " 人<br />\r\n");
            sb.Insert(0, "今日帖: " + todaytopics+ " 篇(包括已删除回帖)<br />\r\n");

            result.Text = sb.ToString();
            
            // Cached board data is removed so the new counters are read from the database.
            CacheProvider.Remove("BoardList");
            CacheProvider.Remove("Categories");
        }
    }
}
