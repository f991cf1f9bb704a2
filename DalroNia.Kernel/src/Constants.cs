/*
 * Holds named string constants for date formats, cookie, cache and session keys, SQL table and
 * column names, vote input types, template names and an operation token name. Static classes, some
 * nested, group them by the table, template or feature they belong to. Every member is a const
 * string, so its value is copied into the code that uses it at build time, and a changed value
 * needs that code rebuilt.
 */
namespace DalroNia.Kernel
{
    /// <summary>
    /// 通用常量
    /// </summary>
    public static class Constant
    {
        /// <summary>简单日期时间格式 (写入 COOKIE 后可由 DateTime.Parse 读回)</summary>
        public const string FORMAT_DATE_SIMPLE = "yyyy-MM-dd HH:mm:ss";
    }

    /// <summary>
    /// COOKIE 名称
    /// </summary>
    public static class CookieId
    {
        /// <summary>个人日期/时间格式 (Values["Date"], Values["Time"])</summary>
        public const string MyTime = "mytime";
    }

    /// <summary>
    /// 数据缓存键
    /// </summary>
    public static class DataCacheKey
    {
        /// <summary>主题访问统计表</summary>
        public const string VisitTable = "forum_visittable";
        /// <summary>最新回复</summary>
        public const string NewestReply = "forum_newposts";
        /// <summary>最新附件</summary>
        public const string NewestAttach = "forum_newattaches";
    }

    /// <summary>
    /// SESSION 键
    /// </summary>
    public static class DataSessionKey
    {
        /// <summary>发帖/修改后允许删除</summary>
        public const string DoDelete = "DoDelete";
    }

    /// <summary>
    /// 数据表 (对应安装程序建立的表)
    /// </summary>
    public static class UnitTable
    {
        /// <summary>交易记录表及其插入列</summary>
        public const string TransactionRecord = "[<@'@>Transaction] (Item, ItemId, Remark, Buyer, BuyerId, Seller, SellerId, Total, Tax)";
    }

    /// <summary>
    /// 投票类型 (Vote.Type)
    /// </summary>
    public static class VoteType
    {
        /// <summary>单选</summary>
        public const string Singlechoice = "radio";
        /// <summary>多选</summary>
        public const string Multichoice = "checkbox";
    }

    /// <summary>
    /// 数据列名 (对应安装程序建立的表)
    /// </summary>
    public static class SQLNames
    {
        /// <summary>[Topic] 表 (置顶列表另带 [Member].Avatar)</summary>
        public static class Topic
        {
            /// <summary>
            /// Several constant names differ from their column: Icon reads IconId and Elite reads
            /// Elited. Rows must therefore be indexed by the value, not by the constant's name.
            /// </summary>
            public const string ID = "Id";
            public const string Type = "Type";
            public const string BoardID = "BoardId";
            public const string SubjectID = "SubjectId";
            public const string Title = "Title";
            public const string TitleColor = "TitleColor";
            public const string AuthorID = "AuthorId";
            public const string AuthorName = "AuthorName";
            public const string IssueTime = "IssueTime";
            public const string Views = "Views";
            public const string Replies = "Replies";
            public const string LastReplyID = "LastReplyId";
            /// <summary>
            /// LastReplyUID keeps UID in capitals, as do members_uid and LastTopicUID, while the
            /// other id columns end in Id.
            /// </summary>
            public const string LastReplyUID = "LastReplyUID";
            public const string LastReplyAuthor = "LastReplyAuthor";
            public const string LastReplyTime = "LastReplyTime";
            public const string Require = "Require";
            public const string Price = "Price";
            public const string Icon = "IconId";
            public const string Topped = "Topped";
            public const string Elite = "Elited";
            public const string Locked = "Locked";
            public const string Avatar = "Avatar";
        }

        /// <summary>收藏的版块: [Favourite] 行加上 [Board] 列</summary>
        public static class CollectedBoard
        {
            /// <summary>
            /// BoardID maps to ItemId because a collected board's id is the Favourite row's item
            /// id.
            /// </summary>
            public const string ID = "Id";
            public const string AddTime = "AddTime";
            public const string BoardID = "ItemId";
            public const string BoardName = "BoardName";
            public const string Topics = "Topics";
            public const string Replies = "Replies";
            public const string LastTopicID = "LastTopicId";
            public const string LastTopicTitle = "LastTopicTitle";
            public const string LastTopicUID = "LastTopicUID";
            public const string LastTopicAuthor = "LastTopicAuthor";
            public const string LastTopicTime = "LastTopicTime";
        }

        /// <summary>[Subject] 表</summary>
        public static class Subject
        {
            public const string ID = "Id";
            /// <summary>
            /// The subject name column is SubjectName, not Name.
            /// </summary>
            public const string Name = "SubjectName";
        }
    }

    /// <summary>
    /// 字段名、格式、模板名与操作名
    /// </summary>
    public static class V
    {
        /// <summary>[Member] 表列名及其"是"值</summary>
        public static class Field
        {
            /// <summary>
            /// Each members_* value is a [Member] column name. The *_yes and _boy entries hold "1",
            /// the set value for Sex, Online, Locked and Activated.
            /// </summary>
            public const string members_uid = "UID";
            public const string members_username = "Username";
            public const string members_sex = "Sex";
            public const string members_sex_boy = "1";
            public const string members_groupid = "GroupId";
            /// <summary>
            /// Credit0 is the credit that the member search filters with BETWEEN and passes to
            /// UserHandler.GroupName to pick the level.
            /// </summary>
            public const string members_credit0 = "Credit0";
            public const string members_credit1 = "Credit1";
            public const string members_jointime = "JoinTime";
            public const string members_lasttime = "LastTime";
            public const string members_logins = "Logins";
            public const string members_online = "Online";
            public const string members_online_yes = "1";
            public const string members_onlinetotal = "OnlineTotal";
            public const string members_locked = "Locked";
            public const string members_locked_yes = "1";
            /// <summary>
            /// UnlockTime pairs with Locked: the member search counts the remaining lock days from
            /// this column.
            /// </summary>
            public const string members_unlocktime = "UnlockTime";
            public const string members_activated = "Activated";
            public const string members_activated_yes = "1";
            public const string members_topics = "Topics";
            public const string members_replies = "Replies";
            public const string members_elites = "Elites";
            /// <summary>
            /// Deletes is subtracted from Topics plus Replies to get a member's post count in the
            /// member search list.
            /// </summary>
            public const string members_deletes = "Deletes";
        }

        /// <summary>格式</summary>
        public static class Format
        {
            /// <summary>
            /// Minute precision, unlike Constant.FORMAT_DATE_SIMPLE, which also keeps seconds.
            /// </summary>
            public const string DefaultDateTime = "yyyy-MM-dd HH:mm";
        }

        /// <summary>模板名及属性名</summary>
        public static class Template
        {
            public const string vote_show = "Vote/Show";
            public const string vote_show_vote = "vote";
            public const string vote_show_type = "type";
            /// <summary>
            /// This vote_show_poll names the template attribute "token", while
            /// Operation.vote_show_poll holds the "vote" prefix of the token name. Both share a
            /// name but hold different values.
            /// </summary>
            public const string vote_show_poll = "token";
        }

        /// <summary>操作令牌名 (与 _Vote 的 OperationToken(user, "vote" + id) 相同)</summary>
        public static class Operation
        {
            /// <summary>
            /// The token name is this prefix followed by the vote id, so "vote" and id 12 give
            /// "vote12".
            /// </summary>
            public const string vote_show_poll = "vote";
        }
    }
}
