/*
 * Admin control for short-message housekeeping. Every load shows three counts from the message
 * table: messages deleted by both sender and recipient, read messages, and all messages. On
 * postback it first runs Submit, which deletes messages older than a posted number of days,
 * filtered by a chosen category. Submit runs before the counts are queried, so the totals shown
 * already reflect the deletion, and Finish is called only after the labels are filled.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DalroNia.Kernel;
using DalroNia.Provider;

namespace DalroNia.Admin
{
    /// <summary>
    /// 短信管理 的摘要说明。
    /// </summary>
    public class Access : BaseControl
    {
        protected Label predel;
        protected Label read;
        protected Label total;
        protected Label result;
        protected HtmlSelect items;
        protected HtmlSelect days;
        public void Page_Load(object sender, System.EventArgs e)
        {
            if(IsPostBack)
            {
                Submit();
            }
            string strSql = "select count(*) from [<@'@>message] where senderdeleted=1 and recipientdeleted=1";
            predel.Text = conn.ExecuteScalar(strSql).ToString();
            strSql = "select count(*) from [<@'@>message] where Readed = 1";
            read.Text = conn.ExecuteScalar(strSql).ToString();
            strSql = "select count(*) from [<@'@>message]";
            total.Text = conn.ExecuteScalar(strSql).ToString();
            Finish();
        }

        public void Submit()
        {
            int dayCount;
            // A missing or non-numeric days value leaves dayCount at 0, so the age test becomes
            // older than zero days.
            int.TryParse(Fetch.Post(days.UniqueID), out dayCount);
            // The age in days is the data service's DateDiff between SendTime and its Now
            // expression. For example, a dayCount of 30 matches only rows whose difference exceeds
            // 30.
            string strSql = "delete from [<@'@>message] where " + Kernel.DALFactory.DataAccess.DataService.DateDiff("d", "SendTime", Kernel.DALFactory.DataAccess.DataService.Now()) + ">" + dayCount;
            // Option 1 and any unrecognised value limit deletion to messages both sides have
            // deleted, and option 2 limits it to read messages. Option 3 adds no filter, so every
            // message past the age limit goes.
            switch(Fetch.Post(items.UniqueID))
            {
                case "1":
                default:
                    strSql += " and senderdeleted=1 and recipientdeleted=1";
                    break;
                case "2":
                    strSql += " and readed = 1";
                    break;
                case "3":
                    break;
            }
            // The affected-row count returned here is the number the result label reports as
            // deleted.
            int count = conn.ExecuteNonQuery(strSql);
            result.Text = "操作完成，" + count + "条短信被删除。";
        }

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
        }
        #endregion
    }
}
