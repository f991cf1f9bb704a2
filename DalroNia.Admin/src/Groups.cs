/*
 * Renders the admin page that lists user groups and handles their bulk edit, deletion and
 * creation. Page_Load reads the "operation" query value and either binds the three group repeaters
 * (split by the Type column) or shows the add-group panel. As each repeater row is created, its
 * handler writes raw HTML inputs whose names end in the group Id. Delete reads those posted inputs
 * back by the same names, and both Delete and Add clear the "UserGroup" cache entry after they
 * write to the database.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data;
using DalroNia.Provider;
using DalroNia.Components;
using DalroNia.Kernel.Entity;
using DalroNia.Kernel;
using DalroNia.Kernel.Handlers;


namespace DalroNia.Admin
{
    public class Groups : BaseControl
    {
        protected Button btn3;
        protected Panel addgroup;
        protected Panel memberlist;
        protected Panel managelist;
        protected Panel speciallist;
        protected Repeater membergrouplist;
        protected Repeater managegrouplist;
        protected Repeater specialgrouplist;
        /// <summary>
        /// These form TextBoxes feed Add. The row handlers declare locals with the same names,
        /// which hide these fields inside those methods.
        /// </summary>
        protected TextBox lowestcredit;
        protected TextBox stars;
        protected TextBox color;
        protected TextBox avatar;
        protected TextBox name;
        protected void Page_Load(object sender, EventArgs e)
        {
            // Asks the browser to confirm before the delete postback runs. Returning false from
            // the confirm cancels the submit.
            btn3.Attributes.Add("onclick", "return confirm('删除后属于该用户组的用户将恢复到原始组，确定要删除该用户组吗？');");

            string o = Fetch.Get("operation");
            // A missing or empty operation falls back to the list view, so the page URL works
            // without a query string.
            if (o == "")
                o = "list";
            switch (o)
            {
                case "list":
                    RepeatMemberGroups();
                    RepeatManageGroups();
                    RepeatSpecialGroups();
                    break;
                case "addgroup":
                    addgroup.Visible = true;
                    break;
                // Both "addgroup" and "alter" only reveal the same add panel. Which fields are
                // filled in is left to the markup and to Add.
                case "alter":
                    addgroup.Visible = true;
                    break;
                default:
                    Prompt("没有指定操作");
                    break;
            }
        }
        private void RepeatMemberGroups()
        {
            memberlist.Visible = true;
            // Type 3 rows go to the member list, Type 1 rows to the manage list, and Type 2 rows
            // to the special list. Each call fetches the full group table and filters it with
            // DataTable.Select.
            membergrouplist.DataSource = UserHandler.GetGroupList(conn).Select("Type=3");
            membergrouplist.DataBind();
        }
        private void RepeatManageGroups()
        {
            managelist.Visible = true;
            managegrouplist.DataSource = UserHandler.GetGroupList(conn).Select("Type=1");
            managegrouplist.DataBind();
        }
        private void RepeatSpecialGroups()
        {
            speciallist.Visible = true;
            specialgrouplist.DataSource = UserHandler.GetGroupList(conn).Select("Type=2");
            specialgrouplist.DataBind();
        }

        /// <summary>
        /// Makes a value safe to place inside the single-quoted attributes built below. Null
        /// becomes an empty string. The apostrophe is replaced explicitly so it is encoded whatever
        /// HtmlEncode does with it.
        /// </summary>
        private static string AttributeText(object value)
        {
            return HttpUtility.HtmlEncode(value == null ? "" : value.ToString()).Replace("'", "&#39;");
        }

        private void MemberGroupRoll(object sender, RepeaterItemEventArgs e)
        {
            // DataItem is only set while DataBind runs. On a postback, rows rebuilt from view
            // state get null here, and so do header and footer items, so the method returns early
            // for them.
            DataRow row = e.Item.DataItem as DataRow;
            if (row == null)
                return;

            Span box = e.Item.FindControl("box") as Span;
            Span name = e.Item.FindControl("name") as Span;
            Span lowestcredit = e.Item.FindControl("lowestcredit") as Span;
            Span stars = e.Item.FindControl("stars") as Span;
            Span avatar = e.Item.FindControl("avatar") as Span;
            Anchor permission = e.Item.FindControl("permission") as Anchor;


            // Every row emits a hidden input named "id". Delete splits the posted "id" value on
            // commas to get all row ids. For example, group 7 produces fields named groupname7,
            // stars7, avatar7 and lowestcredit7.
            name.Text = string.Format("<input type='hidden' name='id' value='{0}' /><input type='text' name='groupname{0}' value='{1}' />", row["Id"].ToString(), AttributeText(row["GroupName"]));
            stars.Text = string.Format("<input type='text' size='3' name='stars{0}' value='{1}' alt='numeric' />", row["Id"].ToString(), row["Stars"].ToString());
            // Colours the name cell with the stored Color value. The value is encoded but
            // otherwise not checked as a CSS colour.
            name.Attributes.Add("style", "color:" + AttributeText(row["Color"]) + ";");
            avatar.Text = string.Format("<input type='text' name='avatar{0}'  size='40'  value='{1}' />", row["Id"].ToString(), AttributeText(row["Avatar"]));
            lowestcredit.Text = string.Format("<input type='text' size='3' name='lowestcredit{0}' value='{1}' alt='numeric' />", row["Id"].ToString(), row["LowestCredit"].ToString());
            permission.Href = "member.aspx?action=normalpermission&groupid=" + row["Id"].ToString();

            // Groups with Id 1 to 5 get a disabled checkbox with value 0. Browsers do not post
            // disabled inputs, so these groups can never reach the DELETE in Delete.
            if ((Int32)row["Id"] <= 5)
            {
                box.Text = "<input type='checkbox' name='ids' disabled='true' value='0' />";
            }
            else
                box.Text = "<input type='checkbox' name='ids' value='" + row["Id"] + "' />";
        }
        private void ManageGroupRoll(object sender, RepeaterItemEventArgs e)
        {
            DataRow row = e.Item.DataItem as DataRow;
            if (row == null)
                return;

            Span box = e.Item.FindControl("box") as Span;
            Span name = e.Item.FindControl("name") as Span;
            Span stars = e.Item.FindControl("stars") as Span;
            Span avatar = e.Item.FindControl("avatar") as Span;
            Anchor permission = e.Item.FindControl("permission") as Anchor;


            name.Text = string.Format("<input type='hidden' name='id' value='{0}' /><input type='text' name='groupname{0}' value='{1}' />", row["Id"].ToString(), AttributeText(row["GroupName"]));
            // Unlike member groups, here LowestCredit goes into a hidden input. Delete still
            // parses lowestcredit{id} for every row, so each row must post a number or the row is
            // skipped.
            stars.Text = string.Format("<input type='hidden' size='3' name='lowestcredit{0}' value='{2}'  /><input type='text' alt='numeric' size='3' name='stars{0}' value='{1}' />", row["Id"].ToString(), row["Stars"].ToString(), row["LowestCredit"].ToString());
            name.Attributes.Add("style", "color:" + AttributeText(row["Color"]) + ";");
            avatar.Text = string.Format("<input type='text' name='avatar{0}' size='40' value='{1}' />", row["Id"].ToString(), AttributeText(row["Avatar"]));
            permission.Href = "member.aspx?action=normalpermission&groupid=" + row["Id"].ToString();
            if ((Int32)row["Id"] <= 5)
            {
                box.Text = "<input type='checkbox' name='ids' disabled='true' value='0' />";
            }
            else
                box.Text = "<input type='checkbox' name='ids' value='" + row["Id"] + "' />";
        }
        private void SpecialGroupRoll(object sender, RepeaterItemEventArgs e)
        {
            DataRow row = e.Item.DataItem as DataRow;
            if (row == null)
                return;

            Span box = e.Item.FindControl("box") as Span;
            Span name = e.Item.FindControl("name") as Span;
            Span stars = e.Item.FindControl("stars") as Span;
            Span avatar = e.Item.FindControl("avatar") as Span;
            Anchor permission = e.Item.FindControl("permission") as Anchor;


            name.Text = string.Format("<input type='hidden' name='id' value='{0}' /><input type='text' name='groupname{0}' value='{1}' />", row["Id"].ToString(), AttributeText(row["GroupName"]));
            stars.Text = string.Format("<input type='hidden' size='3' name='lowestcredit{0}' value='{2}'/><input type='text'  alt='numeric' size='3' name='stars{0}' value='{1}' />", row["Id"].ToString(), row["Stars"].ToString(), row["LowestCredit"].ToString());
            name.Attributes.Add("style", "color:" + AttributeText(row["Color"]) + ";");
            avatar.Text = string.Format("<input type='text' name='avatar{0}' size='40' value='{1}' />", row["Id"].ToString(), AttributeText(row["Avatar"]));
            permission.Href = "member.aspx?action=normalpermission&groupid=" + row["Id"].ToString();
            if ((Int32)row["Id"] <= 5)
            {
                box.Text = "<input type='checkbox' name='ids' disabled='true' value='0' />";
            }
            else
                box.Text = "<input type='checkbox' name='ids' value='" + row["Id"] + "' />";
        }
        protected void Delete(object sender, EventArgs e)
        {
            String ids = Fetch.Post("ids");
            if (ids != "" && Text.IsNumericList(ids))
            {
                // First removes the checked groups, then moves their members back to RawGroupId.
                // IsNumericList is the only check on the list before it is placed into the SQL.
                conn.ExecuteNonQuery("DELETE from [<@'@>Group] WHERE Id in(" + ids + ")");
                conn.ExecuteNonQuery("update [<@'@>Member] set GroupId=RawGroupId WHERE GroupId in(" + ids + ")");
            }
            // Reuses the same variable for the second task: saving edits to every row listed in
            // the hidden "id" inputs.
            ids = Fetch.Post("id");


            //是否有同名组
            if (ids != "" && Text.IsNumericList(ids))
            {

                string[] arr = ids.Split(',');
                string[] groupname = new string[arr.Length];
                bool hassame = false;
                for (int i = 0; i < arr.Length; i++)
                {
                    groupname[i] = Fetch.Post("groupname" + arr[i]);
                }

                // Compares every pair of posted names. For example, ids "6,7" both named "VIP" set
                // hassame.
                for (int i = 0; i < arr.Length - 1; i++)
                {
                    for (int j = i + 1; j < arr.Length; j++)
                    {
                        if (groupname[i] == groupname[j])
                        {
                            hassame = true;
                        }
                    }
                }
                // This early return happens after the deletions above have already run. It also
                // skips the cache removal and the redirect.
                if (hassame)
                {
                    Prompt("不允许存在同名的用户组。");
                    return;
                }

                string sql;
                foreach (string i in arr)
                {
                    int lowest, starcount;
                    // A row whose credit or stars field does not parse as int is skipped without
                    // any message. Color is not part of this update.
                    if (!int.TryParse(Fetch.Post("lowestcredit" + i), out lowest) || !int.TryParse(Fetch.Post("stars" + i), out starcount))
                        continue;
                    sql = string.Format("update [<@'@>Group] set GroupName='{0}', LowestCredit={1}, Stars={2}, Avatar='{3}' WHERE Id={4}", Text.SqlEncode(Fetch.Post("groupname" + i)), lowest, starcount, Text.SqlEncode(Fetch.Post("avatar" + i)), i);
                    conn.ExecuteNonQuery(sql);
                }
            }
            // Drops the cached group list so the next read reflects the changes. The redirect then
            // reloads the page with a GET.
            CacheProvider.Remove("UserGroup");
            Response.Redirect(Fetch.CurrentUrl);
        }
        protected void Add(object sender, EventArgs e)
        {
            // Rejects a name that already exists. The count is compared exactly as ExecuteScalar
            // returns it, after casting to int.
            int num = (int)conn.ExecuteScalar("SELECT Count(1) from [<@'@>Group] WHERE GroupName='" + Text.SqlEncode(name.Text)+ "'");
            if (num != 0)
            {
                Prompt("用户组 <b>[" + HttpUtility.HtmlEncode(name.Text) + "]</b> 已经存在，请改添其他组名称");
                return;
            }
            object maxCutline = conn.ExecuteScalar("SELECT max(CutlineOrder) from [<@'@>Group]");
            int maxcutline = 0;
            // MAX over an empty table returns DBNull, which is mapped to 0. The pre-increment
            // below then gives the first group CutlineOrder 1. A current maximum of 4 gives the
            // new group 5.
            if (maxCutline is DBNull)
                maxcutline = 0;
            else
                maxcutline = (int)maxCutline;
            int grouptype, lowest, starcount;
            // Any of grouptype, credit or stars that is not an integer aborts the add before
            // anything is written.
            if (!int.TryParse(Fetch.Post("grouptype"), out grouptype) || !int.TryParse(lowestcredit.Text, out lowest) || !int.TryParse(stars.Text, out starcount))
            {
                Prompt("参数无效！");
                return;
            }
            string sql = "insert into [<@'@>group](GroupName, Type, LowestCredit, Stars, Color, Avatar, CutlineOrder) Values('"
                + Text.SqlEncode(name.Text) + "', " + grouptype + ", "
                + lowest + ", " + starcount + ", '" + Text.SqlEncode(color.Text)
                + "', '" + Text.SqlEncode(avatar.Text) + "', " + (++maxcutline) + ")";
            conn.ExecuteNonQuery(sql);
            CacheProvider.Remove("UserGroup");
            // The third argument holds "label,url" pairs separated by "|". Here they link back to
            // the add form and to the list view.
            Prompt("添加用户组成功！", null, "继续添加用户组,member.aspx?action=groups&operation=addgroup|查看用户组列表,member.aspx?action=groups&operation=list", null, false);
        }

        #region Web 窗体设计器生成的代码
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
            //
            InitializeComponent();
            // InitializeComponent runs before base.OnInit, so the Load and ItemCreated handlers
            // are attached before the base class's own init steps.
            base.OnInit(e);
        }

        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);

            membergrouplist.ItemCreated += new RepeaterItemEventHandler(MemberGroupRoll);
            managegrouplist.ItemCreated += new RepeaterItemEventHandler(ManageGroupRoll);
            specialgrouplist.ItemCreated += new RepeaterItemEventHandler(SpecialGroupRoll);
        }
        #endregion
    }
}
