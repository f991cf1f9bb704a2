/*
 * Lists the logged-in user's adoration records, either received or sent, and lets the user flag
 * selected records so they drop out of the list. A normal request fixes the view from the "whiich"
 * parameter, records the user's online status, fills template values and runs Query before Output.
 * A post sets the flag column chosen by "_action", then redirects back. OnInit requires login
 * before Page_Load is attached.
 */
using DalroNia.Kernel.Handlers;
using DalroNia.Provider;
using System;
using System.Data;
using System.Text.RegularExpressions;
using DalroNia.Kernel.Entity;

public class _Adoration : DalroNia.Kernel.Main {
	private Pager page;
	private string Action;

	public _Adoration() {
		page = new Pager();
	}

	private void Page_Load(object sender, EventArgs e) {
		if (!IsPost) {
			Action = Get("whiich");

			// Any value other than "collected" or "sended", including an empty one, falls back to
			// "collected".
			switch (Action) {
				case "collected":
				case "sended":
					break;

				default: Action = "collected"; break;
			}

			string title = Action == "sended" ? "赞赏列表 ( 我赠送赞赏 )" : "赞赏列表 ( 我收到赞赏 )";

			OnlineHandler.TraceUserStatus(user, title, -1, conn);

			AddStep("我的赞赏", "adoration.aspx");
			AddStep(title, "adoration.aspx?whiich=" + Action);
			Using("adoration");
			Set("title", title);
			Set("whiich", Action);
			Set("sended", Action == "sended");

			Query();
			Output();
		} else {
			Action = Post("_action");

			if (Action != "1" && Action != "2") {
				Prompt("无效的操作");
			}

			string ids = Post("received[]");

			// Received ids are flagged only for action "1", and only rows whose IdolId is the
			// current user are touched.
			if (ids != "" && DalroNia.Provider.Text.IsNumericList(ids) && Action == "1") {
				conn.ExecuteNonQuery("UPDATE [<@'@>Adoration] SET isspans1 = 1 WHERE IdolId = " + user.UID + " AND id IN (" + ids + ")");
			}

			string items = Post("select[]");

			if (items != "" && DalroNia.Provider.Text.IsNumericList(items) && (Action == "1" || Action == "2")) {

				foreach (string item in items.Split(',')) {
					// Action "1" or "2" picks the isspans1 or isspans2 column, and each id is
					// matched with its own "user-" field.
					conn.ExecuteNonQuery("UPDATE [<@'@>Adoration] SET isspans" + Action + " = 1 WHERE IdolaterId = " + SqlEncode(Post("user-" + item)) + " AND id = " + item);
				}
			}

			// Any "_=digits" part of the referrer is removed before redirecting.
			Response.Redirect(Regex.Replace(Fetch.Referrer, @"_=\d+", ""));
		}
	}

	private void Query() {
		string from = " FROM [<@'@>Adoration] f LEFT JOIN [<@'@>Member] u1 ON(u1.UID = f.IdolId) LEFT JOIN [<@'@>Member] u2 ON(u2.UID = f.IdolaterId)";
		string where = " WHERE f.isspans1 <> 1 AND f.IdolId = " + user.UID;

		if (Action == "sended") {
			where = " WHERE f.isspans2 <> 1 AND u2.UID = " + user.UID;
		}

		// The count query runs only when page.GetTotal() returns false.
		if (!page.GetTotal()) {
			page.Total = (int)conn.ExecuteScalar("SELECT COUNT(f.id)" + from + where);
		}

		page.SetItem("whiich", Action);
		page.Per = 20;
		page.Calculate();

		Set("page", page.ToString());

		string sql = "SELECT TOP " + page.Per + " f.*,f.IdolsDescription AS Description,u2.*" + from + where;

		// The sent view joins the idol's member columns (u1) instead of the idolater's (u2).
		if (Action == "sended") {
			sql = "SELECT TOP " + page.Per + " f.*,f.IdolsDescription AS Description,u1.*" + from + where;
		}

		if (page.CurrentPage > 1) {
			// For later pages, rows are keyed by id. If PreviousRecords were 40, the 40 newest ids
			// are skipped and TOP 20 starts below the smallest of them.
			sql = sql + " AND f.id < (SELECT MIN(id) FROM (SELECT TOP " + page.PreviousRecords + " f.id" + from + where + " ORDER BY f.id DESC) AS t)";
		}

		sql += " ORDER BY f.id DESC";

		DataTable d = conn.ExecuteQuery(sql);

		CollectedFriend[] list = new CollectedFriend[d.Rows.Count];

		for (int i = 0; i < list.Length; i++) {
			list[i] = new CollectedFriend(d.Rows[i], conn);
		}

		Set("data", list);
	}

	protected override void OnInit(EventArgs e) {
		UtilityHandler.RequireLogin();
		InitializeComponent();
		base.OnInit(e);
	}

	private void InitializeComponent() {
		this.Load += new EventHandler(Page_Load);
	}
}
