/*
 * Holds the strings the topic-management page works with: action names matched against the action
 * query value, request keys, result column names, SQL fragments joined with comma-separated id
 * lists, cache keys and user messages. Most UPDATE fragments end in "WHERE Id IN(" and need an id
 * list and topicsTypeSQLEnd after them. For example, lockSQLCommand + "4,7" + ")" sets Locked=1 on
 * topics 4 and 7. Prompt links are written as "text,address" pairs.
 */
namespace DalroNia.Kernel
{
    /// <summary>
    /// 主题管理 (operate.aspx) 的操作名、SQL 片段、缓存键与链接
    /// </summary>
    public static class SingleCodeWord
    {
        /// <summary>操作名 (查询键 action 的取值)</summary>
        public const string top = "top";
        public const string areaTop = "areatop";
        public const string globalTop = "globaltop";
        /// <summary>
        /// Removing the top flag uses untopicsSQLCommand, which writes a fixed Topped=0, so it
        /// needs no value appended.
        /// </summary>
        public const string unTopics = "untop";
        public const string lockTopics = "lock";
        public const string unlockTopics = "unlock";
        /// <summary>
        /// The action value "elite" pairs with eliteSQLCommand for the topics and with
        /// eliteUsersSQL, which adds one to each author's Elites count.
        /// </summary>
        public const string distill = "elite";
        public const string uneliteTopics = "unelite";
        public const string raise = "raise";
        public const string sink = "sink";
        /// <summary>
        /// The delete action uses delTopicsSQL, which sets Deleted=1 and keeps the rows.
        /// </summary>
        public const string del = "delete";
        public const string decorate = "title";
        public const string move = "move";
        /// <summary>titlevalue 取此值时取消标题修饰</summary>
        public const string cancelDecorate = "none";

        /// <summary>主题 SQL：… WHERE Id IN(列表 + topicsTypeSQLEnd</summary>
        public const string selectTopicsSQL = "SELECT Id, BoardId, AuthorId, Replies FROM [<@'@>Topic] WHERE Id IN(";
        /// <summary>
        /// This closes the quote that titleSQL opens. titleSQL + titlevalue "red" +
        /// topicsTypeSQLHead + "3,5" + topicsTypeSQLEnd gives "...SET TitleColor='red' WHERE Id
        /// IN(3,5)".
        /// </summary>
        public const string topicsTypeSQLHead = "' WHERE Id IN(";
        public const string topicsTypeSQLEnd = ")";
        /// <summary>
        /// The Topped value goes between this fragment and updateTopicsTopSQLEnd. With value 2 the
        /// text reads "...SET Topped=2 WHERE Id IN(", then the id list follows.
        /// </summary>
        public const string updateTopicsTopSQLCommand = "UPDATE [<@'@>Topic] SET Topped=";
        public const string updateTopicsTopSQLEnd = " WHERE Id IN(";
        public const string untopicsSQLCommand = "UPDATE [<@'@>Topic] SET Topped=0 WHERE Id IN(";
        public const string lockSQLCommand = "UPDATE [<@'@>Topic] SET Locked=1 WHERE Id IN(";
        public const string unlockSQLCommand = "UPDATE [<@'@>Topic] SET Locked=0 WHERE Id IN(";
        public const string eliteSQLCommand = "UPDATE [<@'@>Topic] SET Elited=1 WHERE Id IN(";
        public const string uneliteSQLCommand = "UPDATE [<@'@>Topic] SET Elited=0 WHERE Id IN(";
        /// <summary>
        /// The new LastReplyTime value goes between raiseSQLCommand and raiseSQLMiddle.
        /// </summary>
        public const string raiseSQLCommand = "UPDATE [<@'@>Topic] SET LastReplyTime=";
        public const string raiseSQLMiddle = " WHERE Id IN(";
        /// <summary>
        /// Sinking copies IssueTime into LastReplyTime in SQL. Only the UDTime value is appended
        /// before sinkSQLMiddle.
        /// </summary>
        public const string sinkSQLCommand = "UPDATE [<@'@>Topic] SET LastReplyTime=IssueTime, UDTime=";
        public const string sinkSQLMiddle = " WHERE Id IN(";
        public const string delTopicsSQL = "UPDATE [<@'@>Topic] SET Deleted=1 WHERE Id IN(";
        public const string titleSQL = "UPDATE [<@'@>Topic] SET TitleColor='";

        /// <summary>作者精华数：… WHERE UID IN(authorIdsHead{separation 作者编号} + usersSQLEnd</summary>
        public const string eliteUsersSQL = "UPDATE [<@'@>Member] SET Elites=Elites+1 WHERE UID IN(";
        /// <summary>
        /// uneliteUsersSQL subtracts one per listed author. Like eliteUsersSQL, it is closed with
        /// usersSQLEnd.
        /// </summary>
        public const string uneliteUsersSQL = "UPDATE [<@'@>Member] SET Elites=Elites-1 WHERE UID IN(";
        public const string usersSQLEnd = ")";
        /// <summary>作者编号列表的开头与分隔 (列表也交给 UserHandler.CalculateCredits)</summary>
        public const string authorIdsHead = "0";
        public const string separation = ",";

        /// <summary>删除转移后留下的主题 (Type=1)：版面编号 + delMovedSQLMiddle + 主题编号</summary>
        public const string delMovedSQL = "DELETE FROM [<@'@>Topic] WHERE Type=1 AND BoardId=";
        /// <summary>
        /// delMovedSQL + board id + delMovedSQLMiddle + topic id. Board 3 and topic 7 give
        /// "...WHERE Type=1 AND BoardId=3 AND Id=7".
        /// </summary>
        public const string delMovedSQLMiddle = " AND Id=";

        /// <summary>管理员按用户名清除附件：文件路径取别名 cachedname</summary>
        public const string selectAttachSQL = "SELECT AttachPath AS cachedname FROM [<@'@>Attach] WHERE Username='";
        /// <summary>
        /// The username sits between the opening quote of each SQL text and its closing "'"
        /// fragment. The select and the delete use the same condition, so they match the same rows.
        /// </summary>
        public const string selectAttachSQLEnd = "'";
        public const string deleteAttachSQL = "DELETE FROM [<@'@>Attach] WHERE Username='";
        public const string deleteAttachSQLEnd = "'";
        /// <summary>附件目录 (与 _Attach 相同)</summary>
        public const string appVirtualPath = "uploads/";

        /// <summary>缓存键：版面列表、置顶主题</summary>
        public const string boardListCache = "$velsarix.forum.boardlist";
        /// <summary>
        /// These values equal Keys.CACHE_BOARD and Keys.CACHE_TOPPED, so operate.aspx and move.aspx
        /// name the same cache entries.
        /// </summary>
        public const string toppedCache = "$velsarix.forum.topped";

        /// <summary>提示页链接 (文字,地址) 与自动转入地址，其后接版面编号</summary>
        public const string forumLink = "返回版面,Board.aspx?boardid=";
        /// <summary>
        /// topicsListLink is a bare address for the automatic redirect. forumLink puts the link
        /// text and a comma before the same address.
        /// </summary>
        public const string topicsListLink = "Board.aspx?boardid=";
    }

    /// <summary>
    /// 主题管理 (operate.aspx) 的请求键
    /// </summary>
    public static class SingleQuestWord
    {
        public const string action = "action";
        /// <summary>
        /// "topicids" is also Keys.QUERY_POST_ID and the move form key.
        /// </summary>
        public const string topicsList = "topicids";
        public const string fid = "boardid";
        public const string pid = "pid";
        public const string topicID = "topicid";
        public const string titleValue = "titlevalue";
        public const string adminToken = "admintoken";
        /// <summary>表单键，也是清除附件查询结果的列名</summary>
        public const string cachedName = "cachedname";
        /// <summary>操作令牌名</summary>
        public const string manage = "manage";
        /// <summary>[Topic] 列名：作者编号</summary>
        public const string postUserID = "AuthorId";
    }

    /// <summary>
    /// 主题管理 (operate.aspx) 查询结果的列名
    /// </summary>
    public static class QueryColumnWords
    {
        /// <summary>
        /// This is the result column BoardId. SingleQuestWord.fid is the request key "boardid".
        /// </summary>
        public const string fid = "BoardId";
        /// <summary>作者编号 (拼入 authorIdsHead 列表)</summary>
        public const string postAuthorId = "AuthorId";
    }

    /// <summary>
    /// 主题管理 (operate.aspx) 的提示信息
    /// </summary>
    public static class SingleTipWord
    {
        public const string operationTypeErrorMessage = "未知的操作类型。";
        public const string invalidOperateMessage = "请选择要操作的主题。";
        public const string prohibitCrossModeratorForumMessage = "不能同时操作不同版面的主题。";
        public const string noEnablePermissionsMessage = "您没有管理该版面的权限。";
        public const string prohibitTopTopicsMessage = "您没有置顶主题的权限。";
        public const string prohibitUntopTopicsMessage = "您没有取消置顶的权限。";
        public const string prohibitLockTopicsMessage = "您没有锁定主题的权限。";
        public const string prohibitUnlockTopicsMessage = "您没有解锁主题的权限。";
        public const string prohibitEliteTopicsMessage = "您没有设置精华的权限。";
        public const string prohibitUneliteTopicsMessage = "您没有取消精华的权限。";
        public const string prohibitDecorateTopicsMessage = "您没有修饰标题的权限。";
        public const string prohibitOperateModeratorMessage = "您没有操作其他版主主题的权限。";
        public const string prohibitOperateManagerMessage = "您没有操作管理人员主题的权限。";
        public const string prohibitOperateAdminMessage = "您没有操作管理员主题的权限。";
        public const string missingUsernameMessage = "请输入要清除附件的用户名。";
        /// <summary>
        /// The text is adminTokenMessage1 + number of attachments cleared + adminTokenMessage2.
        /// </summary>
        public const string adminTokenMessage1 = "已清除 ";
        public const string adminTokenMessage2 = " 个附件。";
        /// <summary>提示页链接 (文字,地址)</summary>
        public const string returnCachedManage = "返回管理会话,manage.aspx";
        /// <summary>operate1 + 行数 + operate2 + 操作名 + operate3</summary>
        public const string operate1 = "操作成功：共 ";
        public const string operate2 = " 个主题已";
        public const string operate3 = "。";
        /// <summary>
        /// These words fill the slot between operate2 and operate3. A count of 3 with
        /// succeededLockMessage gives "操作成功：共 3 个主题已锁定。".
        /// </summary>
        public const string succeededAffectMessage = "置顶";
        public const string successfulCancellationMessage = "取消";
        public const string succeededEliteMessage = "设为精华";
        public const string succeededLockMessage = "锁定";
        public const string succeededUnlockMessage = "解锁";
        public const string succeededRaiseMessage = "提升";
        public const string succeededSinkMessage = "沉底";
        public const string succeededDelTopicsMessage = "删除";
        public const string succeededEditTitleMessage = "修饰标题";
    }
}
