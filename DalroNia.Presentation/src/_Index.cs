/*
 * Builds the forum index. On load it verifies the visitor, records their presence, resets the
 * daily counters when the date changes, fills the bulletin, online-user, group, link and verifier
 * settings, and assembles the tree of categories and boards. The unfiltered tree is cached under
 * "StatisticCace_Forums". Statistic clears that entry on a day change, so it must run before
 * Forums. A numeric Category query value narrows the tree to one category and bypasses the cache.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using DalroNia.Kernel;
using DalroNia.Kernel.Entity;
using DalroNia.Kernel.Handlers;
using DalroNia.Provider;

public class _Index : Main
{
    private void Page_Load(object sender, EventArgs e)
    {
        base.user.VerifyStatus();
        OnlineHandler.TraceUserStatus(base.user, "Index", 0, base.conn);
        base.Using("Default.htm");
        // The order matters: Statistic may invalidate the cached forum tree that Forums then
        // reads.
        this.Statistic();
        this.PublicStatistics();
        this.Forums();
        base.Output();
    }

    private void PublicStatistics()
    {
        base.Set("Statistic", Settings.Statistic);
        // A bulletin containing only whitespace counts as absent.
        base.Set("NoticeExists", Settings.Basis.Bulletin.Trim() != "");
        Ubb ubb = new Ubb();
        base.Set("Notice", ubb.Ubb2Html(Settings.Basis.Bulletin));
        // Bit 2 of OnlineUsersShowAt enables the online block on this page.
        if ((Settings.Style.OnlineUsersShowAt & 2) != 0)
        {
            // Modes 4 and 8 both set DisplayOnline; only mode 8 also narrows the rows with the
            // User_OL filter below.
            if (Settings.Style.OnlineUsersShowMode == 4 || Settings.Style.OnlineUsersShowMode == 8)
            {
                base.Set("DisplayOnline", true);
            }
            base.Set("ShowGOnline", true);
            DalroNia.Kernel.Entity.Online oline = new DalroNia.Kernel.Entity.Online(base.conn);
            // Mode 8 filters with User_OL, while the other modes pass an empty filter. The rows
            // are sorted most recently active first.
            DataRow[] rows = oline.OnlineList.DataSource.Select(Settings.Style.OnlineUsersShowMode == 8 ? OnlineHandler.OnlineCondition.User_OL : "", "ActiveTime desc");
            base.Set("OnlineUsers", oline.OnlineList.GetOnlineUsers(rows));
            base.Set("OnlineTotal", oline.OnlineList.Total);
            base.Set("OnlineUsersCount", oline.OnlineList.Users);
            base.Set("OnlineGustsCount", oline.OnlineList.Guests);
        }
        base.Set("Groups", UserHandler.GetGroupList(base.conn).Select("Cutline", "CutlineOrder"));
        if (Settings.Style.ShowFriendLink)
        {
            base.Set("ShowFriendLink", true);
            base.Set("Links_Main", UtilityHandler.GetFriendLinks(base.conn).Select("", "SortId"));
        }
        // Bit 2 of EnabledCode decides whether the verifier code is shown here.
        base.Set("VerifierCode", (Settings.Verifier.EnabledCode & 2) != 0);
        base.Set("ListVisitTimeSpace", UserHandler.GetListVisitTime().ToString("G"));
    }

    private void Statistic()
    {
        // Today is compared as a plain string, so the format written here must match the stored
        // one or the reset would run on every request.
        if (Settings.Statistic.Today != DateTime.Now.ToString("yyyy/M/d"))
        {
            Settings.Statistic.TodayTopics = 0;
            Settings.Statistic.Today = DateTime.Now.ToString("yyyy/M/d");
            Settings.Statistic.Save();
            CacheProvider.Remove("StatisticCace_Statistic");
            CacheProvider.Remove("StatisticCace_Forums");
        }
    }

    private void Forums()
    {
        // Only the unfiltered index, with an empty Category, reads and writes the cache; a
        // filtered view is always rebuilt.
        string categoryText = Fetch.Get("Category");
        object cached = null;
        if (categoryText == "")
        {
            cached = CacheProvider.Get("StatisticCace_Forums");
        }
        ArrayList list;
        if (cached != null)
        {
            list = (ArrayList) cached;
        }
        else
        {
            list = new ArrayList();
            int id = 0;
            DataTable boardList = UtilityHandler.GetBoardList(base.conn);
            DataTable moderatorList = UserHandler.GetModeratorList(base.conn);
            DataRow[] rows = null;
            // A non-numeric, non-empty Category shows every category but is still not cached,
            // because the cache write checks for an empty value.
            if (DalroNia.Provider.Text.IsNumeric(categoryText))
            {
                // IsNumeric has already passed, so only a number reaches the DataTable filter
                // expression.
                rows = boardList.Select("CategoryId=" + categoryText);
                if (rows.Length > 0)
                {
                    base.AddStep(rows[0]["CategoryName"].ToString(), "index.aspx?Category=" + categoryText);
                }
            }
            else
            {
                rows = new DataRow[boardList.Rows.Count];
                boardList.Rows.CopyTo(rows, 0);
            }
            Category category = null;
            Board board = null;
            // Rows are grouped by consecutive CategoryId: a new Category starts whenever the id
            // changes, and the previous one is fixed first. A category whose rows are not adjacent
            // would therefore appear twice.
            foreach (DataRow row in rows)
            {
                // Child boards are skipped here; they are attached under their parent through the
                // ParentId lookup below.
                if (((int) row["ParentId"]) != 0)
                {
                    continue;
                }
                if (((int) row["CategoryId"]) != id)
                {
                    if (category != null)
                    {
                        category.Fix();
                    }
                    id = (int) row["CategoryId"];
                    category = new Category(row);
                    // A hidden category is not added to the list. Because id and category are
                    // already updated, its later boards still match and are added to it, but they
                    // never reach the output.
                    if (!category.Visible)
                    {
                        continue;
                    }
                    list.Add(category);
                }
                board = new Board(row);
                board.ChildBoards = UtilityHandler.RowsToBoards(boardList.Select("ParentId=" + board.Id.ToString()));
                board.Moderators = moderatorList.Select("BoardId=" + board.Id.ToString());
                category.AddBoard(board);
            }
            // The loop fixes a category only when the next one starts, so the last category is
            // fixed here.
            if (category != null)
            {
                category.Fix();
            }
            if (categoryText == "")
            {
                CacheProvider.Set("StatisticCace_Forums", list, null);
            }
        }
        base.Set("Categories", list);
    }

    protected override void OnInit(EventArgs e)
    {
        this.InitializeComponent();
        base.OnInit(e);
    }

    private void InitializeComponent()
    {
        base.Load += new EventHandler(this.Page_Load);
    }
}
