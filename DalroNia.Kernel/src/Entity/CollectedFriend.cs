/*
 * Holds one collected-friend record read from a DataRow and exposes its columns as properties,
 * some formatted for display. The row constructor parses each optional column into a typed field
 * and leaves the default when the column text is empty. Group, Status and Post are derived on
 * every read from the stored fields. Group also queries through the connection held by the
 * instance.
 */
using System;
using System.Data;
using DalroNia.Provider;
using DalroNia.Kernel.Handlers;

namespace DalroNia.Kernel.Entity
{
	/// <summary>
	/// 收藏好友（操作对象请使用FriendSchema，这里仅是数据结构）
	/// </summary>
	public class CollectedFriend
	{
        /// <summary>
        /// Used only by the Group property, to resolve the group through UserHandler.
        /// </summary>
        Connection conn;

		int _id;
		DateTime _add_time;
		string _description;		//记录所属用户收藏/推荐时添加的描述，操作时不可使用
		int _uid;
		string _username;
		bool _sex;
		int _group_id;		//计算值，操作时请使用Group属性
		int _credit0;		//计算值，操作时请使用Group属性
		int _credit1;
		DateTime _last_login_time;
		DateTime _join_time;
		bool _online;
		int _online_total;
		int _topics;
		int _replies;
		int _elites;
		int _logins;
		int _deletes;
		bool _locked;
		DateTime _unlock_time;
		bool _activated;

        /// <summary>
        /// Leaves every field at its default: numbers 0, flags false, dates DateTime.MinValue and
        /// _description null.
        /// </summary>
        public CollectedFriend(Connection conn)
        {
            this.conn = conn;
        }

        /// <summary>
        /// ID, AddTime and UID are cast directly, so these columns must be non-null and hold
        /// exactly int and DateTime. Every other column goes through ToString. A DBNull value
        /// yields an empty string there, so the field keeps its default.
        /// </summary>
        public CollectedFriend(DataRow rs, Connection conn)
        {
            this.conn = conn;
            _id = (int)rs["ID"];
            _add_time = (DateTime)rs["AddTime"];
            _description = rs["Description"].ToString();
            _uid = (int)rs["UID"];
            _username = rs["Username"].ToString();
            // Boolean columns count as true for "1" or "true" in any letter case. Any other
            // non-empty text, such as "0" or "False", gives false.
            if (rs["Sex"].ToString() != "")
            {
                if (rs["Sex"].ToString() == "1" || rs["Sex"].ToString().ToLower() == bool.TrueString.ToLower())
                {
                    _sex = true;
                }
                else
                {
                    _sex = false;
                }
            }
            if (rs["GroupID"].ToString() != "")
            {
                // int.Parse throws on text that is not a whole number, such as "1.5", so numeric
                // columns must hold integers or be empty.
                _group_id = int.Parse(rs["GroupID"].ToString());
            }
            if (rs["Credit0"].ToString() != "")
            {
                _credit0 = int.Parse(rs["Credit0"].ToString());
            }
            if (rs["Credit1"].ToString() != "")
            {
                _credit1 = int.Parse(rs["Credit1"].ToString());
            }
            if (rs["LastTime"].ToString() != "")
            {
                // DateTime.Parse uses the current culture and throws if the stored text cannot be
                // read as a date.
                _last_login_time = DateTime.Parse(rs["LastTime"].ToString());
            }
            if (rs["JoinTime"].ToString() != "")
            {
                _join_time = DateTime.Parse(rs["JoinTime"].ToString());
            }
            if (rs["Online"].ToString() != "")
            {
                if (rs["Online"].ToString() == "1" || rs["Online"].ToString().ToLower() == bool.TrueString.ToLower())
                {
                    _online = true;
                }
                else
                {
                    _online = false;
                }
            }
            if (rs["OnlineTotal"].ToString() != "")
            {
                _online_total = int.Parse(rs["OnlineTotal"].ToString());
            }
            if (rs["Topics"].ToString() != "")
            {
                _topics = int.Parse(rs["Topics"].ToString());
            }
            if (rs["Replies"].ToString() != "")
            {
                _replies = int.Parse(rs["Replies"].ToString());
            }
            if (rs["Elites"].ToString() != "")
            {
                _elites = int.Parse(rs["Elites"].ToString());
            }
            if (rs["Logins"].ToString() != "")
            {
                _logins = int.Parse(rs["Logins"].ToString());
            }
            if (rs["Deletes"].ToString() != "")
            {
                _deletes = int.Parse(rs["Deletes"].ToString());
            }
            if (rs["Locked"].ToString() != "")
            {
                if (rs["Locked"].ToString() == "1" || rs["Locked"].ToString().ToLower() == bool.TrueString.ToLower())
                {
                    _locked = true;
                }
                else
                {
                    _locked = false;
                }
            }
            if (rs["UnlockTime"].ToString() != "")
            {
                _unlock_time = DateTime.Parse(rs["UnlockTime"].ToString());
            }
            if (rs["Activated"].ToString() != "")
            {
                if (rs["Activated"].ToString() == "1" || rs["Activated"].ToString().ToLower() == bool.TrueString.ToLower())
                {
                    _activated = true;
                }
                else
                {
                    _activated = false;
                }
            }
        }


		public int Id
		{
			get
			{
				return _id;
			}
		}

		/// <summary>
		/// Formatted with the shared DateTimeHandler pattern, unlike LastTime and JoinTime, which
		/// use a fixed minute-precision pattern.
		/// </summary>
		public string AddTime
		{
			get
			{
				return _add_time.ToString(DateTimeHandler.DateTimeFormat);
			}
		}

		public string Description
		{
			get
			{
				// Only the exact two-character sequence "\n\r" becomes "<br />". A "\r\n" pair or
				// a lone "\n" passes through unchanged.
				return _description.Replace("\n\r", "<br />");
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

		public string Username
		{
			get
			{
				return _username;
			}
			set
			{
				_username = value;
			}
		}

		public bool Sex
		{
			get
			{
				return _sex;
			}
			set 
			{
				_sex = value;
			}
		}

		public int GroupId
		{
			get
			{
				return _group_id;
			}
			set
			{
				_group_id = value;
			}
		}

		/// <summary>
		/// Calls UserHandler.GetGroup on every read, passing the current _group_id and _credit0.
		/// Changing GroupId or Credit0 therefore changes the next result.
		/// </summary>
		public Group Group
		{
			get
			{
				return UserHandler.GetGroup(_group_id, _credit0, conn);
			}
		}
		
		public int Credit0
		{
			get
			{
				return _credit0;
			}
			set
			{
				_credit0 = value;
			}
		}
			
		public int Credit1
		{
			get
			{
				return _credit1;
			}
			set
			{
				_credit1 = value;
			}
		}
		
		/// <summary>
		/// The getter drops seconds, so a value set and read back keeps only minute precision. The
		/// setter throws if the string cannot be parsed.
		/// </summary>
		public string LastTime
		{
			get
			{
				return _last_login_time.ToString("yyyy-MM-dd HH:mm");
			}
			set
			{
				_last_login_time = DateTime.Parse(value);
			}
		}
		
		public string JoinTime
		{
			get
			{
				return _join_time.ToString("yyyy-MM-dd HH:mm");
			}
			set
			{
				_join_time = DateTime.Parse(value);
			}
		}
		
		public bool Online
		{
			get
			{
				return _online;
			}
			set
			{
				_online = value;
			}
		}
			
		public int OnlineTotal
		{
			get
			{
				return _online_total;
			}
			set
			{
				_online_total = value;
			}
		}
		
		public int Topics
		{
			get
			{
				return _topics;
			}
			set
			{
				_topics = value;
			}
		}
	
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
	
		public int Elites
		{
			get
			{
				return _elites;
			}
			set
			{
				_elites = value;
			}
		}
	
		public int Logins
		{
			get
			{
				return _logins;
			}
			set
			{
				_logins = value;
			}
		}
		
		public int Deletes
		{
			get
			{
				return _deletes;
			}
			set
			{
				_deletes = value;
			}
		}
			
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
		
		public DateTime UnlockTime
		{
			get
			{
				return _unlock_time;
			}
			set
			{
				_unlock_time = value;
			}
		}
		
		public bool Activated
		{
			get
			{
				return _activated;
			}
			set 
			{
				_activated = value;
			}
		}

		/// <summary>
		/// The checks run in this order: locked first, then not activated, then online. A locked
		/// account reports its lock status even if it is online. TimeSpan.Days truncates toward
		/// zero before 1 is added. For example, an unlock time 2.5 days ahead gives 2+1 = 3 days.
		/// One half a day past gives 0+1 = 1 day. One 3 days past gives -3+1 = -2, which Math.Max
		/// raises to 0.
		/// </summary>
		public string Status
		{
		    get
			{
				if (_locked)
				{
					return "禁言中，还剩 " + Math.Max(_unlock_time.Subtract(DateTime.Now).Days + 1, 0) + " 天";
				}
				else if (!_activated)
				{
					return "未激活";
				}
				else if (_online)
				{
					return "上线中";
				}
				else
				{
					return "离线中";
				}
			}
		}
		
		/// <summary>
		/// Topics plus replies minus deletes. For example, 10 + 25 - 5 gives 30. The result goes
		/// negative when deletes exceed the other two combined.
		/// </summary>
		public int Post
		{
			get
			{
				return _topics + _replies - _deletes;
			}
		}
	}
}
