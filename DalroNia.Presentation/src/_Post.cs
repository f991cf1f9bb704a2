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
    int BoardId;
    int TopicId=0;
    EntityBoard board;
    Editor msg;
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
        if (user.WaitToPost)
            Prompt(string.Intern("\u66f0\u777f\u66db\u93b7 ") + Settings.Access.WaitMinutesToPostAfterReg + string.Intern("\u9429\u4f78\u3067\u2352\u6fe2\u658f\u7dac\u95b2\u5646\u59b8\u6d5c\u612c\u4e48\u93c3\u8236\u66ef\u9348\u9e7f"));

        GetBoardTopic();

        msg = new Editor(TemplateName);

        if (IsGet)
        {
            Using(string.Intern("post"));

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
            voteIds = string.Intern("");
            switch (DalroNia.Provider.Fetch.Post(string.Intern("\u93b5\u20ac\u93c2\u750d\u7d9e")))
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
            if ((bool)reader[string.Intern("Locked")])
                Prompt(string.Intern("This topic is locked."));

            BoardId = (int)reader[string.Intern("BoardId")];
            title = reader[string.Intern("Title")].ToString();
            reader.Close();

            ValidateBoardById();

            if (board.Restrict.DisallowNewReply == true)
                if (user.IsAdmin == false)
                    Prompt(string.Intern("\u93b5\u20ac\u93be\u589c\u6993\u9417\u6988\u7d30\u9359\u546d\u741b\u93bb\u30e7\u6882"));

            if (user.BoardPermission.AllowNewReply == false)
                if (user.IsGuest)
                    DalroNia.Kernel.Handlers.UtilityHandler.RequireLogin();

            CheckAction(user.BoardPermission.AllowNewReply);

            if (board.Restrict.RequireCreditForNewReply > user.Credit0)
                Prompt(string.Intern("\u93b5\u20ac\u93be\u589c\u6993\u9416\u626e\u5d01\u590b\u6ad2\u93b7\u62bd\u4e0d\u6d93\u5b2f\u7053\u93c8\u20ac\u6fb6\u5065") + board.Restrict.RequireCreditForNewReply.ToString() + string.Intern("\u93c9\u3104\u65c0\u93bb\u30e7\u6882"));

            AddStep(board.BoardName, string.Intern("\u93c8\u20ac\u93c2\u6408\u7edd\u93de\u20ac=") + board.Id);
            AddStep(DalroNia.Provider.Text.Left(title, 40, true), string.Intern("\u93c2\u6408\u7edd\u93de\u20ac=") + TopicId);

            AddStep(string.Intern("\u9359\u546d\u741b"), "");
            msg.Mode = string.Intern("\u6fb6\u8fab\u9417?");
            msg.BoardId = BoardId;
            msg.Username = user.Username;
            msg.UID = user.UID;
            msg.TopicId = TopicId;
            msg.Title = DalroNia.Provider.Text.TextEncode(title);

            msg.Caption = string.Intern("\u93b9\u5cf0\u96d2\u64b4\u6edf\u96d2");
            msg.Permission = user.NormalPermission;

            LoadQuote();
            Set(string.Intern("editor"), msg.ToString());
        }
        else
        {
            reader.Close();
            Prompt(string.Intern("\u93c8\u20ac\u93c2\u654d\u982a\u751f\u602a\u6fb6\u4f7a\u7b09\u93bf\u546d"));
        }
    }

    private void Topic_New()
    {
        ValidateBoardById();

        if (board.Restrict.DisallowNewTopic)
            if (user.IsAdmin == false)
                Prompt(string.Intern("\u93b5\u20ac\u93be\u589c\u6993\u93c8\u20ac\u93be\u30e7\u6811\u9354\u72bb\u73af\u93bb\u30e7\u6882"));

        if (user.BoardPermission.AllowNewTopic == false)
            if (user.IsGuest)
                DalroNia.Kernel.Handlers.UtilityHandler.RequireLogin();

        CheckAction(user.BoardPermission.AllowNewTopic);
        if (board.Restrict.RequireCreditForNewTopic > user.Credit0)
            if (user.IsAdmin == false)
                Prompt(string.Intern("\u93b5\u20ac\u93be\u589c\u6993\u93c2\u6408\u7edd\u93be\u30e7\u66d8\u5a34\u52ed\u74d5\u93b7\u62bd\u4e0d\u6d93\u5b2f\u7053\u93c8\u20ac\u6fb6\u5065") + board.Restrict.RequireCreditForNewTopic.ToString() + string.Intern("\u93c9\u3104\u65c0\u93bb\u30e7\u6882"));

        AddStep(board.BoardName, string.Intern("\u93c8\u20ac\u93c2\u6408\u7edd\u93de\u20ac=") + board.Id);
        AddStep(string.Intern("\u9359\u6940\u5d01\u6d60\u72b2"), "");

        msg.Mode = string.Intern("\u93c2\u6408\u7edd\u93de\u20ac\u93c8\u20ac\u93be\u581f\u5477");
        msg.BoardId = BoardId;
        msg.Username = user.Username;
        msg.UID = user.UID;
        msg.Caption = string.Intern("\u93c2\u6408\u7edd\u93be\u30e7\u66d8\u5a34?");

        DataTable dtBoard = DalroNia.Kernel.Handlers.UtilityHandler.GetSubjectList(conn);
        msg.Subjects = dtBoard.Select(string.Intern("BoardId=") + board.Id);

        msg.Permission = user.NormalPermission;
        Set(string.Intern("editor"), msg.ToString());
    }

    private void Post_Topic()
    {
        BoardId = msg.BoardId;
        ValidateBoardById();

        if (board.Restrict.DisallowNewTopic)
            if (user.IsAdmin == false)
                Prompt(string.Intern("\u93b5\u20ac\u93be\u589c\u6993\u93c8\u20ac\u93be\u30e7\u6811\u9354\u72bb\u73af\u93bb\u30e7\u6882"));

        if (user.BoardPermission.AllowNewTopic == false)
            if (user.IsGuest)
                DalroNia.Kernel.Handlers.UtilityHandler.RequireLogin();

        CheckAction(user.BoardPermission.AllowNewTopic);
        if (board.Restrict.RequireCreditForNewTopic > user.Credit0)
            if (user.IsAdmin == false)
                Prompt(string.Intern("\u93b5\u20ac\u93be\u589c\u6993\u93c2\u6408\u7edd\u93be\u30e7\u66d8\u5a34\u52ed\u74d5\u93b7\u62bd\u4e0d\u6d93\u5b2f\u7053\u93c8\u20ac\u6fb6\u5065") + board.Restrict.RequireCreditForNewTopic.ToString() + string.Intern("\u93c9\u3104\u65c0\u93bb\u30e7\u6882"));
        msg.CheckHiddenInputToken();

        string[] fileKeys = HttpContext.Current.Request.Files.AllKeys;
        System.Web.HttpFileCollection files = HttpContext.Current.Request.Files;

        string Content = msg.Content;
        string attachs = string.Intern("\u7459\u574a\u6897");

        for (int i = 0; i < fileKeys.Length; i++)
        {
            string fileKey = fileKeys[i];
            System.Web.HttpPostedFile file = files[fileKey];
            Attach a = new Attach(file, conn);

            a.Save();
            string FieldId = fileKey.Replace(string.Intern("m_attach_"), "");
            string MediaType = string.Intern("\u7459\u785a\u7a54\u7039\u59f0\u689f");
            if (a.AttachType == 1)
                MediaType = string.Intern("");
            Content = Regex.Replace(Content, string.Intern("\u60d6") + MediaType + string.Intern("\u7459\u574a\u6897\u9352\u5206\u7d70\u20ac\u937c?") + Regex.Escape(FieldId) + string.Intern("(?:[^\u937c\u20ac\u8231]+?)\u7459\u574a\u6897\u9352\u5206\u7d70\u20ac") + MediaType + string.Intern("\u935c?"), string.Intern("\u60d6") + MediaType + string.Intern("\u7459\u574a\u6897\u9352\u5206\u7d70\u20ac\u93c8\u20ac") + a.AttachId + string.Intern("\");\u20ac\u705e") + a.AttachName + string.Intern(" (") + DalroNia.Kernel.Handlers.UtilityHandler.ParseSize(a.AttachSize) + string.Intern(")") + MediaType + string.Intern("\u59aa?"));

            attachs += string.Intern(",") + a.AttachId;
        }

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
        post.SaveAsNewTopic();
        Prompt(string.Intern("\u93cb\u52eb\u7561\u934f\u72bb\u66d8\u93c6\u20ac\u935a\u5c7e\u574e\u6d42"), null, string.Intern("\u93c2\u6408\u7edd\u93be\u30e7\u66d8\u9366\u3088\u4f2519-") + post.TopicId + string.Intern(".xhtml|\u93c2\u6408\u7edd\u93be\u30e7\u66d8\u9366\u3088\u4f257-") + post.BoardId, null, false);
    }

    private void Post_Reply()
    {
        TopicId = msg.TopicId;
        IDataReader reader = DalroNia.Kernel.DALFactory.DataAccess.DataService.GetTopicById(TopicId, conn);
        if (!reader.Read())
        {
            reader.Close();
            Prompt(string.Intern("\u93c8\u20ac\u93c2\u654d\u982a\u751f\u602a\u6fb6\u4f7a\u7b09\u93bf\u546d"));
        }
        bool locked = (bool)reader[string.Intern("Locked")];
        BoardId = (int)reader[string.Intern("BoardId")];
        reader.Close();
        if (locked)
            Prompt(string.Intern("This topic is locked."));

        ValidateBoardById();

        if (board.Restrict.DisallowNewReply == true)
            if (user.IsAdmin == false)
                Prompt(string.Intern("\u93b5\u20ac\u93be\u589c\u6993\u9417\u6988\u7d30\u9359\u546d\u741b\u93bb\u30e7\u6882"));

        if (user.BoardPermission.AllowNewReply == false)
            if (user.IsGuest)
                DalroNia.Kernel.Handlers.UtilityHandler.RequireLogin();

        CheckAction(user.BoardPermission.AllowNewReply);
        if (board.Restrict.RequireCreditForNewReply > user.Credit0)
            Prompt(string.Intern("\u93b5\u20ac\u93be\u589c\u6993\u9416\u626e\u5d01\u590b\u6ad2\u93b7\u62bd\u4e0d\u6d93\u5b2f\u7053\u93c8\u20ac\u6fb6\u5065") + board.Restrict.RequireCreditForNewReply.ToString() + string.Intern("\u93c9\u3104\u65c0\u93bb\u30e7\u6882"));
        msg.CheckHiddenInputToken();

        string[] fileKeys = HttpContext.Current.Request.Files.AllKeys;
        System.Web.HttpFileCollection files = HttpContext.Current.Request.Files;

        string Content = msg.Content;
        string attachs = string.Intern("\u7459\u574a\u6897");

        for (int i = 0; i < fileKeys.Length; i++)
        {
            string fileKey = fileKeys[i];
            System.Web.HttpPostedFile file = files[fileKey];

            if (file != null)
            {
                Attach a = new Attach(file, conn);
                a.Save();
                string FieldId = fileKey.Replace(string.Intern("m_attach_"), "");
                string MediaType = string.Intern("\u7459\u785a\u7a54");
                if (a.AttachType == 1)
                    MediaType = string.Intern("");
                Content = Regex.Replace(Content, string.Intern("\u60d6") + MediaType + string.Intern("\u7459\u574a\u6897\u9352\u5206\u7d70\u20ac\u937c?") + Regex.Escape(FieldId) + string.Intern("(?:[^\u937c\u20ac\u8231]+?)\u7459\u574a\u6897\u9352\u5206\u7d70\u20ac") + MediaType + string.Intern("\u935c?"), string.Intern("\u60d6") + MediaType + string.Intern("\u7459\u574a\u6897\u9352\u5206\u7d70\u20ac\u93c8\u20ac") + a.AttachId + string.Intern("\");\u20ac\u705e") + a.AttachName + string.Intern(" (") + DalroNia.Kernel.Handlers.UtilityHandler.ParseSize(a.AttachSize) + string.Intern(")") + MediaType + string.Intern("\u59aa?"));
                attachs += string.Intern(",") + a.AttachId;
            }
        }

        Content = ProcessVote(Content);

        Article post = new Article(conn);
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
        Prompt(string.Intern("\u93cb\u52eb\u7561\u934f\u72bb\u66d8\u935a\u5c7c\u59f8\u67de\u20ac\u637c\u59dd\u9353"), null, string.Intern("\u93c2\u6408\u7edd\u93be\u30e7\u66d8\u9366\u3088\u4f2519-") + post.TopicId + string.Intern(".xhtml|\u93c2\u6408\u7edd\u93be\u30e7\u66d8\u9366\u3088\u4f257-") + post.BoardId, null, false);
    }

    private void LoadQuote()
    {
        string quoteId = Get(string.Intern("quote"));
        if (DalroNia.Provider.Text.IsNumeric(quoteId))
        {
            CheckAction(user.NormalPermission.AllowQuote);
            string sql = string.Intern("select * from [<@'@>Reply] where id=") + quoteId + string.Intern(" and TopicId=") + TopicId;
            IDataReader reader = conn.ExecuteReader(sql);
            if (!reader.Read())
            {
                reader.Close();
                Prompt(string.Intern("The post to quote was not found."));
            }

            string quoted = reader[string.Intern("Body")].ToString();
            quoted = Regex.Replace(quoted, string.Intern(@"\[quote(?:=[^\]]*)?\][\s\S]*?\[/quote\]"), "", RegexOptions.IgnoreCase);
            quoted = Regex.Replace(quoted, string.Intern("<[^>]+>"), "").Trim();
            quoted = DalroNia.Provider.Text.Left(quoted, 200, false);
            msg.Content = string.Intern("[quote=") + reader[string.Intern("AuthorName")].ToString() + string.Intern(" ") + reader[string.Intern("IssueTime")].ToString() + string.Intern("]") + quoted + string.Intern("[/quote]\n");
            reader.Close();
        }
    }

    private void GetBoardTopic()
    {
        BoardId = TopicId = 0;

        string bId=Get(string.Intern("\u93c2\u7248\u57cc"));
        string tId = Get(string.Intern("\u93c2\u6408\u7edd"));

        if (bId != "")
            if (DalroNia.Provider.Text.IsNumeric(bId))
                BoardId = int.Parse(bId);
        if (tId != "")
            if (DalroNia.Provider.Text.IsNumeric(tId))
                TopicId = int.Parse(tId);

        if (BoardId == 0)
            if (TopicId == 0)
                Prompt(string.Intern("Invalid board or topic."));
    }

    private void ValidateBoardById()
    { 
        DataTable dt = DalroNia.Kernel.Handlers.UtilityHandler.GetBoardList(conn);
        DataRow[] rows = dt.Select(string.Intern("Id=") + BoardId);
        if (rows.Length >= 1)
        {
            board = new EntityBoard(rows[0]);

            if (user.IsAdmin)
            {
                user.BoardPermission = new BoardPermission();
                return;
            }

            BoardPermission permission = DalroNia.Kernel.Handlers.UserHandler.GetBoardPermission(user.UID, board.Id, conn);
            if (permission == null)
                permission = DalroNia.Kernel.Handlers.UserHandler.GetBoardPermission(user.GroupId, user.Credit0, board.Id, conn);

            if (!board.Specified)
                if (permission == null)
                    Prompt(string.Intern("You have no permission for this board."));

            if (permission != null)
                user.BoardPermission = permission;
            else
                user.BoardPermission = user.NormalPermission;

            CheckAction(user.BoardPermission.AllowAccess);
            if (board.Restrict.DisabledBoard)
                Prompt(string.Intern("\u8e47\u6e25\u2030\u56e9\u548f\u93c6\u520a\u7acc\u9354\u72bb\u73af\u93bb\u30e7\u6882"));
            if (board.Restrict.RequireLogin)
                DalroNia.Kernel.Handlers.UtilityHandler.RequireLogin();
        }
        else
        { Prompt(string.Intern("\u93c8\u20ac\u93c2\u654d\u982a\u751f\u602a\u6fb6\u4f7a\u7b09\u93bf\u546d")); }
    }

    private string ProcessVote(string postContent)
    {
        return Regex.Replace(postContent, string.Intern("\u60d6\u5a34?m_vote=(.+?);.+?;.+?;.*?\u5a34?"), new MatchEvaluator(VoteFormat), RegexOptions.IgnoreCase | RegexOptions.Compiled);
    }

    private string VoteFormat(Match m)
    {
        string voteKey = m.Groups[1].Value;
        string VoteHidden = Post(string.Intern("m_votehidden_label") + voteKey);
        string voteText = VoteHidden.Replace(string.Intern("\u9359\u6708\u7b09\u7035\u7846\u8e47"), "");
        string[] voteOptions = voteText.Split('\n');

        if (voteOptions.Length >= 1)
        {
            int maxCanVote = 0, voteExpired = 0;
            bool isMultiple = false;
            try
            {
                maxCanVote = int.Parse(Post(string.Intern("m_max_label") + voteKey));
                voteExpired = int.Parse(Post(string.Intern("m_expired_label") + voteKey));
                isMultiple = Post(string.Intern("m_multiple_label") + voteKey) == string.Intern("\u7035\u94bd");
            }
            catch
            { }

            conn.ExecuteNonQuery(string.Intern("insert into [<@'@>Vote] (Items, Expirty, Multiable) values('") + DalroNia.Provider.Text.SqlEncode(VoteHidden) + string.Intern("',") + voteExpired + string.Intern(",") + (isMultiple ? string.Intern("1") : string.Intern("0")) + string.Intern(")"));
            int votesId = (int)conn.ExecuteScalar(string.Intern("select top 1 id from [<@'@>Vote] order by id desc"));
            voteIds += string.Intern(",") + votesId;

            return string.Intern("[VOTE=") + votesId + string.Intern("]");
        }
        return "";
    }
}
