/*
 * Handles new topics and replies. GetBoardTopic reads a board id and a topic id from the query. A
 * GET with only a board id shows the new-topic editor, a GET with only a topic id shows the reply
 * editor, optionally prefilled with a quote, and a POST picks Post_Topic or Post_Reply from a
 * posted field. Both post paths repeat the GET checks (board lookup and permissions through
 * ValidateBoardById, board restrictions, credit thresholds), then check the editor's hidden token,
 * save uploads, rewrite their placeholders, turn vote placeholders into stored votes and save
 * through Article. BoardId, TopicId, board and msg carry state between these steps.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Text.RegularExpressions;
using DalroNia.Kernel;
using DalroNia.Kernel.DALFactory;
using DalroNia.Kernel.Entity;
using DalroNia.Provider;
using EntityBoard = DalroNia.Kernel.Entity.Board;

public class _Post : Main
{
    /// <summary>
    /// Set from the query by GetBoardTopic, then replaced from the editor or from the topic row on
    /// the other paths.
    /// </summary>
    int BoardId;
    int TopicId=0;
    /// <summary>
    /// Set by ValidateBoardById and null until then, so the restriction checks must follow that
    /// call.
    /// </summary>
    EntityBoard board;
    /// <summary>
    /// Created in Page_Load with the template name. The GET paths fill it for output, and the POST
    /// paths read the submitted values from it.
    /// </summary>
    Editor msg;
    /// <summary>
    /// A comma-prefixed list of vote ids appended by VoteFormat; it is reset to empty before each
    /// post.
    /// </summary>
    string voteIds;

    protected override void OnInit(EventArgs e)
    {
        InitializeComponent();
        base.OnInit(e);
    }

    private void InitializeComponent()
    {
        this.Load += new EventHandler(this.Page_Load);
    }

    private void Page_Load(object sender, EventArgs e)
    {
        // Users still inside the waiting period after registration get a prompt containing the
        // configured minutes.
        if (user.WaitToPost)
            Prompt("\u66f0\u777f\u66db\u93b7 " + Settings.Access.WaitMinutesToPostAfterReg + "\u9429\u4f78\u3067\u2352\u6fe2\u658f\u7dac\u95b2\u5646\u59b8\u6d5c\u612c\u4e48\u93c3\u8236\u66ef\u9348\u9e7f");

        // Runs before the editor is created and fills BoardId and TopicId from the query.
        GetBoardTopic();

        msg = new Editor(TemplateName);

        if (IsGet)
        {
            Using("post");

            // When both ids are set, neither branch runs and the page is output without an editor.
            if (TopicId == 0)
                if (BoardId != 0)
                    Topic_New();

            if (TopicId != 0)
                if (BoardId == 0)
                    Topic_Reply();

            Output();
        }
        else
        {
            voteIds = "";
            // The posted field's value chooses the path; any other value does nothing and produces
            // no output.
            switch (DalroNia.Provider.Fetch.Post("\u93b5\u20ac\u93c2\u750d\u7d9e"))
            {
                case "\u516b\u5361\u96d2":
                    Post_Topic();
                    break;
                case "\u6fb6\u8fab\u5d01\u9344\u590b\u6ad2":
                    Post_Reply();
                    break;
            }
        }
    }

    private void Topic_Reply()
    {
        IDataReader reader = DalroNia.Kernel.DALFactory.DataAccess.DataService.GetTopicById(TopicId, conn);
        string title = "";

        if (reader.Read())
        {
            if ((bool)reader["Locked"])
                Prompt("This topic is locked.");

            // The board id from the topic row replaces the query value, so ValidateBoardById
            // checks the topic's real board.
            BoardId = (int)reader["BoardId"];
            title = reader["Title"].ToString();
            // The reader is closed before ValidateBoardById issues its own queries.
            reader.Close();

            ValidateBoardById();

            // Admins are exempt from the board's ban on new replies.
            if (board.Restrict.DisallowNewReply == true)
                if (user.IsAdmin == false)
                    Prompt("\u93b5\u20ac\u93be\u589c\u6993\u9417\u6988\u7d30\u9359\u546d\u741b\u93bb\u30e7\u6882");

            // Guests without reply permission are sent to log in; logged-in users go on to
            // CheckAction.
            if (user.BoardPermission.AllowNewReply == false)
                if (user.IsGuest)
                    DalroNia.Kernel.Handlers.UtilityHandler.RequireLogin();

            CheckAction(user.BoardPermission.AllowNewReply);

            // The user's Credit0 must reach the board's reply threshold.
            if (board.Restrict.RequireCreditForNewReply > user.Credit0)
                Prompt("\u93b5\u20ac\u93be\u589c\u6993\u9416\u626e\u5d01\u590b\u6ad2\u93b7\u62bd\u4e0d\u6d93\u5b2f\u7053\u93c8\u20ac\u6fb6\u5065" + board.Restrict.RequireCreditForNewReply.ToString() + "\u93c9\u3104\u65c0\u93bb\u30e7\u6882");

            AddStep(board.BoardName, "\u93c8\u20ac\u93c2\u6408\u7edd\u93de\u20ac=" + board.Id);
            // The breadcrumb shows the title cut to 40 characters.
            AddStep(DalroNia.Provider.Text.Left(title, 40, true), "\u93c2\u6408\u7edd\u93de\u20ac=" + TopicId);

            AddStep("\u9359\u546d\u741b", "");
            msg.Mode = "\u6fb6\u8fab\u9417?";
            msg.BoardId = BoardId;
            msg.Username = user.Username;
            msg.UID = user.UID;
            msg.TopicId = TopicId;
            // The title is text-encoded before it is placed in the editor.
            msg.Title = DalroNia.Provider.Text.TextEncode(title);

            msg.Caption = "\u93b9\u5cf0\u96d2\u64b4\u6edf\u96d2";
            msg.Permission = user.NormalPermission;

            // Runs before msg.ToString so that the quote appears in the rendered editor content.
            LoadQuote();
            Set("editor", msg.ToString());
        }
        else
        {
            reader.Close();
            Prompt("\u93c8\u20ac\u93c2\u654d\u982a\u751f\u602a\u6fb6\u4f7a\u7b09\u93bf\u546d");
        }
    }

    private void Topic_New()
    {
        ValidateBoardById();

        if (board.Restrict.DisallowNewTopic)
            if (user.IsAdmin == false)
                Prompt("\u93b5\u20ac\u93be\u589c\u6993\u93c8\u20ac\u93be\u30e7\u6811\u9354\u72bb\u73af\u93bb\u30e7\u6882");

        if (user.BoardPermission.AllowNewTopic == false)
            if (user.IsGuest)
                DalroNia.Kernel.Handlers.UtilityHandler.RequireLogin();

        CheckAction(user.BoardPermission.AllowNewTopic);
        // Admins are exempt from the credit threshold for new topics.
        if (board.Restrict.RequireCreditForNewTopic > user.Credit0)
            if (user.IsAdmin == false)
                Prompt("\u93b5\u20ac\u93be\u589c\u6993\u93c2\u6408\u7edd\u93be\u30e7\u66d8\u5a34\u52ed\u74d5\u93b7\u62bd\u4e0d\u6d93\u5b2f\u7053\u93c8\u20ac\u6fb6\u5065" + board.Restrict.RequireCreditForNewTopic.ToString() + "\u93c9\u3104\u65c0\u93bb\u30e7\u6882");

        AddStep(board.BoardName, "\u93c8\u20ac\u93c2\u6408\u7edd\u93de\u20ac=" + board.Id);
        AddStep("\u9359\u6940\u5d01\u6d60\u72b2", "");

        msg.Mode = "\u93c2\u6408\u7edd\u93de\u20ac\u93c8\u20ac\u93be\u581f\u5477";
        msg.BoardId = BoardId;
        msg.Username = user.Username;
        msg.UID = user.UID;
        msg.Caption = "\u93c2\u6408\u7edd\u93be\u30e7\u66d8\u5a34?";

        DataTable dtBoard = DalroNia.Kernel.Handlers.UtilityHandler.GetSubjectList(conn);
        // Only the subjects of this board are offered in the editor.
        msg.Subjects = dtBoard.Select("BoardId=" + board.Id);

        msg.Permission = user.NormalPermission;
        Set("editor", msg.ToString());
    }

    private void Post_Topic()
    {
        // On a POST the board comes from the submitted editor value, not from the query.
        BoardId = msg.BoardId;
        ValidateBoardById();

        if (board.Restrict.DisallowNewTopic)
            if (user.IsAdmin == false)
                Prompt("\u93b5\u20ac\u93be\u589c\u6993\u93c8\u20ac\u93be\u30e7\u6811\u9354\u72bb\u73af\u93bb\u30e7\u6882");

        if (user.BoardPermission.AllowNewTopic == false)
            if (user.IsGuest)
                DalroNia.Kernel.Handlers.UtilityHandler.RequireLogin();

        CheckAction(user.BoardPermission.AllowNewTopic);
        if (board.Restrict.RequireCreditForNewTopic > user.Credit0)
            if (user.IsAdmin == false)
                Prompt("\u93b5\u20ac\u93be\u589c\u6993\u93c2\u6408\u7edd\u93be\u30e7\u66d8\u5a34\u52ed\u74d5\u93b7\u62bd\u4e0d\u6d93\u5b2f\u7053\u93c8\u20ac\u6fb6\u5065" + board.Restrict.RequireCreditForNewTopic.ToString() + "\u93c9\u3104\u65c0\u93bb\u30e7\u6882");
        // The token is checked after the permission checks and before any upload is saved.
        msg.CheckHiddenInputToken();

        string[] fileKeys = HttpContext.Current.Request.Files.AllKeys;
        System.Web.HttpFileCollection files = HttpContext.Current.Request.Files;

        string Content = msg.Content;
        // attachs starts with a fixed literal, and each saved attachment appends ",id".
        string attachs = "\u7459\u574a\u6897";

        // Every key of the uploaded files is processed; the reply path also skips null entries.
        for (int i = 0; i < fileKeys.Length; i++)
        {
            string fileKey = fileKeys[i];
            System.Web.HttpPostedFile file = files[fileKey];
            Attach a = new Attach(file, conn);

            a.Save();
            // Removing the "m_attach_" prefix gives the field id, e.g. key "m_attach_3" gives "3",
            // which selects the matching placeholder in the content.
            string FieldId = fileKey.Replace("m_attach_", "");
            string MediaType = "\u7459\u785a\u7a54\u7039\u59f0\u689f";
            // AttachType 1 uses an empty media marker in the pattern and in the replacement.
            if (a.AttachType == 1)
                MediaType = "";
            // The placeholder for this upload is replaced with one carrying the stored AttachId,
            // the name and the formatted size. The field id is escaped so that regex characters in
            // the key match literally.
            Content = Regex.Replace(Content, "\u60d6" + MediaType + "\u7459\u574a\u6897\u9352\u5206\u7d70\u20ac\u937c?" + Regex.Escape(FieldId) + "(?:[^\u937c\u20ac\u8231]+?)\u7459\u574a\u6897\u9352\u5206\u7d70\u20ac" + MediaType + "\u935c?", "\u60d6" + MediaType + "\u7459\u574a\u6897\u9352\u5206\u7d70\u20ac\u93c8\u20ac" + a.AttachId + "\");\u20ac\u705e" + a.AttachName + " (" + DalroNia.Kernel.Handlers.UtilityHandler.ParseSize(a.AttachSize) + ")" + MediaType + "\u59aa?");

            attachs += "," + a.AttachId;
        }

        // Votes are processed after the attachment placeholders, and their ids are collected in
        // voteIds.
        Content = ProcessVote(Content);

        Article post = new Article(conn);
        post.BoardId = msg.BoardId;
        post.Author = user.Username;
        post.UID = user.UID;
        post.user = user;
        post.Title = msg.Title;
        post.Content = Content;
        post.Require = msg.Require;
        post.Price = msg.Price;
        post.SubjectId = msg.SubjectId;
        post.IconId = msg.IconId;
        post.AttachIds = attachs;
        post.VoteIds = voteIds;
        // SaveAsNewTopic provides the TopicId used in the link of the success prompt.
        post.SaveAsNewTopic();
        Prompt("\u93cb\u52eb\u7561\u934f\u72bb\u66d8\u93c6\u20ac\u935a\u5c7e\u574e\u6d42", null, "\u93c2\u6408\u7edd\u93be\u30e7\u66d8\u9366\u3088\u4f2519-" + post.TopicId + ".xhtml|\u93c2\u6408\u7edd\u93be\u30e7\u66d8\u9366\u3088\u4f257-" + post.BoardId, null, false);
    }

    private void Post_Reply()
    {
        // The topic is identified by the submitted editor value and then looked up again.
        TopicId = msg.TopicId;
        IDataReader reader = DalroNia.Kernel.DALFactory.DataAccess.DataService.GetTopicById(TopicId, conn);
        if (!reader.Read())
        {
            reader.Close();
            Prompt("\u93c8\u20ac\u93c2\u654d\u982a\u751f\u602a\u6fb6\u4f7a\u7b09\u93bf\u546d");
        }
        // Both values are read before the reader is closed, and the lock check runs afterwards.
        bool locked = (bool)reader["Locked"];
        BoardId = (int)reader["BoardId"];
        reader.Close();
        if (locked)
            Prompt("This topic is locked.");

        ValidateBoardById();

        if (board.Restrict.DisallowNewReply == true)
            if (user.IsAdmin == false)
                Prompt("\u93b5\u20ac\u93be\u589c\u6993\u9417\u6988\u7d30\u9359\u546d\u741b\u93bb\u30e7\u6882");

        if (user.BoardPermission.AllowNewReply == false)
            if (user.IsGuest)
                DalroNia.Kernel.Handlers.UtilityHandler.RequireLogin();

        CheckAction(user.BoardPermission.AllowNewReply);
        if (board.Restrict.RequireCreditForNewReply > user.Credit0)
            Prompt("\u93b5\u20ac\u93be\u589c\u6993\u9416\u626e\u5d01\u590b\u6ad2\u93b7\u62bd\u4e0d\u6d93\u5b2f\u7053\u93c8\u20ac\u6fb6\u5065" + board.Restrict.RequireCreditForNewReply.ToString() + "\u93c9\u3104\u65c0\u93bb\u30e7\u6882");
        msg.CheckHiddenInputToken();

        string[] fileKeys = HttpContext.Current.Request.Files.AllKeys;
        System.Web.HttpFileCollection files = HttpContext.Current.Request.Files;

        string Content = msg.Content;
        string attachs = "\u7459\u574a\u6897";

        for (int i = 0; i < fileKeys.Length; i++)
        {
            string fileKey = fileKeys[i];
            System.Web.HttpPostedFile file = files[fileKey];

            // Empty entries in the file collection are skipped.
            if (file != null)
            {
                Attach a = new Attach(file, conn);
                a.Save();
                string FieldId = fileKey.Replace("m_attach_", "");
                string MediaType = "\u7459\u785a\u7a54";
                if (a.AttachType == 1)
                    MediaType = "";
                Content = Regex.Replace(Content, "\u60d6" + MediaType + "\u7459\u574a\u6897\u9352\u5206\u7d70\u20ac\u937c?" + Regex.Escape(FieldId) + "(?:[^\u937c\u20ac\u8231]+?)\u7459\u574a\u6897\u9352\u5206\u7d70\u20ac" + MediaType + "\u935c?", "\u60d6" + MediaType + "\u7459\u574a\u6897\u9352\u5206\u7d70\u20ac\u93c8\u20ac" + a.AttachId + "\");\u20ac\u705e" + a.AttachName + " (" + DalroNia.Kernel.Handlers.UtilityHandler.ParseSize(a.AttachSize) + ")" + MediaType + "\u59aa?");
                attachs += "," + a.AttachId;
            }
        }

        Content = ProcessVote(Content);

        Article post = new Article(conn);
        // BoardId comes from the topic row rather than from the submitted form.
        post.BoardId = BoardId;
        post.TopicId = msg.TopicId;
        post.Author = user.Username;
        post.UID = user.UID;
        post.user = user;
        post.Title = msg.Title;

        post.Content = Content;
        post.AttachIds = attachs;
        post.VoteIds = voteIds;

        post.SaveAsNewReply();
        Prompt("\u93cb\u52eb\u7561\u934f\u72bb\u66d8\u935a\u5c7c\u59f8\u67de\u20ac\u637c\u59dd\u9353", null, "\u93c2\u6408\u7edd\u93be\u30e7\u66d8\u9366\u3088\u4f2519-" + post.TopicId + ".xhtml|\u93c2\u6408\u7edd\u93be\u30e7\u66d8\u9366\u3088\u4f257-" + post.BoardId, null, false);
    }

    private void LoadQuote()
    {
        // Only a numeric quote id is used. TopicId is in the same query, so the quoted reply must
        // belong to this topic.
        string quoteId = Get("quote");
        if (DalroNia.Provider.Text.IsNumeric(quoteId))
        {
            // The quote permission is checked before the reply is read.
            CheckAction(user.NormalPermission.AllowQuote);
            string sql = "select * from [<@'@>Reply] where id=" + quoteId + " and TopicId=" + TopicId;
            IDataReader reader = conn.ExecuteReader(sql);
            if (!reader.Read())
            {
                reader.Close();
                Prompt("The post to quote was not found.");
            }

            string quoted = reader["Body"].ToString();
            // Quote blocks, including any with an =value header, are removed case-insensitively so
            // that earlier quotes are not nested again.
            quoted = Regex.Replace(quoted, @"\[quote(?:=[^\]]*)?\][\s\S]*?\[/quote\]", "", RegexOptions.IgnoreCase);
            // HTML tags are stripped and the text trimmed, then cut to 200 characters.
            quoted = Regex.Replace(quoted, "<[^>]+>", "").Trim();
            quoted = DalroNia.Provider.Text.Left(quoted, 200, false);
            // The editor content becomes a single quote block headed by the author name and post
            // time, followed by a newline.
            msg.Content = "[quote=" + reader["AuthorName"].ToString() + " " + reader["IssueTime"].ToString() + "]" + quoted + "[/quote]\n";
            reader.Close();
        }
    }

    private void GetBoardTopic()
    {
        // Both ids are reset so that a missing or non-numeric value reads as 0.
        BoardId = TopicId = 0;

        string bId=Get("\u93c2\u7248\u57cc");
        string tId = Get("\u93c2\u6408\u7edd");

        if (bId != "")
            if (DalroNia.Provider.Text.IsNumeric(bId))
                BoardId = int.Parse(bId);
        if (tId != "")
            if (DalroNia.Provider.Text.IsNumeric(tId))
                TopicId = int.Parse(tId);

        // A request with neither id is rejected.
        if (BoardId == 0)
            if (TopicId == 0)
                Prompt("Invalid board or topic.");
    }

    private void ValidateBoardById()
    { 
        DataTable dt = DalroNia.Kernel.Handlers.UtilityHandler.GetBoardList(conn);
        // The board is matched by Id in the cached list; no match gives the not-found prompt.
        DataRow[] rows = dt.Select("Id=" + BoardId);
        if (rows.Length >= 1)
        {
            board = new EntityBoard(rows[0]);

            // Admins get a new BoardPermission and skip every remaining check, including access,
            // disabled board and login requirement.
            if (user.IsAdmin)
            {
                user.BoardPermission = new BoardPermission();
                return;
            }

            // The per-user permission is tried first, then the one for the group and credit. If
            // both are null, a board that is not Specified is refused; otherwise NormalPermission
            // applies.
            BoardPermission permission = DalroNia.Kernel.Handlers.UserHandler.GetBoardPermission(user.UID, board.Id, conn);
            if (permission == null)
                permission = DalroNia.Kernel.Handlers.UserHandler.GetBoardPermission(user.GroupId, user.Credit0, board.Id, conn);

            if (!board.Specified)
                if (permission == null)
                    Prompt("You have no permission for this board.");

            if (permission != null)
                user.BoardPermission = permission;
            else
                user.BoardPermission = user.NormalPermission;

            // Access is checked first, then whether the board is disabled, then whether it
            // requires login.
            CheckAction(user.BoardPermission.AllowAccess);
            if (board.Restrict.DisabledBoard)
                Prompt("\u8e47\u6e25\u2030\u56e9\u548f\u93c6\u520a\u7acc\u9354\u72bb\u73af\u93bb\u30e7\u6882");
            if (board.Restrict.RequireLogin)
                DalroNia.Kernel.Handlers.UtilityHandler.RequireLogin();
        }
        else
        { Prompt("\u93c8\u20ac\u93c2\u654d\u982a\u751f\u602a\u6fb6\u4f7a\u7b09\u93bf\u546d"); }
    }

    private string ProcessVote(string postContent)
    {
        // Each vote placeholder is replaced by the result of VoteFormat; group 1 captures the key
        // up to the first semicolon.
        return Regex.Replace(postContent, "\u60d6\u5a34?m_vote=(.+?);.+?;.+?;.*?\u5a34?", new MatchEvaluator(VoteFormat), RegexOptions.IgnoreCase | RegexOptions.Compiled);
    }

    private string VoteFormat(Match m)
    {
        string voteKey = m.Groups[1].Value;
        // The poll text comes from a hidden field named after the vote key, and a fixed literal is
        // removed before the text is split into lines.
        string VoteHidden = Post("m_votehidden_label" + voteKey);
        string voteText = VoteHidden.Replace("\u9359\u6708\u7b09\u7035\u7846\u8e47", "");
        string[] voteOptions = voteText.Split('\n');

        // String.Split returns at least one element even for an empty string, so this block runs
        // for every match.
        if (voteOptions.Length >= 1)
        {
            int maxCanVote = 0, voteExpired = 0;
            bool isMultiple = false;
            // A non-numeric value makes int.Parse throw inside the try; values not yet parsed keep
            // their defaults of 0 and false.
            try
            {
                maxCanVote = int.Parse(Post("m_max_label" + voteKey));
                voteExpired = int.Parse(Post("m_expired_label" + voteKey));
                isMultiple = Post("m_multiple_label" + voteKey) == "\u7035\u94bd";
            }
            catch
            { }

            // The items are SqlEncoded into a string literal, while the expiry and the multiple
            // flag are written as numbers.
            conn.ExecuteNonQuery("insert into [<@'@>Vote] (Items, Expirty, Multiable) values('" + DalroNia.Provider.Text.SqlEncode(VoteHidden) + "'," + voteExpired + "," + (isMultiple ? "1" : "0") + ")");
            // The new vote's id is read back as the highest id in the Vote table.
            int votesId = (int)conn.ExecuteScalar("select top 1 id from [<@'@>Vote] order by id desc");
            voteIds += "," + votesId;

            // The placeholder in the content becomes a [VOTE=id] tag that refers to the stored
            // vote.
            return "[VOTE=" + votesId + "]";
        }
        return "";
    }
}
