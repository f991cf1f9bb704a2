/*
 * Moves a comma-separated set of topics from one board to another in two requests. On GET, the
 * topic ids come from the query string and PrepareMove loads those topics. It checks that they all
 * share one board and that the user may move each one. It then fills the move template and signs
 * the source board, id list and post total into an operation token. On POST, MoveTopics rebuilds
 * that token from the posted fields and compares it. It then moves the topics, recomputes both
 * boards' last-topic data and counters, and clears the board caches.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DalroNia.Kernel;
using DalroNia.Kernel.Const;
using DalroNia.Kernel.Entity;
using DalroNia.Kernel.Handlers;
using DalroNia.Provider;

public class _Move : DalroNia.Kernel.Main
{
    /// <summary>
    /// Filled by Page_Load or PrepareMove on GET and by MoveTopics on POST; OperationToken and
    /// boardidstring are only read on POST.
    /// </summary>
    string OperationToken;
    string topicstring;
    string boardidstring;
    int totalnum;

    protected override void OnInit(EventArgs e)
    {
        // The login check runs before the Load handler is attached, so Page_Load is reached only
        // after it.
        UtilityHandler.RequireLogin();
        InitializeComponent();
        base.OnInit(e);
    }
    private void InitializeComponent()
    {
        this.Load += new System.EventHandler(this.Page_Load);
    }
    private void Page_Load(System.Object sender, System.EventArgs e)
    {
        // A GET shows the confirmation form; any other request performs the move and returns early
        // so Output is not called.
        if (IsGet)
        {
            Using(Keys.TEMPLATE_MOVE);
            // For confirm
            Set(Keys.VAR_BOARD, (new BoardStruct()).ToString());
            topicstring = GetSafety(Keys.QUERY_POST_ID);
        }
        else
        {
            MoveTopics();
            return;
        }

        // The id list must pass both the safety check and the numeric-list check before it is put
        // into the topic query.
        if (!Text.IsSafety(topicstring) || !Text.IsNumericList(topicstring))
        {
            Prompt(Keys.ERR_POST_ID);
        }

        PrepareMove();
        AddStep(Keys.STR_MOVE_TOPIC, "");
        Output();
    }

    private void PrepareMove()
    {
        // The query is finished by appending the raw id list and a closing parenthesis.
        string sql = Keys.SQL_GET_TOPICS + topicstring + ")";
        DataTable dt = conn.ExecuteQuery(sql);

        int boardid = -1;
        totalnum = 0;
        string description = "";
        foreach (DataRow dr in dt.Rows)
        {
            // All selected topics must share one board; for ids 5,9 on boards 3 and 4, the second
            // row triggers ERR_BOARD_DIFFERENT.
            if (boardid != -1 && boardid != (int)dr[Keys.FIELD_BOARD_ID])
                Prompt(Keys.ERR_BOARD_DIFFERENT);
            boardid = (int)dr[Keys.FIELD_BOARD_ID];

            // The breadcrumb description ends up as the title of the last row read.
            description = dr[Keys.FIELD_TITLE].ToString();
            // Post totals are summed, for example 4 and 7 give 11; this sum is later posted back
            // and included in the token.
            totalnum += int.Parse(dr[Keys.FIELD_POST_TOTAL].ToString());

            #region Determine permission
            // Admins skip every per-topic permission check but still add to boardid and totalnum.
            if (user.IsAdmin)
                continue;

            User pu = new User(int.Parse(dr[Keys.FIELD_USER_ID].ToString()), conn);
            // Managers are judged by their global moderator permissions rather than per-board
            // ones.
            if (user.IsManager)
            {
                if (!user.ManagePermission.Moderator.AllowMoveTopics)
                    Prompt(Keys.ERR_MOVE_TOPIC);
                if (pu.IsManager && !user.ManagePermission.Moderator.AllowOperateManager)
                    Prompt(Keys.ERR_AUTH_MOVE_MANAGER);
                if (pu.IsAdmin && !user.ManagePermission.Moderator.AllowOperateAdmin)
                    Prompt(Keys.ERR_ADMIN_OPER);
                continue;
            }

            // Any other user must moderate the topics' board.
            if (!user.ModeratorOf(boardid))
            {
                Prompt(Keys.ERR_MOD);
                continue;
            }

            ModeratorPermission mp = UserHandler.GetModeratorPermission(user.UID, boardid, conn);
            if (!mp.AllowMoveTopics)
                Prompt(Keys.ERR_MOVE_TOPIC);

            if (pu.ModeratorOf(boardid) && !mp.AllowOperateMedorator)
                Prompt(Keys.ERR_OPERATE_MODERATOR);

            // When the author is the moving user, the manager and admin checks on the author are
            // skipped.
            if (user.UID == pu.UID)
                continue;

            if (pu.IsManager && !mp.AllowOperateManager)
                Prompt(Keys.ERR_AUTH_MOVE_MANAGER);

            if (pu.IsAdmin && !mp.AllowOperateAdmin)
                Prompt(Keys.ERR_AUTH_MOVE_ADMIN);
            #endregion
        }

        // A boardid still at -1 means the query returned no rows.
        if (boardid == -1)
        {
            Prompt(Keys.ERR_BOARD_ID);
        }

        if (!user.IsAdmin)
        {
            Restrict restrict = UtilityHandler.GetBoardRestrict(boardid, conn);
            if (restrict.DisallowMoveTopic)
                Prompt(Keys.ERR_MOVE_DISALLOWED);
        }

        AddStep(description, Keys.URL_BOARD + boardid);
        Set(Keys.VAR_BOARD_ID, boardid);

        Set(Keys.VAR_POST_ID_LIST, topicstring);

        // The token covers board id, id list and post total in this order; a changed posted value
        // gives a different token on POST.
        Set(Keys.VAR_OPERATION,
            UserHandler.OperationToken(user, Keys.POST_MOVE + boardid + topicstring + totalnum));
        Set(Keys.VAR_POST_TOTAL, totalnum);

        // The count is the number of comma-separated ids, so "3,7,9" gives 3.
        Set("MoveTo", Keys.POST_MOVE_LIST + topicstring.Split(',').Length + Keys.POST_MOVE_TO);
    }

    private void MoveTopics()
    {
        #region Validate movement details
        OperationToken = Post(Keys.POST_OPERATION);
        topicstring = Post(Keys.POST_POST_ID_LIST); // With comma
        // int.Parse throws a FormatException if the posted total is not an integer.
        totalnum = int.Parse(Post(Keys.POST_POST_TOTAL));
        boardidstring = Post(Keys.POST_BOARD_ID);
        // The concatenation must match PrepareMove; board 3, list "5,9" and total 11 produce
        // POST_MOVE + "35,9" + "11".
        if (OperationToken != UserHandler.OperationToken(user,
            Keys.POST_MOVE + boardidstring + topicstring + totalnum))
        {
            Prompt(Keys.ERR_HACK_ATTEMPT);
        }
        if (!Text.IsNumeric(boardidstring) || !Text.IsNumericList(topicstring))
        {
            Prompt(Keys.ERR_HACK_ATTEMPT);
        }
        #endregion

        #region Determine move destination
        if (!Text.IsNumeric(Post(Keys.POST_TARGET_ID)))
            Prompt(Keys.ERR_BOARD_ID);

        int boardid = int.Parse(Post(Keys.POST_TARGET_ID));
        // The target is rejected if it is -1, 0 or the source board.
        if (boardid == -1 || boardid == 0 || boardid.ToString() == boardidstring)
        {
            Prompt(Keys.ERR_MOVE_TARGET);
        }
        #endregion

        #region Process sql string
        string cmd = Keys.SQL_MOVE_TOPIC + boardid;
        cmd += " WHERE Id IN(" + topicstring + ")";
        #endregion

        // The affected row count is used as the number of topics moved.
        int moved = conn.ExecuteNonQuery(cmd);

        // These defaults apply when the board has no remaining topics; the time defaults to one
        // day before now.
        string lastTopicId = Keys.DEFAULT_TOPIC_ID;
        string lastTitle = "";
        string lastUserId = Keys.DEFAULT_USER_ID;
        string lastUserName = "";
        string lastTime = DateTime.Now.AddDays(-1).ToString(Keys.FORMAT_DATETIME);

        // The source board is read after the update, so the moved topics no longer count as its
        // latest.
        IDataReader reader = conn.ExecuteReader(Keys.SQL_GET_LAST_TOPIC + boardidstring + Keys.SQL_LAST_TOPIC_ORDER);
        if (reader.Read())
        {
            lastTopicId = reader[Keys.FIELD_TOPIC_ID].ToString();
            lastTitle = reader[Keys.FIELD_TITLE].ToString();
            lastUserId = reader[Keys.FIELD_LAST_REPLY_USER_ID].ToString();
            lastUserName = reader[Keys.FIELD_LAST_REPLY_USER_NAME].ToString();
            // With no last-reply name, the topic author's name and id are used.
            if (lastUserName == string.Empty)
            {
                lastUserName = reader[Keys.FIELD_USER_NAME].ToString();
                lastUserId = reader[Keys.FIELD_USER_ID].ToString();
            }
            lastTime = reader[Keys.FIELD_LAST_REPLY_TIME].ToString();
        }
        reader.Close();

        // The source board loses the moved topic count and totalnum posts, and gets its new
        // last-topic fields.
        conn.ExecuteNonQuery(Keys.SQL_BOARD_TOPIC_DEC + moved
            + Keys.SQL_BOARD_POST_DEC + totalnum
            + Keys.SQL_BOARD_LAST_TOPIC_ID + lastTopicId
            + Keys.SQL_BOARD_LAST_TITLE + SqlEncode(lastTitle)
            + Keys.SQL_BOARD_LAST_USER_ID + lastUserId
            + Keys.SQL_BOARD_LAST_USER_NAME + SqlEncode(lastUserName)
            + Keys.SQL_BOARD_LAST_TIME + lastTime
            + Keys.SQL_BOARD_WHERE + boardidstring);

        reader = conn.ExecuteReader(Keys.SQL_GET_LAST_TOPIC + boardid + Keys.SQL_LAST_TOPIC_ORDER);
        if (reader.Read())
        {
            lastTopicId = reader[Keys.FIELD_TOPIC_ID].ToString();
            lastTitle = reader[Keys.FIELD_TITLE].ToString();
            lastUserId = reader[Keys.FIELD_LAST_REPLY_USER_ID].ToString();
            lastUserName = reader[Keys.FIELD_LAST_REPLY_USER_NAME].ToString();
            if (lastUserName == string.Empty)
            {
                lastUserName = reader[Keys.FIELD_USER_NAME].ToString();
                lastUserId = reader[Keys.FIELD_USER_ID].ToString();
            }
            lastTime = reader[Keys.FIELD_LAST_REPLY_TIME].ToString();
        }
        reader.Close();

        // The target board gains the same counts that were subtracted from the source.
        conn.ExecuteNonQuery(Keys.SQL_BOARD_TOPIC_INC + moved
            + Keys.SQL_BOARD_POST_INC + totalnum
            + Keys.SQL_BOARD_LAST_TOPIC_ID + lastTopicId
            + Keys.SQL_BOARD_LAST_TITLE + SqlEncode(lastTitle)
            + Keys.SQL_BOARD_LAST_USER_ID + lastUserId
            + Keys.SQL_BOARD_LAST_USER_NAME + SqlEncode(lastUserName)
            + Keys.SQL_BOARD_LAST_TIME + lastTime
            + Keys.SQL_BOARD_WHERE + boardid);

        // These entries are dropped so cached board and category data is rebuilt with the new
        // counters.
        CacheProvider.Remove(Keys.CACHE_TOPPED);
        CacheProvider.Remove(Keys.CACHE_CATEGORY);
        CacheProvider.Remove(Keys.CACHE_BOARD);

        // The success message names both the target board and the source board.
        Prompt(Keys.SUCCESS_POST_TOPIC_MOVE_T
            , null
            , Keys.SUCCESS_POST_TOPIC_MOVE_F
            + boardid
            + Keys.SUCCESS_POST_TOPIC_MOVE_L
            + boardidstring
            , null, false);
    }
}
