/*
 * Activates an account from its link. It loads the user by the uid query value and rejects a
 * loaded UID of 0 or a key that differs from Text.Token of the uid followed by the username (uid
 * 12 and name "abc" give Token("12abc")). Otherwise it sets Activated=1.
 */
using System;
using DalroNia.Kernel;
using DalroNia.Kernel.Entity;
using DalroNia.Provider;

/// <summary>
/// 帐号激活：核对注册邮件中的激活码 (Text.Token(编号 + 用户名))，正确则激活帐号
/// </summary>
public class _Activate : Main
{
    private void Page_Load(object sender, EventArgs e)
    {
        int uid = GetInt("uid");
        User member = new User(uid, conn);
        if (member.UID == 0 || Get("key") != Text.Token(uid + member.Username))
        {
            Prompt("激活码错误，帐号未能激活。");
        }
        conn.ExecuteNonQuery("UPDATE [<@'@>Member] SET Activated=1 WHERE UID=@p0", uid);
        Prompt("帐号激活成功，欢迎您，" + member.Username + "！", null, "登录论坛,login.aspx", null, false);
    }

    protected override void OnInit(EventArgs e)
    {
        InitializeComponent();
        base.OnInit(e);
    }

    private void InitializeComponent()
    {
        this.Load += new EventHandler(Page_Load);
    }
}
