/*
 * Holds a member's summary record as plain fields, either filled from a database row or left at
 * defaults and set through properties. The row constructor copies each column into its field and
 * skips columns whose text is empty, so those fields keep their defaults. The stored connection is
 * used only by Group, which looks the group up on every read. Status and Post are derived from the
 * stored fields, not stored themselves.
 */
using System;
using System.Data;
using DalroNia.Provider;
using DalroNia.Kernel.Handlers;

namespace DalroNia.Kernel.Entity {

	public class SimpleMember {

		/// <summary>
		/// Used only by the Group property for its lookup.
		/// </summary>
		Connection Conn;

		int _Uid = 0;
		string _Username = null;
		bool _Sex = false;
		int _GroupId = 0;
		int _Credit0 = 0;
		int _Credit1 = 0;
		DateTime _LastTime = DateTime.MinValue;
		DateTime _JoinTime = DateTime.MinValue;
		bool _Online = false;
		int _OnlineTotal = 0;
		int _Topics = 0;
		int _Replies = 0;
		int _Elites = 0;
		int _Logins = 0;
		int _Deletes = 0;
		bool _Locked = false;
		DateTime _UnlockTime = DateTime.MinValue;
		bool _Activated = false;

		/// <summary>
		/// Leaves every field at its initializer default (0, null, false or DateTime.MinValue), so
		/// Status reads as not activated until Activated is set.
		/// </summary>
		public SimpleMember(Connection conn) {
			Conn = conn;
		}

		public SimpleMember(DataRow rs, Connection conn) {
			Conn = conn;
			// Unlike the other columns, the uid is unboxed directly, so a DBNull or non-int value
			// throws InvalidCastException instead of falling back to 0.
			_Uid = (int)rs[V.Field.members_uid];
			_Username = rs[V.Field.members_username].ToString();
			// A DBNull column converts to an empty string, so null columns keep their defaults.
			// Booleans are true when the text equals the field's yes constant or reads "true" in
			// any case, such as "True"; any other value gives false.
			if (rs[V.Field.members_sex].ToString() != "")
				_Sex = (rs[V.Field.members_sex].ToString() == V.Field.members_sex_boy || rs[V.Field.members_sex].ToString().ToLower() == "true" ? true : false);
			// Integers and dates use Int32.Parse and DateTime.Parse, which throw on text that is
			// nonempty but malformed or out of range; DateTime.Parse follows the current culture.
			if (rs[V.Field.members_groupid].ToString() != "")
				_GroupId = Int32.Parse(rs[V.Field.members_groupid].ToString());
			if (rs[V.Field.members_credit0].ToString() != "")
				_Credit0 = Int32.Parse(rs[V.Field.members_credit0].ToString());
			if (rs[V.Field.members_credit1].ToString() != "")
				_Credit1 = Int32.Parse(rs[V.Field.members_credit1].ToString());
			if (rs[V.Field.members_lasttime].ToString() != "")
				_LastTime = DateTime.Parse(rs[V.Field.members_lasttime].ToString());
			if (rs[V.Field.members_jointime].ToString() != "")
				_JoinTime = DateTime.Parse(rs[V.Field.members_jointime].ToString());

			if (rs[V.Field.members_online].ToString() != "")
				_Online = (rs[V.Field.members_online].ToString() == V.Field.members_online_yes || rs[V.Field.members_online].ToString().ToLower() == "true" ? true : false);
			if (rs[V.Field.members_onlinetotal].ToString() != "")
				_OnlineTotal = Int32.Parse(rs[V.Field.members_onlinetotal].ToString());
			
			if (rs[V.Field.members_topics].ToString() != "")
				_Topics = Int32.Parse(rs[V.Field.members_topics].ToString());
			if (rs[V.Field.members_replies].ToString() != "")
				_Replies = Int32.Parse(rs[V.Field.members_replies].ToString());
			if (rs[V.Field.members_elites].ToString() != "")
				_Elites = Int32.Parse(rs[V.Field.members_elites].ToString());
			
			if (rs[V.Field.members_logins].ToString() != "")
				_Logins = Int32.Parse(rs[V.Field.members_logins].ToString());
			if (rs[V.Field.members_deletes].ToString() != "")
				_Deletes = Int32.Parse(rs[V.Field.members_deletes].ToString());
			
			if (rs[V.Field.members_locked].ToString() != "")
				_Locked = (rs[V.Field.members_locked].ToString() == V.Field.members_locked_yes || rs[V.Field.members_locked].ToString().ToLower() == "true" ? true : false);

			if (rs[V.Field.members_unlocktime].ToString() != "")
				_UnlockTime = DateTime.Parse(rs[V.Field.members_unlocktime].ToString());

			if (rs[V.Field.members_activated].ToString() != "")
				_Activated = (rs[V.Field.members_activated].ToString() == V.Field.members_activated_yes || rs[V.Field.members_activated].ToString().ToLower() == "true" ? true : false);
		}


		#region Properties

		/// <summary>
		/// 会员编号
		/// </summary>
		public int UID {
			get {
				return _Uid;
			}
			set {
				_Uid = value;
			}
		}


		/// <summary>
		/// 用户名
		/// </summary>
		public string Username {
			get {
				return Text.Left(_Username, 20);
			}
			set {
				_Username = value;
			}
		}


		/// <summary>
		/// 性别
		/// </summary>
		public bool Sex {
			get {
				return _Sex;
			}
			set {
				_Sex = value;
			}
		}


		/// <summary>
		/// 所属组
		/// </summary>
		public int GroupId {
			get {
				return _GroupId;
			}
			set {
				_GroupId = value;
			}
		}

		/// <summary>
		/// 组实体
		/// </summary>
		public Group Group {
			// Runs a fresh UserHandler lookup on every read with the current group id and Credit0;
			// nothing is cached.
			get {
				return UserHandler.GetGroup(_GroupId, _Credit0, Conn);
			}
		}



		/// <summary>
		/// 经验/魅力
		/// </summary>
		public int Credit0 {
			get {
				return _Credit0;
			}
			set {
				_Credit0 = value;
			}
		}


		/// <summary>
		/// 积分/金钱
		/// </summary>
		public int Credit1 {
			get {
				return _Credit1;
			}
			set {
				_Credit1 = value;
			}
		}


		/// <summary>
		/// 上次登录日期
		/// </summary>
		public string LastTime {
			get {
				// Returns a formatted string rather than the DateTime; an unset value formats
				// DateTime.MinValue.
				return _LastTime.ToString(V.Format.DefaultDateTime);
			}
			set {
				// Null or unparsable text throws. A round trip works only if the
				// V.Format.DefaultDateTime output is parseable in the current culture.
				_LastTime = DateTime.Parse(value);
			}
		}


		/// <summary>
		/// 注册日期
		/// </summary>
		public string JoinTime {
			get {
				return _JoinTime.ToString(V.Format.DefaultDateTime);
			}
			set {
				_JoinTime = DateTime.Parse(value);
			}
		}

		/// <summary>
		/// 是否在线
		/// </summary>
		public bool Online {
			get {
				return _Online;
			}
			set {
				_Online = value;
			}
		}

		/// <summary>
		/// 在线时间
		/// </summary>
		public int OnlineTotal {
			get {
				return _OnlineTotal;
			}
			set {
				_OnlineTotal = value;
			}
		}

		/// <summary>
		/// 话题数
		/// </summary>
		public int Topics {
			get {
				return _Topics;
			}
			set {
				_Topics = value;
			}
		}


		/// <summary>
		/// 回复数
		/// </summary>
		public int Replies {
			get {
				return _Replies;
			}
			set {
				_Replies = value;
			}
		}


		/// <summary>
		/// 精华数
		/// </summary>
		public int Elites {
			get {
				return _Elites;
			}
			set {
				_Elites = value;
			}
		}


		/// <summary>
		/// 登录次数
		/// </summary>
		public int Logins {
			get {
				return _Logins;
			}
			set {
				_Logins = value;
			}
		}

		/// <summary>
		/// 删除数
		/// </summary>
		public int Deletes {
			get {
				return _Deletes;
			}
			set {
				_Deletes = value;
			}
		}

		/// <summary>
		/// 是否被锁定
		/// </summary>
		public bool Locked {
			get {
				return _Locked;
			}
			set {
				_Locked = value;
			}
		}

		/// <summary>
		/// 解锁时间
		/// </summary>
		public DateTime UnlockTime {
			get {
				return _UnlockTime;
			}
			set {
				_UnlockTime = value;
			}
		}


		/// <summary>
		/// 是否被激活
		/// </summary>
		public bool Activated {
			get {
				return _Activated;
			}
			set {
				_Activated = value;
			}
		}


		/// <summary>
		/// 状态
		/// </summary>
		public string Status {
			get {
				// Locked takes priority over not activated, which takes priority over online. Days
				// truncates toward zero before one is added: an unlock 2.5 days ahead gives 2 + 1
				// = 3, one 10 hours past gives 0 + 1 = 1, and one 2 days past gives max(-1, 0) =
				// 0.
				if (_Locked)
					return "解封日: " + Math.Max(_UnlockTime.Subtract(DateTime.Now).Days + 1, 0) + "天";
				else if (!_Activated)
					return "未激活";
				else if (_Online)
					return "在线";
				else
					return "离线";
			}
		}

		/// <summary>
		/// 帖子数
		/// </summary>
		public int Post {
			get {
				// Topics plus replies minus deletions, for example 10 + 25 - 5 = 30. Nothing
				// clamps the result, so more deletions than posts gives a negative count.
				return _Topics + _Replies - _Deletes;
			}
		}

		#endregion
		
	}
}
