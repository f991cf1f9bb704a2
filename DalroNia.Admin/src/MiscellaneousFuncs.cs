using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Data.SqlClient;
using System.Text;
using System.Collections;
using System.Resources;
using System.Drawing;

using DalroNia.Components;
using DalroNia.Kernel;
using DalroNia.Kernel.Entity;
using DalroNia.Kernel.DALFactory;
using DalroNia.Provider;
using DalroNia.Kernel.Handlers;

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

                string sql = "select count(1), sum(<@'@>topic.replies), (select boardname from [<@'@>board] where id=" + bd[0] + ") as boardname from [<@'@>topic] where boardid = " + bd[0] + " and deleted = 0";

                DataTable dt_result = conn.ExecuteQuery(sql);
                DataRow dr_result = dt_result.Rows[0];
                
                boardtopics = (int)dr_result[0];
                boardreplies = dr_result[1].ToString() == "" ? 0 : int.Parse(dr_result[1].ToString());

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
            sb.Insert(0, "帖总数: " + (totaltopics+totalreplies) + " 个 &nbsp;(主题数+回帖数)<br />\r\n");
            sb.Insert(0, "回帖数: " + totalreplies + " 篇<br />\r\n");
            sb.Insert(0, "主题数: " + totaltopics + " 个<br />\r\n");
            sb.Insert(0, "会员数: " + members + " 人<br />\r\n");
            sb.Insert(0, "今日帖: " + todaytopics+ " 篇(包括已删除回帖)<br />\r\n");

            result.Text = sb.ToString();
            
            CacheProvider.Remove("BoardList");
            CacheProvider.Remove("Categories");
        }
    }
    
    public class DataMove : BaseControl {

        protected Button btn;

        public void Page_Load(object sender, EventArgs e) {
            btn.Attributes.Add("onclick", "return chkPost()");
        }

        protected void move(object sender, EventArgs e) {

            string source = Fetch.Post("source");
            string target = Fetch.Post("target");

            if(source.IndexOf(",")!=-1 || target.IndexOf(",")!=-1)            
                Prompt("请选择具体的版面，不要选择分类");

            if(!Text.IsNumeric(source) || !Text.IsNumeric(target))
                Prompt("请选择具体的版面，不要选择分类");

            if(source==target)
                Prompt("目的版面和源版面不能相同！");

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
            conn.ExecuteNonQuery("update [<@'@>board] set topics=topics+" + topics + ", replies=replies+" + replies + " where id=" + target);
            
            CacheProvider.Remove("BoardList");
            CacheProvider.Remove("Categories");
            
            Prompt("操作完毕，<span class='t2'>" + topics + "</span>个主题、<span class='t2'>" + replies + "</span>篇回帖被转移到新的版面。", null, "返回继续转移," + Fetch.CurrentUrl, null, false);
        }

    }

    public class ExecuteSql : BaseControl {

        protected System.Web.UI.WebControls.TextBox sql;

        private void Page_Load(object sender, System.EventArgs ev) {

		}

		protected void SavePost(object sender, System.EventArgs ev)		{
			int rows = 0;
			try {
				rows = conn.ExecuteNonQuery(sql.Text);
			}
            catch(System.Data.OleDb.OleDbException e) {
				Prompt(e.Message);
			}
            catch (System.Data.SqlClient.SqlException e) {
                Prompt(e.Message);
            }
            Prompt("执行完毕，" + rows + "条记录受影响");
		}

		protected override void OnInit(System.EventArgs e) {
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent() {
			this.Load += new System.EventHandler(Page_Load);
		}
	}

	public class RemoveCache:BaseControl
	{
		protected DalroNia.Provider.Span cacheditems;

        private void Page_Load(object sender, System.EventArgs e)
        {
			if(IsPostBack) {
				string removeditems = Fetch.Post("senditems");
				if(removeditems==string.Empty)
                    Prompt("操作完成，没有缓存项被删除。", null, "返回查看," + Fetch.CurrentUrl, Fetch.CurrentUrl, false);

				string[] items = removeditems.Split(',');
				int i = 0;
				foreach(string itemname in items) {
					CacheProvider.Remove(itemname);
					i++;
				}
				Prompt("操作完成，选定的" + i + "个缓存项已被删除，下一次触发时会自动重新创建。", null, "返回查看," + Fetch.CurrentUrl, Fetch.CurrentUrl, false);
                
			}
			else {
				if(Page.Cache.Count == 0) {
					cacheditems.Text="无";
					return;
				}
				System.Collections.IDictionaryEnumerator s = Page.Cache.GetEnumerator();
				StringBuilder tstr = new StringBuilder();
				tstr.Append("<table cellpadding='4' cellspacing='0' border='0'>\r\n");
				while(s.MoveNext()) {
					string itemname = s.Key.ToString();
					tstr.Append("\t<tr>\r\n");
					tstr.AppendFormat("\t\t<td><input type='checkbox' id='{0}' name='senditems' value='{0}' class='smallbox' align='absmiddle' checked='checked' /> {0}</td>\r\n",itemname);
					tstr.Append("\t</tr>\r\n");
			}
			tstr.Append("</table>");
				cacheditems.Text = tstr.ToString().Trim();
			}
			Finish();
		}

		protected override void OnInit(System.EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(Page_Load);
		}

	}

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
                list.DataSource = UserHandler.GetGroupList(conn).Select("", "CutlineOrder ASC");
                list.DataBind();
	        }

            private void GroupRoll(Object sender, RepeaterItemEventArgs e) {
                DataRow dr = e.Item.DataItem as DataRow;
                if (dr == null) return;
                Span name = e.Item.FindControl("name") as Span;
                Span avatar = e.Item.FindControl("avatar") as Span;
                Span cutline = e.Item.FindControl("cutline") as Span;
                Span order = e.Item.FindControl("order") as Span;
                name.Text = dr["GroupName"].ToString();
                name.Attributes.Add("style", "color:" + dr["Color"].ToString() + ";");
                avatar.Text = string.Format(@"<input type='hidden' name='id' value='{0}' /><input type='text' name='avatar{0}' value='{1}' size='50' />", dr["Id"].ToString(), dr["Avatar"].ToString());
                order.Text = string.Format(@"<input type='text' name='order{0}' value='{1}' size='5' alt='numeric' />", dr["Id"].ToString(), dr["CutlineOrder"].ToString());
                cutline.Text = string.Format(@"<input type='checkbox' name='cutline{0}' value='1' {1}/>", dr["Id"].ToString(), (bool)dr["cutline"] ? "checked " : "");
            }

            protected void Post(Object sender, EventArgs e) {
                string ids = Fetch.Post("id");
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

        public class Level : BaseControl {

            protected Repeater list;

            /// <summary>
            /// 设置用户级头衔
            /// </summary>
            private void Roll(Object sender, RepeaterItemEventArgs e) {
                DataRowView dr = (DataRowView)e.Item.DataItem;
                if (dr == null) return;
                Span id = e.Item.FindControl("box") as Span;
                Span name = e.Item.FindControl("name") as Span;
                Span post = e.Item.FindControl("post") as Span;
                Span star = e.Item.FindControl("star") as Span;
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
                    conn.ExecuteNonQuery("delete from [<@'@>Level] where id in(" + ids + ")");
                }
                ids = Fetch.Post("id");
                if (ids != "" && Text.IsNumericList(ids)) {
                    string[] idlist = ids.Split(',');
                    string sql = "";
                    foreach (string id in idlist) {
                        string post = Fetch.Post("post" + id);
                        string star = Fetch.Post("star" + id);
                        if (!Text.IsNumeric(post) || !Text.IsNumeric(star)) continue;
                        sql = "";
                        sql = "update [<@'@>Level] set ";
                        sql = sql + " [name]='" + Text.SqlEncode(Fetch.Post("name" + id)) + "', ";
                        sql = sql + " [post]=" + post + ", ";
                        sql = sql + " [star]=" + star;
                        sql = sql + " where id=" + id;
                        conn.ExecuteNonQuery(sql);
                    }
                }

                string _Name = Fetch.Post("newname");
                string _Post = Fetch.Post("newpost");
                string _Star = Fetch.Post("newstar");
                if (_Name != "" && _Post != "" && _Star != "") {
                    if (!Text.IsNumeric(_Post)) {
                        Prompt("发帖数必须是数字！");
                    }
                    if (!Text.IsNumeric(_Star)) {
                        Prompt("星星数必须是数字！");
                    }
                    if ((int)conn.ExecuteScalar("select count(1) from [<@'@>level] where [name]='" + Text.SqlEncode(_Name) + "'") > 0) {
                        Prompt("已经存在同名等级！");
                    }

                    string sql = "";
                    sql = string.Format(@"insert into [<@'@>Level]([name], [post], [star]) values('{0}', {1}, {2}) ",
                                    Text.SqlEncode(_Name), _Post, _Star);
                    conn.ExecuteNonQuery(sql);
                }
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

        public class Files : BaseControl {
            protected Panel listfile;
            protected Panel edit;
            protected Span current;
            protected Span filename;
            protected Repeater list;
            protected TextBox content;
            protected TextBox newtemplatefile;
            protected Button back;

            string path = "";
            string currentprefix = "";

            public void Page_Load(object sender, EventArgs e) {
                path = Fetch.MapPath("//common/styles/" + Fetch.Get("identifier"));
                if (!IsInside(Fetch.MapPath("//common/styles/"), path)) {
                    throw new HttpException(400, "Bad Request");
                }

                DalroNia.Kernel.Entity.Template template = TemplateConfig.GetTemplate(Fetch.Get("identifier"));
                current.Text = template.Identifier + "-" + template.Name;

                string operation = Fetch.Get("operation");
                if (operation == "") operation = "listfile";
                if (operation == "listfile") {
                    listfile.Visible = true;
                    if (!IsPostBack) {
                        list.DataSource = Directory.GetFiles(path, "*.st");
                        list.DataBind();
                    }
                }
                if (operation == "edit") {
                    string file = GetFile(Fetch.Get("fn"));
                    edit.Visible = true;
                    filename.Text = Fetch.Get("fn");
                    content.Text = System.IO.File.ReadAllText(file, Encoding.Default);
                    back.Attributes.Add("onclick", "location.href='facies.aspx?action=files&identifier=" + Fetch.Get("identifier") + "'; return false;");
                }
                if (operation == "delete") {
                    string file = GetFile(Fetch.Get("fn"));
                    System.IO.File.Delete(file);
                    Response.Redirect("facies.aspx?action=files&identifier=" + Fetch.Get("identifier"));
                }
            }

            public void Submit(object sender, EventArgs e) {
                string newfile = newtemplatefile.Text.Trim();
                if (newfile == "") {
                    Prompt("请指定新模板文件的名称！");
                    return;
                }
                if (!newfile.EndsWith(".st")) {
                    newfile = newfile + ".st";
                }
                string newpath = GetFile(newfile);
                if (System.IO.File.Exists(newpath)) {
                    Prompt("指定文件已经存在。");
                    return;
                }
                try {
                    System.IO.StreamWriter f = System.IO.File.CreateText(newpath);
                    f.Close();
                }
                catch {
                    Prompt("创建模板文件失败，请确保目录有可写权限。");
                }
                Response.Redirect(Fetch.CurrentUrl);
            }

            public void Save(object sender, EventArgs e) {
                string file = GetFile(Fetch.Get("fn"));
                try {
                    System.IO.File.WriteAllText(file, content.Text, Encoding.Default);
                }
                catch {
                    Prompt("保存失败，请确保目录有可写权限！");
                }

                Response.Redirect("facies.aspx?action=files&identifier=" + Fetch.Get("identifier"));
            }

            private void Roll(Object sender, RepeaterItemEventArgs e) {
                string fileuri = (string)e.Item.DataItem;
                if (fileuri == null) return;
                fileuri = System.IO.Path.GetFileName(fileuri);
                Anchor name = e.Item.FindControl("name") as Anchor;
                Anchor delete = e.Item.FindControl("delete") as Anchor;
                Span prefix = e.Item.FindControl("prefix") as Span;
                string currentp = GetPrefix(fileuri);

                if (currentprefix == "" || currentprefix != currentp) {
                    prefix.Visible = true;
                    prefix.Text = "<b>" + currentp + "</b><br/ >";
                    currentprefix = currentp;
                }
                name.Text = fileuri;
                name.Href = "facies.aspx?action=files&operation=edit&identifier=" + Fetch.Get("identifier") + "&fn=" + fileuri;
                delete.Href = "facies.aspx?action=files&operation=delete&identifier=" + Fetch.Get("identifier") + "&fn=" + fileuri;
            }

            private string GetFile(string name) {
                string file = path + "\\" + name;
                if (!IsInside(path, file)) {
                    throw new HttpException(400, "Bad Request");
                }
                return file;
            }

            private static bool IsInside(string folder, string target) {
                string root = System.IO.Path.GetFullPath(folder).TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
                string full = System.IO.Path.GetFullPath(target).TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }

            private string GetPrefix(string filename) {
                if (filename.IndexOf('_') > 0) {
                    return filename.Substring(0, filename.IndexOf('_'));
                }
                return filename.Substring(0, filename.IndexOf('.'));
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
