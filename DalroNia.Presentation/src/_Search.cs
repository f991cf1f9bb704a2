/*
 * Searches forum topics for logged-in users. SearchConditionSafetyCheck reads the query string
 * into fields: a JOIN fragment, a WHERE clause, sort settings and pager items. If it returns
 * false, the empty search form is shown with a date range running from two months ago to today.
 * Otherwise SearchResultCount sets and caps the pager total, and SearchResultOutput reuses the
 * same fields to fetch one page of topics. Both query methods depend on the fields being set
 * first.
 */
using System;
using System.Text.RegularExpressions;
using DalroNia.Kernel;
using static DalroNia.Kernel.DALFactory.DataAccess;
using DalroNia.Kernel.Entity;
using DalroNia.Kernel.Handlers;
using DalroNia.Provider;

// ReSharper disable once CheckNamespace
public class _Search : Main
{
    /// <summary>
    /// Collects the normalized query values through SetItem, so that page links repeat the same
    /// search.
    /// </summary>
    private readonly Pager _listPager = new Pager();
    private string _searchCondition;
    private string _searchTable;
    private string _keyword;
    private string _sortDirection;
    private string _sortField;


    private void Page_Load(object sender, EventArgs e)
    {
        Using("search");
        // False means no keyword, user name or user id was given, so only the form is shown.
        var flag = SearchConditionSafetyCheck();
        if (flag)
        {
            AddStep("搜索", "");
            SearchResultCount();
            SearchResultOutput();
        }
        else
        {
            UtilityHandler.CheckActionSpan(user, ActionSpanEnum.Search);
            AddStep("搜索", "topic_244");
            Set("start", DateTime.Now.AddMonths(-2).ToString("yyyy-MM-dd"));
            Set("end", DateTime.Now.ToString("yyyy-MM-dd"));
            Set("UserSearch", !(user.NormalPermission.UserSearch == PermissionEnum.Disable));
        }
        Set("searched", flag);
        Set("boards", new BoardStruct().ToString());
        Output();
    }


    private bool SearchConditionSafetyCheck()
    {
        _keyword = Get("keyword");
        // Keywords failing Text.IsSafety are dropped. Accepted ones are SQL-encoded, stripped of
        // '%', and have whitespace runs collapsed, so "  a   b " becomes "a b".
        if (!Text.IsSafety(_keyword))
            _keyword = "";
        else
        {
            _keyword = SqlEncode(_keyword).Replace("%", "");
            _keyword = Regex.Replace(_keyword, @"\s+", " ").Trim();
        }

        string searchField = SqlEncode(Get("field"));
        // Only "title" and "content" are accepted; any other value searches titles.
        if (searchField != "title" && searchField != "content")
            searchField = "title";

        string userKeyword = Get("user");
        if (!Text.IsSafety(userKeyword))
            userKeyword = "";

        string userId = Get("uid");
        if (!Text.IsNumeric(userId))
            userId = "";

        // With no keyword, user name or numeric uid there is nothing to filter on, and the
        // remaining fields stay unset.
        if (_keyword.Length == 0 && userKeyword.Length == 0 && userId.Length == 0)
            return false;

        string boardId = Get("posed_on");
        if (!Text.IsSafety(boardId))
            boardId = "";

        // st=2 with a user filter joins the Reply table. The condition starts as "1=1" so each
        // later filter can be appended with " AND".
        if (Get("st") == "2" && (userKeyword != "" || userId != ""))
        {
            _searchTable = "INNER JOIN [<@'@>Reply] ON <@'@>Reply.TopicId = <@'@>Topic.Id ";
            _searchCondition = " WHERE 1=1";
            _listPager.SetItem("st", "2");
        }
        else
        {
            _searchTable = "";
            _searchCondition = " WHERE 1=1";
        }

        var startMonthDateTime = DateTime.Now;
        var endMonthDateTime = DateTime.Now;
        string startMonth = SqlEncode(Get("start"));
        string endMonth = SqlEncode(Get("End"));
        // The range applies only when both "start" and "End" are given. The end is extended to
        // 23:59:59 so its whole day is included, and a parse failure shows a retry prompt.
        if (startMonth != "" && endMonth != "")
        {
            try
            {
                startMonthDateTime = DateTime.Parse(startMonth);
                endMonthDateTime = DateTime.Parse(endMonth + " 23:59:59");
            }
            catch
            {
                Prompt("月份错误重试！");
            }
            _searchCondition += " AND (<@'@>Topic.IssueTime BETWEEN " +
                                DataService.DateVar(startMonthDateTime.ToString("yyyy-MM-dd")) + " AND " +
                                DataService.DateVar(endMonthDateTime.ToString("yyyy-MM-dd HH:mm:ss")) + ")";
            _listPager.SetItem("start", startMonthDateTime.ToString("yyyy-MM-dd"));
            _listPager.SetItem("End", endMonthDateTime.ToString("yyyy-MM-dd"));
        }

        // "0", "all" or empty means every board. A comma list becomes a quoted IN list, so "3, 5"
        // gives IN ('3','5').
        if (boardId != "0" && boardId != "all" && boardId != string.Empty)
        {
            if (boardId.IndexOf(",") != -1)
            {
                var boardIds = boardId.Split(',');
                for (var i = 0; i < boardIds.Length; i++)
                    boardIds[i] = "'" + SqlEncode(boardIds[i].Trim()) + "'";
                _searchCondition += " AND <@'@>Topic.BoardId IN (" + string.Join(",", boardIds) + ")";
            }
            else
                _searchCondition += " AND <@'@>Topic.BoardId = '" + SqlEncode(boardId) + "'";
            _listPager.SetItem("posed_on", boardId);
        }

        // A user name takes precedence over uid. With scope=all, topics whose last reply came from
        // that user also match.
        if (userKeyword != "")
        {
            if (Get("scope") == "all")
                _searchCondition += " AND (<@'@>Topic.AuthorName = '" + SqlEncode(userKeyword) +
                                    "' OR <@'@>Topic.LastReplyAuthor = '" + SqlEncode(userKeyword) + "')";
            else
                _searchCondition += " AND <@'@>Topic.AuthorName = '" + SqlEncode(userKeyword) + "'";
            _listPager.SetItem("user", userKeyword);
        }
        else if (userId != "")
        {
            if (Get("scope") == "all")
                _searchCondition += " AND (<@'@>Topic.AuthorId = " + userId +
                                    " OR <@'@>Topic.LastReplyUID = " + userId + ")";
            else
                _searchCondition += " AND <@'@>Topic.AuthorId = " + userId;
        }

        if (_keyword != "")
        {
            _listPager.SetItem("field", searchField);
            string keywordCondition;
            // Content search runs only when UserSearch is not Disable; it joins Reply and matches
            // title or reply body. Otherwise only the title is matched.
            if (searchField == "content" && user.NormalPermission.UserSearch != PermissionEnum.Disable)
            {
                _searchTable = "INNER JOIN [<@'@>Reply] ON <@'@>Reply.TopicId = <@'@>Topic.Id ";
                keywordCondition = "(<@'@>Topic.Title LIKE '%" + SqlEncode(_keyword) +
                                   "%' OR <@'@>Reply.Body LIKE '%" + SqlEncode(_keyword) + "%')";
            }
            else
                keywordCondition = "<@'@>Topic.Title LIKE '%" + SqlEncode(_keyword) + "%'";
            _searchCondition += " AND " + keywordCondition;
            _listPager.SetItem("keyword", _keyword);
        }

        _sortDirection = Get("order");
        // Sort direction and field go into ORDER BY as text, so only listed values are kept;
        // anything else falls back to DESC and Id.
        if (_sortDirection != "DESC" && _sortDirection != "ASC")
            _sortDirection = "DESC";
        _listPager.SetItem("order", _sortDirection);

        _sortField = Get("sort");
        if (_sortField != "Id" && _sortField != "IssueTime" && _sortField != "LastReplyTime" &&
            _sortField != "Views")
            _sortField = "Id";
        _listPager.SetItem("sort", _sortField);
        return true;
    }


    private void SearchResultCount()
    {
        // The COUNT query runs only when GetTotal returns false, using the same JOIN and WHERE as
        // the page query.
        if (!_listPager.GetTotal())
        {
            string searchResult = string.Empty;
            searchResult = "SELECT COUNT(*) FROM [<@'@>Topic] " + _searchTable + _searchCondition;

            _listPager.Total = (int)conn.ExecuteScalar(searchResult);
        }
        _listPager.Calculate();
        // Caps results at 20 pages and clamps the current page to it: if Calculate yields 25
        // pages, page 23 becomes page 20.
        _listPager.MaxPage = Math.Min(20, _listPager.MaxPage);
        _listPager.CurrentPage = Math.Min(_listPager.CurrentPage, _listPager.MaxPage);
        Set("pager", _listPager.ToString());
    }


    private void SearchResultOutput()
    {
        // With zero matches a message is shown instead of running the page query.
        if (_listPager.Total == 0)
        {
            Prompt("没有找到匹配的记录");
            return;
        }
        // For page n > 1, the inner query takes the first PreviousRecords sort values. The outer
        // query then keeps only rows beyond the smallest of them (DESC) or the largest (ASC).
        // Example: DESC by Id, 20 per page, page 3 takes the top 40 Ids, then returns 20 rows with
        // Id below their minimum.
        var compare = "<";
        var aggregate = "MIN";
        if (_sortDirection == "ASC")
        {
            compare = ">";
            aggregate = "MAX";
        }
        string sqlQuery;
        sqlQuery = "SELECT TOP " + _listPager.Per + " *, (SELECT BoardName FROM [<@'@>Board] WHERE <@'@>Board.Id = <@'@>Topic.BoardId) AS BoardName FROM [<@'@>Topic] " + _searchTable + _searchCondition;
        if (_listPager.CurrentPage > 1)
        {
            sqlQuery += " AND <@'@>Topic." + _sortField + " " + compare + " (SELECT " + aggregate + "(" + _sortField + ")";
            sqlQuery += " FROM (SELECT TOP " + _listPager.PreviousRecords + " <@'@>Topic." + _sortField +
                        " FROM [<@'@>Topic] " + _searchTable + _searchCondition +
                        " ORDER BY <@'@>Topic." + _sortField + " " + _sortDirection + ") AS T)";
        }
        sqlQuery += " ORDER BY <@'@>Topic." + _sortField + " " + _sortDirection;

        var dataTable = conn.ExecuteQuery(sqlQuery);
        var result = new SearchResult[dataTable.Rows.Count];
        for (var i = 0; i < result.Length; i++)
        {
            result[i] = new SearchResult(dataTable.Rows[i]);
        }
        Set("data", result);
    }


    protected override void OnInit(EventArgs e)
    {
        // The login requirement is enforced in OnInit, before Page_Load runs.
        UtilityHandler.RequireLogin();
        InitializeComponent();
        base.OnInit(e);
    }


    private void InitializeComponent()
    {
        Load += Page_Load;
    }
}
