/*
 * Lets a user pick a display style. A GET renders the style_change template with the available
 * templates and the referring URL. A POST stores the chosen style in a cookie and redirects.
 * OnInit checks the AllowChangeStyle permission before the Load handler is attached.
 */
using System;
using System.Web;

using DalroNia.Kernel;
using DalroNia.Kernel.Handlers;
using DalroNia.Kernel.Entity;

using DalroNia.Provider;

public class _Skin : Main
{
    private void Page_Load(object sender, EventArgs e)
    {
        if (IsGet)
        {
            Using("style_change");

            OnlineHandler.TraceUserStatus(user, "首页", -1, conn);

            AddStep("风格", "/Kernel/Skin.aspx");

            Set("refurl", Fetch.Referrer);

            Set("Templates", TemplateConfig.Instance.Templates);

            Output();
        }
        else
        {
            // The cookie is rewritten only when the posted style differs from the current
            // TemplateName, but the redirect happens either way.
            if (TemplateName != Post("style"))
            {
                HttpCookie cookie = CookieProvider.Get("TemplateIdentifier");

                cookie.Value = Post("style");
                // Expiry one year ahead keeps the choice across browser sessions.
                cookie.Expires = System.DateTime.Now.AddYears(1);

                CookieProvider.Save(cookie);
            }

            Response.Redirect(Url(Post("refurl")));
        }
    }

    #region Web Form Designer generated code
    protected override void OnInit(EventArgs e)
    {
        CheckAction(user.NormalPermission.AllowChangeStyle);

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
