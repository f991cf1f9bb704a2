/*
 * Serves a forum topic page. A GET request validates the topic id, checks reading and purchase
 * rules, counts the view, resolves board permissions, loads one page of replies and, if allowed,
 * adds a quick-reply editor before output. Any other request is a reply submission: it checks the
 * editor token, rereads the topic's deleted and locked flags, applies the board's reply rules,
 * saves the reply and redirects to it. The fields _topic, _board, _pager and _editor carry state
 * between the steps. GetBoard must run before GetPager and BuildQuickReply, and GetPermission
 * needs _board to be set first.
 */
using System;
using System.Data;
using DalroNia.Kernel;
using static DalroNia.Kernel.DALFactory.DataAccess;
using DalroNia.Kernel.Entity;
using DalroNia.Kernel.Handlers;
using DalroNia.Provider;

/// <summary>
/// Derives from Main, whose members user, conn, Settings, Set, Prompt and Output are used
/// throughout the page.
/// </summary>
public class _Topic : Main {

    /// <summary>
    /// Only GetBoard sets this, from the topic row, so it is filled on GET requests only; GetPager,
    /// BuildReplies, CheckTopicAccess and BuildQuickReply all read it.
    /// </summary>
    Topic _topic;

    /// <summary>
    /// GetBoard sets this on GET and the reply branch sets it on POST, in both cases before
    /// GetPermission reads it.
    /// </summary>
    Board _board;

    /// <summary>
    /// Created in GetPager; BuildReplies reads its PreviousRecords to number floors, so it must be
    /// calculated first.
    /// </summary>
    Pager _pager;

    /// <summary>
    /// On GET it is built only when quick posting is allowed; on POST it is built from the
    /// submitted form and supplies the topic id, title, content, attachment ids and vote ids.
    /// </summary>
    Editor _editor;

    // 在此处放置用户代码以初始化页面
    private void Page_Load(object sender, EventArgs e) {
        // GET renders the topic; every other method is handled as a reply submission.
        if (IsGet) {
            user.VerifyStatus();
            Using("Topic");
            // GetBoard must come first: GetPager reads _topic.Replies and _topic.Id, and the
            // quick-reply check below reads _board.
            GetBoard();
            GetPager();
            bool quickPost;
            // Quick reply requires the style setting. With it on, a user with reply permission on
            // a board without the reply restriction gets it, and otherwise only admins do. For
            // example, with the setting on, AllowNewReply true and DisallowNewReply true, a
            // non-admin gets false.
            if (Settings.Style.EnabledQuickPost) {
                if (this.user.BoardPermission.AllowNewReply && !_board.Restrict.DisallowNewReply) {
                    quickPost = true;
                } else {
                    quickPost = this.user.IsAdmin;
                }
            } else {
                quickPost = false;
            }
            if (quickPost) {
                BuildQuickReply();
            }
            Set("ShowFloatUserInfo", Settings.Style.ShowFloatUserInfo);
            this.Output();
        } else {
            _editor = new Editor(TemplateName);
            // The hidden token is checked before any database work on the submitted reply.
            _editor.CheckHiddenInputToken();
            // Only the submitted topic id is taken from the form; the deleted and locked flags
            // come from the current topic row.
            IDataReader topicReader = DataService.GetTopicById(_editor.TopicId, this.conn);
            if (!topicReader.Read()) {
                topicReader.Close();
                this.Prompt("The topic does not exist.");
                return;
            }
            int topicBoardId = (int)topicReader["BoardId"];
            bool topicDeleted = (bool)topicReader["Deleted"];
            bool topicLocked = (bool)topicReader["Locked"];
            topicReader.Close();
            // Only admins may reply to a deleted topic, but a locked topic refuses replies from
            // everyone, admins included.
            if (!user.IsAdmin && topicDeleted) {
                this.Prompt("The topic has been deleted.");
                return;
            }
            if (topicLocked) {
                this.Prompt("This topic is locked.");
                return;
            }
            DataTable dt = UtilityHandler.GetBoardList(this.conn);
            // The board is found by the topic's own BoardId; an empty match falls through to the
            // "board does not exist" prompt.
            DataRow[] drs = dt.Select("Id=" + topicBoardId);
            UtilityHandler.GetModeratorList(this.conn);
            if (drs != null) {
                if (drs.Length > 0) {
                    this._board = new Board(drs[0]);
                    GetPermission();
                    // Guests without reply permission are sent to log in before CheckAction
                    // evaluates that same permission.
                    if (!this.user.BoardPermission.AllowNewReply && this.user.IsGuest) {
                        UtilityHandler.RequireLogin();
                    }
                    this.CheckAction(this.user.BoardPermission.AllowNewReply);
                    if (this._board.Restrict.DisallowNewReply && !this.user.IsAdmin) {
                        this.Prompt("This board does not allow new replies.");
                    }
                    // For example, a requirement of 50 with Credit0 at 30 shows the prompt with
                    // the number 50.
                    if (this._board.Restrict.RequireCreditForNewReply > this.user.Credit0) {
                        this.Prompt("You need at least " + this._board.Restrict.RequireCreditForNewReply.ToString() + " credits to reply in this board.");
                    }
                    // The board id is taken from the topic row and the author identity from the
                    // current user; the form supplies only the topic id, title, content,
                    // attachment ids and vote ids.
                    Article article = new Article(this.conn);
                    article.BoardId = topicBoardId;
                    article.TopicId = _editor.TopicId;
                    article.Author = this.user.Username;
                    article.UID = this.user.UID;
                    article.user = this.user;
                    article.Title = _editor.Title;
                    article.Content = _editor.Content;
                    article.AttachIds = _editor.AttachIds;
                    article.VoteIds = _editor.VoteIds;
                    article.SaveAsNewReply();
                    // The URL ends with "#" and the new ReplyId, for example Topic.aspx?id=12#345,
                    // so the page opens at the new reply.
                    Response.Redirect(string.Concat("Topic.aspx?id=", article.TopicId, "#", article.ReplyId));
                } else {
                    this.Prompt("The board does not exist.");
                }
            } else {
                this.Prompt("The board does not exist.");
            }
        }
    }

    /// <summary>
    /// Builds the pager and loads one page of replies joined with their authors' member data, then
    /// passes the pager HTML and the Reply objects to the template.
    /// </summary>
    private void GetPager() {
        string view = Get("view");
        _pager = new Pager();
        // The total is the reply count plus one; for example, 9 replies gives 10 items.
        _pager.Total = _topic.Replies + 1;
        bool OnlyAuthor = false;
        // view=author limits the listing to the topic author's replies; when GetTotal returns
        // false, the total is recounted from the Reply table for this topic and author.
        if (view == "author") {
            OnlyAuthor = true;
            _pager.SetItem("view", view);
            if (!_pager.GetTotal()) {
                _pager.Total = (int)conn.ExecuteScalar("SELECT COUNT(*) FROM [<@'@>Reply] WHERE TopicId = " + _topic.Id + " AND AuthorId = " + _topic.AuthorId);
            }
        }
        // Calculate is called only after Total and Per are set, and CurrentPage and
        // PreviousRecords are read only after it.
        _pager.Per = user.personal.ReplyPageSize;
        _pager.SetItem("ReplyID", _topic.Id);
        _pager.Calculate();
        Set("IsFloorPager", OnlyAuthor);
        Set("PagerComponent", _pager.ToString());

        // TOP limits the result to one page. Because of the inner join, replies whose AuthorId has
        // no Member row are not returned.
        string Query = string.Concat("SELECT TOP ", _pager.Per, @" [<@'@>Member].UID, [<@'@>Member].Username, [<@'@>Member].Sex, [<@'@>Member].Topics, [<@'@>Member].Replies,
                    [<@'@>Reply].Id, [<@'@>Reply].TopicId, [<@'@>Reply].Body, IssueTime, Tag,
                    [<@'@>Member].Email, [<@'@>Member].JoinTime, [<@'@>Member].LastTime, [<@'@>Reply].AttachIds, [<@'@>Reply].VoteIds, [<@'@>Reply].AuthorId,
                    [<@'@>Member].Online, [<@'@>Reply].Ip, [<@'@>Member].GroupId, [<@'@>Member].Avatar, [<@'@>Member].Credit0, [<@'@>Member].Credit1, [<@'@>Member].Credit2,
                    [<@'@>Member].Credit3, [<@'@>Member].Credit4, [<@'@>Member].Credit5, [<@'@>Member].Credit6, [<@'@>Member].Signature,
                    Elites, Logins, Deletes, Faded, Info, AWidth, AHeight, Visualization, VWidth, VHeight
                    FROM [<@'@>Member] INNER JOIN [<@'@>Reply] ON [<@'@>Member].UID=[<@'@>Reply].AuthorId");
        string[] SQL = new string[5];
        SQL[0] = Query;
        SQL[1] = " WHERE [<@'@>Reply].TopicId = ";
        SQL[2] = _topic.Id.ToString();
        SQL[3] = " AND [<@'@>Reply].Deleted = 0 ";
        SQL[4] = OnlyAuthor ? string.Concat(" AND [<@'@>Reply].AuthorId = ", _topic.AuthorId) : "";
        Query = string.Concat(SQL);
        // Later pages skip rows by id: only replies whose Id is greater than the largest Id among
        // the first PreviousRecords matching replies are kept. For example, with PreviousRecords
        // at 20, only ids above the 20th matching reply's id remain.
        if (_pager.CurrentPage > 1) {
            string[] paged = new string[8];
            paged[0] = Query;
            paged[1] = " AND [<@'@>Reply].Id > (SELECT MAX(Id) FROM (SELECT TOP ";
            paged[2] = _pager.PreviousRecords.ToString();
            paged[3] = " Id FROM [<@'@>Reply] WHERE TopicId = ";
            paged[4] = _topic.Id.ToString();
            paged[5] = " AND Deleted = 0 ";
            paged[6] = OnlyAuthor ? " AND AuthorId = " + _topic.AuthorId.ToString() : "";
            paged[7] = " ORDER BY Id ASC) AS p)";
            Query = string.Concat(paged);
        }
        // Ascending Id order matches the order of the skip subquery, so floors follow Id order.
        Query += " ORDER BY [<@'@>Reply].Id ASC";
        DataTable dt = conn.ExecuteQuery(Query);
        Set("CVUserTable", BuildReplies(dt.Select()));
    }

    /// <summary>
    /// Floor numbers continue across pages as PreviousRecords + i + 1; with PreviousRecords at 20,
    /// the first row on the page is floor 21.
    /// </summary>
    private Reply[] BuildReplies(DataRow[] drs) {
        Reply[] replys = new Reply[drs.Length];
        for (int i = 0; i < replys.Length; ++i) {
            replys[i] = new Reply(drs[i], _board.Id, _topic.AuthorId, conn);
            replys[i].Floor = _pager.PreviousRecords + i + 1;
        }
        return replys;
    }

    /// <summary>
    /// Loads the topic named by the id query value and checks access to it. It then records the
    /// user's location, resolves the board, counts the view, applies permissions and adds the two
    /// navigation steps.
    /// </summary>
    private void GetBoard() {
        string id = Fetch.Get("id");
        // A non-numeric id is rejected before int.Parse sees it.
        if (!Text.IsNumeric(id)) {
            this.Prompt("Invalid parameter.");
            return;
        }
        IDataReader IDR = DataService.GetTopicById(int.Parse(id), conn);
        if (!IDR.Read()) {
            IDR.Close();
            this.Prompt("The topic does not exist.");
            return;
        }
        // Deleted topics are shown to admins only.
        if (!user.IsAdmin && (bool)IDR["Deleted"]) {
            this.Prompt("The topic has been deleted.");
            return;
        }
        _topic = new Topic(this.user, conn);
        _topic.BoardId = (int)IDR["BoardId"];
        _topic.Id = (int)IDR["Id"];
        _topic.Replies = (int)IDR["Replies"];
        _topic.Title = IDR["Title"].ToString();
        _topic.Require = (int)IDR["Require"];
        _topic.Price = (int)IDR["Price"];
        _topic.AuthorId = (int)IDR["AuthorId"];
        _topic.AuthorName = IDR["AuthorName"].ToString();
        _topic.Locked = (bool)IDR["Locked"];
        _topic.Elited = (bool)IDR["Elited"];
        IDR.Close();
        // Runs once _topic holds Require, Price, AuthorId and AuthorName, which it reads.
        CheckTopicAccess();
        Set("Topic", _topic);
        string[] statusLink = new string[5];
        statusLink[0] = "<a href=\"";
        statusLink[1] = Url("Topic.aspx?id=" + _topic.Id);
        statusLink[2] = "\">";
        // The title goes through Text.Left with 36 for the status link and with 56 for the
        // navigation step below.
        statusLink[3] = Text.Left(_topic.Title, 36);
        statusLink[4] = "</a>";
        OnlineHandler.TraceUserStatus(user, string.Concat(statusLink), _topic.BoardId, conn);
        DataRow[] drs = UtilityHandler.GetBoardList(conn).Select("Id=" + _topic.BoardId);
        if (drs.Length < 1) {
            this.Prompt("The board does not exist.");
            return;
        }
        // The view counter is incremented only after the board row has been found.
        conn.ExecuteNonQuery("UPDATE [<@'@>Topic] SET Views = Views + 1 WHERE Id = " + _topic.Id);
        _board = new Board(drs[0]);
        GetPermission();
        AddStep(_board.BoardName, "Board.aspx?boardid=" + _board.Id);
        AddStep(Text.Left(_topic.Title, 56), "Topic.aspx?id=" + _topic.Id);
    }

    /// <summary>
    /// Applies the topic's reading requirement, checked against Credit0, and its price, paid in
    /// Credit1; admins and the topic's author skip both. A purchase counts as made when a
    /// Transaction row exists for this buyer and topic with Item 1.
    /// </summary>
    private void CheckTopicAccess() {
        if (user.IsAdmin) return;
        if (user.UID == _topic.AuthorId) return;

        string credit0Name = Credits["Credit0"].Name;
        string credit0Unit = Credits["Credit0"].Unit;
        string credit1Name = Credits["Credit1"].Name;
        string credit1Unit = Credits["Credit1"].Unit;

        // A Require of 0 or below sets no requirement. For example, Require 100 with Credit0 at 40
        // prompts with both numbers and the Credit0 name and unit.
        if (_topic.Require > 0 && user.Credit0 < _topic.Require) {
            string[] message = new string[12];
            message[0] = "Reading this topic requires ";
            message[1] = credit0Name;
            message[2] = " ";
            message[3] = _topic.Require.ToString();
            message[4] = " ";
            message[5] = credit0Unit;
            message[6] = ", but your ";
            message[7] = credit0Name;
            message[8] = " is only ";
            message[9] = user.Credit0.ToString();
            message[10] = " ";
            message[11] = credit0Unit;
            Prompt(string.Concat(message));
        }

        // Topics with a Price of 0 or below need no purchase.
        if (_topic.Price <= 0) return;

        int bought = (int)conn.ExecuteScalar(string.Concat("SELECT COUNT(*) FROM [<@'@>Transaction] WHERE BuyerId = ", user.UID, " AND ItemId = ", _topic.Id, " AND Item = ", 1));
        // A buyer who already has a matching transaction row reads the topic without paying again.
        if (bought != 0) return;

        if (user.Credit1 < _topic.Price) {
            string[] message = new string[12];
            message[0] = "Buying this topic costs ";
            message[1] = credit1Name;
            message[2] = " ";
            message[3] = _topic.Price.ToString();
            message[4] = " ";
            message[5] = credit1Unit;
            message[6] = ", but your ";
            message[7] = credit1Name;
            message[8] = " is only ";
            message[9] = user.Credit1.ToString();
            message[10] = " ";
            message[11] = credit1Unit;
            Prompt(string.Concat(message));
        }

        // The session flag is set only when the confirmation below is shown, so a buy request
        // counts only after that prompt and only while Fetch.Referrer occurs inside
        // Fetch.CurrentUrl.
        bool isByPeople = Session["isThePoster"] != null;
        if (Fetch.CurrentUrl.IndexOf(Fetch.Referrer) == -1) {
            isByPeople = false;
        }

        // The purchase also requires isBuy to equal the user's BuyTopic token. The flag is cleared
        // first so the confirmation cannot be reused. The author receives the price minus tax and
        // the buyer pays the full price; for example, Price 50 with tax 5 gives the author 45 and
        // takes 50 from the buyer.
        if (Get("isBuy") == UserHandler.OperationToken(user, "BuyTopic") && isByPeople) {
            Session["isThePoster"] = null;
            int _tax = TransactionHandler.GetTax(TradeItem.Topic, _topic.Price);
            conn.ExecuteNonQuery("UPDATE [<@'@>Member] SET Credit1 = Credit1 + " + (_topic.Price - _tax) + " WHERE UID = " + _topic.AuthorId);
            conn.ExecuteNonQuery("UPDATE [<@'@>Member] SET Credit1 = Credit1 - " + _topic.Price + " WHERE UID = " + user.UID);
            string[] description = new string[5];
            description[0] = "Bought topic <a href=\"Topic.aspx?id=";
            description[1] = _topic.Id.ToString();
            description[2] = "\">";
            description[3] = Text.Left(_topic.Title, 36, true);
            description[4] = "</a>";
            TransactionHandler.Record(TradeItem.Topic, _topic.Id, string.Concat(description), user.Username, user.UID, _topic.AuthorName, _topic.AuthorId, _topic.Price, _tax, conn);
            // After the database updates, the current user object is adjusted with the negative
            // price as the second argument.
            user.CalculateCredits(0, -_topic.Price);
            return;
        }

        // Otherwise the flag is set and the prompt offers a link back to this topic carrying the
        // BuyTopic token; following it reenters this method with isBuy set.
        Session["isThePoster"] = true;
        string[] buyConfirm = new string[13];
        buyConfirm[0] = "This topic costs ";
        buyConfirm[1] = _topic.Price.ToString();
        buyConfirm[2] = " ";
        buyConfirm[3] = credit1Unit;
        buyConfirm[4] = credit1Name;
        buyConfirm[5] = ". Buying it takes ";
        buyConfirm[6] = _topic.Price.ToString();
        buyConfirm[7] = " ";
        buyConfirm[8] = credit1Unit;
        buyConfirm[9] = credit1Name;
        buyConfirm[10] = " from your account and pays them to <a href=\"";
        buyConfirm[11] = Url("info.profile.aspx?id=" + _topic.AuthorId);
        buyConfirm[12] = "\">the author</a>. Do you want to continue?";
        Prompt(string.Concat(buyConfirm), null, string.Concat("购买此主题,Topic.aspx?id=", _topic.Id.ToString(), "&isBuy=", UserHandler.OperationToken(user, "BuyTopic")), null, true);
    }

    private void GetPermission() {
        // Admins get a new BoardPermission and return early, so the disabled-board and login
        // checks below never apply to them.
        if (user.IsAdmin) {
            user.BoardPermission = new BoardPermission();
            return;
        }

        // Others use the per-user board permission, then the group-and-credit permission, then
        // NormalPermission when both are null.
        BoardPermission BP = DalroNia.Kernel.Handlers.UserHandler.GetBoardPermission(user.UID, _board.Id, conn);
        if (BP == null) {
            BP = DalroNia.Kernel.Handlers.UserHandler.GetBoardPermission(user.GroupId, user.Credit0, _board.Id, conn);
        }
        // A missing permission raises the error prompt only on boards that are not Specified.
        if (!_board.Specified && BP == null) this.Prompt("An error occurred while reading the board permissions.");
        if (BP == null) {
            user.BoardPermission = user.NormalPermission;
        } else {
            user.BoardPermission = BP;
        }
        this.CheckAction(user.BoardPermission.AllowAccess);

        if ((_board.Restrict.DisabledBoard)) this.Prompt("This board is disabled.");
        if ((_board.Restrict.RequireLogin))
            DalroNia.Kernel.Handlers.UtilityHandler.RequireLogin();
    }

    /// <summary>
    /// Prepares a reply-mode editor with the current user's identity and the topic title, whose
    /// quickPost attribute holds this topic's URL; a post to that URL is handled by the reply
    /// branch of Page_Load.
    /// </summary>
    private void BuildQuickReply() {
        _editor = new Editor(TemplateName);
        _editor.TopicId = _topic.Id;
        _editor.BoardId = _topic.BoardId;
        _editor.Mode = "Reply";
        _editor.Username = user.Username;
        _editor.UID = user.UID;
        _editor.Title = _topic.Title;
        _editor.Caption = "Quick Reply";
        // The editor gets the user's NormalPermission, not the board-specific BoardPermission.
        _editor.Permission = user.NormalPermission;
        _editor.st.SetAttribute("quickPost", Url("Topic.aspx?id=" + _topic.Id));
        Set("Editor", _editor.ToString());
    }

    protected override void OnInit(EventArgs e) {
        //
        // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
        //
        InitializeComponent();
        // InitializeComponent attaches Page_Load to Load before the base OnInit runs.
        base.OnInit(e);
    }

    /// <summary>
    /// 设计器支持所需的方法 - 不要使用代码编辑器修改
    /// 此方法的内容。
    /// </summary>
    private void InitializeComponent() {
        this.Load += new System.EventHandler(this.Page_Load);
    }
}
