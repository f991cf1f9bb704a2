/*
 * Lists user groups in a repeater sorted by CutlineOrder, and lets the admin edit each group's
 * avatar, display flag and order, with every input name ending in the group Id. On first load
 * RepeatGroups binds the list and GroupRoll fills each row. On postback, Post reads back the
 * posted ids and the matching fields and updates each group row. It then clears the cached
 * "UserGroup" entry and redirects to the same URL.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using DalroNia.Kernel;
using DalroNia.Kernel.Handlers;
using DalroNia.Provider;

namespace DalroNia.Admin {

        public class Cutline : BaseControl {

            protected Repeater list;

            /// <summary>
            /// 设置用户组头衔
            /// </summary>
            protected void Page_Load(object sender, EventArgs e) {
                if (!IsPostBack)
                RepeatGroups();
            }

            private void RepeatGroups() {
                // Select with an empty filter keeps every row, sorted by CutlineOrder. It returns
                // a DataRow array, which is why GroupRoll reads DataItem as DataRow rather than
                // DataRowView.
                list.DataSource = UserHandler.GetGroupList(conn).Select("", "CutlineOrder ASC");
                list.DataBind();
	        }

            private void GroupRoll(Object sender, RepeaterItemEventArgs e) {
                DataRow dr = e.Item.DataItem as DataRow;
                // DataItem is null for items rebuilt on postback without data, and for header or
                // footer items, so those are skipped.
                if (dr == null) return;
                Span name = e.Item.FindControl("name") as Span;
                Span avatar = e.Item.FindControl("avatar") as Span;
                Span cutline = e.Item.FindControl("cutline") as Span;
                Span order = e.Item.FindControl("order") as Span;
                name.Text = dr["GroupName"].ToString();
                name.Attributes.Add("style", "color:" + dr["Color"].ToString() + ";");
                // The hidden field has the same name 'id' in every row, so the form posts all
                // group ids under one name, which Post splits on commas.
                avatar.Text = string.Format(@"<input type='hidden' name='id' value='{0}' /><input type='text' name='avatar{0}' value='{1}' size='50' />", dr["Id"].ToString(), dr["Avatar"].ToString());
                order.Text = string.Format(@"<input type='text' name='order{0}' value='{1}' size='5' alt='numeric' />", dr["Id"].ToString(), dr["CutlineOrder"].ToString());
                // A checkbox that is not checked is not posted at all, so Post stores 0 for any
                // posted value other than "1".
                cutline.Text = string.Format(@"<input type='checkbox' name='cutline{0}' value='1' {1}/>", dr["Id"].ToString(), (bool)dr["cutline"] ? "checked " : "");
            }

            protected void Post(Object sender, EventArgs e) {
                string ids = Fetch.Post("id");
                // An empty or non-numeric id list skips every update, but the cache is still
                // cleared and the page still redirects.
                if (ids != "" && Text.IsNumericList(ids)) {
                    string[] idlist = ids.Split(',');
                    string sql = "";
                    foreach (string id in idlist) {
                        sql = @"update [<@'@>Group] set Avatar='{0}', Cutline={1}, CutlineOrder={2} WHERE Id={3}";
                        sql = String.Format(sql,
                            Text.SqlEncode(Fetch.Post("avatar" + id)),
                            Fetch.Post("cutline" + id) == "1" ? "1" : "0",
                            Text.IsNumeric(Fetch.Post("order" + id)) ? Fetch.Post("order" + id) : "0",
                            id);
                        conn.ExecuteNonQuery(sql);
                    }
                }

                CacheProvider.Remove("UserGroup");
                Response.Redirect(Fetch.CurrentUrl);
            }


            protected override void OnInit(EventArgs e) {
                InitializeComponent();
                base.OnInit(e);
            }

            private void InitializeComponent() {
                this.Load += new System.EventHandler(Page_Load);
                this.list.ItemCreated += new RepeaterItemEventHandler(GroupRoll);
            }
        }
}
