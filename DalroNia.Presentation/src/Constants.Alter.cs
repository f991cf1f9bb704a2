/*
 * Six fixed-size string arrays are filled once by the static constructor and then read by index.
 * The same index means different things in different arrays, and unassigned slots stay null. The
 * values cover prompt texts, page and template names, form keys, avatar rules, pieces of an UPDATE
 * statement and the signature filter patterns.
 */
namespace DalroNia.Kernel
{
    /// <summary>
    /// 修改个人资料 (alter.aspx) 的文字、模板名、表单键、取值、过滤规则与 SQL 片段，按下标取用
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Each array is one longer than its highest assigned index. Assigning at or beyond the
        /// length throws IndexOutOfRangeException in the static constructor, which surfaces as
        /// TypeInitializationException on first use of Utility.
        /// </summary>
        public static readonly string[] ACTION_LIST = new string[59];
        public static readonly string[] FIELD_COLLECTION = new string[50];
        public static readonly string[] TAG_NAMES = new string[84];
        public static readonly string[] POST_INDEX = new string[95];
        public static readonly string[] POST_VALUE = new string[60];
        public static readonly string[] TEXTS = new string[88];

        static Utility()
        {
            // 在线状态；操作令牌名 (与 TEXTS[30] 相同)
            ACTION_LIST[7] = "修改个人资料";
            ACTION_LIST[58] = "alter";

            // 导航、模板名、模板属性名
            FIELD_COLLECTION[11] = "用户中心";
            FIELD_COLLECTION[12] = "UserCenter.aspx";
            FIELD_COLLECTION[13] = "修改资料";
            FIELD_COLLECTION[14] = "alter.aspx";
            FIELD_COLLECTION[15] = "alter";
            FIELD_COLLECTION[48] = "非法请求，数据库中缺少您的用户信息。";
            FIELD_COLLECTION[49] = "Member";
            TAG_NAMES[80] = "VerifyCode";
            TAG_NAMES[83] = "OperationToken";

            // 表单键
            POST_INDEX[2] = "Password";
            // The same key as TAG_NAMES[83].
            POST_INDEX[8] = "OperationToken";
            POST_INDEX[26] = "AvatarFile";
            POST_INDEX[30] = "Avatar";
            POST_INDEX[31] = "AvatarMode";
            POST_INDEX[35] = "Honor";
            POST_INDEX[37] = "Sex";
            POST_INDEX[54] = "Referrer";
            POST_INDEX[65] = "Email";
            POST_INDEX[75] = "Signature";
            // Slot numbers are not in order; only the pairing of index and key matters, so a new
            // key needs an unused index below 95.
            POST_INDEX[3] = "Homepage";
            POST_INDEX[10] = "IdNumber";
            POST_INDEX[19] = "NickName";
            POST_INDEX[25] = "Star";
            POST_INDEX[29] = "Education";
            POST_INDEX[32] = "Work";
            POST_INDEX[33] = "QQ";
            POST_INDEX[36] = "Telephone";
            POST_INDEX[43] = "Marriage";
            POST_INDEX[45] = "Msn";
            POST_INDEX[51] = "Yahoo";
            POST_INDEX[55] = "City";
            POST_INDEX[64] = "Province";
            POST_INDEX[66] = "Postcode";
            POST_INDEX[67] = "Income";
            POST_INDEX[72] = "Nationality";
            POST_INDEX[76] = "Month";
            POST_INDEX[82] = "Address";
            POST_INDEX[84] = "Cellphone";
            POST_INDEX[85] = "IdType";
            POST_INDEX[87] = "Alipay";
            POST_INDEX[88] = "Blood";
            POST_INDEX[89] = "Day";
            POST_INDEX[90] = "GTalk";
            POST_INDEX[91] = "Occupation";
            POST_INDEX[92] = "Rank";
            POST_INDEX[93] = "Taobao";
            POST_INDEX[94] = "Year";
            // 头像地址前缀：论坛提供的头像、远程头像
            POST_INDEX[27] = "avatars/";
            POST_INDEX[28] = "http";

            // 取值：空串、允许上传的头像类型、AvatarMode 为选择头像、上传头像目录
            POST_VALUE[2] = "";
            // Extensions with leading dots, separated by '|'.
            POST_VALUE[11] = ".gif|.jpg|.jpeg|.png|.bmp";
            POST_VALUE[12] = "select";
            // POST_VALUE[13] and POST_VALUE[14] hold the same directory.
            POST_VALUE[13] = "avatars/upload/";
            POST_VALUE[14] = "avatars/upload/";
            POST_VALUE[34] = "头像文件类型不正确，允许的类型：";
            POST_VALUE[59] = "操作密码错误！";

            // 提示信息与链接
            TEXTS[11] = "个人资料修改成功！";
            TEXTS[30] = "alter";
            // The links use the same text,url|text,url form as the service-down prompt in Main.
            TEXTS[31] = "返回修改资料,alter.aspx|返回用户中心,UserCenter.aspx";
            // Same value as FIELD_COLLECTION[14].
            TEXTS[57] = "alter.aspx";
            TEXTS[38] = "请选择要上传的头像文件。";
            TEXTS[40] = "您没有上传头像的权限。";
            TEXTS[50] = "性别选择不正确。";
            TEXTS[54] = "您只能选择论坛提供的头像。";
            TEXTS[79] = "非法请求，请刷新页面后重试。";
            TEXTS[81] = "您没有使用远程头像的权限。";

            // UPDATE [Member]：头衔存入 Visualization 列 (安装程序的表中没有头衔列)
            TEXTS[46] = "UPDATE [<@'@>Member] SET Email='";
            // With TEXTS[46] above, each piece closes the previous value's quote and opens the
            // next, so Sex and UID go in unquoted and the other values sit inside single quotes.
            // TEXTS[84] therefore has to be followed by TEXTS[32], and TEXTS[49] ends the
            // statement.
            TEXTS[44] = "', Referrer='";
            TEXTS[45] = "', Info='";
            TEXTS[51] = "', Signature='";
            TEXTS[48] = "', Visualization='";
            TEXTS[84] = "', Sex=";
            TEXTS[32] = ", Avatar='";
            TEXTS[49] = "' WHERE UID=";

            // 签名过滤 (正则，忽略大小写)：图片、Flash/媒体、HTML
            TEXTS[16] = @"\[img[^\]]*\][\s\S]*?\[/img\]";
            TEXTS[53] = @"<img[^>]*>";
            // In TEXTS[16], [\s\S]*? spans line breaks and stops at the first [/img], so two image
            // blocks match separately. Here \1 ties the closing tag to the opening name:
            // "[flash]x[/flash]" matches and "[flash]x[/media]" does not.
            TEXTS[67] = @"\[(flash|media|rm|wmv)[^\]]*\][\s\S]*?\[/\1\]";
            TEXTS[22] = @"</?(object|embed|param)[^>]*>";
            // From here to TEXTS[63], the values pair up as a character followed by its
            // replacement: <, >, double quote and single quote.
            TEXTS[87] = "<";
            TEXTS[15] = "&lt;";
            TEXTS[70] = ">";
            TEXTS[86] = "&gt;";
            TEXTS[41] = "\"";
            TEXTS[27] = "&quot;";
            TEXTS[39] = "'";
            TEXTS[63] = "&#39;";
            TEXTS[47] = @"javascript\s*:";
            TEXTS[76] = @"vbscript\s*:";
            TEXTS[26] = @"livescript\s*:";
            TEXTS[8] = @"expression\s*\(";
            // \b requires "on" to start a word, so "onclick =" matches and "button=" does not.
            TEXTS[24] = @"\bon[a-z]+\s*=";
            TEXTS[34] = @"data\s*:";
        }
    }
}
