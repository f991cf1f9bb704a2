/*
 * Holds the fields of a forum post being created or edited, and saves it through DataService on
 * the shared connection. Callers set the properties first. Each save method then validates the
 * text, writes the post and updates a session flag and cache entries. New posts also update
 * credits and site statistics. Edit saves may append an edit note to the content before writing
 * it.
 */
using System;
using System.Data;

using DalroNia.Provider;
using DalroNia.Kernel;
using DalroNia.Kernel.Handlers;
using static DalroNia.Kernel.DALFactory.DataAccess;

namespace DalroNia.Kernel.Entity
{
	public class Article
	{
		private Connection conn;
		private User _user;
		private int _uid;
		private int _replyId;
		private int _topicId;
		private int _boardId;
		private int _tag;
		private int _require;
		private int _price;
		private string _author;
		private string _title;
		private string _content;
		private int _subjectId;
		private int _iconId;
		private string _attachIds;
		private string _voteIds;

		/// <summary>
		/// Adds one to the visit count of the cached visit row for this topic and stamps the last
		/// poster and time. It acts only when the visit table is cached and exactly one row matches
		/// _topicId, so a missing or duplicated row leaves the cache as it is.
		/// </summary>
		private void update()
		{
			object visitTable = CacheProvider.Get(DataCacheKey.VisitTable);
			if (visitTable != null)
			{
				DataRow[] rows = ((DataTable)visitTable).Select("TopicId=" + _topicId);
				if (rows.Length == 1)
				{
					rows[0]["Visits"] = (int)rows[0]["Visits"] + 1;
					rows[0]["UID"] = _uid;
					rows[0]["Author"] = _author;
					rows[0]["LastViewTime"] = DateTime.Now;
				}
			}
		}
		/// <summary>
		/// A title that is blank, that is empty once spaces are removed, or that is longer than 100
		/// characters triggers a prompt.
		/// </summary>
		private void checkTitle()
		{
			if (_title == null || _title.Trim() == String.Empty)
				UtilityHandler.Prompt("标题不能为空。");
			if (_title.Replace(" ", "").Trim() == String.Empty)
				UtilityHandler.Prompt("标题中不能含有多余的空白。");
			if (_title.Length > 100)
				UtilityHandler.Prompt("标题长度不得超过100。");
		}
		/// <summary>
		/// Content must be non-blank and at most 10485760 characters long (10 × 1024 × 1024).
		/// </summary>
		private void checkContent()
		{
			if (_content == null || _content.Trim() == String.Empty)
				UtilityHandler.Prompt("主题内容不能为空。");
			if (_content.Length > 10485760)
				UtilityHandler.Prompt("主题内容不能超过10MB。");
		}

		public Article(Connection conn)
		{
			this.conn = conn;
		}

		/// <summary>
		/// Created lazily on the same connection the first time it is read, unless a caller has
		/// already assigned a user.
		/// </summary>
		public User user
		{
			get
			{
				if (_user == null)
					_user = new User(conn);
				return _user;
			}
			set
			{
				_user = value;
			}
		}
		public int UID
		{
			get
			{
				return _uid;
			}
			set
			{
				_uid = value;
			}
		}
		public int ReplyId
		{
			get
			{
				return _replyId;
			}
			set
			{
				_replyId = value;
			}
		}
		public int TopicId
		{
			get
			{
				return _topicId;
			}
			set
			{
				_topicId = value;
			}
		}
		public int BoardId
		{
			get
			{
				return _boardId;
			}
			set
			{
				_boardId = value;
			}
		}
		public int Tag
		{
			get
			{
				return _tag;
			}
			set
			{
				_tag = value;
			}
		}
		public int Require
		{
			get
			{
				return _require;
			}
			set
			{
				_require = value;
			}
		}
		public int Price
		{
			get
			{
				return _price;
			}
			set
			{
				_price = value;
			}
		}
		public string Author
		{
			get
			{
				return _author;
			}
			set
			{
				_author = value;
			}
		}
		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				_title = value;
			}
		}
		public string Content
		{
			get
			{
				return _content;
			}
			set
			{
				_content = value;
			}
		}
		public int SubjectId
		{
			get
			{
				return _subjectId;
			}
			set
			{
				_subjectId = value;
			}
		}
		public int IconId
		{
			get
			{
				return _iconId;
			}
			set
			{
				_iconId = value;
			}
		}
		public string AttachIds
		{
			get
			{
				return _attachIds;
			}
			set
			{
				_attachIds = value;
			}
		}
		public string VoteIds
		{
			get
			{
				return _voteIds;
			}
			set
			{
				_voteIds = value;
			}
		}

		/// <summary>
		/// 保存为新的回复
		/// </summary>
		public void SaveAsNewReply()
		{
			UtilityHandler.CheckActionSpan(user, ActionSpanEnum.Post);
			checkContent();
			// The out parameter fills _replyId with the new reply's id; update runs afterwards so
			// the cached visit row reflects this reply.
			DataService.SaveAsNewReply(_topicId, _boardId, _title, _content, _uid, _author, Fetch.UserIp, _tag, _attachIds, _voteIds, out _replyId, conn);
			update();
			UserHandler.CalculateCredits(user.UID, Action.NewReply, conn);
			// A reply increments TodayTopics as well as Replies before the statistics are saved.
			Settings.Statistic.Replies++;
			Settings.Statistic.TodayTopics++;
			Settings.Statistic.Save();
			SessionProvider.Set(DataSessionKey.DoDelete, "true");
			CacheProvider.Remove(DataCacheKey.NewestReply);
			CacheProvider.Remove(DataCacheKey.NewestAttach);
		}
		/// <summary>
		/// 保存为新主题
		/// </summary>
		public void SaveAsNewTopic()
		{
			UtilityHandler.CheckActionSpan(user, ActionSpanEnum.Post);
			checkTitle();
			checkContent();
			// Both _topicId and _replyId are filled from the out parameters, so after this call
			// the object refers to the stored topic.
			DataService.SaveAsNewTopic(_boardId, _title, _content, _uid, _author, Fetch.UserIp, _tag, _require, _price, _iconId, _subjectId, _attachIds, _voteIds, out _topicId, out _replyId, conn);
			UserHandler.CalculateCredits(user.UID, Action.NewTopic, conn);
			Settings.Statistic.Topics++;
			Settings.Statistic.TodayTopics++;
			Settings.Statistic.Save();
			SessionProvider.Set(DataSessionKey.DoDelete, "true");
			CacheProvider.Remove(DataCacheKey.NewestReply);
			CacheProvider.Remove(DataCacheKey.NewestAttach);
		}
		public void SaveAsTopicModification(int effectminutes)
		{
			checkTitle();
			checkContent();
			// The note is added to _content before ModifyTopic runs, so it is stored with the
			// post.
			appendEditNote(effectminutes);
			DataService.ModifyTopic(_replyId, _topicId, _boardId, _title, _content, _attachIds, _voteIds, _tag, _require, _price, _iconId, _subjectId, conn);
			SessionProvider.Set(DataSessionKey.DoDelete, "true");
			CacheProvider.Remove(DataCacheKey.NewestReply);
			CacheProvider.Remove(DataCacheKey.NewestAttach);
		}
		public void SaveAsReplyModification(int effectminutes)
		{
			checkContent();
			appendEditNote(effectminutes);
			SessionProvider.Set(DataSessionKey.DoDelete, "true");
			DataService.ModifyReply(_replyId, _topicId, _boardId, _content, _attachIds, _voteIds, _tag, conn);
		}
		/// <summary>
		/// An admin's edit adds no note. When a non-admin edits a post whose _uid differs from
		/// their own, a note with the editor's name and the time is added. When authors edit their
		/// own post, a time note is added only if effectminutes exceeds
		/// Settings.Access.ReeditEffectMinutes. With a limit of 10, for example, 30 adds the note
		/// and 5 does not.
		/// </summary>
		private void appendEditNote(int effectminutes)
		{
			if (!user.IsAdmin)
			{
				if (_uid != user.UID)
					_content += "[size=2][color=#808080]本帖最后由 " + user.Username + " 于 " + DateTime.Now.ToString("M月d日 HH:mm") + " 由论坛管理员编辑过[/color][/size]";
				else if (effectminutes > Settings.Access.ReeditEffectMinutes)
					_content += "[size=2][color=#808080]本帖最后编辑于 " + DateTime.Now.ToString("M月d日 HH:mm") + "[/color][/size]";
			}
		}
	}
}
