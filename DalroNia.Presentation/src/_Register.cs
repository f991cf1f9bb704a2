/*
 * Handles member registration for guests. A GET with a "username" query value answers an
 * availability check with one of the File.FetchCs* texts and ends the response. A plain GET
 * renders the form. A POST copies the form into the private fields and runs DoVerify's ordered
 * checks. DoResult then registers the user, updates site statistics, and finishes according to
 * ActivateMode: it logs the user in, mails an activation link, or leaves the account for audit.
 */
using System;
using DalroNia.Kernel;
using DalroNia.Provider;
using DalroNia.Kernel.Handlers;
using DalroNia.Components;
using static DalroNia.Kernel.DALFactory.DataAccess;
using DalroNia.Kernel.Entity;

public class _Register : Main
{
    /// <summary>
    /// These fields are filled from the POST form in Page_Load and read by DoVerify and DoResult;
    /// the GET paths never set them.
    /// </summary>
    private string strUsername;
    private string strPwd;
    private string strEmail;
    private bool isMale;

    private void Page_Load(object sender, EventArgs e)
    {
        // Logged-in members and closed registration are turned away before any input is read.
        if (!user.IsGuest)
        {
            Prompt("CS_REGISTER_RETURN");
        }
        if (!Settings.Access.EnabledRegistration)
        {
            Prompt("CP_REGISTER_HEAD", null, "CS_REGISTER_INTRO", "CS_REGISTER_TEXT", true);
        }
        if (!IsGet)
        {
            strUsername = Post("Username");
            strPwd = Post("Pwd");
            strEmail = Post("Email");
            // Only the posted value "1" counts as male; any other value, including an empty field,
            // is stored as not male.
            isMale = Post("Sex") == "1";

            this.DoResult();
            return;
        }

        strUsername = Fetch.Get("username");
        // An empty username means an ordinary form request rather than the availability check.
        if (strUsername != "")
        {
            string rs = File.FetchCs;
            // The order of checks decides the answer: "a.b" gets FetchCsIllegal from the character
            // check before the database is queried for existence.
            if (CheckUsername(strUsername))
            {
                rs = File.FetchCsIllegal;
            }
            else if (DataService.ExistsUser(base.SqlEncode(strUsername), conn))
            {
                rs = File.FetchCsExists;
            }
            else if (CheckReserve(strUsername))
            {
                rs = File.FetchCsReserved;
            }
            else
            {
                rs = File.FetchCs;
            }

            // The check answers with bare text and ends the response, so no template is rendered
            // on this path.
            this.Finish();
            Fetch.Write(rs);
            Fetch.End();
            return;
        }

        Using("Oauth2Bind");
        string jsonstr = Fetch.Get("oauth");
        // When the oauth query value equals File.FetchNull, the template gets an error flag and
        // the access settings.
        if (jsonstr == File.FetchNull)
        {
            Set("OauthError", true);
            Set("OauthConfig", Settings.Access);
        }

        AddStep("CS_REGISTER_XSTEP1", "CS_REGISTER_XSTEP2");
        // Bit 1 of EnabledCode turns on the verification code; the same bit decides whether
        // DoVerify calls Verify.
        Set("RegisterManner", (Settings.Verifier.EnabledCode & 1) != 0);
        Output();
    }

    /// <summary>
    /// Returns true when the name contains any listed ASCII punctuation, so true means illegal. For
    /// example, "tom-2" fails on '-', while letters, digits and underscore pass.
    /// </summary>
    private bool CheckUsername(string uname)
    {
        char[] cArray = new char[] { '!', '"', '#', '$', '%', '&', '\'', '(', ')', '*', '+', ',', '-', '.', '/', ':', ';', '<', '=', '>', '?', '@' };
        foreach (char c in cArray)
        {
            if (uname.IndexOf(c) != -1)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Wraps both the comma list and the trimmed name in commas so that only whole entries match.
    /// With list "admin,root", "admin" matches ",admin," but "adm" does not. List entries are not
    /// trimmed, so with "admin, root" the name "root" is not found.
    /// </summary>
    private bool CheckReserve(string uname)
    {
        string reserves = "," + Settings.Access.ReserveUsername + ",";
        return reserves.IndexOf("," + uname.Trim() + ",") > -1;
    }

    private bool DoVerify()
    {
        bool success = false;

        // A raw length over 40 is rejected first, then Text.Len is held to the configured minimum
        // and maximum. Every length failure sends the same message key with both bounds appended
        // after commas.
        if (strUsername.Length > 40
            || Text.Len(strUsername) < Settings.Access.MinLengthOfUsername
            || Text.Len(strUsername) > Settings.Access.MaxLengthOfUsername)
        {
            Prompt("IE_USERNAME_TOOSHORT,"
                + Settings.Access.MinLengthOfUsername + ","
                + Settings.Access.MaxLengthOfUsername);
        }
        else
        {
            if (CheckUsername(strUsername))
            {
                Prompt("IE_USERNAME_ILLEGAL");
            }
            else
            {
                // The password must be 6 to 20 characters as posted, measured before MD5 hashing.
                if (strPwd.Length < 6 || strPwd.Length > 20)
                {
                    Prompt("IE_PASSWORD_TOOSHORT");
                }
                else
                {
                    if (!Text.IsEmail(strEmail))
                    {
                        Prompt("IE_REGISTER_EMAILERROR");
                    }
                    else
                    {
                        if (CheckReserve(strUsername))
                        {
                            Prompt(strUsername + "CS_REGISTER_RESERVED");
                        }
                        else
                        {
                            if (DataService.ExistsUser(base.SqlEncode(strUsername), conn))
                            {
                                Prompt("IE_USERNAME_EXISTS");
                            }
                            else
                            {
                                if ((Settings.Verifier.EnabledCode & 1) != 0)
                                    Verify();
                                success = true;
                            }
                        }
                    }
                }
            }
        }
        // Returns true only when every check passed; each failed check leaves success false.
        return success;
    }

    private void DoResult()
    {
        if (this.DoVerify() == false)
            return;

        MemberInfo details = new MemberInfo();
        details.Nationality = Post("Nationality");
        details.Province = Post("Province");
        details.City = Post("City");
        // Username, email and security question are SQL-encoded, while the password and security
        // answer are stored as MD5 hashes. The argument after the new-user credits is true only
        // for ActivateMode 0.
        int newUid = DataService.RegisterUser(base.SqlEncode(strUsername), Text.MD5(strPwd), isMale, base.SqlEncode(strEmail), Settings.Access.CreditsForNewRegister, Settings.Access.ActivateMode == 0, Fetch.UserIp, base.SqlEncode(Post("Question")), Text.MD5(Post("Answer")), details, conn);

        if (Settings.Access.SendWelcomeMessage)
        {
            UserHandler.SendMessage(newUid, "IS_REGISTER_SUCCESS_TITLE", new Ubb().Ubb2Html(Settings.Access.WelcomeMessage), conn);
        }

        // Records this user as the newest member, adds one to the member count, then persists the
        // statistics.
        Settings.Statistic.NewUserName = strUsername;
        Settings.Statistic.NewUID = newUid;
        Settings.Statistic.Members++;
        Settings.Statistic.Save(); // Save Attribute

        // ActivateMode picks the follow-up: 0 logs the user in at once, 1 mails an activation
        // link, and 2 leaves the account for audit. Each path ends with its own success prompt.
        if (Settings.Access.ActivateMode == 0)
        {
            // No User Activation Required
            UserHandler.SaveLogin(newUid, strUsername, 2, Settings.Access.CreditsForNewRegister, 0, Text.MD5(strPwd), DateTime.Now, new Personal(), -1);
            Prompt("IS_REGISTER_SUCCESS_ACTIVATE," + newUid + "," + strUsername + "," + Settings.Access.WaitMinutesToPostAfterReg, "IS_REGISTER_SUCCESS_HEAD", "IS_REGISTER_SUCCESS", null, false);
        }

        if (Settings.Access.ActivateMode == 1)
        {
            // Send the activation Email
            string link = Fetch.SiteAddress + "activate.aspx?item=login&uid=" + newUid + "&key=" + Text.Token(newUid + strUsername);
            // The link carries the new UID and a Text.Token over the UID followed by the username.
            // The same four placeholders are replaced in both subject and body.
            string subject = Settings.Access.EmailSubject.Replace("{$UserID}", newUid.ToString()).Replace("{$Username}", strUsername).Replace("{$BBSName}", Settings.Basis.ForumName).Replace("{$ActivateURL}", link);
            string body = new Ubb().Ubb2Html(Settings.Access.EmailBody).Replace("{$UserID}", newUid.ToString()).Replace("{$Username}", strUsername).Replace("{$BBSName}", Settings.Basis.ForumName).Replace("{$ActivateURL}", link);
            // A mail failure is caught and reported with the service mailbox address, because by
            // this point the account already exists.
            try
            {
                // Mail Service
                Mail.Send(Settings.Service.SmtpServerAddress, Settings.Service.ServiceMail, Settings.Service.PasswordOfServiceMail, strEmail, subject, body);
            }
            catch
            {
                Prompt("注册成功，但激活邮件发送失败！请与管理人员联系激活您的帐号。<br>服务邮箱是" + Settings.Service.ServiceMail);
            }
            Prompt("IS_REGISTER_SUCCESS_INACTIVATE", "IS_REGISTER_SUCCESS_HEAD", "IS_REGISTER_SUCCESS", null, false);
        }

        if (Settings.Access.ActivateMode == 2)
        {
            Prompt("IS_REGISTER_SUCCESS_AUDIT," + newUid + "," + strUsername, "IS_REGISTER_SUCCESS_HEAD", "IS_REGISTER_SUCCESS", null, false);
        }
    }

    protected override void OnInit(EventArgs e)
    {
        //
        // CODEGEN: This call is required by the ASP.NET Web Form Designer.
        //
        InitializeComponent();
        base.OnInit(e);
    }

    // Required method for Designer support - Do not modify the contents of this method with the code editor.
    private void InitializeComponent()
    {
        this.Load += new System.EventHandler(this.Page_Load);
    }
}
