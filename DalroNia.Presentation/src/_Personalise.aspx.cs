/*
 * Shows and saves a logged-in member's personal settings. A GET request renders the configuration
 * control with the available templates. A POST copies the form fields into user.personal and saves
 * them through SavePersonal.
 */
using System;
using System.Web;
using DalroNia.Kernel;
using DalroNia.Provider;
using DalroNia.Kernel.Handlers;

public partial class _Personalise : Main
{
   
    void Page_Load(object sender, EventArgs e)
    {
        if (IsGet)
        {
            // 追踪用户动态
            OnlineHandler.TraceUserStatus(user, "configure", -1, conn);

            AddStep("个性选项", "fade_configure");
            AddStep("个性设定", "fade_personalise");

            Using("PersoniseConfigure.ascx.cs");

            Set("personals", TemplateConfig.Instance.Templates);

            Output();
        }
        else
        {
            user.personal.Template  = Post("template");
            // int.Parse throws a FormatException if any of the numeric fields is blank or not a
            // number, and nothing here catches it.
            user.personal.TopicPageSize = int.Parse(Post("topicPageSize"));
            user.personal.ReplyPageSize = int.Parse(Post("replyPageSize"));
            user.personal.DateFormat = Post("dateFormat");
            user.personal.TimeFormat = Post("timeFormat");
            user.personal.TimeZone = int.Parse(Post("timeZone"));
            user.personal.MessagePrompt = int.Parse(Post("messagePrompt"));
            user.personal.MessageSound = Post("messageSound");
            // Only the exact value "yes" turns these options on; any other or missing value stores
            // false.
            user.personal.FadedLogin = Post("fadedLogin") == "yes" ? true : false;
            user.personal.ShowSignature = Post("showSignature") == "yes" ? true : false;

            user.SavePersonal();

            Prompt("保存设定成功", null, "返回上一页", "javascript:history.back()", false);
        }
    }

    protected override void OnInit(EventArgs e)
    {
        // The login requirement is checked before the Load handler is attached, and before the
        // base initialization runs.
        UtilityHandler.RequireLogin();

        InitializeComponent();
        base.OnInit(e);
    }

    private void InitializeComponent()
    {
        this.Load += new EventHandler(Page_Load);
    }
}
