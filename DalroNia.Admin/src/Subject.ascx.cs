/*
 * Manages subjects for boards; the operation query value selects list, remove or modify, with list
 * as the default. Listing binds all subjects, or only those of the board in boardid, to a
 * repeater. Roll fills each row's names and its modify and remove links, and the Boards drop-down
 * gets top-level and indented child boards. Add, Modify and Remove change the data through
 * DataService, then drop the SubjectList cache entry and redirect.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using DalroNia.Components;
using DalroNia.Kernel;
using static DalroNia.Kernel.DALFactory.DataAccess;
using DalroNia.Provider;

namespace DalroNia.Admin
{
    /// <summary>
    /// 版性分类的控件
    /// </summary>
    public class Subject : BaseControl
    {
        protected Panel list;
        protected Panel ModifyPanel;
        protected TextBox ModifyName;
        protected TextBox ModifyDesc;
        protected TextBox Name;
        protected TextBox Desc;
        protected Repeater subjectlist;
        protected DropDownList Boards;
        /// <summary>
        /// Board filter from boardid. 0, which a non-numeric value also gives, means all boards.
        /// </summary>
        private int bid = 0;

        private void Roll(Object sender, RepeaterItemEventArgs e)
        {

            DataRowView d = (DataRowView)e.Item.DataItem;
            if (d == null) return;
            Anchor a = e.Item.FindControl("alter") as Anchor;
            Anchor r = e.Item.FindControl("remove") as Anchor;
            Span n = e.Item.FindControl("name") as Span;
            Span bn = e.Item.FindControl("boardname") as Span;
            Span desc = e.Item.FindControl("desc") as Span;
            n.Text = d["SubjectName"].ToString();
            desc.Text = d["Description"].ToString();
            bn.Text = d["BoardName"].ToString();
            // Both links reload this page with operation modify or remove and the row id, which
            // Page_Load then dispatches.
            a.Href = "?action=subject&operation=modify&subjectid=" + d["id"];
            r.Href = "?action=subject&operation=remove&subjectid=" + d["id"];
        }

        #region Form Code
        private void Page_Load(object sender, EventArgs e)
        {
            string op = Fetch.Get("operation");
            string sboardid = Fetch.Get("boardid");
            bid = Text.IsNumeric(sboardid) ? int.Parse(sboardid) : 0;
            if (op == "")
                op = "list";

            switch (op)
            {
                case "list":
                    list.Visible = true;
                    ModifyPanel.Visible = false;
                    BindList();
                    break;
                case "remove":
                    Remove();
                    break;
                case "modify":
                    list.Visible = false;
                    ModifyPanel.Visible = true;
                    string ssubjectid = Fetch.Get("subjectid");
                    // A missing or non-numeric subjectid gives 0. If no row is found, the edit
                    // boxes are left as they are.
                    int subjectid = Text.IsNumeric(ssubjectid) ? int.Parse(ssubjectid) : 0;
                    IDataReader reader = DataService.GetSubjectById(subjectid, conn);
                    if (reader.Read())
                    {
                        ModifyName.Text = reader["SubjectName"].ToString();
                        ModifyDesc.Text = reader["Description"].ToString();
                    }
                    reader.Close();
                    break;
                default:
                    Prompt("未指定操作！");
                    break;
            }
        }

        private void BindList()
        {
            if (bid == 0)
                subjectlist.DataSource = DataService.GetBoardSubjectList(conn);
            else
                subjectlist.DataSource = DataService.GetBoardSubjectListByBoardId(int.Parse(Fetch.Get("boardid")), conn);
            subjectlist.DataBind();

            DataTable dtBoard = DataService.GetBoardList(conn);
            foreach (DataRow r in dtBoard.Rows)
            {
                ListItem item;
                // Top-level boards (ParentId 0) are added as they are; others get two full-width
                // spaces as an indent. The casts need int columns.
                if ((int)r["ParentId"] == 0)
                    item = new ListItem(r["BoardName"].ToString(), r["Id"].ToString());
                else
                    item = new ListItem("　　" + r["BoardName"].ToString(), r["Id"].ToString());
                // The filtered board is preselected, so Add defaults to it.
                if ((int)r["Id"] == bid)
                    item.Selected = true;
                Boards.Items.Add(item);
            }
        }

        private void Remove()
        {
            string ssubjectid = Fetch.Get("subjectid");
            int subjectid = Text.IsNumeric(ssubjectid) ? int.Parse(ssubjectid) : 0;
            // Id 0 means missing or non-numeric input. Nothing is deleted, but the cache is still
            // cleared and the redirect still happens.
            if (subjectid != 0)
                DalroNia.Kernel.DALFactory.DataAccess.DataService.DeleteSubject(subjectid, conn);
            CacheProvider.Remove("SubjectList");
            // Returns to the page the request came from.
            Response.Redirect(Fetch.Referrer);
        }

        protected void Add(object sender, EventArgs e)
        {
            // int.Parse of SelectedValue throws when the drop-down has no items.
            DalroNia.Kernel.DALFactory.DataAccess.DataService.AddSubject(int.Parse(Boards.SelectedValue), Name.Text, Desc.Text, conn);
            CacheProvider.Remove("SubjectList");
            Response.Redirect(Fetch.CurrentUrl);
        }

        protected void Modify(object sender, EventArgs e)
        {
            string ssubjectid = Fetch.Get("subjectid");
            int subjectid = Text.IsNumeric(ssubjectid) ? int.Parse(ssubjectid) : 0;
            DataService.UpdateSubject(subjectid, ModifyName.Text, ModifyDesc.Text, conn);
            CacheProvider.Remove("SubjectList");
            // Switches the URL back to the list. For example,
            // ?action=subject&operation=modify&subjectid=5 becomes
            // ?action=subject&operation=list&subjectid=5.
            Response.Redirect(Fetch.CurrentUrl.Replace("operation=modify", "operation=list"));
        }

        protected void Cancel(object sender, EventArgs e)
        {
            // Leaves without saving and returns to the list view.
            Response.Redirect(Fetch.CurrentUrl.Replace("operation=modify", "operation=list"));
        }

        #endregion

        #region Web Form Designer generated code

        protected override void OnInit(EventArgs e)
        {
            // controls/subject/subject.ascx的设计器支持所需的方法 - 不要使用代码编辑器修改
            // 此方法的内容。
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Roll is attached to ItemCreated, which also fires on postbacks without data, so Roll
        /// checks DataItem for null.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
            subjectlist.ItemCreated += new RepeaterItemEventHandler(Roll);
        }

        #endregion
    }
}
