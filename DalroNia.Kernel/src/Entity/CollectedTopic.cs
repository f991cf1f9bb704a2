/*
 * Read-only view of one collected-topic row, filled from a DataRow in the constructor. Both dates
 * are returned as strings in DateTimeHandler.DateTimeFormat and the title is cut by Text.Left to
 * 36, so callers get display-ready values rather than raw fields.
 */
using System;

namespace DalroNia.Kernel.Entity
{
	public class CollectedTopic
	{
		#region Fields
		private int _id;
		private DateTime _addTime;
		private int _topicId;
		private string _title;
		private int _authorId;
		private string _authorName;
		private int _replies;
		private int _views;
		private int _lastReplyUserId;
		private string _lastReplyAuthor;
		private DateTime _lastReplyTime;
		#endregion

		#region Constructors
		public CollectedTopic(System.Data.DataRow rs)
		{
			// Each column is cast straight to its type, so a DBNull or a value of another type
			// here throws InvalidCastException.
			this._id = (int)rs["ID"];
			this._addTime = (DateTime)rs["AddTime"];
			this._topicId = (int)rs["TopicID"];
			this._title = rs["Title"].ToString();
			this._authorId = (int)rs["AuthorID"];
			this._authorName = rs["AuthorName"].ToString();
			this._replies = (int)rs["Replies"];
			this._views = (int)rs["Views"];
			// An empty LastReplyUserID (DBNull's ToString is an empty string) skips the cast and
			// leaves the field at 0, which HasLastReply reads as no reply.
			if (rs["LastReplyUserID"].ToString() != "")
			{
				this._lastReplyUserId = (int)rs["LastReplyUserID"];
			}
			this._lastReplyAuthor = rs["LastReplyAuthor"].ToString();
			this._lastReplyTime = (DateTime)rs["LastReplyTime"];
		}
		#endregion

		#region Properties
		public int Id
		{
			get
			{
				return this._id;
			}
		}
		public string AddTime
		{
			get
			{
				return this._addTime.ToString(DalroNia.Kernel.Handlers.DateTimeHandler.DateTimeFormat);
			}
		}
		public int TopicId
		{
			get
			{
				return this._topicId;
			}
		}
		public string Title
		{
			get
			{
				return DalroNia.Provider.Text.Left(this._title, 36, true);
			}
		}
		public int AuthorId
		{
			get
			{
				return this._authorId;
			}
		}
		public string AuthorName
		{
			get
			{
				return this._authorName;
			}
		}
		public int Replies
		{
			get
			{
				return this._replies;
			}
		}
		public int Views
		{
			get
			{
				return this._views;
			}
		}
		public int LastReplyUID
		{
			get
			{
				return this._lastReplyUserId;
			}
		}
		public string LastReplyAuthor
		{
			get
			{
				return this._lastReplyAuthor;
			}
		}
		public string LastReplyTime
		{
			get
			{
				return this._lastReplyTime.ToString(DalroNia.Kernel.Handlers.DateTimeHandler.DateTimeFormat);
			}
		}
		/// <summary>
		/// True only when a non-zero LastReplyUserID was read, so a row whose last replier ID is 0
		/// also counts as having no reply.
		/// </summary>
		public bool HasLastReply
		{
			get
			{
				return this._lastReplyUserId != 0;
			}
		}
		#endregion
	}
}
