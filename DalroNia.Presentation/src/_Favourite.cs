/// <summary>
/// Serves the logged-in user's favourites page. A POST deletes the checked favourites that belong
/// to this user and redirects back. A GET picks one of three lists from the "type" query value,
/// pages through the user's favourites of that item kind, and hands the rows to the template. Each
/// list method sets the pager's Total from a COUNT, lets the pager calculate, then builds a TOP
/// query that skips earlier pages with a NOT IN subquery using the same filter and newest-first
/// order. OnInit demands a login before Page_Load is wired, so user.UID is available throughout.
/// </summary>
public class _Favourite : DalroNia.Kernel.Main
{
    /// <summary>
    /// Shared between the list methods and Page_Load: the list method sets Total and calls
    /// Calculate, then Page_Load adds the type parameter and renders the pager into the template.
    /// </summary>
    private DalroNia.Provider.Pager pager = null;
    /// <summary>
    /// Selects the list to show: 0 for topics, 1 for boards, 2 for attachments, read from the query
    /// string in Page_Load.
    /// </summary>
    private int type = 0;

    public _Favourite()
    {
        pager = new DalroNia.Provider.Pager();
    }

    private void Page_Load(object sender, System.EventArgs e)
    {
        // A post carries the delete form; any other request renders one of the lists.
        if (IsPost)
        {
            string sel = Post("sel");

            if (sel != "")
            {
                // The selection is spliced into the SQL only after IsNumericList accepts it, e.g.
                // "3,7,12". The UID condition limits the delete to the current user's own rows,
                // and an empty selection deletes nothing.
                if (DalroNia.Provider.Text.IsNumericList(sel))
                {
                    this.conn.ExecuteNonQuery("DELETE FROM [<@'@>Favourite] WHERE [ID] IN (" + sel + ") AND [UID]=" + this.user.UID.ToString());
                }
            }

            // The connection is closed first because Redirect(url) ends the request, so no code
            // after it runs.
            conn.Close();
            // Removes a sel parameter from the referring URL, e.g. "Default.aspx?type=1&sel=5"
            // becomes "Default.aspx?type=1", so the user returns to the same list.
            this.Response.Redirect(System.Text.RegularExpressions.Regex.Replace(DalroNia.Provider.Fetch.Referrer, @"(&|\?)(sel\=\d*)", ""));
        }
        else
        {
            // Records this page as the user's current activity before anything is rendered.
            DalroNia.Kernel.Handlers.OnlineHandler.TraceUserStatus(this.user, "收藏夹", -1, this.conn);

            this.AddStep(this.GetText("position"), this.GetText("favourite"));
            this.AddStep(this.GetText("folder"), this.GetText("inform"));
            this.Using("favouritejs");
            string t = this.Get("type");

            // Any other value, including an empty one, falls back to the topics list, so the
            // int.Parse below cannot throw.
            if (t != "0" && t != "1" && t != "2") t = "0";

            type = int.Parse(t);

            switch (type)
            {
                case 0: ManageTopics(); break;
                case 1: ManageBoards(); break;
                case 2: ManageAttachs(); break;
                default: ManageTopics(); break;
            }

            // Carries type into the pager's links so that paging stays on the same list.
            this.pager.SetItem("type", type.ToString());
            this.Set("pager", this.pager.ToString());
            this.Output();
        }
    }

    private void ManageTopics()
    {
        // Item=1 selects topic favourites. ManageBoards uses 2 and ManageAttachs uses 0 on the
        // same table.
        string where = " WHERE f.[Item]=1 AND f.[UID]=" + this.user.UID.ToString();
        string Sql = "";

        // Total must be set before Calculate; the Per, CurrentPage and PreviousRecords values read
        // below come from the pager after that call.
        this.pager.Total = (int)this.conn.ExecuteScalar("SELECT COUNT(f.[Id]) FROM [<@'@>Favourite] AS f" + where);
        this.pager.Calculate();

        // The LEFT JOIN keeps a favourite even when its topic row no longer exists; the topic
        // columns are then null.
        Sql = "SELECT TOP " + this.pager.Per.ToString() + " f.[Id],f.[AddTime],f.[ItemId] AS TopicID,t.[Title],t.[AuthorId] AS AuthorID,t.[AuthorName],t.[Replies],t.[Views],t.[LastReplyUID] AS LastReplyUserID,t.[LastReplyAuthor],t.[LastReplyTime] FROM [<@'@>Favourite] AS f LEFT JOIN [<@'@>Topic] AS t ON t.[Id]=f.[ItemId]" + where;

        // Page 1 needs no skip. On later pages the PreviousRecords newest ids are excluded, e.g.
        // with PreviousRecords at 40 the 40 newest are left out and TOP Per takes the next ones.
        if (this.pager.CurrentPage > 1)
        {
            Sql = string.Concat(Sql, " AND f.[Id] NOT IN (SELECT TOP ", this.pager.PreviousRecords.ToString(), " f.[Id] FROM [<@'@>Favourite] AS f", where, " ORDER BY f.[Id] DESC)");
        }

        Sql += " ORDER BY f.[Id] DESC";

        System.Data.DataTable table = this.conn.ExecuteQuery(Sql);
        // Each result row becomes a CollectedTopic in the query's newest-first order.
        DalroNia.Kernel.Entity.CollectedTopic[] tops = new DalroNia.Kernel.Entity.CollectedTopic[table.Rows.Count];

        for (int i = 0; i < tops.Length; i++)
        {
            tops[i] = new DalroNia.Kernel.Entity.CollectedTopic(table.Rows[i]);
        }

        this.Set("topics", tops);
        // The flag tells the template which section to show, and "current" marks the active tab.
        this.Set("istops", true);
        this.AddStep(this.GetText("folder"), this.GetText("favourites"));
        this.Set("current", "topics");
    }

    private void ManageBoards()
    {
        // Same paging scheme as ManageTopics, filtered to Item=2 and joined to the board table.
        string where = " WHERE f.[Item]=2 AND f.[UID]=" + this.user.UID.ToString();
        string Sql = "";

        this.pager.Total = (int)this.conn.ExecuteScalar("SELECT COUNT(f.[Id]) FROM [<@'@>Favourite] AS f" + where);
        this.pager.Calculate();

        Sql = "SELECT TOP " + this.pager.Per.ToString() + " f.[Id],f.[AddTime],f.[ItemId],b.[BoardName],b.[Topics],b.[Replies],b.[LastTopicId],b.[LastTopicTitle],b.[LastTopicUID],b.[LastTopicAuthor],b.[LastTopicTime] FROM [<@'@>Favourite] AS f LEFT JOIN [<@'@>Board] AS b ON b.[Id]=f.[ItemId]" + where;

        if (this.pager.CurrentPage > 1)
        {
            Sql = string.Concat(Sql, " AND f.[Id] NOT IN (SELECT TOP ", this.pager.PreviousRecords.ToString(), " f.[Id] FROM [<@'@>Favourite] AS f", where, " ORDER BY f.[Id] DESC)");
        }

        Sql += " ORDER BY f.[Id] DESC";

        System.Data.DataTable table = this.conn.ExecuteQuery(Sql);
        DalroNia.Kernel.Entity.CollectedBoard[] bors = new DalroNia.Kernel.Entity.CollectedBoard[table.Rows.Count];

        for (int i = 0; i < bors.Length; i++)
        {
            bors[i] = new DalroNia.Kernel.Entity.CollectedBoard(table.Rows[i]);
        }

        this.Set("boards", bors);
        this.Set("isbors", true);
        this.AddStep(this.GetText("folder"), this.GetText("boards"));
        this.Set("current", "borders");
    }

    private void ManageAttachs()
    {
        // Same paging scheme, filtered to Item=0 and joined to the attachment table.
        string where = " WHERE f.[Item]=0 AND f.[UID]=" + this.user.UID.ToString();
        string Sql = "";

        this.pager.Total = (int)this.conn.ExecuteScalar("SELECT COUNT(f.[Id]) FROM [<@'@>Favourite] AS f" + where);
        this.pager.Calculate();

        // attachid comes from the attachment row itself, so it is null when the attachment no
        // longer exists.
        Sql = "SELECT TOP " + this.pager.Per.ToString() + " f.[Id],f.[AddTime],a.[Id] AS attachid,a.[AttachName],a.[AttachSize],a.[UID],a.[Username],a.[Downloads],a.[UploadTime] FROM [<@'@>Favourite] AS f LEFT JOIN [<@'@>Attach] AS a ON a.[Id]=f.[ItemId]" + where;

        if (this.pager.CurrentPage > 1)
        {
            Sql = string.Concat(Sql, " AND f.[Id] NOT IN (SELECT TOP ", this.pager.PreviousRecords.ToString(), " f.[Id] FROM [<@'@>Favourite] AS f", where, " ORDER BY f.[Id] DESC)");
        }

        Sql += " ORDER BY f.[Id] DESC";

        System.Data.DataTable table = this.conn.ExecuteQuery(Sql);
        DalroNia.Kernel.Entity.CollectedAttach[] atts = new DalroNia.Kernel.Entity.CollectedAttach[table.Rows.Count];

        for (int i = 0; i < atts.Length; i++)
        {
            atts[i] = new DalroNia.Kernel.Entity.CollectedAttach(table.Rows[i]);
        }

        this.Set("attachs", atts);
        this.Set("isatts", true);
        this.AddStep(this.GetText("folder"), this.GetText("attachs"));
        this.Set("current", "attachs");
    }

    /// <summary>
    /// 本页导航的文字与地址
    /// </summary>
    private string GetText(string key)
    {
        // Maps navigation keys to breadcrumb text or link targets. Unknown keys are returned
        // unchanged, so a caller may pass literal text.
        switch (key)
        {
            case "position": return "用户中心";
            case "favourite": return "UserCenter.aspx";
            case "folder": return "收藏夹";
            case "inform": return "Default.aspx";
            case "favourites": return "Default.aspx?type=0";
            case "boards": return "Default.aspx?type=1";
            case "attachs": return "Default.aspx?type=2";
        }
        return key;
    }

    protected override void OnInit(System.EventArgs e)
    {
        // Login is enforced before the Load handler is attached and before the base initialisation
        // runs.
        DalroNia.Kernel.Handlers.UtilityHandler.RequireLogin();
        InitializeComponent();
        base.OnInit(e);
    }

    private void InitializeComponent()
    {
        this.Load += new System.EventHandler(this.Page_Load);
    }
}
