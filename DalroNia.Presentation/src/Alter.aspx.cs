/*
 * Handles a logged-in member's profile-edit page. On GET it loads the member's record, sets the
 * template values (the member, an operation token and whether verification applies) and renders
 * the page. On POST it checks the password, optional verification and the operation token. It then
 * takes the avatar either from a submitted path, gated by permission bits, or from an uploaded
 * file saved under a per-user name. Finally it filters the signature by the signature permission
 * bits and writes all profile values in one SQL statement assembled from fixed fragments and
 * encoded values.
 */
using System;
using System.Web;
using System.IO;
using System.Data;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;
using DalroNia.Kernel;
using DalroNia.Kernel.Entity;
using DalroNia.Kernel.Handlers;
using static DalroNia.Kernel.DALFactory.DataAccess;
using DalroNia.Provider;
using static DalroNia.Provider.Settings;

public class _Alter : Main
{
    protected override void OnInit(EventArgs e)
    {
        // Login is required before the load handler is attached and before base initialization
        // runs.
        UtilityHandler.RequireLogin();
        InitializeComponent();
        base.OnInit(e);
    }

    private void InitializeComponent()
    {
        this.Load += new EventHandler(PageLoad);
    }

    private void PageLoad(object sender, EventArgs e)
    {
        string avatarPath;
        HttpPostedFile upload;
        string extension, allowedExtensions;
        string[] sqlParts;

        if (IsGet)
        {
            #region Get Form Data

            OnlineHandler.TraceUserStatus(user, Utility.ACTION_LIST[7], -1, conn);
            AddStep(Utility.FIELD_COLLECTION[11], Utility.FIELD_COLLECTION[12]);
            AddStep(Utility.FIELD_COLLECTION[13], Utility.FIELD_COLLECTION[14]);
            Using(Utility.FIELD_COLLECTION[15]);

            DataTable memberTable = DataService.GetMemberById(user.UID, conn);
            if (memberTable.Rows.Count < 1)
            {
                Prompt(Utility.FIELD_COLLECTION[48]);
            }
            Member member = new Member(memberTable.Rows[0], conn);
            Set(Utility.FIELD_COLLECTION[49], member);
            Set(Utility.TAG_NAMES[83], UserHandler.OperationToken(user, Utility.ACTION_LIST[58]));
            // Bit 16 of Verifier.EnabledCode is tested here to tell the form and again on POST to
            // decide whether to call Verify, so both tests must stay in step.
            Set(Utility.TAG_NAMES[80], (Verifier.EnabledCode & 16) != 0);
            Output();

            #endregion
        }
        else
        {
            // The stored password is compared with the MD5 of the posted value, so user.Password
            // must hold the same form that Text.MD5 produces.
            if (Text.MD5(Post(Utility.POST_INDEX[2])) != user.Password)
            {
                Prompt(Utility.POST_VALUE[59]);
            }
            if ((Verifier.EnabledCode & 16) != 0)
            {
                Verify();
            }
            if (Post(Utility.POST_INDEX[8]) != UserHandler.OperationToken(user, Utility.TEXTS[30]))
            {
                Prompt(Utility.TEXTS[79]);
            }

            string facePath;
            avatarPath = Post(Utility.POST_INDEX[30]);

            // A posted choice equal to POST_VALUE[12] selects the submitted path branch; any other
            // value selects the file-upload branch.
            if (Post(Utility.POST_INDEX[31]) == Utility.POST_VALUE[12])
            {
                #region Check Avatar

                // UserCustomFace bits: without bit 1 the path must start with the POST_INDEX[27]
                // prefix; without bit 4 paths with the POST_INDEX[28] prefix are refused; bit 2
                // governs uploads below.
                if ((user.NormalPermission.UserCustomFace & 1) == 0 && !avatarPath.StartsWith(Utility.POST_INDEX[27]))
                {
                    Prompt(Utility.TEXTS[54]);
                }
                if ((user.NormalPermission.UserCustomFace & 4) == 0 && avatarPath.StartsWith(Utility.POST_INDEX[28]))
                {
                    Prompt(Utility.TEXTS[81]);
                }
                facePath = avatarPath;

                #endregion
            }
            else
            {
                upload = HttpContext.Current.Request.Files[Utility.POST_INDEX[26]];
                if (upload == null || upload.ContentLength == 0)
                {
                    Prompt(Utility.TEXTS[38]);
                }
                if ((user.NormalPermission.UserCustomFace & 2) == 0)
                {
                    Prompt(Utility.TEXTS[40]);
                }

                #region Save Upload Avatar

                // Path.GetExtension returns the extension with its dot, such as ".png". It is
                // accepted only if non-empty and found by a case-sensitive substring search in the
                // allowed-extensions string.
                extension = Path.GetExtension(upload.FileName);
                allowedExtensions = Utility.POST_VALUE[11];
                if (extension.Length == 0 || allowedExtensions.IndexOf(extension) == -1)
                {
                    Prompt(Utility.POST_VALUE[34] + allowedExtensions);
                }
                // The file is named after the member, so UID 42 uploading ".png" gives the
                // POST_VALUE[14] prefix followed by "42.png", and a later upload with the same
                // extension overwrites it.
                facePath = string.Concat(Utility.POST_VALUE[14], user.UID, extension);
                string savePath = Fetch.MapPath(facePath);
                // An old avatar is deleted only if it resolves to the same folder as the new file
                // (compared case-insensitively), its name without extension equals the UID, and it
                // exists. For example, an old "42.jpg" is removed when "42.png" is uploaded, so no
                // stale file remains.
                if (avatarPath.IndexOf(Utility.POST_VALUE[13]) > -1)
                {
                    string oldPath = Path.GetFullPath(Fetch.MapPath(avatarPath));
                    string uploadFolder = Path.GetDirectoryName(Path.GetFullPath(savePath));
                    if (string.Equals(Path.GetDirectoryName(oldPath), uploadFolder, StringComparison.OrdinalIgnoreCase) && Path.GetFileNameWithoutExtension(oldPath) == user.UID.ToString() && File.Exists(oldPath))
                    {
                        File.Delete(oldPath);
                    }
                }
                upload.SaveAs(savePath);

                #endregion
            }

            string honor = Post(Utility.POST_INDEX[35]);
            string sex = Post(Utility.POST_INDEX[37]);
            // Sex must be numeric because it goes into the SQL without SqlEncode, unlike the
            // string values.
            if (!Text.IsNumeric(sex))
            {
                Prompt(Utility.TEXTS[50]);
            }

            #region Set Member Info
            // The posted profile fields are collected here and stored together as the single
            // serialized string from info.ToString().
            MemberInfo info = new MemberInfo();
            info.Address = Post(Utility.POST_INDEX[82]);
            info.Alipay = Post(Utility.POST_INDEX[87]);
            info.Blood = Post(Utility.POST_INDEX[88]);
            info.City = Post(Utility.POST_INDEX[55]);
            info.Day = Post(Utility.POST_INDEX[89]);
            info.Education = Post(Utility.POST_INDEX[29]);
            info.GTalk = Post(Utility.POST_INDEX[90]);
            info.Homepage = Post(Utility.POST_INDEX[3]);
            info.IdNumber = Post(Utility.POST_INDEX[10]);
            info.IdType = Post(Utility.POST_INDEX[85]);
            info.Income = Post(Utility.POST_INDEX[67]);
            info.Marriage = Post(Utility.POST_INDEX[43]);
            info.Month = Post(Utility.POST_INDEX[76]);
            info.Msn = Post(Utility.POST_INDEX[45]);
            info.Nationality = Post(Utility.POST_INDEX[72]);
            info.NickName = Post(Utility.POST_INDEX[19]);
            info.Occupation = Post(Utility.POST_INDEX[91]);
            info.Postcode = Post(Utility.POST_INDEX[66]);
            info.Province = Post(Utility.POST_INDEX[64]);
            info.QQ = Post(Utility.POST_INDEX[33]);
            info.Rank = Post(Utility.POST_INDEX[92]);
            info.Star = Post(Utility.POST_INDEX[25]);
            info.Taobao = Post(Utility.POST_INDEX[93]);
            info.Work = Post(Utility.POST_INDEX[32]);
            info.Yahoo = Post(Utility.POST_INDEX[51]);
            info.Year = Post(Utility.POST_INDEX[94]);
            info.Telephone = Post(Utility.POST_INDEX[36]);
            info.Cellphone = Post(Utility.POST_INDEX[84]);
            #endregion

            // Even slots hold fixed SQL fragments and odd slots the values that follow them. The
            // strings pass through SqlEncode, while sex and UID are numeric and go in as they are.
            // Slots are concatenated in index order, so each fragment must stay next to its value.
            sqlParts = new string[16];
            sqlParts[0] = Utility.TEXTS[46];
            sqlParts[1] = SqlEncode(Post(Utility.POST_INDEX[65]));
            sqlParts[2] = Utility.TEXTS[44];
            sqlParts[3] = SqlEncode(Post(Utility.POST_INDEX[54]));
            sqlParts[4] = Utility.TEXTS[45];
            sqlParts[5] = SqlEncode(info.ToString());
            sqlParts[6] = Utility.TEXTS[51];
            sqlParts[7] = SqlEncode(FilterSignature(Post(Utility.POST_INDEX[75])));
            sqlParts[8] = Utility.TEXTS[48];
            sqlParts[9] = SqlEncode(honor);
            sqlParts[10] = Utility.TEXTS[84];
            sqlParts[11] = sex;
            sqlParts[12] = Utility.TEXTS[32];
            sqlParts[13] = SqlEncode(facePath);
            sqlParts[14] = Utility.TEXTS[49];
            sqlParts[15] = user.UID.ToString();
            String sql = string.Concat(sqlParts);

            conn.ExecuteNonQuery(sql);

            // Reached after the statement runs, this shows the completion message built from the
            // TEXTS entries.
            Prompt(Utility.TEXTS[11], null, Utility.TEXTS[31], Utility.TEXTS[57], false);
        }

    }

    /// <summary>
    /// Each unset bit of the UserSignature permission (2, 4 or 8) rewrites one group of regex
    /// patterns in the signature. The replacements run in the listed order, so each one sees the
    /// output of the ones before it; with all three bits set the signature is returned unchanged.
    /// </summary>
    private string FilterSignature(string signature)
    {
        int permission = user.NormalPermission.UserSignature;

        if ((permission & 2) == 0)
        {
            signature = ReplaceIgnoreCase(signature, Utility.TEXTS[16], Utility.POST_VALUE[2]);
            signature = ReplaceIgnoreCase(signature, Utility.TEXTS[53], Utility.POST_VALUE[2]);
        }
        if ((permission & 4) == 0)
        {
            signature = ReplaceIgnoreCase(signature, Utility.TEXTS[67], Utility.POST_VALUE[2]);
            signature = ReplaceIgnoreCase(signature, Utility.TEXTS[22], Utility.POST_VALUE[2]);
        }
        if ((permission & 8) == 0)
        {
            // This group replaces most matches with POST_VALUE[2], but some use other TEXTS
            // entries, so each pattern must keep its paired replacement.
            signature = ReplaceIgnoreCase(signature, Utility.TEXTS[87], Utility.TEXTS[15]);
            signature = ReplaceIgnoreCase(signature, Utility.TEXTS[47], Utility.POST_VALUE[2]);
            signature = ReplaceIgnoreCase(signature, Utility.TEXTS[76], Utility.POST_VALUE[2]);
            signature = ReplaceIgnoreCase(signature, Utility.TEXTS[8], Utility.POST_VALUE[2]);
            signature = ReplaceIgnoreCase(signature, Utility.TEXTS[70], Utility.TEXTS[86]);
            signature = ReplaceIgnoreCase(signature, Utility.TEXTS[41], Utility.TEXTS[27]);
            signature = ReplaceIgnoreCase(signature, Utility.TEXTS[24], Utility.POST_VALUE[2]);
            signature = ReplaceIgnoreCase(signature, Utility.TEXTS[34], Utility.POST_VALUE[2]);
            signature = ReplaceIgnoreCase(signature, Utility.TEXTS[26], Utility.POST_VALUE[2]);
            signature = ReplaceIgnoreCase(signature, Utility.TEXTS[39], Utility.TEXTS[63]);
        }

        return signature;
    }

    private string ReplaceIgnoreCase(string input, string pattern, string replacement)
    {
        // The pattern is treated as a regular expression rather than literal text. IgnoreCase
        // makes matching case-insensitive, and Multiline makes ^ and $ match at each line break in
        // the input.
        return Regex.Replace(input, pattern, replacement, RegexOptions.IgnoreCase | RegexOptions.Multiline);
    }
}
