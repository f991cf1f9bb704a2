/*
 * Lists, edits, creates and deletes .st template files in the style folder chosen by the
 * identifier query value. Page_Load resolves that folder and checks that it lies under
 * common/styles, then acts on operation: listfile binds the file list, edit loads a file into the
 * text box, and delete removes a file and redirects. Submit creates an empty file and Save writes
 * the edited content. Both rely on the path that Page_Load sets, since ASP.NET runs Load before
 * postback events. Every file name passes through GetFile, which joins it to that folder and
 * checks containment.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using DalroNia.Kernel;
using DalroNia.Provider;

namespace DalroNia.Admin {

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
                // IsInside compares fully resolved paths, so an identifier that climbs out of
                // common/styles with ".." is answered with HTTP 400.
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
                        // Binding happens only on the first load. Directory.GetFiles returns full
                        // paths, which Roll reduces to bare file names.
                        list.DataSource = Directory.GetFiles(path, "*.st");
                        list.DataBind();
                    }
                }
                if (operation == "edit") {
                    string file = GetFile(Fetch.Get("fn"));
                    edit.Visible = true;
                    filename.Text = Fetch.Get("fn");
                    // Save writes with the same Encoding.Default, so a file keeps its encoding
                    // after an edit.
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
                // Names without the extension get ".st" appended, so "header" becomes "header.st".
                if (!newfile.EndsWith(".st")) {
                    newfile = newfile + ".st";
                }
                string newpath = GetFile(newfile);
                if (System.IO.File.Exists(newpath)) {
                    Prompt("指定文件已经存在。");
                    return;
                }
                try {
                    // CreateText creates an empty file, and the writer is closed at once so the
                    // file is not left open.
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

                // currentprefix is a field that persists across items. A bold heading is shown
                // only when the prefix changes from the previous item, so the grouping follows the
                // order the files were listed in. For example, a_1.st, a_2.st, b.st give an "a"
                // heading before the first item and a "b" heading before the third.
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
                // The name is appended with a backslash, and IsInside then checks the resolved
                // result, so a name such as "..\x.st" is rejected with HTTP 400.
                string file = path + "\\" + name;
                if (!IsInside(path, file)) {
                    throw new HttpException(400, "Bad Request");
                }
                return file;
            }

            private static bool IsInside(string folder, string target) {
                // Both paths are resolved, their trailing separators are trimmed and exactly one
                // separator is added back. That way "styles\abc\" is not taken as inside
                // "styles\ab\". The comparison ignores case, and a target equal to the folder
                // itself counts as inside.
                string root = System.IO.Path.GetFullPath(folder).TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
                string full = System.IO.Path.GetFullPath(target).TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }

            private string GetPrefix(string filename) {
                // The prefix is the text before the first underscore, unless the underscore is at
                // index 0. Otherwise it is the text before the first dot: "topic_list.st" gives
                // "topic", "index.st" gives "index" and "_x.st" gives "_x".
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
