/*
 * Runs a multi-step password recovery page and picks the step from the posted "type" field. A GET
 * shows the start form. The "get" step looks up the member by username and hands out the member's
 * UID along with a token tied to that UID. The "forget" step checks that token and the hashed
 * security answer. Depending on PasswordGetBackMode, it then either issues a second token for the
 * "reset" step or mails a random new password and stores its hash.
 */
using System;
using System.Data;
using System.Security.Cryptography;
using DalroNia.Provider;
using DalroNia.Kernel;
using DalroNia.Kernel.Handlers;
using DalroNia.Kernel.DALFactory;
using DalroNia.Components;

public class _Forget : Main {
    protected override void OnInit(EventArgs e) {
        InitializeComponent();
        base.OnInit(e);
    }
    private void InitializeComponent() {
        Load += new EventHandler(Page_Load);
    }
    private void Page_Load(object sender, EventArgs e) {
        Using("Page_Forget");//加载组件
        DataTable dt;
        DataRow dr;
        string username;
        string userid;
        string email;
        string answer;
        string code;
        string password;
        int rows;
        if (IsGet) {
            if (!user.IsGuest) {
                Prompt("", null, "您已登陆!正在转向原页...", Fetch.Referrer, true);
            }
            Set("forget", true);
        } else if (Post("type") == "get") {
            username = Post("username");
            if (username == "") {
                Prompt("请填写用户名!");
            }
            Set("username", true);
            dt = DataAccess.DataService.GetMemberByUsername(username, conn);
            if (dt.Rows.Count < 1) {
                Prompt(String.Concat("您输入的账号", username, "不存在，请查证后再输入!"));
            }
            dr = dt.Rows[0];
            if (dr["Email"].ToString() == "") {
                Prompt("此帐号所属用户没有填写Email信息！请与管理员联系更改密码。");
            }
            Set("name", dr["UserName"].ToString());
            Set("userid", dr["UID"].ToString());
            // The token is derived from the current user and this UID, so the "forget" post must
            // send back the same userid, or the check against Post("token") fails.
            Set("token", UserHandler.OperationToken(user, dr["UID"].ToString()));
        } else if (Post("type") == "forget") {
            if (SessionProvider.Get("Captcha") != null) Verify(); // 此表单不显示验证码，会话中无码时不核对
            userid = Post("userid");
            answer = Post("answer");
            if (answer == "") {
                Prompt("请填写密码提示答案!");
            }
            if (UserHandler.OperationToken(user, userid) != Post("token")) {
                Prompt("非法Post或表单被非法禁用");
            }
            // int.Parse throws on a non-numeric userid, and Rows[0] assumes that a member with
            // this UID exists.
            dt = DataAccess.DataService.GetMemberById(int.Parse(userid), conn);
            dr = dt.Rows[0];
            // Answers are kept as MD5 hashes, so the posted answer is hashed with the same
            // Text.MD5 before comparing.
            if (dr["Answer"].ToString() != Text.MD5(answer)) {
                Prompt("密码提示答案不正确!");
            }
            if (Settings.Access.PasswordGetBackMode == 0) {
                Set("reset", true);
                Set("userid", dr["UID"].ToString());
                // Prefixing "reset" feeds OperationToken a different input from the token issued
                // in the "get" step, so that earlier token does not match in the "reset" branch.
                Set("logintoken", UserHandler.OperationToken(user, "reset" + dr["UID"].ToString()));
            } else {
                email = dr["Email"].ToString();
                username = dr["UserName"].ToString();
                // Strips the page name from the request URL so that "login.aspx" can be appended
                // to the same directory in the mail.
                string weburi = Convert.ToString(Request.Url).Replace("Forget.aspx", "");
                try {
                    byte[] bytes = new byte[4];
                    using (RNGCryptoServiceProvider generator = new RNGCryptoServiceProvider()) {
                        generator.GetBytes(bytes);
                    }
                    // The modulo maps the random 32-bit value into 0..899998, so number falls in
                    // 100000..999998; for example, a raw value of 1000000 gives 1000000 % 899999 =
                    // 100001 and a number of 200001.
                    int number = 100000 + (int)(BitConverter.ToUInt32(bytes, 0) % 899999);
                    // The new password is the six characters from index 5 of the MD5 string of
                    // that number, lowercased, and only its hash is saved below.
                    code = DalroNia.Provider.Text.MD5(number.ToString()).Substring(5, 6).ToLower();
                    string t = String.Concat("[", Property.ForumName, "]重设您的密码");
                    string Text = String.Concat(new string[] {
                        "<html><body>您好，",
                        username,
                        "！<br>您（或者其他人）请求重设“<font color='red'>",
                        Property.ForumName,
                        "</font>”系统中此账号的密码。<br>请访问：<a href='",
                        weburi,
                        "login.aspx'>",
                        weburi,
                        "login.aspx</a><br>您的新密码是：<b>",
                        code,
                        "</b><p>如果你根本没有请求这个消息，那可能是其他用户误输入了你的账号，请用新密码登录后修改密码。<p>感谢你对“",
                        Property.ForumName,
                        "”的支持!</body></html>"
                    });
                    // Mail is sent before the database update, so if sending throws, the catch
                    // runs and the stored password is left unchanged.
                    Mail.Send(Settings.Service.SmtpServerAddress, Settings.Service.ServiceMail, Settings.Service.PasswordOfServiceMail, email, t, Text);
                    // Saves MD5 of the mailed code, the same form the reset branch uses when it
                    // stores a password.
                    string iString = "UPDATE [<@'@>Member] SET [Password]='" + DalroNia.Provider.Text.MD5(code) + "' WHERE [UID]=" + userid;
                    rows = conn.ExecuteNonQuery(iString);
                    if (rows == 0) {
                        Prompt("验证码保存失败!请与管理人员联系。");
                    }
                } catch {
                    Prompt("解密邮件发送失败!请确认您的email资料无误!或与管理人员联系, 注明用户名后直接提供密码变更认可. <br>服务邮箱是" + Settings.Service.ServiceMail);
                }
                Prompt("解密邮件发送成功!已发送至" + email + "中!<br>", null, "点击进入邮箱", null, false);
            }
        } else if (Post("type") == "reset") {
            userid = Post("userid");
            if (UserHandler.OperationToken(user, "reset" + userid) != Post("logintoken")) {
                Prompt("指令被非法篡改");
            }
            password = Post("password");
            // Lengths 6 through 20 inclusive pass, so a 5-character or 21-character password is
            // rejected.
            if (password.Length < 6 || password.Length > 20) {
                Prompt("密码长度不对，请把密码设置在6-20个字符");
            }
            if (password != Post("repassword")) {
                Prompt("两次输入的密码不一致!");
            }
            int id;
            // If userid is not numeric, TryParse leaves id at 0 and the update then targets UID 0.
            int.TryParse(userid, out id);
            rows = conn.ExecuteNonQuery("UPDATE [<@'@>Member] SET [password]='" + Text.MD5(password) + "' WHERE [UID]=" + id.ToString());
            Prompt("密码更改成功！", null, "密码更改成功！正在转向登录页...", "login.aspx", true);
        }
        Output();
    }
}
