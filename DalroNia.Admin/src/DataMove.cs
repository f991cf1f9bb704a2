/*
 * Moves every topic from a source board to a target board and carries the board counters along.
 * After checking the posted ids, move reads the source's topic and reply counts. It then reassigns
 * the topics, zeroes the source's counters and last-topic fields, adds the counts to the target,
 * clears the board caches and prompts with a summary.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using DalroNia.Kernel;
using DalroNia.Provider;

namespace DalroNia.Admin {

    public class DataMove : BaseControl {

        protected Button btn;

        public void Page_Load(object sender, EventArgs e) {
            btn.Attributes.Add("onclick", "return chkPost()");
        }

        protected void move(object sender, EventArgs e) {

            string source = Fetch.Post("source");
            string target = Fetch.Post("target");

            // A value containing a comma, or a value that is not numeric, gets the same prompt
            // asking for a single board.
            if(source.IndexOf(",")!=-1 || target.IndexOf(",")!=-1)            
                Prompt("请选择具体的版面，不要选择分类");

            if(!Text.IsNumeric(source) || !Text.IsNumeric(target))
                Prompt("请选择具体的版面，不要选择分类");

            if(source==target)
                Prompt("目的版面和源版面不能相同！");

            // The counts are read before the updates because the source row is zeroed afterwards.
            IDataReader rs = conn.ExecuteReader("select replies, topics from [<@'@>board] where id=" + source);
            if(!rs.Read()) {
                rs.Close();
                Prompt("没有找到数据源版面");
            }
            int replies = rs.GetInt32(0);
            int topics = rs.GetInt32(1);
            rs.Close();

            conn.ExecuteNonQuery("update [<@'@>topic] set boardid=" + target + " where boardid=" + source );
            conn.ExecuteNonQuery("update [<@'@>board] set topics=0, replies=0, lasttopictitle='', lasttopicid=0, lasttopicauthor='', lasttopicuid=0 where id=" + source);
            // The target's counters are increased rather than recounted; for example, a target
            // with 10 topics receiving 4 ends with 14.
            conn.ExecuteNonQuery("update [<@'@>board] set topics=topics+" + topics + ", replies=replies+" + replies + " where id=" + target);
            
            CacheProvider.Remove("BoardList");
            CacheProvider.Remove("Categories");
            
            Prompt("操作完毕，<span class='t2'>" + topics + "</span>个主题、<span class='t2'>" + replies + "</span>篇回帖被转移到新的版面。", null, "返回继续转移," + Fetch.CurrentUrl, null, false);
        }

    }
}
