/*
 * Holds one search hit: a topic with its board, author, counters and last-reply details. The row
 * constructor converts each column through its string form and skips empty values, so a null
 * column leaves the field at 0, false, DateTime.MinValue or an empty string. An instance made with
 * the parameterless constructor is filled through the setters instead. Several getters format for
 * display, and StatusIcon picks an image from the topic state.
 */
using System;
using System.Data;

using DalroNia.Kernel.Handlers;
using DalroNia.Provider;
using static DalroNia.Provider.Settings;

namespace DalroNia.Kernel.Entity
{
	public class SearchResult
	{
		private int id;
        private int type;
        private int boardId;
        private string boardName;
        private string title;
        private int authorId;
        private string authorName;
        private DateTime issueTime;
        private int views;
        private int replies;
        private int lastReplyUid;
        private string lastReplyAuthor;
        private DateTime lastReplyTime;
        private int topped;
        private bool elited = false;
        private bool locked = false;
		
		public SearchResult()
		{ }
		
		public SearchResult(DataRow rs)
		{
            // Convert.ToDateTime on the string form parses with the current culture. The text the
            // column gives must therefore parse under that culture.
            if (rs["lastreplytime"].ToString() != "")
			{
                this.lastReplyTime =  Convert.ToDateTime(rs["lastreplytime"].ToString());
			}
			this.lastReplyAuthor = rs["LastReplyAuthor"].ToString();
            if (rs["lastreplyuid"].ToString() != "")
			{
                this.lastReplyUid = Convert.ToInt32(rs["lastreplyuid"].ToString());
			}
            if (rs["views"].ToString() != "")
			{
                this.views = Convert.ToInt32(rs["views"].ToString());
			}
            if (rs["replies"].ToString() != "")
			{
                this.replies = Convert.ToInt32(rs["replies"].ToString());
			}
            if (rs["issuetime"].ToString() != "")
			{
                this.issueTime = Convert.ToDateTime(rs["issuetime"].ToString());
			}
            this.authorName = rs["authorname"].ToString();
            if (rs["authorid"].ToString() != "")
			{
                this.authorId = Convert.ToInt32(rs["authorid"].ToString());
			}
            this.boardName = rs["BoardName"].ToString();
			this.title = rs["title"].ToString();
            if (rs["boardid"].ToString() != "")
			{
                this.boardId = Convert.ToInt32(rs["boardid"].ToString());
			}
            if (rs["Id"].ToString() != "")
			{
                this.id = Convert.ToInt32(rs["Id"].ToString());
			}
            if (rs["type"].ToString() != "")
			{
                this.type = Convert.ToInt32(rs["type"].ToString());
			}
            if(rs["Locked"].ToString() != "")
	        {//兼容处理版块表closed值为null
                // Only "1", or "yes" in any case, means locked. Other non-empty text such as "0"
                // or "true" gives false, and an empty value keeps the field's initial false.
                if ((rs["Locked"].ToString() == "1") || (rs["Locked"].ToString().ToLower() == "yes"))
                {
                    this.locked = true;
                }
                else
                {
                    this.locked = false;
                }
	        }
            if(rs["elited"].ToString() != "")
	        {
                // Same rule as Locked: "1", or "yes" in any case, marks the topic elite.
                if ((rs["elited"].ToString() == "1") || (rs["elited"].ToString().ToLower() == "yes"))
                {
                    this.elited = true;
                }
                else
                {
                    this.elited = false;
                }
	        }
			if(rs["topped"].ToString() != "")
			{
                this.topped = Convert.ToInt32(rs["topped"].ToString());
			}
		}
		
		
		#region Props
		public int Id
		{
			get { return id; }
			set { this.id = value; }
		}
		
		public int Type
		{
            get { return type; }
            set { this.type = value; }
		}
		public int BoardId
		{
            get { return boardId; }
            set { this.boardId = value; }
		}
        public string BoardName
        {
            get { return this.boardName; }
            set { this.boardName = value; }
        }
		public string Title
		{
            // Only the getter passes the title through Text.Left with length 56. The field keeps
            // whatever the setter or row stored.
            get { return Text.Left(title,56,true); }
            set { this.title = value; }
		}
		public int AuthorId
		{
            get { return authorId; }
            set { this.authorId = value; }
		}
		public string AuthorName
		{
            get { return authorName; }
            set { this.authorName = value; }
		}
		public string IssueTime
		{
            get { return issueTime.ToString(DateTimeHandler.DateTimeFormat); }
            // The setter parses with Convert.ToDateTime under the current culture. A null value
            // gives DateTime.MinValue, and text that cannot be parsed throws FormatException.
            set { this.issueTime = Convert.ToDateTime(value); }
		}
		public int Views
		{
            get { return views; }
            set { this.views = value; }
		}
		public int Replies
		{
            get { return replies; }
            set { this.replies = value; }
		}
		public int LastReplyUID
		{
            get { return lastReplyUid; }
            set { this.lastReplyUid = value; }
		}
        public string LastReplyAuthor
        {
            // Only an empty string is swapped for the placeholder. A null stored through the
            // setter is returned as null.
            get { return lastReplyAuthor == "" ? "无" : lastReplyAuthor ; }
            set { this.lastReplyAuthor = value; }
        }
		public string LastReplyTime
		{
            get { return lastReplyTime.ToString(DateTimeHandler.DateTimeFormat); }
            set { this.lastReplyTime = Convert.ToDateTime(value); }
		}
		public bool HasLastReply
		{
            // Depends only on lastreplyuid being positive, not on the time or author columns. A
            // row with an empty lastreplyuid gives false.
            get { return lastReplyUid > 0; }
		}
        public int Topped
        {
            get { return topped; }
            set { this.topped = value; }
		}
        public bool Elited
        {
            get { return elited; }
            set { this.elited = value; }
		}
        public bool Locked
        {
            get { return locked; }
            set { this.locked = value; }
        }
		/// <summary>
		/// The first matching check wins: locked, then shared (type 1), topped, elite and hot. A
		/// locked topic with topped 3 gets the plain folder. An unlocked, non-shared one with
		/// topped 3 gets a whole img element followed by "3", not a bare path.
		/// </summary>
		public string StatusIcon
		{
            get
            {
                if (locked)
                    return "res/openfolder.gif";
                if (type == 1)
                    return "res/share.gif";
                if (topped > 0)
                    return "<img src=\"res/topped.gif\" alt=\"该主题被设为置顶主题\" />" + topped;
                if(elited)
                    return "res/elited.gif";
                // The comparison is inclusive: with a HotTopicReplies of 20, 20 replies count as
                // hot and 19 do not.
                if (replies >= Style.HotTopicReplies)
                    return "res/openhotfolder.gif";
                return "res/openfolder.gif";
            }
		}
		#endregion
	}
}
