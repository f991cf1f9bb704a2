/*
 * Shows user levels ordered by post count, with editable name, post and star fields in each row.
 * Submit deletes the checked levels, updates the rest, optionally inserts a new level from the
 * newname, newpost and newstar fields, then clears the "LevelList" cache and prompts with a link
 * back. Page_Load binds on every request, postbacks included, so on a postback it runs before
 * Submit and shows the data as it was before the changes.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using DalroNia.Kernel;
using DalroNia.Provider;

namespace DalroNia.Admin {

        public class Level : BaseControl {

            protected Repeater list;

            /// <summary>
            /// 设置用户级头衔
            /// </summary>
            private void Roll(Object sender, RepeaterItemEventArgs e) {
                // A DataTable source yields DataRowView items. DataItem is null for items that
                // carry no data, and those are skipped.
                DataRowView dr = (DataRowView)e.Item.DataItem;
                if (dr == null) return;
                Span id = e.Item.FindControl("box") as Span;
                Span name = e.Item.FindControl("name") as Span;
                Span post = e.Item.FindControl("post") as Span;
                Span star = e.Item.FindControl("star") as Span;
                // Every row posts its Id in the hidden 'id' field, but only checked rows post
                // 'ids'. Submit therefore gets the rows to delete in 'ids' and all rows in 'id'.
                id.Text = "<input type='hidden' name='id' value='" + dr["Id"] + "' /><input type='checkbox' name='ids' value='" + dr["Id"] + "' />";
                name.Text = string.Format(@"<input type='text' id='name{0}' name='name{0}' value='{1}' />", dr["Id"].ToString(), dr["Name"].ToString());
                post.Text = string.Format(@"<input type='text' id='post{0}' name='post{0}' value='{1}' size='5' alt='numeric' />", dr["Id"].ToString(), dr["Post"].ToString());
                star.Text = string.Format(@"<input type='text' id='star{0}' name='star{0}' value='{1}' size='5' alt='numeric' />", dr["Id"].ToString(), dr["Star"].ToString());
            }

            private void Page_Load(object sender, EventArgs e) {
                BindList();
            }

            private void BindList() {
                list.DataSource = conn.ExecuteQuery("select * from [<@'@>Level] order by post asc");
                list.DataBind();

            }


            protected void Submit(object sender, EventArgs e) {
                string ids = Fetch.Post("ids");
                if (ids != "" && Text.IsNumericList(ids)) {
                    // Deletion runs before the updates. Deleted ids are still in the 'id' list,
                    // but their update statements then match no row.
                    conn.ExecuteNonQuery("delete from [<@'@>Level] where id in(" + ids + ")");
                }
                ids = Fetch.Post("id");
                if (ids != "" && Text.IsNumericList(ids)) {
                    string[] idlist = ids.Split(',');
                    string sql = "";
                    foreach (string id in idlist) {
                        string post = Fetch.Post("post" + id);
                        string star = Fetch.Post("star" + id);
                        // A row whose post or star is not numeric is skipped with no message, and
                        // the other rows are still updated.
                        if (!Text.IsNumeric(post) || !Text.IsNumeric(star)) continue;
                        sql = "update [<@'@>Level] set ";
                        sql = sql + " [name]='" + Text.SqlEncode(Fetch.Post("name" + id)) + "', ";
                        sql = sql + " [post]=" + post + ", ";
                        sql = sql + " [star]=" + star;
                        sql = sql + " where id=" + id;
                        conn.ExecuteNonQuery(sql);
                    }
                }

                string newName = Fetch.Post("newname");
                string newPost = Fetch.Post("newpost");
                string newStar = Fetch.Post("newstar");
                // A new level is added only when all three new fields are filled in; if any is
                // empty, the new level is ignored with no message.
                if (newName != "" && newPost != "" && newStar != "") {
                    if (!Text.IsNumeric(newPost)) {
                        Prompt("发帖数必须是数字！");
                    }
                    if (!Text.IsNumeric(newStar)) {
                        Prompt("星星数必须是数字！");
                    }
                    // A name counts as a duplicate only when it matches an existing level name
                    // exactly.
                    if ((int)conn.ExecuteScalar("select count(1) from [<@'@>level] where [name]='" + Text.SqlEncode(newName) + "'") > 0) {
                        Prompt("已经存在同名等级！");
                    }

                    string sql = string.Format(@"insert into [<@'@>Level]([name], [post], [star]) values('{0}', {1}, {2}) ",
                                    Text.SqlEncode(newName), newPost, newStar);
                    conn.ExecuteNonQuery(sql);
                }
                // The cached level list is removed so the next read reloads the changed levels.
                CacheProvider.Remove("LevelList");
                Prompt("等级列表已经成功更新！", null, "返回查看," + Fetch.CurrentUrl, Fetch.CurrentUrl, false);
            }

            protected override void OnInit(EventArgs e) {
                InitializeComponent();
                base.OnInit(e);
            }

            private void InitializeComponent() {
                this.Load += new System.EventHandler(Page_Load);
                this.list.ItemCreated += new RepeaterItemEventHandler(Roll);
            }
        }
}
