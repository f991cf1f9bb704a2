/*
 * Board carries one forum board's row data, copied field by field from a DataRow, and exposes it
 * through properties, some of which change the value on read: Description and Announcement render
 * UBB as HTML, LastTopicTitle is shortened and LastTopicTime is formatted as text. HasNew compares
 * the last topic time with the viewer's list visit time, which UserHandler supplies when the Board
 * is built. Fix arranges ChildBoards into Rows of Row cells, _ChildColumns per row, and pads the
 * final row with boards marked Empty.
 */
using System;
using System.Data;
using System.Collections;
using DalroNia.Provider;
using DalroNia.Kernel.Handlers;

namespace DalroNia.Kernel.Entity
{
	public class Board
	{
		/// <summary>
		/// Each constructor reads this value once, so HasNew compares against that snapshot and not
		/// against a fresh value.
		/// </summary>
		private DateTime _LastVisitTime;
		public Board()
		{
			_LastVisitTime = UserHandler.GetListVisitTime();
		}

		public bool Empty
		{
			get{return _Empty;}
			set{_Empty = value;}
		}

		/// <summary>
		/// Numeric, date and bool columns are cast directly, so a NULL or differently typed value
		/// throws InvalidCastException. String columns go through ToString, so a NULL becomes "".
		/// SortId, ParentSortId, ChildBoards, Moderators and Subjects are not read here and keep
		/// their defaults.
		/// </summary>
		public Board(DataRow rs)
		{
			_BoardId = (int)rs["Id"];
			_BoardName = rs["BoardName"].ToString();
			_ParentId = (int)rs["ParentId"];
			_Description = rs["Description"].ToString();
			_Icon = rs["Icon"].ToString();
			_CategoryId = (int)rs["CategoryId"];
			_Childs = (int)rs["Childs"];
			_Topics = (int)rs["Topics"];
			_Replies = (int)rs["Replies"];
			_TodayTopics = (int)rs["TodayTopics"];
			_TodayReplies = (int)rs["TodayReplies"];
			_LastTopicId = (int)rs["LastTopicId"];
			_LastTopicUID = (int)rs["LastTopicUID"];
			_LastTopicTitle = rs["LastTopicTitle"].ToString();
			_LastTopicAuthor = rs["LastTopicAuthor"].ToString();
			_LastTopicTime = (DateTime)rs["LastTopicTime"];
			_Announcement = rs["Announcement"].ToString();
			_LastVisitTime = UserHandler.GetListVisitTime();
			_Specified = (bool)rs["Specified"];
			_Hidden = (bool)rs["Hidden"];
			// An empty or NULL Restrict column gives a Restrict with its field defaults. Any other
			// text must be XML that Serializer.XmlToObject can turn into a Restrict.
			if (rs["Restrict"].ToString() == "")
				_Restrict = new Restrict();
			else
				_Restrict = (Restrict)Serializer.XmlToObject(typeof(Restrict),rs["Restrict"].ToString());
			
			_ChildColumns =(int)rs["ChildColumns"];
			_ChildHorizontal = (bool)rs["ChildHorizontal"];
		}

		public int Id
		{
			get{return _BoardId;}
			set{_BoardId = value;}
		}

		public int CategoryId
		{
			get{return _CategoryId;}
			set{_CategoryId = value;}
		}

		public int ParentId
		{
			get{return _ParentId;}
			set{_ParentId = value;}
		}

		public int SortId
		{
			get{return _SortId;}
			set{_SortId = value;}
		}

		public int ParentSortId
		{
			get{return _ParentSortId;}
			set{_ParentSortId = value;}
		}

		public string BoardName
		{
			get{return _BoardName;}
			set{_BoardName = value;}
		}

		public string Description
		{
			// The stored UBB text is converted on every read. The setter stores raw text, so a
			// value read back is HTML and not what was set.
			get{Ubb u = UtilityHandler.GetUbb();return u.Ubb2Html(_Description);}
			set{_Description = value;}
		}

		public string Icon
		{
			get{return _Icon;}
			set{_Icon = value;}
		}

		public int Topics
		{
			get{return _Topics;}
			set{_Topics = value;}
		}

		public int Replies
		{
			get{return _Replies;}
			set{_Replies = value;}
		}

		public int TodayTopics
		{
			get{return _TodayTopics;}
			set{_TodayTopics = value;}
		}

		public int TodayReplies
		{
			get{return _TodayReplies;}
			set{_TodayReplies = value;}
		}

		public int Childs
		{
			get{return _Childs;}
			set{_Childs = value;}
		}

		public int LastTopicId
		{
			get{return _LastTopicId;}
			set{_LastTopicId = value;}
		}

		public string LastTopicTitle
		{
			// The setter keeps the full title; only reads are cut to
			// Settings.Style.MaxLengthOfLastTopicTitleAtIndex through Text.Left.
			get{return Text.Left(_LastTopicTitle,Settings.Style.MaxLengthOfLastTopicTitleAtIndex,true);}
			set{_LastTopicTitle = value;}
		}

		public string LastTopicTime
		{
			get{return _LastTopicTime.ToString(DateTimeHandler.DateTimeFormat);}
			// DateTime.Parse uses the current culture and throws FormatException on text it cannot
			// read.
			set{_LastTopicTime = DateTime.Parse(value);}
		}

		public int LastTopicUID
		{
			get{return _LastTopicUID;}
			set{_LastTopicUID = value;}
		}

		public string LastTopicAuthor
		{
			get{return _LastTopicAuthor;}
			set{_LastTopicAuthor = value;}
		}

		public bool HasLastTopic
		{
			get{return _LastTopicId != 0;}
		}

		public string Announcement
		{
			get{Ubb u = UtilityHandler.GetUbb();return u.Ubb2Html(_Announcement);}
			set{_Announcement = value;}
		}

		public Restrict Restrict
		{
			get{return _Restrict;}
			set{_Restrict = value;}
		}

		public bool Specified
		{
			get{return _Specified;}
			set{_Specified = value;}
		}

		public bool Hidden
		{
			get{return _Hidden;}
			set{_Hidden = value;}
		}

		public Board[] ChildBoards
		{
			get{return _ChildBoards;}
			set{_ChildBoards = value;}
		}

		public DataRow[] Moderators
		{
			get{return _Roles;}
			set{_Roles = value;}
		}

		public DataRow[] Subjects
		{
			get{return _Subjects;}
			set{_Subjects = value;}
		}

		public bool HasChild
		{
			get{return _Childs > 0;}
		}

		public bool HasNew
		{
			get
			{
				// Both tests must pass: the last topic is newer than the viewer's last list visit,
				// and it falls within NewTopicLimitHours of now. With a 24-hour limit and a visit
				// three days ago, a topic from 30 hours ago gives false and one from 2 hours ago
				// gives true.
				if(_LastTopicTime > _LastVisitTime)
					return _LastTopicTime > DateTime.Now.Subtract(new System.TimeSpan(Settings.Style.NewTopicLimitHours,0,0));
				else
					return false;
			}
		}

		public int TodayPosts
		{
			get{return _TodayReplies+_TodayTopics;}
		}

		public bool HasTodayNew
		{
			get{return this.TodayPosts > 0;}
		}
		public int ChildColumns
		{
			get{return _ChildColumns;}
			set{_ChildColumns = value;}
		}

		public bool ChildHorizontal
		{
			get{return _ChildHorizontal;}
			set{_ChildHorizontal = value;}
		}

		public bool HasIcon
		{
			get{return this._Icon.Trim() != "";}
		}

		public double Width
		{
			// Percentage width of one child column, less 0.1: with 4 columns, 1/4*100-0.1 = 24.9.
			get{return 1d/_ChildColumns*100d-0.1d;}
		}

		private bool _Empty;
		private int _BoardId;
		private int _CategoryId;
		private int _ParentId;
		private int _SortId;
		private int _ParentSortId;
		private string _BoardName;
		private string _Description;
		private string _Icon;
		private int _Topics;
		private int _Replies;
		private int _TodayTopics;
		private int _TodayReplies;
		private int _Childs;
		private int _LastTopicId;
		private int _LastTopicUID;
		private string _LastTopicTitle;
		private DateTime _LastTopicTime;
		private string _LastTopicAuthor;
		private string _Announcement;
		private Restrict _Restrict;
		private bool _Specified;
		private bool _Hidden;
		private Board[] _ChildBoards;
		private DataRow[] _Roles;
		private DataRow[] _Subjects;
		private bool _ChildHorizontal;
		private int _ChildColumns;
		/// <summary>
		/// row and columns hold the row Fix is filling and its cell count. They are fields, not
		/// locals, so their values carry into any later call of Fix.
		/// </summary>
		private System.Collections.ArrayList _Rows;
		private Row row;
		private int columns;
		/// <summary>
		/// 修正表格列数至同表格最大列数一致
		/// </summary>
		public void Fix()
		{			
			// Nothing happens unless children are laid out horizontally, and ChildBoards must be
			// set, because its Length is read. With 5 children and 3 columns, the first row gets
			// three boards, the fourth starts a second row, and the padding below adds one Empty
			// board.
			if(_ChildHorizontal && ChildBoards.Length >= 1)
			{				
				for(int i = 0; i < ChildBoards.Length; i++)
				{
					if(row == null)
					{
						row = new Row();
						this.Rows.Add(row);
					}
					// Once columns reaches _ChildColumns, the else branch resets it and opens a
					// new row holding the current board, which columns++ then counts as 1.
					if(columns < _ChildColumns)
					{
						row.Cells.Add(ChildBoards[i]);
					}
					else
					{
						columns = 0;
						row = new Row();
						row.Cells.Add(ChildBoards[i]);
						this.Rows.Add(row);
					}
					columns++;
				}
				if(this.Rows.Count > 0)
				{
					Row last = (Row)this.Rows[this.Rows.Count-1];
					if(last.Cells.Count != 0)
					{
						while(last.Cells.Count < _ChildColumns)
						{
							Board b = new Board();
							b.Empty=true;
							last.Cells.Add(b);
						}
					}
				}
			}
		}

		public System.Collections.ArrayList Rows
		{
			// The list is created on first read. There is no setter, so the same list serves the
			// Board for its whole life.
			get{return _Rows == null ? _Rows = new System.Collections.ArrayList() : _Rows;}
		}
	}

	public class Row
	{
		/// <summary>
		/// If null is assigned to Cells, the next read replaces it with a new empty list.
		/// </summary>
		public System.Collections.ArrayList Cells{get{return _Cells == null ? _Cells = new System.Collections.ArrayList() :_Cells;}set{_Cells=value;}}
		private System.Collections.ArrayList _Cells;
	}
}
