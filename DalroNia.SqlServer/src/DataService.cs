/*
 * SQL Server data access for the forum. Each method builds a T-SQL string and runs it on the
 * Connection the caller passes in: integer arguments are concatenated directly, and most string
 * values are quoted through Text.SqlEncode. The class has no fields, so connection lifetime,
 * transactions and disposing returned readers belong to the caller. Posting methods update
 * counters on topics, boards and members, insert the reply, read the new key through @@IDENTITY,
 * then link pending attachment and vote rows to it. Board methods keep Childs counts and
 * ParentSortId copies in step with the hierarchy.
 */
using System;
using System.Collections.Generic;
using System.Data;

using DalroNia.Kernel.IDAL;
using DalroNia.Kernel.Entity;
using DalroNia.Provider;

namespace DalroNia.SqlServer
{
    public class DataService : IDataService
	{
        #region Configuration DataMethods

        /// <summary>
        /// Lists topped topics that are not deleted, from all boards, newest reply first. The inner
        /// joins drop a topic whose author or board row is missing; the avatar columns come from
        /// the author's member row.
        /// </summary>
        public DataTable GetToppedTopics(Connection conn)
        {
            string sql = @"select t.id, t.type, b.categoryid, t.boardid, t.subjectid, t.title, t.authorid, t.authorname, t.issuetime, t.replies, t.views,
                                t.locked, t.topped, t.elited, t.titlecolor, t.lastreplyid, t.lastreplyuid, t.lastreplyauthor,
                                t.lastreplytime, t.require, t.price, t.iconid, m.Avatar, m.AWidth, m.AHeight
                            from [<@'@>topic] t, [<@'@>member] m, [<@'@>board] b
                            where m.UID = t.AuthorId and b.id=t.boardid and t.deleted=0 and t.topped<>0 order by lastreplytime desc";
            return conn.ExecuteQuery(sql);
        }

        /// <summary>
        /// Returns an open reader over the matching row; the caller reads and disposes it.
        /// </summary>
        public IDataReader GetTopicById(int id, Connection conn)
        {
            string sql = "select * from [<@'@>topic] where id=" + id;
            return conn.ExecuteReader(sql);
        }

        public DataTable GetMemberById(int uid, Connection conn)
        {
            return conn.ExecuteQuery("SELECT * from [<@'@>Member] WHERE UID = " + uid);
        }

        public DataTable GetMemberByUsername(string username, Connection conn)
        {
            // The username becomes a quoted literal after single quotes are doubled, so a'b is
            // sent as 'a''b'.
            return conn.ExecuteQuery("SELECT * from [<@'@>Member] WHERE Username = '" + Text.SqlEncode(username) + "'");
        }

        public DataTable GetOnlineList(Connection conn)
        {
            return conn.ExecuteQuery("SELECT * from [<@'@>Online] order by groupid desc, uid asc");
        }

        public DataTable GetGroupList(Connection conn)
        {
            return conn.ExecuteQuery("SELECT * from [<@'@>Group]");
        }

        public bool DeniedIp(long ip, Connection conn)
        {
            // An address is denied when at least one banned row has startip <= ip <= endip, with
            // both bounds inclusive.
            string sql = "select count(1) from [<@'@>Banned] where startip<=" + ip + " and endip>=" + ip;
            // T-SQL COUNT yields an int, so the unboxing cast to int matches; a cast to long here
            // would throw.
            int i = (int)conn.ExecuteScalar(sql);
            return !(i == 0);
        }

        public int RegisterUser(string username, string password, bool sex, string email, int credit,
            bool activated, string ip, string loginquestion, string loginanswer, MemberInfo info, Connection conn)
        {
            // Sex and Activated are written as 1 or 0, and info is stored as its ToString text.
            string sql = @"insert into [<@'@>member](Username, Password, Sex, Email, Credit0, JoinIp, Activated, LoginQuestion, LoginAnswer, Info) values('" +
                Text.SqlEncode(username) + "', '" + Text.SqlEncode(password) + "'," + (sex ? "1" : "0") + " ,'" + Text.SqlEncode(email) +
                "', " + credit + ", '" + Text.SqlEncode(ip) + "', " + (activated ? "1," : "0,") + " '" + Text.SqlEncode(loginquestion) + "', '" +
                Text.SqlEncode(loginanswer) + "', '" + info.ToString() + "')";
            conn.ExecuteNonQuery(sql);
            // Must run right after the insert on the same connection: @@IDENTITY is the last
            // identity value that connection produced. The CAST is needed because @@IDENTITY is
            // numeric and would not unbox to int.
            int uid = (int)conn.ExecuteScalar("SELECT CAST(@@IDENTITY AS int)");
            return uid;
        }

        public bool ExistsUser(string username, Connection conn)
		{
            string sql = "select count(1) from [<@'@>member] where username='" + Text.SqlEncode(username) + "'";
            int i = (int)conn.ExecuteScalar(sql);
            return !(i == 0);
		}

        #endregion

        #region Subject DataMethods

        public DataTable GetBoardSubjectList(Connection conn)
        {
            // Lists subjects with their board's name, ordered by board SortId and then board Id;
            // the inner join drops subjects whose board row is missing.
            return conn.ExecuteQuery(@"SELECT s.Id, s.SubjectName, s.Description, s.BoardId, b.BoardName from [<@'@>Subject] s,
                                        [<@'@>Board] b WHERE s.BoardId=b.Id ORDER BY b.SortId asc, b.Id asc");
        }

        public IDataReader GetSubjectById(int id, Connection conn)
        {
            return conn.ExecuteReader("SELECT * from [<@'@>Subject] WHERE Id=" + id);
        }

        public DataTable GetBoardSubjectListByBoardId(int boardid, Connection conn)
        {
            // Like GetBoardSubjectList but limited to one board, without BoardId among the columns
            // and with no ORDER BY.
            return conn.ExecuteQuery("SELECT s.Id, s.SubjectName, s.Description, b.BoardName from [<@'@>Subject] s, [<@'@>Board] b WHERE s.BoardId=b.Id AND s.BoardId=" + boardid);
        }

        public void AddSubject(int boardid, string name, string desc, Connection conn)
        {
            conn.ExecuteNonQuery("insert into [<@'@>Subject](SubjectName, Description, BoardId) Values('" + Text.SqlEncode(name) + "', '" + Text.SqlEncode(desc) + "', " + boardid + ")");
        }

        public void DeleteSubject(int id, Connection conn)
        {
            // Topics in the removed subject are moved to SubjectId 0 rather than deleted.
            conn.ExecuteNonQuery("DELETE from [<@'@>Subject] WHERE Id=" + id);
            conn.ExecuteNonQuery("update [<@'@>Topic] set SubjectId=0 WHERE SubjectId=" + id);
        }

        public void UpdateSubject(int id, string name, string desc, Connection conn)
        {
            conn.ExecuteNonQuery("update [<@'@>Subject] set SubjectName='" + Text.SqlEncode(name) + "', Description='" + Text.SqlEncode(desc) + "' WHERE Id=" + id);
        }

        #endregion

        #region Category DataMethods

        public void AddCategory(string name, string desc, bool horizontal, bool visible, int columns, Connection conn)
        {
            // When MAX yields no number (an empty table), its text fails IsNumeric and sortid
            // starts at 1. Otherwise the next slot is max + 1, so a current maximum of 4 gives 5.
            object obj = conn.ExecuteScalar("SELECT MAX(SortId) from [<@'@>Category]");
            int sortid = (Text.IsNumeric(obj.ToString()) ? (int)obj + 1 : 1);

            string sql = @"insert into [<@'@>Category](CategoryName, Description, Horizontal, Visible, SortId, Columns)
                            VALUES('" + Text.SqlEncode(name) + "', '" + Text.SqlEncode(desc) + "', " + (horizontal ? "1" : "0") + ", " + (visible ? "1" : "0") + ", " + sortid + ", " + columns + ")";
            conn.ExecuteNonQuery(sql);
        }
        
        public DataTable GetCategoryList(string condition, string sortby, Connection conn)
        {
            // A non-empty condition gets a WHERE prefix and a non-empty sortby gets an ORDER BY
            // prefix. Both are inserted as given, so callers pass ready-made T-SQL such as
            // Visible=1 or SortId asc.
            if (condition != null && condition != string.Empty)
            {
                condition = " WHERE " + condition;
            }
            if (sortby != null && sortby != string.Empty)
            {
                sortby = " ORDER BY " + sortby;
            }
            return conn.ExecuteQuery("SELECT * from [<@'@>Category] " + condition + " " + sortby);
        }

        public void DeleteCategory(int id, Connection conn)
        {
            // Deletes only the category row; boards that point to it are left unchanged.
            conn.ExecuteNonQuery("DELETE from [<@'@>Category] WHERE Id=" + id);
        }

        public void UpdateCategory(int id, string name, string desc, bool horizontal, bool visible, int sortid, int columns, Connection conn)
        {
            string sql = "update [<@'@>Category] set CategoryName='" + Text.SqlEncode(name) + "', Description='" + Text.SqlEncode(desc) + "', Horizontal=" + (horizontal ? "1" : "0") + ", Visible=" + (visible ? "1" : "0") + ", SortId=" + sortid + ", Columns=" + columns + " WHERE Id=" + id;
            conn.ExecuteNonQuery(sql);
        }

        public int GetCategoryBoards(int categoryid, Connection conn)
        {
            // Counts every board filed under the category, child boards included, since ParentId
            // is not filtered.
            int count = (int)conn.ExecuteScalar("SELECT COUNT(1) from [<@'@>Board] WHERE CategoryId = " + categoryid);
            return count;
        }

        public DataTable GetLinkList(Connection conn)
        {
            return conn.ExecuteQuery("SELECT * from [<@'@>Link]");
        }

        #endregion 

        #region Attachment DataMethods

        public DataTable GetAttachByReplyId(int replyid, Connection conn)
        {
            return conn.ExecuteQuery("SELECT * from [<@'@>Attach] WHERE ReplyId=" + replyid);
        }

        public int DeleteAttachById(int id, Connection conn)
        {
            return conn.ExecuteNonQuery("DELETE from [<@'@>Attach] WHERE Id = " + id);
        }

        #endregion

        #region TopicPost DataMethods

        public void SaveAsNewReply(int topicid, int boardid, string title, string content, int uid, string author, string userip,
            int tag, string attachids, string voteids, out int replyid, Connection conn)
        {
            // Counters move first: the topic's reply count and last-reply fields, the author's
            // reply count, then the board's daily and total replies and last-topic fields. All of
            // this happens before the reply row is inserted.
            conn.ExecuteNonQuery("update [<@'@>Topic] set Replies = Replies + 1, LastReplyTime=getdate(), UDTime=getdate(), LastReplyUID = " + uid + ", LastReplyAuthor='" + Text.SqlEncode(author) + "' WHERE Id = " + topicid);
            conn.ExecuteNonQuery("update [<@'@>Member] set Replies=Replies + 1 WHERE UID= " + uid);
            conn.ExecuteNonQuery("update [<@'@>Board] set TodayReplies= TodayReplies + 1, LastTopicId=" + topicid + ", LastTopicTitle='" + Text.SqlEncode(title) + "', LastTopicUID = " + uid + ", LastTopicAuthor='" + Text.SqlEncode(author) + "', LastTopicTime=getdate(), Replies = Replies + 1 WHERE Id=" + boardid);
            // The Ip column takes Fetch.UserIp, not the userip argument.
            conn.ExecuteNonQuery("insert into [<@'@>Reply] (TopicId, Body, AuthorName, Ip, Tag, AuthorId, AttachIds, VoteIds) VALUES (" + topicid + ", '" + Text.SqlEncode(content) + "', '" + Text.SqlEncode(author) + "', '" + Text.SqlEncode(Fetch.UserIp) + "', " + tag + ", " + uid + ", '" + Text.SqlEncode(attachids) + "',  '" + Text.SqlEncode(voteids) + "')");
            // Must follow the Reply insert directly, so the identity value read is the new reply's
            // id.
            replyid = (int)conn.ExecuteScalar("SELECT CAST(@@IDENTITY AS int)");
            // "-1", null and empty all mean no attachments. Otherwise every listed attachment row
            // is tied to this board, topic and reply.
            if (attachids != null && attachids != string.Empty && attachids != "-1")
            {
                conn.ExecuteNonQuery("update [<@'@>Attach] set BoardId = " + boardid + ", TopicId = " + topicid + ", ReplyId=" + replyid + " WHERE Id IN (" + IdList(attachids) + ")");
            }

            // Linking votes also sets the topic's type to 1.
            if (voteids != null && voteids != string.Empty && voteids != "-1")
            {
                conn.ExecuteNonQuery("update [<@'@>Vote] set BoardId=" + boardid + ", TopicId=" + topicid + ", ReplyId=" + replyid + " WHERE Id IN (" + IdList(voteids) + ")");
                conn.ExecuteNonQuery("update [<@'@>topic] set [type]=1 where id=" + topicid);
            }
        }

        /// <summary>
        /// Rebuilds a comma list, keeping only entries that parse as int, so "3, x,5" becomes
        /// "3,5". If none parse it returns "-1", so the IN list it feeds is never empty.
        /// </summary>
        private static string IdList(string ids)
        {
            List<string> parts = new List<string>();
            foreach (string s in ids.Split(','))
            {
                int n;
                if (int.TryParse(s.Trim(), out n))
                {
                    parts.Add(n.ToString());
                }
            }
            return parts.Count > 0 ? string.Join(",", parts) : "-1";
        }

        public void SaveAsNewTopic(int boardid, string title, string content, int uid, string author, string userip,
            int tag, int browserequire, int price, int iconid, int subjectid, string attachids, string voteids,
            out int topicid, out int replyid, Connection conn)
        {
            // The topic row is inserted first because its identity is needed as TopicId by the
            // board update and the Reply row that follow.
            conn.ExecuteNonQuery(@"insert into [<@'@>Topic] (BoardId, [Title], [Body], AuthorName, AuthorId, Require, Price, IconId, SubjectId) VALUES (" +
                boardid + ", '" + Text.SqlEncode(title) + "', '" + Text.SqlEncode(content) + "', '" + Text.SqlEncode(author) + "', " + uid + ", " + browserequire + ", " + price + ", " +
                iconid + ", " + subjectid + ")");
            topicid = (int)conn.ExecuteScalar("SELECT CAST(@@IDENTITY AS int)");
            conn.ExecuteNonQuery("update [<@'@>Board] set TodayTopics= TodayTopics + 1, LastTopicId=" + topicid + ", LastTopicTitle='" + Text.SqlEncode(title) + "', LastTopicAuthor='" + Text.SqlEncode(author) + "', LastTopicUID=" + uid + ", LastTopicTime=getdate(), Topics=Topics+1 WHERE Id=" + boardid);
            conn.ExecuteNonQuery("update [<@'@>Member] set Topics=Topics+1 WHERE UID=" + uid);
            // The opening post is stored twice: as the topic Body and as the topic's first Reply
            // row, which then receives the attachments and votes.
            conn.ExecuteNonQuery("insert into [<@'@>Reply] (TopicId, [Body], AuthorId, AuthorName, Ip, Tag, AttachIds, VoteIds) VALUES (" + topicid + ", '" + Text.SqlEncode(content) + "', " + uid + ", '" + Text.SqlEncode(author) + "', '" + Text.SqlEncode(Fetch.UserIp) + "', " + tag + ", '" + Text.SqlEncode(attachids) + "',  '" + Text.SqlEncode(voteids) + "')");
            replyid = (int)conn.ExecuteScalar("SELECT CAST(@@IDENTITY AS int)");
            if (attachids != null && attachids != string.Empty && attachids != "-1")
            {
                conn.ExecuteNonQuery("update [<@'@>Attach] set BoardId=" + boardid + ", TopicId=" + topicid + ", ReplyId=" + replyid + " WHERE Id IN (" + IdList(attachids) + ")");
            }

            if (voteids != null && voteids != string.Empty && voteids != "-1")
            {
                conn.ExecuteNonQuery("update [<@'@>topic] set [type]=1 where id=" + topicid);
                conn.ExecuteNonQuery("update [<@'@>Vote] set BoardId=" + boardid + ", TopicId=" + topicid + ", ReplyId=" + replyid + " WHERE Id IN (" + IdList(voteids) + ")");
            }
        }

        public void ModifyTopic(int replyid, int topicid, int boardid, string title, string content, string attachids, string voteids, int tag, int browserequire, int price, int iconid, int subjectid, Connection conn)
        {
            // Only a board whose last-topic pointer is this topic has its cached title refreshed.
            conn.ExecuteNonQuery("update [<@'@>Board] set LastTopicTitle='" + Text.SqlEncode(title) + "' WHERE LastTopicId=" + topicid);
            if (attachids != null && attachids != string.Empty && attachids != "-1")
            {
                conn.ExecuteNonQuery("update [<@'@>Attach] set BoardId=" + boardid + ", TopicId=" + topicid + ", ReplyId=" + replyid + " WHERE Id IN (" + IdList(attachids) + ")");
            }

            if (voteids != null && voteids != string.Empty && voteids != "-1")
            {
                conn.ExecuteNonQuery("update [<@'@>Vote] set BoardId=" + boardid + ", TopicId=" + topicid + ", ReplyId=" + replyid + " WHERE Id IN (" + IdList(voteids) + ")");
                conn.ExecuteNonQuery("update [<@'@>topic] set [type]=1 where id=" + topicid);
            }
            // Both the reply row and the topic row get the new body, keeping the two copies
            // written by SaveAsNewTopic in step.
            conn.ExecuteNonQuery("update [<@'@>Reply] set [Body]='" + Text.SqlEncode(content) + "', Tag=" + tag + ", AttachIds='" + Text.SqlEncode(attachids) + "', VoteIds='" + Text.SqlEncode(voteids) + "' WHERE Id=" + replyid);
            conn.ExecuteNonQuery("update [<@'@>Topic] set [Title]='" + Text.SqlEncode(title) + "', [Body]='" + Text.SqlEncode(content) + "', Require=" + browserequire + ", Price=" + price + ", IconId=" + iconid + ", SubjectId=" + subjectid + " WHERE Id=" + topicid);
        }

        public void ModifyReply(int replyid, int topicid, int boardid, string content, string attachids, string voteids, int tag, Connection conn)
        {
            // Unlike ModifyTopic, this leaves the topic row and the board's cached fields
            // unchanged.
            conn.ExecuteNonQuery("update [<@'@>Reply] set [Body]='" + Text.SqlEncode(content) + "', Tag=" + tag + ", AttachIds='" + Text.SqlEncode(attachids) + "', VoteIds='" + Text.SqlEncode(voteids) + "' WHERE Id=" + replyid);
            if (attachids != null && attachids != string.Empty && attachids != "-1")
            {
                conn.ExecuteNonQuery("update [<@'@>Attach] set BoardId=" + boardid + ", TopicId=" + topicid + ", ReplyId=" + replyid + " WHERE Id IN (" + IdList(attachids) + ")");
            }

            if (voteids != null && voteids != string.Empty && voteids != "-1")
            {
                conn.ExecuteNonQuery("update [<@'@>Vote] set BoardId=" + boardid + ", TopicId=" + topicid + ", ReplyId=" + replyid + " WHERE Id IN (" + IdList(voteids) + ")");
                conn.ExecuteNonQuery("update [<@'@>topic] set [type]=1 where id=" + topicid);
            }
        }

        #endregion


        #region BoardModerator DataMethods

        public DataTable GetBoardModeratorListByBoardId(int boardid, Connection conn)
        {
            // A boardid of 0 drops the board filter and lists moderators of all boards, ordered by
            // board SortId and then moderator SortId.
            return conn.ExecuteQuery(@"SELECT m.Id, m.UID, m.Username, m.SortId, m.Expirty, b.Id as BoardId, b.BoardName, u.GroupId ,u.credit0 from [<@'@>Moderator] m,
            [<@'@>Board] b, [<@'@>Member] u WHERE u.UID = m.UID AND m.BoardId=b.Id " +
            (boardid != 0 ? " AND m.BoardId=" + boardid : "") + " ORDER BY b.SortId asc, m.SortId asc");
        }

        public void DeleteModerator(int id, Connection conn)
        {
            conn.ExecuteQuery("SELECT UID from [<@'@>Moderator] WHERE id=" + id);
            // Restores the saved RawGroupId for the moderator's member unless that member is in
            // group 4 or 5. This must run before the delete, because the UID is found through the
            // Moderator row being removed.
            conn.ExecuteNonQuery("update [<@'@>Member] set GroupId=RawGroupId WHERE GroupId<>4 AND GroupId<>5 AND UID in (SELECT UID from [<@'@>Moderator] WHERE id=" + id + ")");
            conn.ExecuteNonQuery("DELETE from [<@'@>Moderator] WHERE Id=" + id);
        }

        public void AddModerator(string[] usernames, int boardid, string exprity, Connection conn)
        {
            object obj = conn.ExecuteScalar("SELECT MAX(SortId) from [<@'@>Moderator] WHERE BoardId=" + boardid);
            // Next free SortId within this board, using the same MAX + 1 rule as AddCategory.
            int sortid = Text.IsNumeric(obj.ToString()) ? (int)obj + 1 : 1;
            string s = "";
            // Blank names are skipped and the rest form a quoted, comma-separated IN list, so "a",
            // " ", "b" gives 'a','b'.
            foreach (string name in usernames)
            {
                if (name.Trim() != "")
                {
                    if (s == "")
                    {
                        s = s + "'" + Text.SqlEncode(name) + "'";
                    }
                    else
                    {
                        s = s + ",'" + Text.SqlEncode(name) + "'";
                    }
                }
            }
            // Names with no member row find no match here, so unknown usernames are skipped.
            DataTable dt = conn.ExecuteQuery("SELECT UID, Username, GROUPID from [<@'@>Member] WHERE Username in(" + s + ")");
            foreach(DataRow dr in dt.Rows)
            {
                // A member who already moderates this board is skipped, so repeated names add no
                // duplicate rows.
                int count = (int)conn.ExecuteScalar("SELECT Count(1) from [<@'@>Moderator] WHERE BoardId=" + boardid + " AND UID=" + dr["UID"]);
                if (count == 0)
                {
                    // An empty exprity stores NULL; each new row takes the next SortId through
                    // sortid++.
                    conn.ExecuteNonQuery("insert into [<@'@>Moderator](UID, Username, BoardId, Expirty, SortId) VALUES(" + dr["UID"] + ", '" + Text.SqlEncode(dr["Username"].ToString()) + "', " + boardid + ", " + (exprity == "" ? "NULL, " : "'" + Text.SqlEncode(exprity) + "', ") + sortid++ + ")");

                    // Members not already in group 3, 4 or 5 move to group 3, and their old group
                    // is kept in RawGroupId for DeleteModerator to restore. A member already in
                    // group 3 keeps the RawGroupId saved earlier.
                    conn.ExecuteNonQuery("update [<@'@>Member] set GroupId=3, RawGroupId=" + dr["GROUPID"] + " WHERE GroupId<>3 AND GroupId<>4 AND GroupId<>5 AND UID=" + dr["UID"]);
                }
            }
        }

        public void ReOrderModerators(string[] ids, string[] sortids, Connection conn)
        {
            // ids and sortids are parallel arrays matched by index, so sortids must be at least as
            // long as ids. The values go in as parameters @p0 and @p1, not into the SQL text.
            for (int i = 0; i < ids.Length; i++)
            {
                conn.ExecuteNonQuery("update [<@'@>Moderator] set SortId=@p0 WHERE Id=@p1", sortids[i], ids[i]);
            }
        }
        #endregion 

        #region Sql Limitation DataMethods

        public string DateVar(string s)
        {
            // Returns T-SQL fragments for other queries to embed; DateVar wraps s in single quotes
            // as given.
            return "'" + s + "'";
        }

        public string Now()
        {
            return "getdate()";
        }

        public string DateAdd(string unit, int number, string datetimeValue)
        {
            // For example, DateAdd("day", -7, Now()) gives dateadd(day, -7, getdate()).
            return "dateadd(" + unit + ", " + number + ", " + datetimeValue + ")";
        }

        public string DateDiff(string unit, string datetimeValue1, string datetimeValue2)
        {
            // datediff counts unit boundaries crossed from the first value to the second, so the
            // result is positive when the second value is later.
            return "datediff(" + unit + ", " + datetimeValue1 + ", " + datetimeValue2 + ")";
        }

        #endregion

        #region Board DataMethods

        public DataTable GetBoardList(Connection conn)
        {
            // Orders by category, then by a key that keeps each child right after its parent. A
            // top-level board (ParentId 0, ParentSortId 0) scores its SortId. A child scores
            // SortId/(ParentId*10000+1) plus its parent's SortId: under parent Id 5 with SortId 3,
            // a child with SortId 2 scores 3 + 2/50001, after the parent and before SortId 4. The
            // right outer join keeps boards with no category row, whose category columns come back
            // null.
            string sql = @"SELECT c.Sortid AS csortid, b.SortId as bsortid, c.CategoryName, c.Columns, c.Description as CategoryDescription, c.Horizontal, c.Visible, b.Id,
                            b.CategoryId, b.Childs, b.ParentId, b.BoardName, b.Description, b.LastTopicId, b.LastTopicTitle, b.LastTopicUID,
                            b.LastTopicAuthor, b.LastTopicTime, b.Icon, b.Topics, b.Replies, b.TodayTopics, b.TodayReplies, b.Announcement,
                            b.Specified, [Restrict], b.Hidden, b.ChildHorizontal, b.ChildColumns 
                            from [<@'@>Category] c RIGHT OUTER join [<@'@>Board] b
                            ON c.Id = b.CategoryId WHERE b.CategoryId > 0 ORDER BY c.SortId ASC, b.CategoryId ASC,
                            (cast(b.SortId as float)/(cast(b.ParentId as float)*10000+1))+b.ParentSortId ASC";
            return conn.ExecuteQuery(sql);
        }

        public DataTable GetSimpleBoardList(string condition, string sortby, Connection conn)
        {
            // Builds its clauses the same way as GetCategoryList.
            if (condition != null && condition != string.Empty)
            {
                condition = " WHERE " + condition;
            }
            if (sortby != null && sortby != string.Empty)
            {
                sortby = " ORDER BY " + sortby;
            }
            return conn.ExecuteQuery("SELECT * from [<@'@>Board] " + condition + " " + sortby);
        }

        public int AddBoard(string name, int categoryid, int parentid, string desc, string icon, string announcement, bool hidden,
            bool horizontal, int columns, Connection conn)
        {
            // SortId is numbered within the category, not within the parent, using the MAX + 1
            // rule.
            object obj = conn.ExecuteScalar("SELECT MAX(SortId) from [<@'@>Board] WHERE CategoryId=" + categoryid);
            int sortid = Text.IsNumeric(obj.ToString()) ? ((int)obj + 1) : 1;
            int parentSortId = 0;
            if (parentid > 0)
            {
                // A child board increments its parent's Childs count and copies the parent's
                // SortId into ParentSortId, which GetBoardList's ordering key uses.
                conn.ExecuteNonQuery("update [<@'@>Board] set Childs=Childs+1 WHERE Id=" + parentid);
                parentSortId = (int)conn.ExecuteScalar("SELECT SortId from [<@'@>Board] WHERE Id=" + parentid);
            }
            string sql = @"
            insert into [<@'@>Board](BoardName, CategoryId, ParentId, Description, Icon, Announcement, SortId, ParentSortId, Hidden, ChildHorizontal, ChildColumns)
            VALUES
            ('" + Text.SqlEncode(name) + "', " + categoryid + ", " + parentid + ", '" + Text.SqlEncode(desc) + "', '" + Text.SqlEncode(icon) + "', '" + Text.SqlEncode(announcement) + "', " + sortid + ", " + parentSortId + ", " + (hidden ? "1" : "0") + ", " + (horizontal ? "1" : "0") + ", " + columns + ")";
            // Returns what ExecuteNonQuery reports for the insert, not the new board's id.
            return conn.ExecuteNonQuery(sql);
        }

        public IDataReader GetBoardById(int id, Connection conn)
        {
            // Inner join, so a board whose category row is missing returns no row.
            return conn.ExecuteReader("SELECT b.*, c.CategoryName from [<@'@>Board] b, <@'@>Category c WHERE c.Id = b.CategoryId And b.Id = " + id);
        }

        public int DeleteBoard(int id, Connection conn)
        {
            // The parent's Childs count is decremented before the delete, because the subquery
            // reads ParentId from the row that is about to be removed.
            conn.ExecuteNonQuery("update [<@'@>Board] set Childs=Childs-1 WHERE Id=(SELECT ParentId from [<@'@>Board] WHERE Id=" + id + ")");
            return conn.ExecuteNonQuery("DELETE from [<@'@>Board] WHERE Id = " + id);
        }

        public void ReOrderBoards(string[] ids, string[] sortids, Connection conn)
        {
            for (int i = 0; i < ids.Length; i++)
            {
                // Each board's new SortId is also copied into the ParentSortId of its children,
                // keeping GetBoardList's ordering key in step.
                conn.ExecuteNonQuery("update [<@'@>Board] set SortId=@p0 WHERE Id=@p1", sortids[i], ids[i]);
                conn.ExecuteNonQuery("update [<@'@>Board] set ParentSortId=@p0 WHERE ParentId=@p1", sortids[i], ids[i]);
            }
        }

        public void ModifyBoard(int id, string name, int categoryid, int parentid, string desc, string icon, string announcement, bool hidden, bool horizontal, int columns, Connection conn)
        {
            // The old parent is read before the update so its Childs count can be recounted
            // afterwards.
            int oldparentid = (int)conn.ExecuteScalar("select parentid from [<@'@>board] where id=" + id);
            int parentSortId = 0;
            if (parentid > 0)
            {
                // ParentSortId comes from the new parent; it is 0 for a top-level board, as in
                // AddBoard.
                parentSortId = (int)conn.ExecuteScalar("select sortid from [<@'@>board] where id=" + parentid);
            }
            conn.ExecuteNonQuery("update [<@'@>board] set boardname='" + Text.SqlEncode(name) + "', " +
                "description='" + Text.SqlEncode(desc) + "', icon='" + Text.SqlEncode(icon) + "', categoryid=" + categoryid +
                ", parentid=" + parentid + ", parentsortid=" + parentSortId + " , announcement='" + Text.SqlEncode(announcement) + "', " +
                "Hidden=" + (hidden ? "1" : "0") + ", ChildHorizontal=" + (horizontal ? "1" : "0") +
                ", childcolumns=" + columns + " where id=" + id);
            // When the parent changes, Childs is recounted from the table rather than adjusted by
            // one. This covers the old parent and, when there is one, the new parent.
            if (parentid != oldparentid)
            {
                conn.ExecuteNonQuery("update [<@'@>Board] set childs=(select count(*) from [<@'@>board] where parentid=" + oldparentid +
                    ") where id=" + oldparentid);
                if (parentid > 0)
                {
                    conn.ExecuteNonQuery("update [<@'@>Board] set childs=(select count(*) from [<@'@>board] where parentid=" +
                        parentid + ") where id=" + parentid);
                }
            }
        }
        #endregion
    }
}
