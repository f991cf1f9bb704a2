/*
 * Handles a logged-in user's follow, friend-request and favourite actions, chosen by the "action"
 * request value. Page_Load sends each request to one handler. Each handler reads its target id
 * from the request, uses the shared conn and user, and reports back through Prompt. OnInit
 * requires login before Page_Load is attached to Load.
 */
using System;
using DalroNia.Kernel;
using DalroNia.Kernel.Handlers;
using DalroNia.Provider;
public class _Collect : Main
{
    /// <summary>
    /// Raw "action" value read in Page_Load; only the switch below reads it.
    /// </summary>
    private string addWhat;
    private void Page_Load(object sender, EventArgs e)
    {
        addWhat = Get("action");
        // delmoment, fav and at become Favorite kinds 0, 1 and 2. Any other value, including a
        // missing one, gets the wrong-request prompt.
        switch (addWhat)
        {
            case "attention":
                AddIdol();
                break;
            case "addfriend":
                AddFriend();
                break;
            case "delmoment":
                Favorite(0);
                break;
            case "fav":
                Favorite(1);
                break;
            case "at":
                Favorite(2);
                break;
            default:
                Prompt("错误的请求参数");
                break;
        }
    }
    private void AddFriend()
    {
        // Counts the user's existing friend rows against the permission's FriendCount limit before
        // a new request is sent.
        int count = (int)conn.ExecuteScalar("SELECT COUNT(UID) FROM [<@'@>Friend] WHERE UID = " + user.UID);
        if (count >= user.NormalPermission.FriendCount)
        {
            Prompt("您的好友数量已满", null, "返回来路" + Fetch.Referrer, null, false);
        }
        int friendId = GetInt("friend");
        UserHandler.AddFriend(user, friendId, "", conn);
        Prompt("已成功发送好友请求", null, "返回来路" + Fetch.Referrer, null, false);
    }
    private void AddIdol()
    {
        int targetId = GetInt("target");
        UserHandler.AddIdol(user, targetId, "", conn);
        Prompt("已成功添加关注", null, "返回来路" + Fetch.Referrer, null, false);
    }
    private void Favorite(int fav)
    {
        // The limit counts favourites of every kind together, not per kind.
        int count = (int)conn.ExecuteScalar("SELECT COUNT(UID) FROM [<@'@>Favourite] WHERE UID=" + user.UID.ToString());
        if (count >= user.NormalPermission.FavouriteCount)
        {
            Prompt("您的收藏数量已满", null, "返回来路" + Fetch.Referrer, null, false);
        }
        // Indexed by fav in the same order as the table array in TargetExists. For example, fav 1
        // is called post and is looked up in the Topic table.
        string[] favorite = {"moment","post","show"};
        int targetId = GetInt("target");
        if (!TargetExists(fav, targetId))
        {
            Prompt("您要收藏的" + favorite[fav] + "不存在！");
        }
        // A duplicate must match user, kind and target id together, so the same id saved under
        // another kind counts as new.
        if (IsFavorited(fav, targetId))
        {
            Prompt("此内容很早之前你已收藏啦! 返回刚刚的" + favorite[fav] + "。");
            return;
        }
        // Item stores the kind number, so IsFavorited must query with the same 0/1/2 codes.
        string cmdText = "INSERT INTO [<@'@>Favourite] (UID, Item, ItemId) VALUES (" + user.UID.ToString() + ", " + fav.ToString() + ", " + targetId.ToString() + ")";
        conn.ExecuteNonQuery(cmdText);
        Prompt("添加收藏成功！返回刚刚的" + favorite[fav] + "。", null, "收藏类别" + fav + "，返回来路" + Fetch.Referrer, null, false);
    }
    private bool IsFavorited(int type, int targetId)
    {
        string cmdText = "SELECT COUNT(UID) FROM [<@'@>Favourite] WHERE UID=" + user.UID.ToString() + " AND Item=" + type.ToString() + " AND ItemId=" + targetId.ToString();
        int count = (int)conn.ExecuteScalar(cmdText);
        return count != 0;
    }
    private bool TargetExists(int type, int targetId)
    {
        // Order must stay aligned with the name array in Favorite. The callers here pass only 0, 1
        // or 2.
        string[] tables = {"[<@'@>Attach]","[<@'@>Topic]","[<@'@>Board]"};
        string cmdText = "SELECT COUNT(*) FROM " + tables[type] + " WHERE ID=" + targetId.ToString();
        int count = (int)conn.ExecuteScalar(cmdText);
        return count != 0;
    }
    protected override void OnInit(EventArgs e)
    {
        // Login is demanded before Page_Load is wired, since every handler reads user.
        UtilityHandler.RequireLogin();
        InitializeComponent();
        base.OnInit(e);
    }
    private void InitializeComponent()
    {
        this.Load += new EventHandler(Page_Load);
    }
}
