/*
 * Admin control for advertisements that switches between a list view and an edit view according to
 * the operation query value. On first load it saves the referrer in view state. It then either
 * binds all advert rows to the repeater, where Roll renders a checkbox and an edit link per row,
 * or loads one row into the edit fields. Submit deletes checked rows and inserts a new one from
 * the add fields, and Sbedit saves the edit form. Each of these writes clears the RandomAdvertise
 * cache entry and redirects.
 */
using System;
using System.Data; 
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DalroNia.Kernel;
using DalroNia.Provider;

namespace DalroNia.Admin
{
    /// <summary>
    /// 广告管理 的摘要说明。
    /// </summary>
    public class Advertise : BaseControl
    {
        protected Panel listpanel;
        protected Panel editpanel;
        protected Repeater list;
        protected DropDownList ADDtype;
        protected DropDownList EDtype;
        protected HtmlInputText EDname;
        protected HtmlInputText ADDname;
        protected HtmlInputHidden EDid;
        /// <summary>
        /// Raw stored content of the advert being edited, held in a public field so the markup can
        /// place it into its editor.
        /// </summary>
        public string EDcontentValue;
        public void Page_Load(object sender, System.EventArgs e)
        {
            if (!IsPostBack)
            {
                // Kept across postbacks so that Sbedit can send the user back to the page they
                // came from before the edit view opened.
                ViewState["REF"] = Fetch.Referrer;
                String operation = Fetch.Get("operation");
                // An empty operation falls back to the list view. Any other unrecognised value
                // shows neither branch.
                if (operation == "")
                    operation = "list";
                if (operation == "list")
                {
                    listpanel.Visible = true;
                    list.DataSource = conn.ExecuteQuery("select * from [<@'@>advertise]");
                    list.DataBind();
                }
                if (operation == "edit")
                {
                    listpanel.Visible = false;
                    editpanel.Visible = true;
                    int id;
                    // A missing or non-numeric id parses to 0.
                    int.TryParse(Fetch.Get("id"), out id);
                    DataTable table = conn.ExecuteQuery("select * from [<@'@>advertise] where id=" + id);
                    EDname.Value = table.Rows[0]["name"].ToString();
                    // Selects the dropdown entry whose value equals the stored type. If none
                    // matches, FindByValue yields null, IndexOf gives -1, and the selection is
                    // cleared.
                    EDtype.SelectedIndex = EDtype.Items.IndexOf(EDtype.Items.FindByValue(table.Rows[0]["type"].ToString()));
                    EDcontentValue = table.Rows[0]["content"].ToString();
                    // The hidden field keeps the raw id string, which Sbedit parses again on save.
                    EDid.Value = Fetch.Get("id");
                }
            }
        }

        public void Submit(object sender, EventArgs e)
        {
            string ids = Fetch.Post("ids");
            // IsNumericList vets the posted ids before they are concatenated into the IN clause.
            // Because the redirect ends the request, a delete and an add never happen in the same
            // post.
            if(ids!="" && Text.IsNumericList(ids))
            {
                conn.ExecuteNonQuery("DELETE from [<@'@>advertise] WHERE Id in(" + ids + ")");
                CacheProvider.Remove("RandomAdvertise");
                Response.Redirect(Fetch.CurrentUrl);
            }

            // All three add fields must be non-empty. The content has its single quotes doubled by
            // hand rather than going through SqlEncode.
            if(ADDname.Value!="" && ADDtype.SelectedValue!="" && Fetch.Post("ADDcontent")!="")
            {
                int addType;
                int.TryParse(ADDtype.SelectedValue, out addType);
                String strSql="insert into [<@'@>advertise]([Type], [Name], [Content]) values({0}, '{1}', '{2}')";
                strSql=String.Format(strSql, addType, Text.SqlEncode(ADDname.Value), (Fetch.Post("ADDcontent") ?? "").Replace("'", "''"));
                conn.ExecuteNonQuery(strSql);
            }

            CacheProvider.Remove("RandomAdvertise");
            Response.Redirect(Fetch.CurrentUrl);
        }

        public void Sbedit(object sender, EventArgs e)
        {
            int editId;
            int.TryParse(EDid.Value, out editId);
            int editType;
            int.TryParse(EDtype.SelectedValue, out editType);
            // Type and id are parsed integers, so only name and content need quote handling; an
            // unparsable id becomes 0.
            string strSql="update [<@'@>advertise] set [Type]={0}, [Name]='{1}', [Content]='{2}' WHERE Id={3}";
            strSql=String.Format(strSql, editType, Text.SqlEncode(EDname.Value), (Fetch.Post("EDcontent") ?? "").Replace("'", "''"), editId);
            conn.ExecuteNonQuery(strSql);
            listpanel.Visible = true;
            editpanel.Visible = false;
            CacheProvider.Remove("RandomAdvertise");
            // Returns to the referrer saved when the edit view was first loaded.
            Response.Redirect((ViewState["REF"] as String));
        }

        private void Roll(object sender, System.Web.UI.WebControls.RepeaterItemEventArgs e)
        {
            DataRowView view = (DataRowView)e.Item.DataItem;
            if (view == null)
            {
                return;
            }
            
            Span box = e.Item.FindControl("box") as Span;
            Span name = e.Item.FindControl("name") as Span;
            Span type = e.Item.FindControl("type") as Span;
            
            // The checkbox posts as ids, which Submit uses for deletion. A hidden id field with
            // the same value is rendered for each row as well.
            box.Text = String.Format("<input type='checkbox' name='ids' value='{0}' /><input type='hidden' name='id' value='{0}' />", view["id"].ToString());
            name.Text = String.Format("<a href='contents.aspx?action=advertise&operation=edit&id={0}'>{1}</a>", view["id"].ToString(), view["name"].ToString());
            // Type 1 is labelled as an in-thread advert; any other type shows blank.
            type.Text = view["Type"].ToString()=="1"?"帖间广告":"";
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
