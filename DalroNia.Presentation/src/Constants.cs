/*
 * Collects constants for several pages: move-topic keys, SQL fragments and messages, transfer
 * texts, the table-prefix accessor, login keys and a permission value. The move fragments build
 * SQL that changes the board of each topic and adjusts the Topics, Replies and last-topic fields
 * of the boards involved. Some values repeat elsewhere: the cache keys match SingleCodeWord's, and
 * "topicids" is the key operate.aspx reads.
 */
namespace DalroNia.Kernel.Const
{
    /// <summary>
    /// 移动主题 (move.aspx) 用到的模板名、表单键、SQL 片段与提示信息
    /// </summary>
    public static class Keys
    {
        /// <summary>模板名</summary>
        public const string TEMPLATE_MOVE = "move";
        public const string STR_MOVE_TOPIC = "移动主题";
        public const string URL_BOARD = "Board.aspx?boardid=";

        /// <summary>查询键：主题编号列表</summary>
        public const string QUERY_POST_ID = "topicids";

        /// <summary>模板属性名，与表单键同名</summary>
        public const string VAR_BOARD = "boards";
        /// <summary>
        /// Template attribute names equal the form keys, so values rendered into the move form come
        /// back under the same names.
        /// </summary>
        public const string VAR_BOARD_ID = "boardid";
        public const string VAR_POST_ID_LIST = "topicids";
        public const string VAR_OPERATION = "token";
        public const string VAR_POST_TOTAL = "total";

        /// <summary>表单键</summary>
        public const string POST_OPERATION = "token";
        public const string POST_POST_ID_LIST = "topicids";
        public const string POST_POST_TOTAL = "total";
        public const string POST_BOARD_ID = "boardid";
        public const string POST_TARGET_ID = "targetid";

        /// <summary>操作令牌名</summary>
        public const string POST_MOVE = "move";
        /// <summary>
        /// POST_MOVE_LIST + count + POST_MOVE_TO gives "将选中的 3 个主题移动到：".
        /// </summary>
        public const string POST_MOVE_LIST = "将选中的 ";
        public const string POST_MOVE_TO = " 个主题移动到：";

        /// <summary>[Topic] 列名</summary>
        public const string FIELD_BOARD_ID = "BoardId";
        public const string FIELD_TITLE = "Title";
        public const string FIELD_POST_TOTAL = "Replies";
        public const string FIELD_USER_ID = "AuthorId";
        public const string FIELD_USER_NAME = "AuthorName";
        public const string FIELD_TOPIC_ID = "Id";
        public const string FIELD_LAST_REPLY_USER_ID = "LastReplyUID";
        public const string FIELD_LAST_REPLY_USER_NAME = "LastReplyAuthor";
        public const string FIELD_LAST_REPLY_TIME = "LastReplyTime";

        public const string DEFAULT_TOPIC_ID = "0";
        public const string DEFAULT_USER_ID = "0";
        /// <summary>
        /// This is the format for the LastTopicTime value written into SQL_BOARD_LAST_TIME.
        /// </summary>
        public const string FORMAT_DATETIME = "yyyy-MM-dd HH:mm:ss";

        /// <summary>SQL 片段</summary>
        public const string SQL_GET_TOPICS = "SELECT Id, BoardId, Title, Replies, AuthorId FROM [<@'@>Topic] WHERE Id IN(";
        public const string SQL_MOVE_TOPIC = "UPDATE [<@'@>Topic] SET BoardId=";
        /// <summary>
        /// With SQL_LAST_TOPIC_ORDER appended after the board id, this returns the single
        /// non-deleted topic on that board with the latest reply. Its columns match the board's
        /// last-topic fields.
        /// </summary>
        public const string SQL_GET_LAST_TOPIC = "SELECT TOP 1 Id, Title, AuthorId, AuthorName, LastReplyUID, LastReplyAuthor, LastReplyTime FROM [<@'@>Topic] WHERE Deleted=0 AND BoardId=";
        public const string SQL_LAST_TOPIC_ORDER = " ORDER BY LastReplyTime DESC";
        /// <summary>
        /// The topic count goes after SQL_BOARD_TOPIC_DEC and the reply count after
        /// SQL_BOARD_POST_DEC. 2 topics with 15 replies give "SET Topics=Topics-2,
        /// Replies=Replies-15". The INC pair adds in the same way.
        /// </summary>
        public const string SQL_BOARD_TOPIC_DEC = "UPDATE [<@'@>Board] SET Topics=Topics-";
        public const string SQL_BOARD_POST_DEC = ", Replies=Replies-";
        public const string SQL_BOARD_TOPIC_INC = "UPDATE [<@'@>Board] SET Topics=Topics+";
        public const string SQL_BOARD_POST_INC = ", Replies=Replies+";
        public const string SQL_BOARD_LAST_TOPIC_ID = ", LastTopicId=";
        /// <summary>
        /// The quotes alternate across fragments. LAST_TITLE opens a quote, LAST_USER_ID closes it,
        /// LAST_USER_NAME opens one, LAST_TIME closes and reopens it, and SQL_BOARD_WHERE closes it
        /// before the board id. The fragments must stay in this order.
        /// </summary>
        public const string SQL_BOARD_LAST_TITLE = ", LastTopicTitle='";
        public const string SQL_BOARD_LAST_USER_ID = "', LastTopicUID=";
        public const string SQL_BOARD_LAST_USER_NAME = ", LastTopicAuthor='";
        public const string SQL_BOARD_LAST_TIME = "', LastTopicTime='";
        public const string SQL_BOARD_WHERE = "' WHERE Id=";

        /// <summary>缓存键：版面列表、首页分类列表、置顶主题</summary>
        public const string CACHE_BOARD = "$velsarix.forum.boardlist";
        public const string CACHE_CATEGORY = "StatisticCace_Forums";
        public const string CACHE_TOPPED = "$velsarix.forum.topped";

        /// <summary>提示信息</summary>
        public const string ERR_POST_ID = "主题编号不正确。";
        public const string ERR_BOARD_DIFFERENT = "只能移动同一版面中的主题。";
        public const string ERR_MOVE_TOPIC = "您没有移动主题的权限。";
        public const string ERR_AUTH_MOVE_MANAGER = "您没有移动管理人员主题的权限。";
        /// <summary>
        /// ERR_ADMIN_OPER and ERR_AUTH_MOVE_ADMIN have the same text.
        /// </summary>
        public const string ERR_ADMIN_OPER = "您没有移动管理员主题的权限。";
        public const string ERR_MOD = "您不是该版面的版主，不能移动主题。";
        public const string ERR_OPERATE_MODERATOR = "您没有移动其他版主主题的权限。";
        public const string ERR_AUTH_MOVE_ADMIN = "您没有移动管理员主题的权限。";
        public const string ERR_BOARD_ID = "版面编号不正确。";
        public const string ERR_MOVE_DISALLOWED = "该版面不允许移动主题。";
        public const string ERR_HACK_ATTEMPT = "非法请求，请刷新页面后重试。";
        public const string ERR_MOVE_TARGET = "请选择另一个目标版面。";
        public const string SUCCESS_POST_TOPIC_MOVE_T = "主题移动成功！";
        /// <summary>
        /// SUCCESS_POST_TOPIC_MOVE_F + target id + SUCCESS_POST_TOPIC_MOVE_L + source id gives two
        /// links split by "|". Target 5 and source 3 give
        /// "查看目标版面,Board.aspx?boardid=5|返回原版面,Board.aspx?boardid=3".
        /// </summary>
        public const string SUCCESS_POST_TOPIC_MOVE_F = "查看目标版面,Board.aspx?boardid=";
        public const string SUCCESS_POST_TOPIC_MOVE_L = "|返回原版面,Board.aspx?boardid=";
    }
}

namespace DalroNia.Global.Localization
{
    /// <summary>
    /// 积分转账 (_Transfer) 的提示文字
    /// </summary>
    public static class Lang
    {
        public const string UserCenter = "用户中心";
        public const string TransferOrCollect = "积分转账";
        public const string ToTransfer = "转账";
        public const string IncorrectOperatingPassWord = "请输入操作密码。";
        public const string WrongOperatingPassWord = "操作密码错误！";
        public const string InvalidValueFormat = "转账数额必须为数字。";
        public const string InvalidValue = "转账数额必须大于 0。";
        public const string InvalidTargetName = "请输入接收人的用户名。";
        public const string UserNotFound = "找不到用户：";
        public const string NoTransferToSelf = "不能给自己转账。";
        public const string AttemptedToTransfer = "您要转出";
        public const string ButBalance = "，但您现有的";
    }

    /// <summary>
    /// 积分转账 (_Transfer) 的模板名、交易备注与链接
    /// </summary>
    public static class App
    {
        /// <summary>模板名</summary>
        public const string Transfer = "transfer";
        public const string CostTransferTax = "，缴纳税款 ";
        public const string InTotal = "，共计 ";
        public const string TransferTransactionFlag = "*";
        public const string TransferTransactionConfirmed = " 转账 ";
        public const string TransferredTo = " 给 ";
        public const string TransferTransactionApplied = "已转账 ";
        public const string TransferTheRequest = "，转账已完成。";
        /// <summary>提示页链接 (文字,地址)</summary>
        public const string TransferSubmitted = "继续转账,$referer";
    }
}

namespace DalroNia.Kernel.Config
{
    /// <summary>
    /// 基本设置
    /// </summary>
    public static class BaseConfigs
    {
        /// <summary>数据表前缀</summary>
        public static string GetTablePrefix
        {
            get
            {
                // The prefix is read from settings on every access and not stored here. _Exchange
                // puts it in front of "Member" to name the table.
                return DalroNia.Provider.Settings.Basis.TablePrefix;
            }
        }
    }
}

namespace DalroNia.Kernel
{
    /// <summary>
    /// 登录页 (_Login) 的模板名、模板属性名与表单键
    /// </summary>
    public static class LoginPage
    {
        /// <summary>
        /// Via holds the login template and prompt names, and its nested Login class holds the form
        /// field names the login page posts.
        /// </summary>
        public static class Via
        {
            /// <summary>模板名</summary>
            public const string File = "login";
            public const string MessageTemplates = "Templates";
            public const string PageBack = "PageBack";
            public const string RequireVerifyCode = "RequireVerifyCode";
            /// <summary>表单键：登录后转入的地址</summary>
            public const string Url = "url";
            /// <summary>提示页标题</summary>
            public const string Redirect = "页面跳转";

            public static class Login
            {
                public const string UserName = "username";
                public const string LoginType = "logintype";
                public const string ByUserId = "uid";
                public const string Times = "cookietime";
                public const string Style = "template";
                public const string LoginFailTimes = "fadedlogin";
                public const string Password = "password";
                public const string Question = "question";
                public const string SecureCode = "answer";
            }
        }
    }

    /// <summary>
    /// 权限取值 (与 NormalPermission 的整数字段比较)
    /// </summary>
    public static class PermissionEnum
    {
        /// <summary>
        /// Disable is 0 and is compared with NormalPermission's integer fields.
        /// </summary>
        public const int Disable = 0;
    }
}
