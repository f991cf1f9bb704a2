/*
 * Renders one page of the online user list. On init it checks the user's permission to view the
 * list and attaches Page_Load. That handler records the visitor's status, fills template values,
 * lets the pager work out page bounds, copies the current page's rows from the full online table,
 * turns them into user objects and writes the page out.
 */
using System;
using DalroNia.Kernel;
using DalroNia.Provider;
using DalroNia.Kernel.Handlers;
using DalroNia.Kernel.Entity;

public partial class _Online : Main
{
    private Pager pager;

    public _Online()
    {
        pager = new Pager();
    }

    /// <summary>
    /// Raises the <see cref="E:System.Web.UI.Control.Init" /> event.
    /// </summary>
    /// <param name="e">An <see cref="T:System.EventArgs" /> containing the event data.</param>
    protected override void OnInit(EventArgs e)
    {
        CheckAction(user.NormalPermission.AllowViewOnlineList);

        this.Load += new EventHandler(this.Page_Load);

        base.OnInit(e);
    }

    private void Page_Load(object sender, EventArgs e)
    {
        OnlineHandler.TraceUserStatus(this.user, "WhereIs", -1, this.conn);

        Using(Settings.OnlinePath);
        AddStep("在线用户", "online.aspx");
        Set("Stats", new BoardStruct().ToString());

        Online online = new Online(this.conn);
        System.Data.DataTable table = online.OnlineList.DataSource;

        pager.Per = Settings.Style.MemberPageSize;
        pager.Total = online.OnlineList.Total;

        // Runs after Per and Total are set and before the paging values below are read.
        pager.Calculate();

        Set("pagemenu", pager);

        System.Data.DataRow[] tmp;
        // Earlier pages hold Per rows and the last page holds the rest, e.g. Total 25, Per 10 and
        // offset 20 give 5 rows.
        if (pager.CurrentPage < pager.MaxPage)
            tmp = new System.Data.DataRow[pager.Per];
        else
            tmp = new System.Data.DataRow[pager.Total - pager.PreviousRecords];

        for (int j = 0; j < tmp.Length; j++)
        {
            // Rows are copied starting at PreviousRecords, which is the index of the first row on
            // this page.
            tmp[j] = table.Rows[j + pager.PreviousRecords];
        }

        OnlineUser[] users = online.OnlineList.GetOnlineUsers(tmp);
        Set("list", users);

        Output();
    }
}
