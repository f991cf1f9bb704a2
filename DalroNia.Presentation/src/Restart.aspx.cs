/*
 * Lets an administrator switch the service back on after it has been marked down. A GET shows the
 * login form. A POST checks the username and password against the administrator list, then clears
 * Settings.Basis.ServiceDown, saves the settings and shows a success prompt. When the service is
 * not down, Page_Load first prompts noneed_restart.
 */
using System;
using System.Data;
using DalroNia.Kernel;
using DalroNia.Kernel.Handlers;
using DalroNia.Provider;

public class _Restart : Main
{
    protected override void OnInit(EventArgs e)
    {
        StartTime = System.DateTime.Now;
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        this.Load += new EventHandler(Page_Load);
    }

    void Page_Load(object sender, System.EventArgs e)
    {
        if(!Settings.Basis.ServiceDown) {
            base.Prompt("noneed_restart");
        }
        if(IsGet) {
            Using("treeview");
            AddStep("index", "restart");
            Output();
        }
        else {
            Post();
        }
    }
    
    void Post()
    {
        string pws = Post("password");
        string username = Post("username");

        if (SessionProvider.Get("Captcha") != null) Verify(); // 此表单不显示验证码，会话中无码时不核对

        switch (username) {
            case "":
                base.Prompt(".missing_username");
                break;
        }

        switch (pws) {
            case "":
                Prompt("Common_MissingParams");
                break;
        }

        DataTable administratorList = UserHandler.GetAdministratorList(conn);
        // SqlEncode is applied because the name is placed inside a quoted literal in a
        // DataTable.Select filter expression.
        DataRow[] rows = administratorList.Select("UserName='" + SqlEncode(username) + "'");
        if (rows.Length < 1) {
            base.Prompt("admin_null");
        }
        // Text.ComparePassword receives the stored Password column and the MD5 of the submitted
        // password, not the raw input.
        if (!Text.ComparePassword(rows[0]["Password"].ToString(), Text.MD5(pws))) {
            base.Prompt("wrong_password");
        }
        Settings.Basis.ServiceDown = false;
        Settings.Basis.Save();
        Prompt("option_succeed", null, "txtAdminUsername", "=\"MANAGER:\"+document.getElementById(\"jsUserName\").value", false);
    }
}
