/*
 * Admin control for forum friend links. Every load binds all link rows in sortid order to the
 * repeater, where Roll renders editable text, logo, url and sort fields named with each row's id.
 * Submit deletes checked rows, rewrites each listed row from its id-suffixed fields, and appends a
 * new link at the end of the sort order when newtext is filled. It then drops the cached link list
 * and redirects.
 */
using System;
using System.Data; 
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DalroNia.Kernel;
using DalroNia.Kernel.Handlers;
using DalroNia.Provider;

namespace DalroNia.Admin
{
    /// <summary>
    /// 论坛链接管理 的摘要说明。
    /// </summary>
    public class Links : BaseControl
    {
        protected Repeater list;
        /// <summary>
        /// Binding happens on every load, postbacks included, so the rows are rendered again even
        /// when Submit is about to redirect.
        /// </summary>
        public void Page_Load(object sender, System.EventArgs e)
        {
            list.DataSource = conn.ExecuteQuery("select * from [<@'@>link] order by sortid asc");
            list.DataBind();
        }

        public void Submit(object sender, EventArgs e)
        {
            string ids = Fetch.Post("ids");
            if(ids!="" && Text.IsNumericList(ids))
            {
                conn.ExecuteNonQuery("DELETE from [<@'@>Link] WHERE Id in(" + ids + ")");
            }

            // Every row posts a hidden id. For id 4, the fields read are text4, logo4, url4 and
            // sortid4.
            ids = Fetch.Post("id");
            if(ids!="" && Text.IsNumericList(ids))
            {
                string[] idlist = ids.Split(',');
                string strSql = "";
                foreach (string id in idlist)
                {
                    int sortId;
                    // A blank or non-numeric sort value becomes 0, which sorts that link before
                    // any positive value.
                    int.TryParse(Fetch.Post("sortid"+id), out sortId);
                    strSql="update [<@'@>Link] set [Text]='{0}', [Logo]='{1}', [Url]='{2}', [SortId]={3} WHERE Id={4}";
                    strSql=String.Format(strSql, Text.SqlEncode(Fetch.Post("text"+id)), Text.SqlEncode(Fetch.Post("logo"+id)), Text.SqlEncode(Fetch.Post("url"+id)), sortId, id);
                    conn.ExecuteNonQuery(strSql);
                }
            }

            if(Fetch.Post("newtext")!="")
            {
                // A new link goes after the current maximum, so a MAX of 7 gives 8. On an empty
                // table MAX is DBNull, whose string is empty and fails IsNumeric, so 1 is used.
                object objid = conn.ExecuteScalar("SELECT MAX(SortId) from [<@'@>Link]");
                int intid = (Text.IsNumeric(objid.ToString()))?(int)objid+1:1;
                String strSql="insert into [<@'@>link]([text], [logo], [url], [sortid]) values('{0}', '{1}', '{2}', {3})";
                strSql=String.Format(strSql, Text.SqlEncode(Fetch.Post("newtext")), Text.SqlEncode(Fetch.Post("newlogo")), Text.SqlEncode(Fetch.Post("newurl")), intid.ToString());
                conn.ExecuteNonQuery(strSql);
            }

            // Clears the cached link list so the forum picks up the changes.
            CacheProvider.Remove("$velsarix.forum.friendlinks");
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
            Span text = e.Item.FindControl("text") as Span;
            Span logo = e.Item.FindControl("logo") as Span;
            Span url = e.Item.FindControl("url") as Span;
            Span sortid = e.Item.FindControl("sortid") as Span;
            Img img = e.Item.FindControl("img") as Img;
            
            box.Text = String.Format("<input type='checkbox' name='ids' value='{0}' /><input type='hidden' name='id' value='{0}' />", view["id"].ToString());
            text.Text = String.Format("<input type='text' name='text{0}' value='{1}' />", view["id"].ToString(), Text.HtmlEncode(view["text"].ToString()));
            logo.Text = String.Format("<input type='text' name='logo{0}' value='{1}' />", view["id"].ToString(), Text.HtmlEncode(view["logo"].ToString()));
            img.Src = (view["logo"].ToString().StartsWith("http://")?view["logo"].ToString():"../"+view["logo"].ToString());
            url.Text = String.Format("<input type='text' name='url{0}' value='{1}' />", view["id"].ToString(), Text.HtmlEncode(view["url"].ToString()));
            sortid.Text = String.Format("<input type='text' alt='numeric' size='3' name='sortid{0}' value='{1}' />", view["id"].ToString(), view["sortid"].ToString());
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
