/*
 * Renders a forum board page and also accepts new topics posted to it. A request that is not a GET
 * checks the editor's hidden token, loads the board and the user's rights, saves the topic and
 * prompts with links to it. A GET loads the board, its breadcrumb and online users, then a page of
 * topped topics followed by ordinary topics, plus a quick-post editor when allowed. curr_b must be
 * set before permissions, the topped filter and the topic list read it. CalcPostPermission stores
 * its result on user.BoardPermission, which later checks read.
 */
namespace DalroNia.Presentation {
	using System;
	using System.Data;
	
	using DalroNia.Kernel;
	using DalroNia.Kernel.Entity;
	using DalroNia.Kernel.Handlers;
	using DalroNia.Provider;

	public class _Board : Main {
		/// <summary>
		/// Set by the posting branch of _Load or by BuildBoardInfo; every later step reads it.
		/// </summary>
		Board curr_b;  // 当前版面
		/// <summary>
		/// A fragment starting with " and", so it can follow a where clause; BuildTopicSql fills it
		/// and BuildTopicList appends it.
		/// </summary>
		string sql;  // 用于搜索当前版面话题的SQL
		Pager pager;  // 计算分页数据
		Editor editor;  // 编辑器
		/// <summary>
		/// DataTable.Select filter: topped=3 matches on every board, topped=2 within this board's
		/// category, and topped=1 only on this board.
		/// </summary>
		string toppedSql;  // 用于筛选置顶话题的SQL		

		protected override void OnInit(EventArgs e) {
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent() {
			this.Load += new EventHandler(_Load);
		}

		private void _Load(object sender, EventArgs e)
		{
			// Only a non-GET request reaches this posting branch; it returns, so the listing code
			// below runs only for a GET.
			if (!IsGet)
			{
				editor = new Editor(TemplateName);
				editor.CheckHiddenInputToken();
				DataTable dt = UtilityHandler.GetBoardList(conn);
				// The board id comes from the posted editor rather than from the query string.
				DataRow[] drs = dt.Select("Id=" + editor.BoardId);
				DataTable dt1 = UtilityHandler.GetModeratorList(conn);
				if (drs == null || drs.Length == 0)
				{
					Prompt(GetLanguage("NOT_EXISTS_BOARD"));
					return;
				}
				DataRow dr = drs[0];
				curr_b = new Board(dr);
				// Must run after curr_b is set, because it reads the board's id and restrictions.
				CalcPostPermission();
				// Guests lacking new-topic permission are sent to login; anyone else without it
				// falls to CheckAction.
				if (!user.BoardPermission.AllowNewTopic && user.IsGuest)
					UtilityHandler.RequireLogin();
				CheckAction(user.BoardPermission.AllowNewTopic);
				// Admins bypass both the board's no-new-topic restriction and its credit minimum.
				if (curr_b.Restrict.DisallowNewTopic && !user.IsAdmin)
					Prompt("本版面不允许发表新主题。");
				if (curr_b.Restrict.RequireCreditForNewTopic > user.Credit0 && !user.IsAdmin)
					Prompt("在本版面发表主题至少需要 " + curr_b.Restrict.RequireCreditForNewTopic.ToString() + " 积分。");
				Article article = new Article(conn);
				article.BoardId = editor.BoardId;
				article.Author = user.Username;
				article.UID = user.UID;
				article.user = user;
				article.Title = editor.Title;
				article.Content = editor.Content;
				article.AttachIds = editor.AttachIds;
				article.VoteIds = editor.VoteIds;
				article.SaveAsNewTopic();
				// The link text is built as "label,url|label,url": the topic link ends with
				// TopicId, read after SaveAsNewTopic, and the board link ends with BoardId.
				Prompt(GetLanguage("ADD_TOPIC_SUCCEED"), null, GetLanguage("ADD_TOPIC_SUCCEED_INFO,NEW_TOPICID,BOARDID,SETTINGS_DEFAULTURL") + article.TopicId + GetLanguage("ADD_TOPIC_SUCCEED_REDIRECTION") + article.BoardId, null, false);
				return;
			}
			// Must exist before BuildTopicList, since BuildTopicSql calls pager.SetItem.
			pager = new Pager();
			user.VerifyStatus();
			Using("Board");
			Set("BoardStruct", new BoardStruct().ToString());
			BuildBoardInfo();
			BuildGroupAndSubBoard();
			toppedSql = "topped=3 or (topped=2 and categoryid=" + curr_b.CategoryId + ") or (topped=1 and boardid=" + curr_b.Id + ")";
			BuildTopicList();
			// IsShowQuickPost
			bool flag = false;
			// Admins see quick post whenever it is enabled; other users need AllowNewTopic on a
			// board that does not disallow new topics.
			if (Settings.Style.EnabledQuickPost)
			{
				if (user.BoardPermission.AllowNewTopic)
				{
					if (curr_b.Restrict.DisallowNewTopic)
						flag = user.IsAdmin;
					else
						flag = true;
				}
				else
				{
					flag = user.IsAdmin;
				}
			}
			Set("IsShowQuickPost", flag);
			if (flag)
				BuildEditor();
			Set("AllowDeleteRedirectTopics", (user.IsAdmin || user.IsManager || user.ModeratorOf(curr_b.Id)));
			Output();
		}			

		/// <summary>
		/// 生成筛选当前版面话题的SQL
		/// </summary>
		private void BuildTopicSql() { 
			// Topped=0 leaves out topped topics, which are listed separately through toppedSql.
			sql = " and [BoardId]=" + curr_b.Id + " and [Topped]=0";
			// Each pager.SetItem keeps the chosen filter in the page links.
			if (Get("action") == "elite")
			{
				CheckAction(user.BoardPermission.AllowViewElite);
				if (curr_b.Restrict.RequireCreditForViewElite > user.Credit0)
					Prompt("You need at least " + curr_b.Restrict.RequireCreditForViewElite.ToString() + " credits to view elite topics.");
				sql += " and [Elited]=1";
				pager.SetItem("action", "elite");
			}
			if (Get("action") == "hot")
			{
				sql = sql + " and [Replies]>=" + Settings.Style.HotTopicReplies.ToString();
				pager.SetItem("action", "hot");
			}
			// The subject filter is applied only when subjectid is numeric.
			if (Text.IsNumeric(Get("subjectid")))
			{
				sql = sql + " and [SubjectId]=" + Get("subjectid");
				pager.SetItem("subjectid", Get("subjectid"));
			}
		}

		/// <summary>
		/// 用于分页统计
		/// </summary>
		private void BuildPages() {
			pager.SetItem("boardid", curr_b.Id);
			// Counts ordinary topics plus topped rows with this boardid, e.g. 40 + 2 = 42 items.
			pager.Total = curr_b.Topics + UtilityHandler.GetToppedTopics(conn).Select("boardid=" + curr_b.Id).Length;
			pager.Per = user.personal.TopicPageSize;
			pager.Calculate();
			Set("Pager", pager.ToString());
		}

		/// <summary>
		/// 生成当前页的话题列表
		/// </summary>
		private void BuildTopicList()
		{
			BuildTopicSql();
			BuildPages();
			DataRow[] ts = UtilityHandler.GetToppedTopics(conn).Select(toppedSql, GetLanguage("SORT_ORDER_DESC2"));
			// leftover is the number of topped topics on their last page and pages is the ceiling
			// of the topped count over Per, at least 1; e.g. 23 topped with Per 10 gives leftover
			// 3 and pages 3.
			int leftover = ts.Length % pager.Per;
			int pages = ((ts.Length + pager.Per - 1) / pager.Per);
			if (pages < 1)
				pages = 1;
			// Pages before the last topped page show only topped topics: page 2 with Per 10 copies
			// indexes 10 to 19, outputs the page and returns.
			if (pager.CurrentPage < pages)
			{
				DataRow[] pageTopped = new DataRow[pager.Per];
				int toppedIndex = (pager.CurrentPage - 1) * pager.Per;
				for (int i = 0; i < pager.Per; i++)
					pageTopped[i] = ts[toppedIndex++];
				Set("HasTopics", true);
				Set("ToppedTopics", BuildTopics(pageTopped));
				Output();
				return;
			}
			Set("ToppedTopics", BuildTopics(ts));
			// On the last topped page, ordinary topics fill the remaining slots (10 - 3 = 7 in the
			// example); on later pages a full Per is taken.
			string queryTopicsSql =
				"select top " + (pager.Per - (pager.CurrentPage == pages ? leftover : 0)).ToString() +
				" *, (select [Avatar] from [<@'@>Member] where [UID]=[AuthorId]) as [Avatar] from [<@'@>Topic] where [<@'@>Topic].[Deleted]=0" +
				sql;
			// Skips the ordinary topics already shown on earlier pages: page 5 with pages 3 skips
			// 10 * 2 - 3 = 17, which is 7 on page 3 plus 10 on page 4.
			if (pager.CurrentPage > pages)
			{
				queryTopicsSql = queryTopicsSql +
					" and [Id] not in (select top " + (pager.Per * (pager.CurrentPage - pages) - leftover).ToString() +
					" [Id] from [<@'@>Topic] where [<@'@>Topic].[Deleted]=0" +
					sql +
					" order by [<@'@>Topic].[LastReplyTime] desc)";
			}
			queryTopicsSql += " order by [<@'@>Topic].[LastReplyTime] desc";
			Set("Topics", BuildTopics(conn.ExecuteQuery(queryTopicsSql).Select()));
			// True only up to the last topped page, and only when topped topics exist.
			Set("HasTopics", (pager.CurrentPage <= pages) && (ts.Length > 0));
		}

		/// <summary>
		/// 生成当前版面信息
		/// </summary>
		private void BuildBoardInfo()
		{
			int boardId = GetInt("boardid");
			DataTable dt = UtilityHandler.GetBoardList(conn);
			DataRow[] drs = dt.Select("Id=" + boardId);
			DataTable dt1 = UtilityHandler.GetModeratorList(conn);
			if (drs == null || drs.Length == 0)
			{
				Prompt(GetLanguage("NOT_EXISTS_BOARD"));
				return;
			}
			DataRow dr = drs[0];
			curr_b = new Board(dr);
			// Hidden boards get the same prompt as missing ones.
			if (curr_b.Hidden)
				Prompt(GetLanguage("NOT_EXISTS_BOARD"));
			CalcPostPermission();

			// Child boards are the rows whose parentid is this board; each one gets its own
			// moderator rows.
			curr_b.ChildBoards = UtilityHandler.RowsToBoards(dt.Select("parentid=" + curr_b.Id));
			Board[] childs = curr_b.ChildBoards;
			for (int i = 0; i < childs.Length; i++)
			{
				Board b = childs[i];
				b.Moderators = dt1.Select("boardid=" + b.Id);
			}
			curr_b.Fix();
			curr_b.Moderators = dt1.Select("boardid=" + curr_b.Id);
			curr_b.Subjects = UtilityHandler.GetSubjectList(conn).Select("boardid=" + curr_b.Id);

			// The breadcrumb is the category, then the parent board if there is one, then this
			// board.
			AddStep(dr["CategoryName"].ToString(), "index.aspx?Category=" + curr_b.CategoryId);
			Board parent = UtilityHandler.GetBoard(curr_b.ParentId, conn);
			if (parent != null)
				AddStep(parent.BoardName, "Board.aspx?boardid=" + parent.Id);
			AddStep(dr["boardname"].ToString(), "Board.aspx?boardid=" + curr_b.Id);
			Set("CurrBoard", curr_b);
			// HasPage is true when the board's Announcement column is not empty.
			Set("HasPage", dr["Announcement"].ToString() != "");
			string onlineLink = "<a href=\"Board.aspx?boardid=" + curr_b.Id + "\">" + curr_b.BoardName + "</a>";
			OnlineHandler.TraceUserStatus(user, onlineLink, curr_b.Id, conn);	// 更新在线用户状态
		}

		/// <summary>
		/// 用于生成在线用户，及其之前的站点导读流程。
		/// </summary>
		private void BuildGroupAndSubBoard()
		{
			Online ol;
			// Bit 4 of OnlineUsersShowAt turns on the online block for board pages; mode 4 or 8
			// also shows the list.
			if ((Settings.Style.OnlineUsersShowAt & 4) != 0)
			{
				if (Settings.Style.OnlineUsersShowMode == 4 || Settings.Style.OnlineUsersShowMode == 8)
					Set("ShowOnlineList", true);
				Set("ShowOnline", true);
				ol = new Online(conn);
				// Selects the current user or anyone on this board, newest activity first; mode 8
				// keeps faded rows, any other mode adds Faded=0.
				DataRow[] drs = ol.OnlineList.DataSource.Select("(uid=" + user.UID + " or boardid=" + curr_b.Id + (Settings.Style.OnlineUsersShowMode == 8 ? ")" : ") and Faded=0"), "ActiveTime desc");
				for (int i = 0; i < drs.Length; i++)
				{
					DataRow dr = drs[i];
					// The current user's row is moved to this board in the selected data, so it is
					// listed here.
					if (dr["uid"].ToString() == user.UID.ToString())
						dr["boardid"] = curr_b.Id;
				}
				// Faded users on this board are counted apart and subtracted from the visible
				// online count.
				int hideCount = ol.OnlineList.DataSource.Select("boardid=" + curr_b.Id + " and Faded=1").Length;
				Set("OnlineUsers", ol.OnlineList.GetOnlineUsers(drs));
				Set("HideCount", hideCount);
				Set("OnlineCount", drs.Length - hideCount);
				Set("Groups", UserHandler.GetGroupList(conn).Select("Cutline", "CutlineOrder"));
			}
		}
		
		/// <summary>
		/// 生成话题集合
		/// </summary>
		/// <param name="drs"></param>
		/// <returns></returns>
		private Topic[] BuildTopics(DataRow[] drs)
		{
			Topic[] ts = new Topic[drs.Length];
			// The loop body sits in the increment clause, so it builds one Topic per row in row
			// order.
			for (int i = 0; i < drs.Length; ts[i] = new Topic(drs[i], user, conn), i++) ;
			return ts;
		}

		/// <summary>
		/// 生成快速发帖编辑器
		/// </summary>
		private void BuildEditor()
		{
			editor = new Editor(TemplateName);
			editor.BoardId = curr_b.Id;
			editor.Subjects = curr_b.Subjects;
			editor.Mode = "thread";
			editor.Username = user.Username;
			editor.UID = user.UID;
			editor.Caption = GetLanguage("EDITOR_CAPTION_NEW_TOPIC");
			editor.Permission = user.NormalPermission;
			// Points quickPost at this board's page, where a non-GET request is handled by the
			// posting branch of _Load.
			editor.st.SetAttribute("quickPost", "/Board.aspx?boardid=" + curr_b.Id);
			Set("editor", editor.ToString());
		}
		
		/// <summary>
		/// 检查当前用户是否盲在当前版面发帖的条件中符合要求的。
		/// </summary>
		private void CalcPostPermission()
		{
			// Admins get a new default BoardPermission and skip the lookups, access check,
			// disabled-board check and login check.
			if (user.IsAdmin)
			{
				user.BoardPermission = new BoardPermission();
				return;
			}
			// A permission for this user is tried first, then one for the user's group and credit.
			BoardPermission permission = UserHandler.GetBoardPermission(user.UID, curr_b.Id, conn);
			if (permission == null)
				permission = UserHandler.GetBoardPermission(user.GroupId, user.Credit0, curr_b.Id, conn);
			// A board that is not Specified and has no matching permission is reported as missing.
			if (!curr_b.Specified && permission == null)
			{
				Prompt(GetLanguage("NOT_EXISTS_BOARD"));
			}
			if (permission != null)
			{
				user.BoardPermission = permission;
			}
			else
			{
				user.BoardPermission = user.NormalPermission;
			}
			CheckAction(user.BoardPermission.AllowAccess);
			if (curr_b.Restrict.DisabledBoard)
			{
				Prompt(GetLanguage("NOT_EXISTS_BOARD"));
			}
			if (curr_b.Restrict.RequireLogin)
			{
				UtilityHandler.RequireLogin();
			}
		}

		/// <summary>
		/// 本页的提示文字、提示页链接与置顶主题的排序
		/// </summary>
		private string GetLanguage(string key)
		{
			// Unknown keys are returned unchanged.
			switch (key)
			{
				case "NOT_EXISTS_BOARD": return "版面不存在或已被隐藏。";
				case "ADD_TOPIC_SUCCEED": return "发表主题成功！";
				case "ADD_TOPIC_SUCCEED_INFO,NEW_TOPICID,BOARDID,SETTINGS_DEFAULTURL": return "查看新主题,Topic.aspx?id=";
				case "ADD_TOPIC_SUCCEED_REDIRECTION": return "|返回版面,Board.aspx?boardid=";
				case "EDITOR_CAPTION_NEW_TOPIC": return "发表新主题";
				// Sort string passed to DataTable.Select: topped level first, then latest reply,
				// both descending.
				case "SORT_ORDER_DESC2": return "topped DESC, lastreplytime DESC";
			}
			return key;
		}
	}
}
