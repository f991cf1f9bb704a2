using System;
using System.Data;

using DalroNia.Provider;
using DalroNia.Kernel.Handlers;

namespace DalroNia.Kernel.Entity
{
	// An implementation of a topic in this forum system.

	public class Topic
	{
		// The database connection used in topic.

		private Connection _connection;

		// The user viewing the topic.

		private User _user;

		// The time that the user last visited the topic list.

		private DateTime _listVisitTime;

		// use for ubb.

		private Ubb _ubb;

		// Id of the topic.

		private int _id;

		// Type of the topic.

		private int _type;

		// The board id that that topic belongs to.

		private int _boardId;

		// The subject id that that topic belongs to.

		private int _subjectId;

		// Title of the topic.

		private string _title;

		// Body text of the topic.

		private string _body;

		// Title color of the topic.

		private string _titleColor;

		// The id of the user who published that topic.

		private int _authorId;

		// The name of the user who published that topic.

		private string _authorName;

		// The time that the topic is issued.

		private DateTime _issueTime;

		// How many times that the topic has been viewed.

		private int _views;

		// How many replies in the topic.

		private int _replies;

		// The last reply id.

		private int _lastReplyId;

		// The uid of the last author.

		private int _lastReplyUID;

		// The name of the last author.

		private string _lastReplyAuthor;

		// The time that the topic has been replied last time.

		private DateTime _lastReplyTime;

		// The vote id that that topic has.

		private int _voteId;

		// How much viewers can view the topic.

		private int _require;

		// The price of that topic.

		private int _price;

		// How long will that topic be 'Topped'.

		private int _topped;

		// Identify whether the topic has been set as 'Elite' or not.

		private bool _elited;

		// The icon style of the topic.

		private int _icon;

		// Identify whether the topic has been locked or not.

		private bool _locked;

		// Identify whether the topic has beed deleted or not.

		private bool _deleted;

		// The path of the avatar that will be set to the topic.

		private string _avatar;

		// The height that the avatar will be resized to.

		private int _hAvatar;

		// The width that the avatar will be resized to.

		private int _wAvatar;

		// The name of subject that the topic belongs to.

		private string _subjectName;

		// Inits a topic object with a user and database connection.

		public Topic ( User user, Connection conn )
		{
			_user = user;
			_connection = conn;
			_listVisitTime = UserHandler.GetListVisitTime();
		}

		// Inits a topic object with a datarow object, user's ID that
		// that topic belongs to and database connection.

		public Topic ( DataRow rs, User user, Connection conn )
		{
			_user = user;
			_connection = conn;
			_listVisitTime = UserHandler.GetListVisitTime( );

			if ( rs[SQLNames.Topic.ID].ToString() != "" ) { _id = int.Parse( rs[SQLNames.Topic.ID].ToString() ); }
			if ( rs[SQLNames.Topic.Type].ToString() != "" ) { _type = int.Parse( rs[SQLNames.Topic.Type].ToString() ); }
			if ( rs[SQLNames.Topic.BoardID].ToString() != "" ) { _boardId = int.Parse( rs[SQLNames.Topic.BoardID].ToString() ); }
			if ( rs[SQLNames.Topic.SubjectID].ToString() != "" ) { _subjectId = int.Parse( rs[SQLNames.Topic.SubjectID].ToString() ); }
			_title = rs[SQLNames.Topic.Title].ToString( );
			TitleColor = rs[SQLNames.Topic.TitleColor].ToString( );
			if ( rs[SQLNames.Topic.AuthorID].ToString( ) != "" ) { _authorId = int.Parse( rs[SQLNames.Topic.AuthorID].ToString( ) ); }
			_authorName = rs[SQLNames.Topic.AuthorName].ToString( );
			if ( rs[SQLNames.Topic.IssueTime].ToString( ) != "" ) { _issueTime = DateTime.Parse( rs[SQLNames.Topic.IssueTime].ToString( ) ); }
			if ( rs[SQLNames.Topic.Views].ToString( ) != "" ) { _views = int.Parse( rs[SQLNames.Topic.Views].ToString( ) ); }
			if ( rs[SQLNames.Topic.Replies].ToString( ) != "" ) { _replies = int.Parse( rs[SQLNames.Topic.Replies].ToString( ) ); }
			if ( rs[SQLNames.Topic.LastReplyID].ToString( ) != "" ) { _lastReplyId = int.Parse( rs[SQLNames.Topic.LastReplyID].ToString( ) ); }
			if ( rs[SQLNames.Topic.LastReplyUID].ToString( ) != "" ) { _lastReplyUID = int.Parse( rs[SQLNames.Topic.LastReplyUID].ToString( ) ); }
			_lastReplyAuthor = rs[SQLNames.Topic.LastReplyAuthor].ToString( );
			if ( rs[SQLNames.Topic.LastReplyTime].ToString( ) != "" ) { _lastReplyTime = DateTime.Parse( rs[SQLNames.Topic.LastReplyTime].ToString( ) ); }
			if ( rs[SQLNames.Topic.Require].ToString( ) != "" ) { _require = int.Parse( rs[SQLNames.Topic.Require].ToString( ) ); }
			if ( rs[SQLNames.Topic.Price].ToString( ) != "" ) { _price = int.Parse( rs[SQLNames.Topic.Price].ToString( ) ); }
			if ( rs[SQLNames.Topic.Topped].ToString( ) != "" ) { _topped = int.Parse( rs[SQLNames.Topic.Topped].ToString( ) ); }
			if ( rs[SQLNames.Topic.Elite].ToString() == "1" || rs[SQLNames.Topic.Elite].ToString().ToLower() == "true" )
			{
				_elited = true;
			}
			else
			{
				_elited = false;
			}
			if ( rs[SQLNames.Topic.Icon].ToString( ) != "" ) { _icon = int.Parse( rs[SQLNames.Topic.Icon].ToString( ) ); }
			if ( rs[SQLNames.Topic.Locked].ToString() == "1" || rs[SQLNames.Topic.Locked].ToString().ToLower() == "true" )
			{
				_locked = true;				
			}
			else
			{
				_locked = false;				
			}

			_avatar = rs[SQLNames.Topic.Avatar].ToString( );
		}

		// ID of the topic;

		public int Id
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}

		// Type of the topic;

		public int Type
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}

		// Board ID of the topic;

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

        // Subject ID of the topic;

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

		// HTML encoded title with max length defined in settings ( property );

		public string Title
		{
			get
			{
				return Text.Left( _title, Settings.Style.MaxLengthOfTopicTitleAtBoard, true );
			}
			set
			{
				_title = value;
			}
		}

		// HTML encoded title with no max length defined in settings ( property );

		public string FullTitle
		{
			get
			{
				return Text.TextEncode( _title );
			}
			set
			{
				_title = value;
			}
		}

		// Title color ( property );

		public string TitleColor
		{
			get
			{
				return String.IsNullOrEmpty(_titleColor) ? ("") : (_titleColor);
			}
			set
			{
				_titleColor = value;
			}
		}

		// UID of author ( property );

		public int AuthorId
		{
			get
			{
				return _authorId;
			}
			set
			{
				_authorId = value;
			}
		}

		// Name of author ( property ).

		public string AuthorName
		{
			get
			{
				return _authorName;
			}
			set
			{
				_authorName = value;
			}
		}

		// Time published ( property ).

		public string IssueTime
		{
			get
			{
				return _issueTime.ToString(Handlers.DateTimeHandler.DateTimeFormat);
			}
			set
			{
				_issueTime = DateTime.Parse( value);
			}
		}

		// View times ( property ).

		public int Views
		{
			get
			{
				return _views;
			}
			set
			{
				_views = value;
			}
		}

		// Reply times ( property ).

		public int Replies
		{
			get
			{
				return _replies;
			}
			set
			{
				_replies = value;
			}
		}

		// The ID of latest reply ( property ).

		public int LastReplyId
		{
			get
			{
				return _lastReplyId;
			}
			set
			{
				_lastReplyId = value;
			}
		}

		// The UID of latest reply's author ( property ).

		public int LastReplyUID
		{
			get
			{
				return _lastReplyUID;
			}
			set
			{
				_lastReplyUID = value;
			}
		}

		// The name of latest reply's author ( property ).

		public string LastReplyAuthor
		{
			get
			{
				return _lastReplyAuthor;
			}
			set
			{
				_lastReplyAuthor = value;
			}
		}

		// Time of latest reply ( property ).

		public string LastReplyTime
		{
			get
			{
				return _lastReplyTime.ToString( Handlers.DateTimeHandler.DateTimeFormat );
			}
			set
			{
				_lastReplyTime = DateTime.Parse( value );
			}
		}

		// Identify whether the topic has latest reply or not ( property, read-only ).

		public bool HasLastReply
		{
			get
			{
				return _lastReplyUID > 0;
			}
		}

		// Vote ID of the poll ( property ).

		public int VoteId
		{
			get
			{
				return _voteId;
			}
			set
			{
				_voteId = value;
			}
		}

		// The credits required to see the topic.
		// default value is "0" ( property ).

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

		// The credits required to buy the topic.
		// default value is "0" ( property ).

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

		// Identify whether the topic has been topped or not ( property ).
		// default value is "0".		

		public int Topped
		{
			get
			{
				return _topped;
			}
			set
			{
				_topped = value;
			}
		}

		// Identify whether the topic has been elited or not ( property ).
		// default value is "false".		

		public bool Elited
		{
			get
			{
				return _elited;
			}
			set
			{
				_elited = value;
			}
		}

		// The icon style of the topic ( property ).

		public int Icon
		{
			get
			{
				return _icon;
			}
			set
			{
				_icon = value;
			}
		}

		// Identify whether the topic has an icon or not ( property, read-only ).

		public bool HasIcon
		{
			get
			{
				return _icon >= 3;
			}
		}

		// The name of topic icon ( property, read-only ).

		public string IconName
		{
			get
			{
			    if (!HasIcon) return ("");
                return _icon != 3 ? ("Image/Icon/5.gif") : ("Image/Icon/3.gif");
			}
		}

		// Identify whether the topic has been locked or not ( property ).
		// default value is "false".

		public bool Locked
		{
			get
			{
				return _locked;
			}
			set
			{
				_locked = value;
			}
		}

		// Identify whether the topic has been deleted or not ( property ).

		public bool Deleted
		{
			get
			{
				return _deleted;
			}
			set
			{
				_deleted = value;
			}
		}

		// HTML encoded pager of the topic

		public string Pager
		{
			get
			{
				var url = Handlers.UtilityHandler.Url("topicshow.aspx?topicid=");
				return new MiniPager() {
					Url = url.Replace(".aspx", "-{0}.aspx").Replace("?", "/{0}?"),
					TopicId = this._id,
					Per = this._user.personal.ReplyPageSize,
					Total = this._replies + 1
				}.ToString();
			}
		}

		// Identify whether the topic has more than one page or not ( property, read-only ).

		public bool HasPager
		{
			get
			{
				return _replies / _user.personal.ReplyPageSize >= 1;
			}
		}

		// The path of the topic's avatar ( property ).

		public string Avatar
		{
			get
			{
				return _avatar;
			}
			set
			{
				_avatar = value;
			}
		}

		// The height that the topic's avatar will be resized to( property ).

		public int HAvatar
		{
			get
			{
				return _hAvatar;
			}
			set
			{
				_hAvatar = value;
			}
		}
		// The width that the topic's avatar will be resized to( property ).

		public int WAvatar
		{
			get
			{
				return _wAvatar;
			}
			set
			{
				_wAvatar = value;
			}
		}

		// Status icon of the topic ( property, read-only ).

		public string StatusIcon
		{
			get
			{
                return _locked ? ("topiclocked.gif") : ( (_type == 1) ? ("TempTopicBottom.gif") : ( (_topped > 0) ? ("topped.gif") : ( _elited ? ("TempHotTopicElite.gif") : ( (_replies >= Settings.Style.HotTopicReplies) ? ("TopicIconBFireMid.gif") : ("TopicIconBNewMid.gif") ))));
			}
		}

		// Identify whether the topic has required credit or not ( property, read-only );

		public bool HasRequire
		{
			get
			{
				return _require > 0;
			}
		}

		// Identify whether the topic has price or not ( property, read-only ).

		public bool HasPrice
		{
			get
			{
				return _price > 0;
			}
		}

		// Identify whether the topic has subject or not.

		public bool HasSubject
		{
			get
			{
				if ( _subjectId < 1 )
				{
					return false;
				}
				DataRow[] r = Handlers.UtilityHandler.GetSubjectList( _connection ).Select( SQLNames.Subject.ID + "=" + _subjectId );
				if ( r.Length > 0 )
				{
					_subjectName = r[0][SQLNames.Subject.Name].ToString( );
					return true;
				}
				return false;
			}
		}

		// Identify whether the topic is new or not.

		public bool IsNew
		{
			get
			{
				return _issueTime > _listVisitTime && _issueTime > DateTime.Now.Subtract(new TimeSpan(Settings.Style.NewTopicLimitHours, 0, 0));
			}
		}

		// the name of subject that the topic belongs to.

		public string SubjectName
		{
			get
			{
				return _subjectName;
			}
		}

		// Indentify whether the topic is decorated or not ( property, read-only ).

		public bool Decorated
		{
			get
			{
				return _titleColor != "";
			}
		}

		// Simple html encoded body text of the topic whose max length
		// is limited ( property ).

		public string Body
		{
			get
			{
				if( _ubb == null ) _ubb = Handlers.UtilityHandler.GetUbb();

				return Text.Left(
					_ubb.SimpleHtml( _body ).Replace( "<BR>", "    " ), 200 );
			}
			set
			{
				_body = value;
			}
		}

	}
}
