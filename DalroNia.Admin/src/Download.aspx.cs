/*
 * Sends a style folder or a language folder as a zip download, depending on the type query value
 * (template or language). Each branch maps the requested folder under its own root and rejects,
 * with a 400, any mapped path that does not start with that root. It then compresses the folder
 * into a zip of the same name under temporary. When that zip exists, it is written to the response
 * as an attachment. Neither branch runs for any other type value.
 */
using System;
using DalroNia.Provider;
using DalroNia.Components;

namespace DalroNia.Admin
{
	/// <summary>
	/// 数据下载
	/// </summary>
    public class Download : DalroNia.Kernel.AdminMain
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string downtype = Fetch.Get("type");
            if (downtype == "template")
            {
                string folder = Fetch.Get("identifier");
                string source = Fetch.MapPath("//common/styles/" + folder);
                // The comparison ignores case. For example, folder blue maps inside the styles
                // root and passes, while a value whose mapped path ends up outside that root is
                // refused.
                if (!source.StartsWith(Fetch.MapPath("//common/styles/"), StringComparison.OrdinalIgnoreCase))
                    throw new System.Web.HttpException(400, "Bad Request");
                string dest = Fetch.MapPath("//temporary/" + folder + ".zip");
                Zip z = new Zip();
                z.CompressDirectory(source, dest);
                // The download is written only when compression produced the file; otherwise
                // nothing is sent.
                if (System.IO.File.Exists(dest))
                {
                    Response.ContentType = "APPLICATION/OCTET-STREAM";
                    Response.AddHeader("Content-Disposition", "attachment; filename=" + folder + ".zip");
                    Response.WriteFile(dest);
                }
            }
            // This is not an else-if, but the two type values differ, so at most one branch runs.
            if (downtype == "language")
            {
                // This branch reads the folder query value, while the template branch reads
                // identifier.
                string folder = Fetch.Get("folder");
                string source = Fetch.MapPath("//languages/" + folder);
                if (!source.StartsWith(Fetch.MapPath("//languages/"), StringComparison.OrdinalIgnoreCase))
                    throw new System.Web.HttpException(400, "Bad Request");
                string dest = Fetch.MapPath("//temporary/" + folder + ".zip");
                Zip z = new Zip();
                z.CompressDirectory(source, dest);
                if (System.IO.File.Exists(dest))
                {
                    Response.ContentType = "APPLICATION/OCTET-STREAM";
                    Response.AddHeader("Content-Disposition", "attachment; filename=" + folder + ".zip");
                    Response.WriteFile(dest);
                }
            }
        }
        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
        {
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
            // 不要使用代码编辑器修改它。
            //
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
    }
}
