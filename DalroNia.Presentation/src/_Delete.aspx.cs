/*
 * Deletes forum topics, or a single reply, in two requests. A GET with topic ids or a reply id
 * checks the user's rights over each affected row and the board's restrictions. It then renders a
 * confirmation form whose hidden values carry the ids, the board id, the reply count and tokens
 * from UserHandler.OperationToken. The POST reads those values back, requires them to be numeric
 * lists and rebuilds the tokens from the posted values. Only when both tokens match does it call
 * DeleteTopics or DeleteReply, which soft-delete rows, lower the board, member, topic and site
 * counters, can notify authors and clear cached lists.
 */
using System;
using System.Data;
using DalroNia.Kernel;
using DalroNia.Kernel.Entity;
using DalroNia.Kernel.Handlers;
using DalroNia.Provider;
using static DalroNia.Provider.Settings;
using Action = DalroNia.Kernel.Action;

/// <summary>
/// Page class; OnInit enforces login before Page_Load is attached, so every request here has a
/// logged-in user.
/// </summary>
public class _Delete : Main
{
    /// <summary>
    /// On GET this holds the action name ("Delpostall" for topics, "Delpostboard" for a reply); on
    /// POST it holds the posted action token instead.
    /// </summary>
    private string _action;
    /// <summary>
    /// Comma-separated topic ids; when a reply is being deleted it is overwritten with that reply's
    /// topic id.
    /// </summary>
    private string _ids;
    /// <summary>
    /// Reply id, round-tripped through the form value named "boardname".
    /// </summary>
    private string _replyid;
    /// <summary>
    /// Board id of the selected topics, round-tripped through the form value named "username".
    /// </summary>
    private string _boardid;
    private string _tempstr;
    /// <summary>
    /// Sum of the Replies column over the selected topics, round-tripped as "restype" and built
    /// into the topic token.
    /// </summary>
    private int _replies;
    /// <summary>
    /// When the posted "sndtome" is "true", each affected author's credits are recalculated for the
    /// deletion.
    /// </summary>
    private bool sndtome;

    private void Page_Load(object sender, EventArgs e)
    {
        // A GET shows the confirmation page; any other request is handled as the confirmed
        // submission.
        if (IsGet)
        {
            Using("删除贴子");
            VerifyParam();
            AddStep("删除贴子", "");
            Output();
        }
        else
        {
            _ids = Post("postid");
            _replyid = Post("boardname");
            _boardid = Post("username");
            // int.Parse throws if "restype" is missing or not an integer.
            _replies = int.Parse(Post("restype"));
            _action = Post("action");
            sndtome = Post("sndtome") == "true";
            var messagetype = Post("messagetype");
            var error = "错误的操作类型。";
            // Empty values pass this check; any non-empty value must be a numeric list, because
            // these values are spliced directly into SQL text later.
            if (!IsSafeList(_ids) || !IsSafeList(_replyid) || !IsSafeList(_boardid))
            {
                Prompt(error);
                return;
            }
            // The posted action token is compared with the token for each action name. The second
            // token binds the ids and reply count to the values shown on the confirmation page.
            // For example, ids "5,7" with 12 replies must match the token of "Delpostall5,712", so
            // an edited postid or restype fails.
            if (UserHandler.OperationToken(user, "Delpostall") == _action)
            {
                if (UserHandler.OperationToken(user, "Delpostall" + _ids + _replies) == messagetype)
                    DeleteTopics();
                else
                    Prompt(error);
            }
            else if (UserHandler.OperationToken(user, "Delpostboard") == _action)
            {
                if (UserHandler.OperationToken(user, "Delpostboard" + _replyid + _replies) == messagetype)
                    DeleteReply();
                else
                    Prompt(error);
            }
            else
            {
                Prompt(error);
            }
        }
    }

    /// <summary>
    /// Accepts null or empty as well as numeric lists, so an absent field counts as valid.
    /// </summary>
    private static bool IsSafeList(string value)
    {
        return string.IsNullOrEmpty(value) || Text.IsNumericList(value);
    }

    private void VerifyParam()
    {
        // Topic ids take precedence: if both postid and boardname are numeric lists, the reply id
        // is ignored and topics are deleted.
        _ids = GetSafety("postid");
        _replyid = GetSafety("boardname");
        if (_ids != "" && Text.IsNumericList(_ids))
            _action = "Delpostall";
        else if (_replyid != "" && Text.IsNumericList(_replyid))
            _action = "Delpostboard";
        else
            Prompt("要删除的帖子的ID或版面的ID必须为整数!");
        ConfirmDelete();
    }

    /// <summary>
    /// For a reply, this loads the reply joined with its topic's board and checks rights. Admins
    /// skip the checks, managers use ManagePermission.Moderator, board moderators use their
    /// permission for that board, and anyone else is refused. It then rewrites _ids to the topic
    /// id, so the topic query below serves both actions.
    /// </summary>
    private void ConfirmDelete()
    {
        if (_action == "Delpostboard")
        {
            var replyinfo = conn.ExecuteQuery("select r.*, t.BoardId from [<@'@>Reply] r, [<@'@>Topic] t where t.Id=r.TopicId and r.Id=" + _replyid);
            if (replyinfo.Rows.Count < 1)
                Prompt("没找到合法帖子。");
            var replyrow = replyinfo.Rows[0];
            if (!user.IsAdmin)
            {
                var replyuserinfo = new User((int) replyrow["AuthorId"], conn);
                if (user.IsManager)
                {
                    if (user.UID != replyuserinfo.UID)
                    {
                        if (!user.ManagePermission.Moderator.AllowDeleteReplies) Prompt("<li>您没有权限删除他人的回复。");
                        if (replyuserinfo.IsManager && !user.ManagePermission.Moderator.AllowOperateManager)
                            Prompt("<li>您没有权限删除总版主的内容。");
                        if (replyuserinfo.IsAdmin && !user.ManagePermission.Moderator.AllowOperateAdmin)
                            Prompt("<li>您没有权限删除管理员的内容。");
                    }
                }
                else if (user.ModeratorOf((int) replyrow["boardID"]))
                {
                    if (user.UID != replyuserinfo.UID)
                    {
                        var permission = UserHandler.GetModeratorPermission(user.UID,
                            (int) replyrow["boardID"], conn);
                        if (!permission.AllowDeleteReplies) Prompt("<li>您没有权限删除此版面的回复。");
                        if (replyuserinfo.ModeratorOf((int) replyrow["boardID"]) && !permission.AllowOperateMedorator)
                            Prompt("<li>您没有权限删除版主的内容。");
                        if (replyuserinfo.IsManager && !permission.AllowOperateManager)
                            Prompt("<li>您没有权限删除总版主的内容。");
                        if (replyuserinfo.IsAdmin && !permission.AllowOperateAdmin)
                            Prompt("<li>您没有权限删除管理员的内容。");
                    }
                }
                else
                {
                    Prompt("您没有权限删除此讨论所在版面贴子。");
                }
            }

            _ids = replyrow["TopicId"].ToString();
        }

        // A boardid of -1 means no row has been seen yet; the first row sets the board, and any
        // later row from another board triggers the prompt.
        var boardid = -1;
        _replies = 0;
        var boardname = "";
        var topicinfo = conn.ExecuteQuery("select t.*, b.BoardName from [<@'@>Topic] t, [<@'@>Board] b where b.Id=t.BoardId and t.Id in (" + _ids + ")");
        foreach (DataRow topicrow in topicinfo.Rows)
        {
            if (boardid != (int) topicrow["boardID"])
            {
                if (boardid != -1) Prompt("所选帖子不属于同一版面。");
                boardid = (int) topicrow["boardID"];
                _boardid = topicrow["boardID"].ToString();
                boardname = topicrow["boardname"].ToString();
            }

            // Replies are summed for every row, admins included; topics with 3 and 4 replies give
            // 7, the amount later taken off the board and site totals.
            _replies += (int) topicrow["Replies"];
            if (user.IsAdmin) continue;
            var topicuserinfo = new User((int) topicrow["AuthorId"], conn);
            if (user.IsManager)
            {
                if (user.UID != topicuserinfo.UID)
                {
                    if (!user.ManagePermission.Moderator.AllowDeleteReplies) Prompt("<li>您没有权限删除他人的内容。");
                    if (topicuserinfo.IsManager && !user.ManagePermission.Moderator.AllowOperateManager)
                        Prompt("<li>您没有权限删除总版主的内容。");
                    if (topicuserinfo.IsAdmin && !user.ManagePermission.Moderator.AllowOperateAdmin)
                        Prompt("<li>您没有权限删除管理员的内容。");
                }
            }
            else if (user.ModeratorOf(boardid))
            {
                // A moderator needs no permission to delete their own topic.
                if (user.UID == topicuserinfo.UID) continue;
                var permission = UserHandler.GetModeratorPermission(user.UID, boardid, conn);
                if (!permission.AllowDeleteTopics) Prompt("<li>您没有权限删除此版面的主题。");
                if (topicuserinfo.ModeratorOf(boardid) && !permission.AllowOperateMedorator)
                    Prompt("<li>您没有权限删除版主的内容。");
                if (topicuserinfo.IsManager && !permission.AllowOperateManager)
                    Prompt("<li>您没有权限删除总版主的内容。");
                if (topicuserinfo.IsAdmin && !permission.AllowOperateAdmin)
                    Prompt("<li>您没有权限删除管理员的内容。");
            }
            else
            {
                Prompt("您不是主版主，不允许删除此版面的内容！");
            }
        }

        // The board restriction applies to every non-admin, including managers and moderators.
        if (!user.IsAdmin)
        {
            var restrict = UtilityHandler.GetBoardRestrict(boardid, conn);
            if (restrict.DisallowDeleteTopic) Prompt("当前版面禁止删除");
        }

        AddStep(boardname, "board.aspx?boardid=" + _boardid);
        // For topics, tempstr is "del" followed by the topic count, the reply total and ",0"; ids
        // "5,7" with 7 replies give "del2,7,0".
        if (_action == "Delpostall")
        {
            // The token is built from the same strings the POST rebuilds from the posted values,
            // so they match only if nothing is changed.
            Set("messagetype", UserHandler.OperationToken(user, _action + _ids + _replies));
            _tempstr = "del" + _ids.Split(',').Length + "," + _replies + ",0";
        }
        else
        {
            Set("messagetype", UserHandler.OperationToken(user, _action + _replyid + _replies));
            _tempstr = "del";
        }

        // These names are read back by Page_Load on POST; note that "username" carries the board
        // id and "boardname" carries the reply id.
        Set("action", UserHandler.OperationToken(user, _action));
        Set("username", _boardid);
        Set("postid", _ids);
        Set("boardname", _replyid);
        Set("restype", _replies);
        Set("tempstr", _tempstr);
    }

    private void DeleteTopics()
    {
        if (_ids == "")
            Prompt("要删除的帖子的ID不能为空!");
        // Soft-deletes the topics; the affected row count is used as the number of topics removed,
        // and a count of zero stops all further updates.
        var lastdeltopics = conn.ExecuteNonQuery("update [<@'@>Topic] set Deleted=1 where Id in (" + _ids + ")");
        if (lastdeltopics == 0) return;

        // Board totals drop by the updated row count and by the reply sum from the confirmation
        // step.
        conn.ExecuteNonQuery("update [<@'@>Board] set topics=topics-" + lastdeltopics + ",replies=replies-" + _replies +
                             " where Id=" + _boardid);
        // Ordering by AuthorId groups each author's topics, so the loop can count one run per
        // author and issue one Member update whenever the author changes.
        var tablepostlist = conn.ExecuteQuery("select AuthorId,title from [<@'@>Topic] where Id in (" + _ids +
                                              ") order by AuthorId");
        var title = string.Empty;
        var userid = 0;
        var usertopics = 0;
        foreach (DataRow tablepostlist_rows in tablepostlist.Rows)
        {
            title = tablepostlist_rows["title"].ToString();
            if (sndtome)
                UserHandler.CalculateCredits((int) tablepostlist_rows["AuthorId"], Action.DeleteTopic, conn);
            // For authors 3, 3, 8, the switch to author 8 writes topics-2 for member 3; member 8's
            // count of 1 is written after the loop.
            if (userid != (int) tablepostlist_rows["AuthorId"])
            {
                if (userid != 0)
                    conn.ExecuteNonQuery("update [<@'@>Member] set topics=topics-" + usertopics + " where UID=" +
                                         userid.ToString());
                userid = (int) tablepostlist_rows["AuthorId"];
                usertopics = 1;
            }
            else
            {
                usertopics++;
            }

            // A message goes to the author of each topic, because userid has already been moved to
            // this row's author.
            if (Post("delreason") != "")
                UserHandler.SendMessage(user, userid,
                    "您的主题[" + Text.Left(title.Replace("<br>", "").Replace("<br />", ""), 30, false) + "]已被删除",
                    Post("delreason"), conn);
        }

        conn.ExecuteNonQuery("update [<@'@>Member] set topics=topics-" + usertopics + " where UID=" + userid.ToString());

        // These defaults become the board's last-topic values when no undeleted topic remains: id
        // 0, empty title, author 0 and the current time.
        var lastpost = new string[7];
        lastpost[0] = "0";
        lastpost[1] = "";
        lastpost[2] = "0";
        lastpost[3] = "";
        lastpost[4] = DateTime.Now.ToString();
        lastpost[5] = "0";
        lastpost[6] = "";
        var dr = conn.ExecuteReader(
            "select top 1 Id,Title,AuthorId,AuthorName,IssueTime,LastReplyUID,LastReplyAuthor from [<@'@>Topic] where BoardId=" +
            _boardid + " and Deleted=0 order by LastReplyTime desc");
        if (dr.Read())
        {
            lastpost[0] = dr[0].ToString();
            lastpost[1] = dr[1].ToString();
            lastpost[2] = dr[2].ToString();
            lastpost[3] = dr[3].ToString();
            lastpost[4] = dr[4].ToString();
            lastpost[5] = dr[5].ToString();
            lastpost[6] = dr[6].ToString();
            // When the topic has no author name, the last reply's user id and name are used
            // instead.
            if (string.IsNullOrEmpty(lastpost[3]))
            {
                lastpost[2] = dr[5].ToString();
                lastpost[3] = dr[6].ToString();
            }
        }

        dr.Close();
        // Single quotes are doubled for the SQL string literals, and the time is formatted by
        // DataService.DateVar.
        conn.ExecuteNonQuery("update [<@'@>Board] set LastTopicId=" + lastpost[0] + ",LastTopicTitle='" +
                             lastpost[1].Replace("'", "''") + "',LastTopicUID=" + lastpost[2] + ",LastTopicAuthor='" +
                             lastpost[3].Replace("'", "''") + "',LastTopicTime=" +
                             DalroNia.Kernel.DALFactory.DataAccess.DataService.DateVar(lastpost[4]) +
                             " where Id=" + _boardid);
        // Site-wide counters are lowered and saved, and the cached lists are removed so they are
        // rebuilt without the deleted topics.
        Statistic.Replies -= _replies;
        Statistic.Topics -= lastdeltopics;
        Statistic.Save();
        CacheProvider.Remove("forum_postlasttopics");
        CacheProvider.Remove("forum_newposts");
        CacheProvider.Remove("$velsarix.forum.boardlist");
        Prompt(string.Concat("删除成功，在此操作中共删除主题", lastdeltopics, "个及回复", _replies, "个！"), "成功删除",
            "board.aspx?boardid=" + _boardid, "board.aspx?boardid=" + _boardid, false);
    }

    /// <summary>
    /// Uses the reply id, its topic id (_ids) and the board id from the posted form.
    /// </summary>
    private void DeleteReply()
    {
        var replyinfo = conn.ExecuteQuery("select Body,AuthorId from [<@'@>Reply] where Id=" + _replyid);
        var postuserid = 0;
        var title = "";
        // If the reply row is missing, the author stays 0 and the title stays empty, and the
        // updates below still run.
        if (replyinfo.Rows.Count > 0)
        {
            title = (string) replyinfo.Rows[0]["Body"];
            postuserid = (int) replyinfo.Rows[0]["AuthorId"];
        }

        conn.ExecuteNonQuery("update [<@'@>Reply] set Deleted=1 where Id=" + _replyid);
        conn.ExecuteNonQuery("update [<@'@>Board] set replies=replies-1 where Id=" + _boardid);
        // Counts the topic's undeleted replies, leaving out the lowest-id reply row; for rows 10,
        // 11 and 12 with 12 deleted, the result is 1, which is stored as the topic's Replies.
        var child = conn.ExecuteScalar("select count(*) from [<@'@>Reply] where TopicId=" + _ids +
                                       " and Deleted=0 and Id<>(select min(Id) from [<@'@>Reply] where TopicId=" + _ids + ")").ToString();
        conn.ExecuteNonQuery("update [<@'@>Topic] set LastReplyUID=" + postuserid.ToString() + ",Replies=" + child +
                             " where Id=" + _ids);
        conn.ExecuteNonQuery("update [<@'@>Member] set replies=replies-1 where UID=" + postuserid.ToString());
        if (sndtome)
            UserHandler.CalculateCredits(postuserid, Action.DeleteReply, conn);
        Statistic.Replies--;
        Statistic.Save();
        // The message subject quotes the reply body, with line breaks removed and cut to 30
        // characters.
        if (Post("delreason") != "")
            UserHandler.SendMessage(user, postuserid,
                "您的回复[" + Text.Left(title.Replace("<br>", "").Replace("<br />", ""), 30, false) + "]已被删除",
                Post("delreason"), conn);
        CacheProvider.Remove("forum_newposts");
        CacheProvider.Remove("$velsarix.forum.boardlist");
        CacheProvider.Remove("forum_postlasttopics");
        Prompt("删除成功", "成功删除", "topic.aspx?id=" + _ids + "&boardid=" + _boardid, "topic.aspx?id=" + _ids, false);
    }

    #region Web 窗体设计器生成的代码

    /// <summary>
    /// Login is required before InitializeComponent attaches Page_Load.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
        //
        // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
        //
        UtilityHandler.RequireLogin();
        InitializeComponent();
        base.OnInit(e);
    }

    /// <summary>
    ///     设计器支持所需的方法 - 不要使用代码编辑器修改
    ///     此方法的内容。
    /// </summary>
    private void InitializeComponent()
    {
        Load += Page_Load;
    }

    #endregion
}
