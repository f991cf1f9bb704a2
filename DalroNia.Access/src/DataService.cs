/*
 * Runs the forum's database reads and writes by building SQL text, with Access-style date syntax,
 * and executing it on the Connection the caller passes to each method. The class keeps no state of
 * its own. Every method gets its connection per call and returns a DataTable, an IDataReader, a
 * count or Id, or nothing. The posting methods chain several statements and read @@IDENTITY after
 * each insert, so that replies, attachments and votes can be linked to the new rows. The board
 * methods keep SortId, ParentSortId and Childs in step, and GetBoardList's ordering reads those
 * columns. The date helpers only return SQL fragments; Now() is spliced into the posting updates.
 */
using System;
using System.Data;


namespace DalroNia.Access
{
    /// <summary>
    /// Has no fields, so one instance can serve any number of connections; each method works only
    /// through its conn argument.
    /// </summary>
    public class DataService : DalroNia.Kernel.IDAL.IDataService
    {
        /// <summary>
        /// 根据版块列出相关的版主
        /// </summary>
        /// <param name="boardid">版块Id</param>
        /// <returns></returns>
        public System.Data.DataTable GetBoardModeratorListByBoardId(int boardid, DalroNia.Provider.Connection conn)
        {
            // A boardid of 0 drops the board filter, so moderators of every board come back. The
            // inner join with Member means a moderator row whose UID has no member row is left
            // out. Rows are grouped by board order first, then by moderator order within the
            // board.
            return conn.ExecuteQuery("SELECT m.Id, m.UID, m.Username, m.SortId, m.Expirty, b.Id as BoardId, b.BoardName, u.GroupId ,u.credit0 " +
                "from [<@'@>Moderator] m, [<@'@>Board] b, [<@'@>Member] u WHERE u.UID = m.UID AND m.BoardId=b.Id " +
               (boardid == 0 ? "" : " AND m.BoardId=" + boardid) + " ORDER BY b.SortId asc, m.SortId asc");
        }

        /// <summary>
        /// 删除版主
        /// </summary>
        /// <param name="id">编号</param>
        public void DeleteModerator(int id, DalroNia.Provider.Connection conn)
        {
            // Deletes by the Moderator row's own Id, not by UID, so the same user stays a
            // moderator of any other boards.
            conn.ExecuteNonQuery("DELETE from [<@'@>Moderator] WHERE Id=" + id);
        }

        /// <summary>
        /// 添加版主
        /// </summary>
        /// <param name="usernames">用户列表</param>
        /// <param name="boardid">版块Id</param>
        /// <param name="exprity">过期时间</param>
        public void AddModerator(string[] usernames, int boardid, string exprity, DalroNia.Provider.Connection conn)
        {
            // Fetch Current Sort Id
            object sortid = conn.ExecuteScalar("SELECT MAX(SortId) from [<@'@>Moderator] WHERE BoardId=" + boardid);
            // New moderators continue the board's numbering after its highest SortId. When the
            // scalar's text is not numeric, as when the board has no moderators yet, numbering
            // starts at 1. For example, a maximum of 4 gives 5 to the first inserted user.
            int sid = Provider.Text.IsNumeric(sortid.ToString()) ? ((int)sortid + 1) : 1;
            // Collects the encoded user names as a quoted, comma-separated list for the IN clause
            // below.
            string condition = "";
            foreach (string str in usernames)
            {
                // Names that are blank after trimming add nothing to the list.
                if (str.Trim() == "")
                    continue;
                else
                {
                    // Only the first kept name goes in without a leading comma. For example, {"a",
                    // " ", "b"} yields 'a','b'.
                    if (condition == "")
                    {
                        condition += "'" + Provider.Text.SqlEncode(str) + "'";
                    }
                    else
                    {
                        condition += ",'" + Provider.Text.SqlEncode(str) + "'";
                    }
                }
            }
            // Only names that match existing members produce rows. UID and the stored Username
            // come from the Member table, not from the input strings.
            DataTable dt = conn.ExecuteQuery("SELECT UID, Username from [<@'@>Member] WHERE Username in(" + condition + ")");
            foreach (DataRow dr in dt.Rows)
            {
                // Checks whether this user already moderates the board, so calling again with the
                // same names inserts no duplicate row.
                int count = (int)conn.ExecuteScalar("SELECT Count(1) from [<@'@>Moderator] WHERE BoardId=" + boardid + " AND UID=" + dr["UID"]);

                // Existing moderators are skipped and consume no SortId.
                if (count == 0)
                {
                    // sid advances only on an actual insert. An empty exprity stores NULL in
                    // Expirty; otherwise the encoded text is quoted. With a starting sid of 5 and
                    // two new users, they get 5 and 6.
                    conn.ExecuteNonQuery("insert into [<@'@>Moderator](UID, Username, BoardId, Expirty, SortId) VALUES(" + dr["UID"] + ", '" + Provider.Text.SqlEncode(dr["Username"].ToString()) + "', " + boardid + ", " + (exprity == "" ? "NULL, " : "'" + Provider.Text.SqlEncode(exprity) + "', ") + (sid++) + ")");
                }
            }
        }

        /// <summary>
        /// 批量更新版主排序
        /// </summary>
        /// <param name="ids">编号列表</param>
        /// <param name="sortids">排序编号列表</param>
        public void ReOrderModerators(string[] ids, string[] sortids, DalroNia.Provider.Connection conn)
        {
            // Pairs ids[i] with sortids[i], so sortids must have at least as many entries as ids.
            for (int i = 0; i < ids.Length; i++)
            {
                // The two values go to the Connection as positional arguments matched to @p0 and
                // @p1, not spliced into the SQL text.
                conn.ExecuteNonQuery("update [<@'@>Moderator] set SortId=@p0 WHERE Id=@p1", sortids[i], ids[i]);
            }
        }


        /// <summary>
        /// 创建DateTime类型变量的字符串
        /// 由于C#和Access里面关于日期和时间的表达方式不同，后面做数据库交互的时候极容易出错
        /// 所以要用这样的方法来产生相应的数据库访问字符串
        /// </summary>
        public string DateVar(string s)
        {
            // Wraps s in # marks as it stands, which is how Access writes a date literal. s must
            // already be date text the database accepts.
            return "#" + s + "#";
        }

        public string Now()
        {
            // Returns the SQL function call, not a C# DateTime, so the timestamp is taken by the
            // database when the statement runs.
            return "now()";
        }

        public string DateAdd(string unit, int number, string datetimeValue)
        {
            // The datetimeValue argument is inserted as raw SQL, so it may be another helper's
            // output. For example, DateAdd("d", 7, Now()) gives dateadd('d', 7, now()).
            return "dateadd('" + unit + "', " + number + ", " + datetimeValue + ")";
        }

        public string DateDiff(string unit, string datetimeValue1, string datetimeValue2)
        {
            // Both datetime arguments are inserted as raw SQL expressions. The unit is quoted, the
            // same way DateAdd does it.
            return "datediff('" + unit + "', " + datetimeValue1 + ", " + datetimeValue2 + ")";
        }

        /// <summary>
        /// 根据UID获取用户
        /// </summary>
        /// <param name="uid">用户Id</param>
        public System.Data.DataTable GetMemberById(int uid, DalroNia.Provider.Connection conn)
        {
            // Returns every column of the member. An unknown uid yields an empty table rather than
            // an error from this method.
            return conn.ExecuteQuery("SELECT * from [<@'@>Member] WHERE UID = " + uid);
        }


        /// <summary>
        /// 根据用户名得到相应信息
        /// </summary>
        /// <param name="username">用户名</param>
        public System.Data.DataTable GetMemberByUsername(string username, DalroNia.Provider.Connection conn)
        {
            // Exact match on the encoded name. The result is empty when the name is not
            // registered.
            return conn.ExecuteQuery("SELECT * from [<@'@>Member] WHERE Username = '" + Provider.Text.SqlEncode(username) + "'");
        }


        /// <summary>
        /// 取得在线游客列表
        /// </summary>
        /// <returns></returns>
        public System.Data.DataTable GetOnlineList(DalroNia.Provider.Connection conn)
        {
            // Sorts higher group ids first, then by uid within each group.
            string sSQL = "SELECT * from [<@'@>Online] order by groupid desc, uid asc";
            return conn.ExecuteQuery(sSQL);
        }


        /// <summary>
        /// 返回列表
        /// </summary>
        /// <returns></returns>
        public System.Data.DataTable GetGroupList(DalroNia.Provider.Connection conn)
        {
            // Returns all groups unfiltered, in no ORDER BY order.
            string sSQL = "SELECT * from [<@'@>Group]";

            return conn.ExecuteQuery(sSQL);
        }


        /// <summary>
        /// 是否在被禁止IP列表中
        /// </summary>
        /// <param name="ip">用户IP</param>
        public bool DeniedIp(long ip, DalroNia.Provider.Connection conn)
        {
            // ip is a number, and both range ends are inclusive. For example, a Banned row with
            // startip 100 and endip 200 matches 100, 150 and 200.
            string sSQL = "select count(1) from [<@'@>Banned] where startip<=" + ip + " and endip>=" + ip;
            int count = (int)conn.ExecuteScalar(sSQL);
            // True when at least one banned range contains the address. Overlapping ranges do not
            // change the result.
            return !(count == 0);
        }


        /// <summary>
        /// 新会员注册
        /// </summary>
        /// <param name="username">会员姓名</param>
        /// <param name="password">密码</param>
        /// <param name="sex">true男 false女</param>
        /// <param name="email">电子邮件</param>
        /// <param name="credit">起始积分</param>
        /// <param name="activated">是否已经激活</param>
        /// <param name="ip">客户ＩＰ</param>
        /// <param name="info">会员背景信息</param>
        /// <returns>返回会员唯一编号</returns>
        public int RegisterUser(string username, string password, bool sex, string email, int credit,
            bool activated, string ip, string loginquestion, string loginanswer, DalroNia.Kernel.Entity.MemberInfo info, DalroNia.Provider.Connection conn)
        {
            // The booleans are stored as 1 or 0. Credit goes into Credit0. The text fields are
            // encoded one by one, and Info is filled from info.ToString().
            string sSQL = "insert into [<@'@>member]([Username], [Password], [Sex], [Email], [Credit0], [JoinIp], [Activated], LoginQuestion, LoginAnswer, [Info]) values('" +
                Provider.Text.SqlEncode(username) + "', '" +
                Provider.Text.SqlEncode(password) + "'," + (sex ? "1" : "0") +
                " ,'" + Provider.Text.SqlEncode(email) + "', " + credit +
                ", '" + Provider.Text.SqlEncode(ip) + "', " + (activated ? "1," : "0,") +
                " '" + Provider.Text.SqlEncode(loginquestion) + "', '" + Provider.Text.SqlEncode(loginanswer) + "', '" + info.ToString() + "')";
            conn.ExecuteNonQuery(sSQL);

            // @@IDENTITY gives the last identity generated on this connection. It must run right
            // after the insert above, on the same conn, to return the new member's UID.
            int uid = (int)conn.ExecuteScalar("select @@IDENTITY");
            return uid;
        }


        /// <summary>
        /// 用户是否已经存在
        /// </summary>
        /// <param name="username">用户名</param>
        public bool ExistsUser(string username, DalroNia.Provider.Connection conn)
        {
            // Compares the whole encoded name. Any count above zero means the name is taken.
            string sSQL = "select count(1) from [<@'@>member] where username='" + DalroNia.Provider.Text.SqlEncode(username) + "'";

            int count = (int)conn.ExecuteScalar(sSQL);
            return !(count == 0);
        }

        // 板块
        /// <summary>
        /// [管理] 返回板块下的主题分类列表
        /// </summary>
        /// <returns></returns>
        public System.Data.DataTable GetBoardSubjectList(DalroNia.Provider.Connection conn)
        {
            // Inner join: subjects whose BoardId matches no board are not listed. Rows are ordered
            // by board position, with Id breaking ties between boards.
            return conn.ExecuteQuery("SELECT s.Id, s.SubjectName, s.Description, s.BoardId, b.BoardName from [<@'@>Subject] s, [<@'@>Board] b " +
                "WHERE s.BoardId=b.Id ORDER BY b.SortId asc, b.Id asc");
        }

        /// <summary>
        /// 通过Id返回专题
        /// </summary>
        /// <param name="id">主题分类Id</param>
        public IDataReader GetSubjectById(int id, DalroNia.Provider.Connection conn)
        {
            // The caller owns the returned reader and must close it to release the connection's
            // read.
            return conn.ExecuteReader("SELECT * from [<@'@>Subject] WHERE Id=" + id);
        }

        /// <summary>
        /// 根据版块Id返回相应版块的主题分类
        /// </summary>
        /// <param name="boardid">版块Id</param>
        /// <returns></returns>
        public DataTable GetBoardSubjectListByBoardId(int boardid, DalroNia.Provider.Connection conn)
        {
            // Subjects of a single board, each carrying the board's name. A board with no subjects
            // gives an empty table.
            return conn.ExecuteQuery("SELECT s.Id, s.SubjectName, s.Description, b.BoardName from [<@'@>Subject] s, [<@'@>Board] b " +
               "WHERE s.BoardId=b.Id AND s.BoardId=" + boardid);
        }

        /// <summary>
        /// 创建主题分类
        /// </summary>
        /// <param name="boardid">版块Id</param>
        /// <param name="name">主题分类名称</param>
        /// <param name="desc">简介</param>
        public void AddSubject(int boardid, string name, string desc, DalroNia.Provider.Connection conn)
        {
            // SubjectName and Description are encoded. The board Id is written as given, without
            // checking that the board exists.
            conn.ExecuteNonQuery("insert into [<@'@>Subject](SubjectName, Description, BoardId) Values('" + DalroNia.Provider.Text.SqlEncode(name) + "', '" + DalroNia.Provider.Text.SqlEncode(desc) + "', " + boardid + ")");
        }

        /// <summary>
        /// 删除主题分类
        /// </summary>
        /// <param name="id">主题分类Id</param>
        public void DeleteSubject(int id, DalroNia.Provider.Connection conn)
        {
            // The subject row is deleted first.
            conn.ExecuteNonQuery("DELETE from [<@'@>Subject] WHERE Id=" + id);
            // Topics that pointed to the removed subject are reset to SubjectId 0, so none refers
            // to the deleted Id.
            conn.ExecuteNonQuery("update [<@'@>Topic] set SubjectId=0 WHERE SubjectId=" + id);
        }

        /// <summary>
        /// 更改主题分类
        /// </summary>
        /// <param name="id">主题分类Id</param>
        /// <param name="name">名称</param>
        /// <param name="desc">简介</param>
        public void UpdateSubject(int id, string name, string desc, DalroNia.Provider.Connection conn)
        {
            // Updates only the name and description. The subject's BoardId is left unchanged.
            conn.ExecuteNonQuery("update [<@'@>Subject] set SubjectName='" + DalroNia.Provider.Text.SqlEncode(name) + "', Description='" + DalroNia.Provider.Text.SqlEncode(desc) + "' WHERE Id=" + id);
        }

        /// <summary>
        /// 取得友情链接列表
        /// </summary>
        /// <returns></returns>
        public DataTable GetLinkList(DalroNia.Provider.Connection conn)
        {
            // Returns every link row in no ORDER BY order.
            string sSQL = "SELECT * from [<@'@>Link]";
            return conn.ExecuteQuery(sSQL);
        }

        /// <summary>
        /// 返回版块列表
        /// </summary>
        /// <returns></returns>
        public DataTable GetBoardList(DalroNia.Provider.Connection conn)
        {
            // Boards with CategoryId 0 or below are excluded. The last ORDER BY term places each
            // child right after its parent. A top-level board has parentid 0, so the term is
            // sortid/1 + 0; with sortid 3 that is 3. A child with parentid 5, sortid 2 and
            // parentsortid 3 gives 2/50001 + 3, about 3.00004. Access's / returns a fraction, so
            // that child lands after its parent at 3 and before the next top-level board at 4.
            string sSQL = "SELECT c.Sortid AS csortid, b.SortId as bsortid, c.CategoryName, c.Columns, c.Description as CategoryDescription, c.Horizontal, c.Visible, b.Id, b.CategoryId, b.Childs, b.ParentId, b.BoardName, b.Description, b.LastTopicId, b.LastTopicTitle, b.LastTopicUID, b.LastTopicAuthor, b.LastTopicTime, b.Icon, b.Topics, b.Replies, b.TodayTopics, b.TodayReplies, b.Announcement, b.Specified, [Restrict], b.Hidden, b.ChildHorizontal, b.ChildColumns from [<@'@>Category] c RIGHT OUTER join [<@'@>Board] b " +
               "ON c.Id = b.CategoryId WHERE b.CategoryId > 0 ORDER BY c.SortId ASC, b.CategoryId ASC, (b.sortid/(b.parentid*10000+1))+b.parentsortid";
            return conn.ExecuteQuery(sSQL);
        }

        /// <summary>
        /// 获取简易板块列表
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataTable GetSimpleBoardList(string condition, string sortby, DalroNia.Provider.Connection conn)
        {
            // condition and sortby are raw SQL fragments that are prefixed with WHERE and ORDER
            // BY. When null or empty, the clause is simply absent.
            if (null != condition && string.Empty != condition) condition = " WHERE " + condition;
            if (null != sortby && string.Empty != sortby) sortby = " ORDER BY " + sortby;

            return conn.ExecuteQuery("SELECT * from [<@'@>Board] " + condition + " " + sortby);
        }

        /// <summary>
        /// 添加板块
        /// </summary>
        /// <param name="name">版块名称</param>
        /// <param name="categoryid">版块类别Id</param>
        /// <param name="parentid">父版块Id</param>
        /// <param name="desc">版块简介</param>
        /// <param name="icon">版块图标</param>
        /// <param name="announcement">版块公告</param>
        /// <param name="hidden">是否隐藏</param>
        /// <param name="horizontal">布局</param>
        /// <param name="columns">列数</param>
        public int AddBoard(string name, int categoryid, int parentid, string desc, string icon, string announcement, bool hidden, bool horizontal, int columns, DalroNia.Provider.Connection conn)
        {
            // Fetch Current Sort Id
            object sortid = conn.ExecuteScalar("SELECT MAX(SortId) from [<@'@>Board] WHERE CategoryId=" + categoryid);
            // The new board's SortId continues after the highest SortId in its category, starting
            // at 1 when the scalar's text is not numeric.
            int sid = Provider.Text.IsNumeric(sortid.ToString()) ? ((int)sortid + 1) : 1;

            int parentsortid = 0;
            // For a child board, the parent's Childs count goes up by one. The parent's SortId is
            // copied into ParentSortId, which GetBoardList's ordering needs to place the child
            // under its parent.
            if (parentid > 0)
            {
                // Update Childs
                conn.ExecuteNonQuery("update [<@'@>Board] set Childs=Childs+1 WHERE Id=" + parentid);
                //// Fetch Parent Sort Id
                parentsortid = (int)conn.ExecuteScalar("SELECT SortId from [<@'@>Board] WHERE Id=" + parentid);
            }

            string sSQL;
            // Categories, parent and flags are stored as given. The boolean arguments become 1 or
            // 0.
            sSQL = @"
            insert into [<@'@>Board](BoardName, CategoryId, ParentId, Description, Icon, Announcement, SortId, ParentSortId, Hidden, ChildHorizontal, ChildColumns)
            VALUES
            ('" + Provider.Text.SqlEncode(name) + "', " + categoryid + ", " + parentid +
            ", '" + Provider.Text.SqlEncode(desc) + "', '" + Provider.Text.SqlEncode(icon) +
            "', '" + Provider.Text.SqlEncode(announcement) + "', " + sid + ", " + parentsortid + ", " + (hidden ? "1" : "0") +
            ", " + (horizontal ? "1" : "0") + ", " + columns + ")";

            // Returns what ExecuteNonQuery reports for the insert, not an identity value, so
            // callers don't get the new board's Id here.
            return conn.ExecuteNonQuery(sSQL);
        }

        /// <summary>
        /// 通过Id返回版块的全部信息
        /// </summary>
        /// <param name="id">板块Id</param>
        public IDataReader GetBoardById(int id, DalroNia.Provider.Connection conn)
        {
            // The inner join with Category means a board whose CategoryId has no category row
            // returns no row. The caller must close the reader.
            return conn.ExecuteReader("SELECT b.*, c.CategoryName from [<@'@>Board] b, [<@'@>Category] c WHERE c.Id = b.CategoryId And b.Id = " + id);
        }

        /// <summary>
        /// 删除版块
        /// </summary>
        /// <param name="id">版块编号</param>
        public int DeleteBoard(int id, DalroNia.Provider.Connection conn)
        {
            // Update Childs
            conn.ExecuteNonQuery("update [<@'@>Board] set Childs=Childs-1 WHERE Id=(SELECT ParentId from [<@'@>Board] WHERE Id=" + id + ")");
            // Removes only the board row itself; its child boards and topics are not touched here.
            return conn.ExecuteNonQuery("DELETE from [<@'@>Board] WHERE Id = " + id);
        }

        /// <summary>
        /// 批量更新版块排序
        /// </summary>
        /// <param name="ids">版块编号列表</param>
        /// <param name="sortids">排序编号列表</param>
        public void ReOrderBoards(string[] ids, string[] sortids, DalroNia.Provider.Connection conn)
        {
            // ids and sortids are paired by index, so sortids needs at least ids.Length entries.
            for (int i = 0; i < ids.Length; i++)
            {
                // Sets the board's own position.
                conn.ExecuteNonQuery("update [<@'@>Board] set SortId=@p0 WHERE Id=@p1", sortids[i], ids[i]);
                // Copies the same value into the ParentSortId of every child of this board. This
                // keeps GetBoardList's parent-then-child ordering in step after a reorder.
                conn.ExecuteNonQuery("update [<@'@>Board] set ParentSortId=@p0 WHERE ParentId=@p1", sortids[i], ids[i]);
            }
        }

        /// <summary>
        /// 更改版块
        /// </summary>
        /// <param name="id">版块Id</param>
        /// <param name="name">版块名称</param>
        /// <param name="categoryid">类别列表</param>
        /// <param name="parentid">父版块Id</param>
        /// <param name="desc">简介</param>
        /// <param name="icon">版块图标</param>
        /// <param name="announcement">版块公告</param>
        /// <param name="hidden">是否隐藏</param>
        /// <param name="horizontal">布局</param>
        /// <param name="columns">列数</param>
        public void ModifyBoard(int id, string name, int categoryid, int parentid, string desc, string icon, string announcement, bool hidden, bool horizontal, int columns, DalroNia.Provider.Connection conn)
        {
            // Reads the current parent before the update overwrites it, so the old parent's child
            // count can be fixed afterwards.
            int origparentid = (int)conn.ExecuteScalar("select parentid from [<@'@>board] where id=" + id);
            int parentsortid = 0;
            // A parentid of 0 or below makes the board top-level, and ParentSortId stays 0.
            if (parentid > 0)
            {
                //// Fetch Parent Sort Id
                parentsortid = (int)conn.ExecuteScalar("select sortid from [<@'@>board] where id=" + parentid);
            }
            // Rewrites every editable column in one statement. SortId is not changed here, so the
            // board keeps its position within the category.
            conn.ExecuteNonQuery("update [<@'@>board] set boardname='" + DalroNia.Provider.Text.SqlEncode(name) + "', description='" + DalroNia.Provider.Text.SqlEncode(desc) + "', icon='" + DalroNia.Provider.Text.SqlEncode(icon) + "', categoryid=" + categoryid + ", parentid=" + parentid + ", parentsortid=" + parentsortid + " , announcement='" + DalroNia.Provider.Text.SqlEncode(announcement) + "', Hidden=" + (hidden ? "1" : "0") + ", ChildHorizontal=" + (horizontal ? "1" : "0") + ", childcolumns=" + columns + " where id=" + id);
            // Child counts are fixed only when the parent actually changes.
            if (parentid != origparentid)
            {
                // Recounts the old parent's children from the Board table instead of subtracting
                // one, so the stored count matches the table even if it had drifted. For example,
                // moving board 7 from parent 3 to parent 5 recounts board 3 here.
                conn.ExecuteNonQuery("update [<@'@>Board] set childs=(select count(*) from [<@'@>board] where parentid=" + origparentid + ") where id=" + origparentid);
                if (parentid > 0)
                {
                    // The new parent is recounted the same way. This step is skipped when the
                    // board becomes top-level.
                    conn.ExecuteNonQuery("update [<@'@>Board] set childs=(select count(*) from [<@'@>board] where parentid=" + parentid + ") where id=" + parentid);
                }

            }
        }

        // 主题
        /// <summary>
        /// 返回被标记为置顶的主题
        /// </summary>
        /// <returns></returns>
        public DataTable GetToppedTopics(DalroNia.Provider.Connection conn)
        {
            // Topics with a nonzero topped flag that are not deleted, newest reply first. Joining
            // Member adds the author's avatar fields, and joining Board adds the category id. A
            // topic whose author or board row is gone is left out.
            string sSQL = "select t.id, t.type, b.categoryid, t.boardid, t.subjectid, t.title, t.authorid, t.authorname, t.issuetime, t.replies, t.views, t.locked, t.topped, t.elited, t.titlecolor, t.lastreplyid, t.lastreplyuid, t.lastreplyauthor, t.lastreplytime, t.require, t.price, t.iconid, m.Avatar, m.AWidth, m.AHeight from [<@'@>topic] t, [<@'@>member] m, [<@'@>board] b where m.UID = t.AuthorId and b.id=t.boardid and t.deleted=0 and t.topped<>0 order by lastreplytime desc";

            return conn.ExecuteQuery(sSQL);
        }

        /// <summary>
        /// 返回某个主题
        /// </summary>
        /// <param name="id">主题Id</param>
        /// <returns></returns>
        public IDataReader GetTopicById(int id, DalroNia.Provider.Connection conn)
        {
            // Reads the topic whether or not its deleted flag is set. The caller must close the
            // reader.
            string sSQL = "select * from [<@'@>topic] where id=" + id;

            return conn.ExecuteReader(sSQL);
        }



        // Category
        /// <summary>
        /// 新建Category
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="desc">简介</param>
        /// <param name="horizontal">是否水平布局</param>
        /// <param name="visible">是否可见</param>
        /// <param name="columns">列数</param>
        public void AddCategory(string name, string desc, bool horizontal, bool visible, int columns, DalroNia.Provider.Connection conn)
        {
            // Fetch Current Sort Id
            object sortid = conn.ExecuteScalar("SELECT MAX(SortId) from [<@'@>Category]");
            // New categories go after the current highest SortId. The first category, when no
            // numeric maximum exists, gets 1.
            int sid = Provider.Text.IsNumeric(sortid.ToString()) ? ((int)sortid + 1) : 1;
            string sSQL;
            // The two booleans are stored as 1 or 0, and the text fields are encoded.
            sSQL = @"insert into [<@'@>Category](CategoryName, Description, Horizontal, Visible, SortId, Columns)
                            VALUES('" + Provider.Text.SqlEncode(name) + "', '" + Provider.Text.SqlEncode(desc) + "', " +
                (horizontal ? "1" : "0") + ", " + (visible ? "1" : "0") + ", " + sid + ", " + columns + ")";

            conn.ExecuteNonQuery(sSQL);
        }

        /// <summary>
        /// 取得Category的列表
        /// </summary>
        public DataTable GetCategoryList(string condition, string sortby, DalroNia.Provider.Connection conn)
        {
            // Same raw-fragment handling as GetSimpleBoardList: nonempty condition and sortby
            // become WHERE and ORDER BY clauses.
            if (null != condition && string.Empty != condition) condition = " WHERE " + condition;
            if (null != sortby && string.Empty != sortby) sortby = " ORDER BY " + sortby;

            return conn.ExecuteQuery("SELECT * from [<@'@>Category] " + condition + " " + sortby);
        }

        /// <summary>
        /// 删除目录
        /// </summary>
        /// <param name="id">编号</param>
        public void DeleteCategory(int id, DalroNia.Provider.Connection conn)
        {
            // Removes only the category row; boards whose CategoryId points to it are left as they
            // are.
            conn.ExecuteNonQuery("DELETE from [<@'@>Category] WHERE Id=" + id);
        }

        /// <summary>
        /// 编辑目录
        /// </summary>
        /// <param name="id">编号</param>
        /// <param name="name">名称</param>
        /// <param name="desc">简介</param>
        /// <param name="horizontal">是否水平布局</param>
        /// <param name="visible">是否可见</param>
        /// <param name="sortid">排序编号</param>
        /// <param name="columns">布局列数</param>
        public void UpdateCategory(int id, string name, string desc, bool horizontal, bool visible, int sortid, int columns, DalroNia.Provider.Connection conn)
        {
            string sSQL;
            // SortId is written directly from the argument, unlike AddCategory, which computes the
            // next value itself.
            sSQL = "update [<@'@>Category] set CategoryName='" + Provider.Text.SqlEncode(name) +
            "', Description='" + Provider.Text.SqlEncode(desc) +
            "', Horizontal=" + (horizontal ? "1" : "0") + ", Visible=" + (visible ? "1" : "0") +
            ", SortId=" + sortid + ", Columns=" + columns +
            " WHERE Id=" + id;
            conn.ExecuteNonQuery(sSQL);
        }


        /// <summary>
        /// 取得类别下的版块数
        /// </summary>
        /// <param name="categoryid">类别编号</param>
        /// <returns></returns>
        public int GetCategoryBoards(int categoryid, DalroNia.Provider.Connection conn)
        {
            // Counts every board in the category, child boards included.
            int count = (int)conn.ExecuteScalar("SELECT COUNT(1) from [<@'@>Board] WHERE CategoryId = " + categoryid);
            return count;

        }


        /// <summary>
        /// 返回指定回复的附件列表
        /// </summary>
        /// <param name="replyid">回复编号</param>
        public DataTable GetAttachByReplyId(int replyid, DalroNia.Provider.Connection conn)
        {
            // Lists the attachments linked to one reply through the ReplyId column, which the
            // posting methods set.
            return conn.ExecuteQuery("SELECT * from [<@'@>Attach] WHERE ReplyId=" + replyid);
        }




        /// <summary>
        /// 删除指定Id的附件
        /// </summary>
        /// <param name="id">附件Id</param>
        public int DeleteAttachById(int id, DalroNia.Provider.Connection conn)
        {
            // Returns ExecuteNonQuery's result for the delete.
            return conn.ExecuteNonQuery("DELETE from [<@'@>Attach] WHERE Id = " + id);
        }

        /// <summary>
        /// 新帖回复
        /// </summary>
        /// <param name="topicid">主题Id</param>
        /// <param name="boardid">版块Id</param>
        /// <param name="title">主题</param>
        /// <param name="content">内容</param>
        /// <param name="uid">发帖人ID</param>
        /// <param name="author">发帖人姓名</param>
        /// <param name="userip">发帖人IP</param>
        /// <param name="tag">特殊内容标识</param>
        /// <param name="attachids">附件编号列表</param>
        /// <param name="voteids">投票编号列表</param>
        /// <param name="replyid">输出新建回复的编号</param>
        public void SaveAsNewReply(int topicid, int boardid, string title, string content, int uid, string author, string userip, int tag, string attachids, string voteids, out int replyid, DalroNia.Provider.Connection conn)
        {
            // 更新统计及最新回复
            conn.ExecuteNonQuery("update [<@'@>Topic] set Replies = Replies + 1, LastReplyTime=" + Now() + ", UDTime=" + Now() + ", LastReplyUID = " + uid + ", LastReplyAuthor='" + Provider.Text.SqlEncode(author) + "' WHERE Id = " + topicid);

            // 更新回复统计
            conn.ExecuteNonQuery("update [<@'@>Member] set Replies=Replies + 1 WHERE UID= " + uid);

            // 更新版面统计及最新回复
            conn.ExecuteNonQuery("update [<@'@>Board] set TodayReplies= TodayReplies + 1, LastTopicId=" + topicid + ", LastTopicTitle='" + Provider.Text.SqlEncode(title) + "', LastTopicUID = " + uid + ", LastTopicAuthor='" + Provider.Text.SqlEncode(author) + "', LastTopicTime=" + Now() + ", Replies = Replies + 1 WHERE Id=" + boardid);

            // 插入回帖
            conn.ExecuteNonQuery("insert into [<@'@>Reply] (TopicId, Body, AuthorName, Ip, Tag, AuthorId, AttachIds, VoteIds) VALUES (" + topicid + ", '" + Provider.Text.SqlEncode(content) + "', '" + Provider.Text.SqlEncode(author) + "', '" + Provider.Text.SqlEncode(Provider.Fetch.UserIp) + "', " + tag + ", " + uid + ", '" + Provider.Text.SqlEncode(attachids) + "',  '" + Provider.Text.SqlEncode(voteids) + "')");

            // 取得回复Id
            replyid = (int)conn.ExecuteScalar("SELECT @@IDENTITY");

            // 更新附件信息
            if (null != attachids && attachids != string.Empty && attachids != "-1")
            {
                // The reply counters on the topic, member and board were raised first, and the
                // Reply row was inserted. replyid was read with @@IDENTITY immediately after that
                // insert, before any other insert could change it. Now that the Id is known, the
                // listed attachments are tied to the board, topic and reply. An empty list or "-1"
                // means no attachments.
                conn.ExecuteNonQuery("update [<@'@>Attach] set BoardId = " + boardid + ", TopicId = " + topicid + ", ReplyId=" + replyid + " WHERE Id IN (" + IdList(attachids) + ")");
            }

            // 更新投票信息
            if (null != voteids && voteids != string.Empty && voteids != "-1")
            {
                // Votes are linked the same way. Having any vote marks the topic as type 1 in the
                // next statement.
                conn.ExecuteNonQuery("update [<@'@>Vote] set BoardId=" + boardid + ", TopicId=" + topicid + ", ReplyId=" + replyid + " WHERE Id IN (" + IdList(voteids) + ")");
                // Update Topic Type
                conn.ExecuteNonQuery("update [<@'@>topic] set [type]=1 where id=" + topicid);
            }

        }

        /// <summary>
        /// 发新帖
        /// </summary>
        /// <param name="boardid">版块Id</param>
        /// <param name="title">主题</param>
        /// <param name="content">内容</param>
        /// <param name="uid">发帖人ID</param>
        /// <param name="author">发帖人姓名</param>
        /// <param name="userip">发帖人IP</param>
        /// <param name="browserequire">阅读权限</param>
        /// <param name="tag">特殊内容标识</param>
        /// <param name="attachids">附件编号列表</param>
        /// <param name="voteids">投票编号列表</param>
        /// <param name="topicid">输出新建主题的编号</param>
        /// <param name="replyid">输出新建回复的编号</param>
        public void SaveAsNewTopic(int boardid, string title, string content, int uid, string author, string userip, int tag, int browserequire, int price, int iconid, int subjectid, string attachids, string voteids, out int topicid, out int replyid, DalroNia.Provider.Connection conn)
        {
            //////////////////////////// Add Topic
            conn.ExecuteNonQuery("insert into [<@'@>Topic] (BoardId, [Title], [Body], AuthorName, AuthorId, Require, Price, IconId, SubjectId) VALUES (" + boardid + ", '" + Provider.Text.SqlEncode(title) + "', '" + Provider.Text.SqlEncode(content) + "', '" + Provider.Text.SqlEncode(author) + "', " + uid + ", " + browserequire + ", " + price + ", " + iconid + ", " + subjectid + ")");
            //// Fetch Topic ID
            topicid = (int)conn.ExecuteScalar("SELECT @@IDENTITY");
            //////////////////////////// Update Board
            conn.ExecuteNonQuery("update [<@'@>Board] set TodayTopics= TodayTopics + 1, LastTopicId=" + topicid + ", LastTopicTitle='" + Provider.Text.SqlEncode(title) + "', LastTopicAuthor='" + Provider.Text.SqlEncode(author) + "', LastTopicUID=" + uid + ", LastTopicTime=" + Now() + ", Topics=Topics+1 WHERE Id=" + boardid);

            //////////////////////////// Update Topic Count
            conn.ExecuteNonQuery("update [<@'@>Member] set Topics=Topics+1 WHERE UID=" + uid);
            //////////////////////////// Insert Reply
            conn.ExecuteNonQuery("insert into [<@'@>Reply] (TopicId, [Body], AuthorId, AuthorName, Ip, Tag, AttachIds, VoteIds) VALUES (" + topicid + ", '" + Provider.Text.SqlEncode(content) + "', " + uid + ", '" + Provider.Text.SqlEncode(author) + "', '" + Provider.Text.SqlEncode(Provider.Fetch.UserIp) + "', " + tag + ", '" + Provider.Text.SqlEncode(attachids) + "',  '" + Provider.Text.SqlEncode(voteids) + "')");
            //// Fetch Reply ID
            replyid = (int)conn.ExecuteScalar("SELECT @@IDENTITY");
            //////////////////////////// Update Attach
            if (null != attachids && attachids != string.Empty && attachids != "-1")
            {
                // The topic row is inserted first, so its Id can be read with @@IDENTITY. The
                // board and member counters follow. The opening post is also stored as a Reply row
                // holding the same body, and its replyid is read right after that insert. Both Ids
                // then link the attachments here.
                conn.ExecuteNonQuery("update [<@'@>Attach] set BoardId=" + boardid + ", TopicId=" + topicid + ", ReplyId=" + replyid + " WHERE Id IN (" + IdList(attachids) + ")");
            }
            //////////////////////////// Update Vote
            if (null != voteids && voteids != string.Empty && voteids != "-1")
            {
                // A topic posted with votes is marked type 1.
                conn.ExecuteNonQuery("update [<@'@>topic] set [type]=1 where id=" + topicid);
                // Links the listed votes to the new topic and its first reply. An empty list or
                // "-1" skips this step.
                conn.ExecuteNonQuery("update [<@'@>Vote] set BoardId=" + boardid + ", TopicId=" + topicid + ", ReplyId=" + replyid + " WHERE Id IN (" + IdList(voteids) + ")");
            }

        }

        /// <summary>
        /// 修改主题(还有编辑回复)
        /// </summary>
        /// <param name="replyid">回复Id</param>
        /// <param name="topicid">主题Id</param>
        /// <param name="boardid">版块Id</param>
        /// <param name="title">主题标题</param>
        /// <param name="content">主题内容</param>
        /// <param name="attachids">附件编号列表</param>
        /// <param name="voteids">投票编号</param>
        /// <param name="tag">特殊标识</param>
        /// <param name="browserequire">阅读权限</param>
        public void ModifyTopic(int replyid, int topicid, int boardid, string title, string content, string attachids, string voteids, int tag, int browserequire, int price, int iconid, int subjectid, DalroNia.Provider.Connection conn)
        {
            // 更新版面统计及最新回复
            conn.ExecuteNonQuery("update [<@'@>Board] set LastTopicTitle='" + Provider.Text.SqlEncode(title) + "' WHERE LastTopicId=" + topicid);

            // Update Attach
            if (null != attachids && attachids != string.Empty && attachids != "-1")
            {
                // Runs after LastTopicTitle was refreshed on every board whose last topic is this
                // one. Attachments in the list are linked to the reply being edited; links already
                // made are not undone.
                conn.ExecuteNonQuery("update [<@'@>Attach] set BoardId=" + boardid + ", TopicId=" + topicid + ", ReplyId=" + replyid + " WHERE Id IN (" + IdList(attachids) + ")");
            }

            // Update Vote
            if (null != voteids && voteids != string.Empty && voteids != "-1")
            {
                // Links the listed votes to the edited reply and marks the topic type 1. An empty
                // list does not reset the type.
                conn.ExecuteNonQuery("update [<@'@>Vote] set BoardId=" + boardid + ", TopicId=" + topicid + ", ReplyId=" + replyid + " WHERE Id IN (" + IdList(voteids) + ")");
                // Sets the vote type on the topic. The reply and topic rows are rewritten after
                // this, so the edit touches both copies of the body that SaveAsNewTopic stored.
                conn.ExecuteNonQuery("update [<@'@>topic] set [type]=1 where id=" + topicid);
            }

            // 更新回帖
            conn.ExecuteNonQuery("update [<@'@>Reply] set [Body]='" + Provider.Text.SqlEncode(content) + "', Tag=" + tag + ", AttachIds='" + Provider.Text.SqlEncode(attachids) + "', VoteIds='" + Provider.Text.SqlEncode(voteids) + "' WHERE Id=" + replyid);


            // 更新Topic信息
            conn.ExecuteNonQuery("update [<@'@>Topic] set [Title]='" + Provider.Text.SqlEncode(title) + "', [Body]='" + Provider.Text.SqlEncode(content) + "', Require=" + browserequire + ", Price=" + price + ", IconId=" + iconid + ", SubjectId=" + subjectid + " WHERE Id=" + topicid);
        }


        /// <summary>
        /// 修改回复
        /// </summary>
        /// <param name="replyid">回复Id</param>
        /// <param name="topicid">主题Id</param>
        /// <param name="boardid">版块Id</param>
        /// <param name="content">请及内容</param>
        /// <param name="attachids">附件编号列表</param>
        /// <param name="voteids">投票编号列表</param>
        /// <param name="tag">特殊标识</param>
        public void ModifyReply(int replyid, int topicid, int boardid, string content, string attachids, string voteids, int tag, DalroNia.Provider.Connection conn)
        {
            // 更新回帖
            conn.ExecuteNonQuery("update [<@'@>Reply] set [Body]='" + Provider.Text.SqlEncode(content) + "', Tag=" + tag + ", AttachIds='" + Provider.Text.SqlEncode(attachids) + "', VoteIds='" + Provider.Text.SqlEncode(voteids) + "' WHERE Id=" + replyid);

            // Update Attach
            if (null != attachids && attachids != string.Empty && attachids != "-1")
            {
                // Runs after the reply row has been rewritten. Listed attachments are linked to
                // this reply; others are left untouched.
                conn.ExecuteNonQuery("update [<@'@>Attach] set BoardId=" + boardid + ", TopicId=" + topicid + ", ReplyId=" + replyid + " WHERE Id IN (" + IdList(attachids) + ")");
            }

            // Update Vote
            if (null != voteids && voteids != string.Empty && voteids != "-1")
            {
                // Links the listed votes to this reply. Votes added while editing a reply also
                // switch the whole topic to type 1.
                conn.ExecuteNonQuery("update [<@'@>Vote] set BoardId=" + boardid + ", TopicId=" + topicid + ", ReplyId=" + replyid + " WHERE Id IN (" + IdList(voteids) + ")");
                // Sets type 1 on the reply's topic.
                conn.ExecuteNonQuery("update [<@'@>topic] set [type]=1 where id=" + topicid);
            }
        }

        /// <summary>
        /// Turns a comma-separated text of Ids into a list of integers that can go straight into an
        /// IN (...) clause.
        /// </summary>
        private static string IdList(string ids)
        {
            System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
            // Splits on commas only, so spaces around entries are removed by the Trim below.
            foreach (string s in ids.Split(','))
            {
                int n;
                // Entries that are not integers are dropped. For example, "1, 2,x,3," gives 1,2,3.
                if (int.TryParse(s.Trim(), out n))
                    list.Add(n.ToString());
            }
            // Returns "0" when nothing parses, so the caller's IN (0) is still valid SQL text.
            return list.Count == 0 ? "0" : string.Join(",", list);
        }



    }
}
