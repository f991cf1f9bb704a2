/*
 * Serves a file from the current template's .style directory as text/css, with the file named by
 * the Url query value.
 */
using System;
using System.Web;
using System.IO;

using DalroNia.Kernel;
using DalroNia.Kernel.Entity;
using DalroNia.Kernel.Handlers;

using DalroNia.Provider;


public class _Style : BasePage
{
    private void Page_Load(object sender, System.EventArgs e)
    {
        string Url = Fetch.Get("Url");

        // The check ignores case, and any other name gets .config appended, for example main
        // becomes main.config.
        if (!Url.ToLower().EndsWith(".css"))
        {
            Url += ".config";
        }

        Response.ContentType = "text/css";

        Template tpl = new Template();

        // Trailing slashes are trimmed and exactly one separator is added, so the prefix check
        // below matches only paths inside this directory, not a sibling whose name begins the same
        // way.
        string StyleDir = Path.GetFullPath(Fetch.MapPath("/Template/" + tpl.Identifier + ".style")).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
        string HostFile = Path.GetFullPath(Fetch.MapPath("/Template/" + tpl.Identifier + ".style\\" + Url));

        // If the resolved path falls outside the directory or the file is missing, nothing is
        // written and the response has only its content type.
        if (HostFile.StartsWith(StyleDir, StringComparison.OrdinalIgnoreCase) && File.Exists(HostFile))
        {
            string ss = Text.Read(HostFile);
            UtilityHandler.Output(ss);
        }
    }

    #region Web Form Designer generated code
    protected override void OnInit(EventArgs e)
    {
        //
        // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
        //
        InitializeComponent();
        base.OnInit(e);
    }

    /// <summary>
    /// 设计器支持所需的方法 - 不要使用代码编辑器修改
    /// 此方法的内容。
    /// </summary>
    private void InitializeComponent()
    {
        this.Load += new System.EventHandler(this.Page_Load);
    }
    #endregion
}
