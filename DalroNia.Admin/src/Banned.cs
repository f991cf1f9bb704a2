/*
 * Admin control for banned IP ranges. First load binds every banned row to the repeater, where
 * Roll turns the stored integer start and end addresses back into dotted text inside editable
 * boxes named with the row id. A single Submit post then does three things in order: it deletes
 * checked rows, rewrites every listed row from its id-suffixed fields, and inserts a new range if
 * newstart is filled. It then redirects.
 */
using System;
using System.Data; 
using System.Web.UI.WebControls;
using DalroNia.Kernel;
using DalroNia.Provider;

namespace DalroNia.Admin
{
    /// <summary>
    /// IP地址管理 的摘要说明。
    /// </summary>
    public class Banned : BaseControl
    {
        protected Repeater list;

        public void Page_Load(object sender, System.EventArgs e)
        {
            if (!IsPostBack)
            {
                list.DataSource = conn.ExecuteQuery("select * from [<@'@>banned]");
                list.DataBind();
            }
        }

        public void Submit(object sender, EventArgs e)
        {
            // Deletion runs before the update pass, so a row that is both checked and listed is
            // deleted first, and its later update matches nothing.
            string ids = Fetch.Post("ids");
            if(ids!="" && Text.IsNumericList(ids))
            {
                conn.ExecuteNonQuery("DELETE from [<@'@>Banned] WHERE Id in(" + ids + ")");
            }

            // Each rendered row posts a hidden id, so this list names every row on the form. For
            // id 7, the fields read are start7, end7 and remark7.
            ids = Fetch.Post("id");
            if(ids!="" && Text.IsNumericList(ids))
            {
                string[] idlist = ids.Split(',');
                string strSql = "";
                foreach (string id in idlist)
                {
                    strSql="update [<@'@>Banned] set Startip={0}, Endip={1}, Remark='{2}' WHERE Id={3}";
                    // Addresses are stored in the integer form Ip2Int produces. The id goes in
                    // as-is because IsNumericList already checked the whole list.
                    strSql=String.Format(strSql, Text.Ip2Int(Fetch.Post("start"+id)), Text.Ip2Int(Fetch.Post("end"+id)), Text.SqlEncode(Fetch.Post("remark"+id)), id);
                    conn.ExecuteNonQuery(strSql);
                }
            }

            // Only newstart gates the insert; newend and newremark are taken as posted, even when
            // empty.
            if(Fetch.Post("newstart")!="")
            {
                String strSql="insert into [<@'@>banned](startip, endip, remark) values({0}, {1}, '{2}')";
                strSql=String.Format(strSql, Text.Ip2Int(Fetch.Post("newstart")), Text.Ip2Int(Fetch.Post("newend")), Text.SqlEncode(Fetch.Post("newremark")));
                conn.ExecuteNonQuery(strSql);
            }

            Response.Redirect(Fetch.CurrentUrl);
        }

        private void Roll(object sender, System.Web.UI.WebControls.RepeaterItemEventArgs e)
        {
            DataRowView view = (DataRowView)e.Item.DataItem;
            if (view == null)
            {
                return;
            }
            
            Span box = e.Item.FindControl("box") as Span;
            Span start = e.Item.FindControl("start") as Span;
            Span end = e.Item.FindControl("end") as Span;
            Span remark = e.Item.FindControl("remark") as Span;
            
            box.Text = String.Format("<input type='checkbox' name='ids' value='{0}' /><input type='hidden' name='id' value='{0}' />", view["id"].ToString());
            // The stored value is parsed with Int64.Parse and passed to Int2Ip to show the address
            // as text. The remark is HTML-encoded because it sits inside a value attribute.
            start.Text = String.Format("<input type='text' name='start{0}' value='{1}' />", view["id"].ToString(), Text.Int2Ip(Int64.Parse(view["startip"].ToString())));
            end.Text = String.Format("<input type='text' name='end{0}' value='{1}' />", view["id"].ToString(), Text.Int2Ip(Int64.Parse(view["endip"].ToString())));
            remark.Text = String.Format("<input type='text' name='remark{0}' value='{1}' />", view["id"].ToString(), Text.HtmlEncode(view["remark"].ToString()));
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
            this.list.ItemCreated += new RepeaterItemEventHandler(this.Roll);
        }
        #endregion
    }
}
