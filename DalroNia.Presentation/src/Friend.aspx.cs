/*
 * Shows the logged-in user's friends one page at a time and handles postbacks that add or remove
 * friends. OnInit requires login before it wires Page_Load to the Load event. A request that is
 * not a post traces the user's status, builds the breadcrumb, loads the current page of friends
 * and the pager text into the template, and renders it. A post runs the qfadd insert and the
 * qfriends deletes, then redirects back to the referrer with its qfriends parameter removed.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using DalroNia.Components;
using DalroNia.Kernel;
using DalroNia.Kernel.Handlers;
using DalroNia.Provider;

public class _Friend : Main
{
    Pager RenderPager = new Pager();

    protected override void OnInit(EventArgs e)
    {
        UtilityHandler.RequireLogin();
        InitializeComponent();
        base.OnInit(e);
    }

    private void InitializeComponent()
    {
        this.Load += new EventHandler(Page_Load);
    }

    private void Page_Load(object sender, System.EventArgs e)
    {
        if (!IsPost) {
            OnlineHandler.TraceUserStatus(user, "profile", -1, conn); // Trace user status
            AddStep("profile", "myfriend");
            AddStep("index", "all"); Using("treeview");

            /*
                ===========================================================
                                      Show my friend
                ===========================================================
            */
            GetFriendList();

            // Output to browse
            Output();
            return;
        }

        string qfadd = Post("qfadd");
        if (qfadd != "" && Text.IsNumericList(qfadd)) {
            string[] qfaddParts = qfadd.Split(',');
            // qfadd must be a numeric list of exactly two values, and only the second is stored as
            // FriendId, so "3,12" adds member 12 and the 3 is ignored.
            if (qfaddParts.Length == 2) {
                conn.ExecuteNonQuery(@"INSERT INTO [<@'@>Friend] (UID, FriendId) VALUES (" + user.UID + "," + qfaddParts[1] + ")");
            }
        }

        string qfriends = Post("qfriends");
        if (qfriends != "" && Text.IsNumericList(qfriends)) {
            foreach (string qfid in qfriends.Split(',')) {
                conn.ExecuteNonQuery(@"DELETE FROM [<@'@>Friend] 
                where UID=" + user.UID + " and FriendId=" + qfid);
            }
        }
        // The leading dot matches the "?" or "&" before qfriends, so "list.aspx?p=2&qfriends=5,7"
        // becomes "list.aspx?p=2" and the deletes are not posted again.
        Response.Redirect(Regex.Replace(Fetch.Referrer,@".qfriends=[^&]*",""));
    }

    void GetFriendList()
    {
        int i;
        string sql = @" from [<@'@>Friend] where UID=" + user.UID;
        if (!RenderPager.GetTotal()) {
            RenderPager.Total = (int)conn.ExecuteScalar(@"select count(FriendId)" + sql);
        }
        RenderPager.Per = 20;

        RenderPager.Calculate();  // Compute the current records
        Set("CurrentPage", RenderPager.ToString());
        string sql_allFriend = @"select top " + RenderPager.Per + " f.Id,f.AddTime,f.Description,m.* from [<@'@>Member] m INNER JOIN [<@'@>Friend] f ON f.FriendId=m.UID AND f.UID=" + user.UID + " where m.UID in (select FriendId" + sql;
        if (RenderPager.CurrentPage > 1) {
            // Later pages skip rows already shown, so with PreviousRecords at 40 the top 20 rows
            // exclude the first 40 FriendId values of the same subquery.
            sql_allFriend = sql_allFriend + " and FriendId not in (select top " + RenderPager.PreviousRecords.ToString() + " FriendId" + sql + ")";
        }
        sql_allFriend += ")";
            System.Data.DataTable dt = conn.ExecuteQuery(sql_allFriend);
            DalroNia.Kernel.Entity.CollectedFriend[] Friend = new DalroNia.Kernel.Entity.CollectedFriend[dt.Rows.Count];
        for (i = 0; i < Friend.Length;
            i++) {
            Friend[i] = new DalroNia.Kernel.Entity.CollectedFriend(dt.Rows[i], conn);
        }
        Set("AllFriend", Friend);
    }
}
