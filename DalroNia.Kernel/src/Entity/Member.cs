/*
 * Holds one member account built from a database row: identity, group, credits, activity counters,
 * lock and approval flags, profile media and two XML-serialized detail objects. The row
 * constructor reads each column through its string form, so empty text leaves numeric and date
 * fields at their defaults, and a boolean column counts as true for "true" in any letter case or
 * "1". Credit values come from a collection supplied by UtilityHandler.GetCredits, filled from
 * columns Credit0, Credit1 and so on. Group, Level, Status, Post, OnlineTotalText and
 * ParsedSignature are recomputed on every read, and Group and Level pass the stored connection to
 * UserHandler lookups.
 */
using System;
using System.Web;
using System.Data;
using DalroNia.Provider;
using DalroNia.Kernel.Handlers;

namespace DalroNia.Kernel.Entity
{
	#region ====== Member Class ========
	public class Member
	{
		#region ====== Loaded when constructed ========

		/// <summary>
		/// Kept only so the Group and Level getters can pass it to UserHandler lookups.
		/// </summary>
		private Connection _conn;

		private int		  _UID;
		private string	  _Username;
		private string	  _Password;
		private bool	  _Sex;
		private string	  _Email;
		private int		  _GroupId;
		private DateTime _GroupExpirty;
		/// <summary>
		/// Loaded from the same GroupId column as _GroupId, but it has its own setter, so the two
		/// can diverge after construction.
		/// </summary>
		private int		  _RawGroupId;
		private CreditCollection _Credits;
		private string	  _LastIp;
		private DateTime _LastTime;
		private string	  _JoinIp;
		private DateTime _JoinTime;
		private bool	  _Online;
		private int		  _OnlineTotal;
		private int		  _Topics;
		private int		  _Replies;
		private int		  _Elites;
		private int		  _Logins;
		private int		  _Deletes;
		private int		  _TodayUploadTotal;
		private int		  _TodayUploadCount;
		private bool	  _Locked;
		private DateTime _UnlockTime;
		private bool	  _Approved;
		private bool	  _Activated;
		private bool	  _Deleted;
		private string	  _Question;
		private string	  _Answer;
		private string	  _Referrer;
		private string	  _Avatar;
		private int		  _AWidth;
		private int		  _AHeight;
		private string	  _Visualization;
		private int		  _VWidth;
		private int		  _VHeight;
		private string	  _Signature;
		private MemberInfo _Info;
		private Personal   _Personal;

		#endregion

		#region ====== Constructors ========
		
		/// <summary>
		/// Every field keeps its default value here, including null for _Credits, _Info and
		/// _Personal, until a caller assigns them.
		/// </summary>
		public Member(Connection conn)
		{
			_conn = conn;
		}
		
		/// <summary>
		/// A DBNull column converts to "" and is treated as absent; a non-empty column with
		/// malformed text makes int.Parse or DateTime.Parse throw.
		/// </summary>
		public Member(DataRow rs, Connection conn)
		{
			_conn								= conn;
			_UID								= (int) rs["UID"];
			_Username							= rs["Username"].ToString();
			_Password							= rs["Password"].ToString();
			_Sex								= (rs["Sex"].ToString().ToLower() == "true" || rs["Sex"].ToString() == "1");
			_Email								= rs["Email"].ToString();
			_GroupId							= 0;

			if (rs["GroupId"].ToString() != "")
				_GroupId						= int.Parse(rs["GroupId"].ToString());

			if (rs["GroupExpirty"].ToString() != "")
				_GroupExpirty					= DateTime.Parse(rs["GroupExpirty"].ToString());

			if (rs["GroupId"].ToString() != "")
				_RawGroupId						= int.Parse(rs["GroupId"].ToString());

			// Index i reads column "Credit" + i, so the third credit comes from "Credit2"; these
			// columns have no empty check, so each must hold an integer.
			_Credits							= UtilityHandler.GetCredits();
			for (int i = 0; i < _Credits.Count; i++)
				_Credits[i].Value				= int.Parse(rs["Credit" + i].ToString());
		
			_LastIp								= rs["LastIp"].ToString();

			if (rs["LastTime"].ToString() != "")
				_LastTime						= DateTime.Parse(rs["LastTime"].ToString());

			_JoinIp								= rs["JoinIp"].ToString();

			if (rs["JoinTime"].ToString() != "")
				_JoinTime						= DateTime.Parse(rs["JoinTime"].ToString());

			_Online								= (rs["Online"].ToString().ToLower() == "true" || rs["Online"].ToString() == "1");
			
			if (rs["OnlineTotal"].ToString() != "")
				_OnlineTotal					= int.Parse(rs["OnlineTotal"].ToString());
		
			_Topics								= 0;

			if (rs["Topics"].ToString() != "")
				_Topics							= int.Parse(rs["Topics"].ToString());

			_Replies							= 0;

			if (rs["Replies"].ToString() != "")
				_Replies						= int.Parse(rs["Replies"].ToString());

			_Elites								= 0;

			if (rs["Elites"].ToString() != "")
				_Elites							= int.Parse(rs["Elites"].ToString());
			
			if (rs["Logins"].ToString() != "")
				_Logins							= int.Parse(rs["Logins"].ToString());
			
			if (rs["Deletes"].ToString() != "")
				_Deletes						= int.Parse(rs["Deletes"].ToString());
			
			if (rs["TodayUploadTotal"].ToString() != "")
				_TodayUploadTotal				= int.Parse(rs["TodayUploadTotal"].ToString());
			
			if (rs["TodayUploadCount"].ToString() != "")
				_TodayUploadCount				= int.Parse(rs["TodayUploadCount"].ToString());

			// The four status flags are only ever set to true here; any other column text leaves
			// them false.
			if (rs["Locked"].ToString().ToLower() == "true" || rs["Locked"].ToString() == "1")
				_Locked							= true;

			if (rs["UnlockTime"].ToString() != "")
				_UnlockTime						= DateTime.Parse(rs["UnlockTime"].ToString());

			if (rs["Approved"].ToString().ToLower() == "true" || rs["Approved"].ToString() == "1")
				_Approved						= true;

			if (rs["Activated"].ToString().ToLower() == "true" || rs["Activated"].ToString() == "1")
				_Activated						= true;

			if (rs["Deleted"].ToString().ToLower() == "true" || rs["Deleted"].ToString() == "1")
				_Deleted						= true;

			_Question							= rs["Question"].ToString();
			_Answer								= rs["Answer"].ToString();
			_Referrer							= rs["Referrer"].ToString();
			_Avatar								= rs["Avatar"].ToString();
			
			if (rs["AWidth"].ToString() != "")
				_AWidth							= int.Parse(rs["AWidth"].ToString());

			if (rs["AHeight"].ToString() != "")
				_AHeight						= int.Parse(rs["AHeight"].ToString());
	
			_Visualization						= rs["Visualization"].ToString();

			if (rs["VWidth"].ToString() != "")
				_VWidth							= int.Parse(rs["VWidth"].ToString());

			if (rs["VHeight"].ToString() != "")
				_VHeight						= int.Parse(rs["VHeight"].ToString());

			_Signature							= rs["Signature"].ToString();

			// A non-empty Info column is XML turned into a MemberInfo by Serializer.XmlToObject;
			// an empty one gives a fresh object, so _Info is not null after this constructor.
			if (rs["Info"].ToString() != "")
				_Info							= (MemberInfo) Serializer.XmlToObject(typeof(MemberInfo), rs["Info"].ToString());
			else
				_Info							= new MemberInfo();

			// Personal follows the same rule as Info: XML when present, otherwise a new empty
			// Personal.
			if (rs["Personal"].ToString() != "")
				_Personal						= (Personal) Serializer.XmlToObject(typeof(Personal), rs["Personal"].ToString());
			else
				_Personal						= new Personal();
		}
		
		#endregion
		
		#region ====== Public Properties ========
		
		/// <summary>
		/// Identify the user
		/// </summary>
		public int UID
		{
			get {return _UID;}
			set {_UID = value;}
		}

		/// <summary>
		/// Identify the user
		/// </summary>
		public string Username
		{
			get {return _Username;}
			set {_Username = value;}
		}

		public string Password
		{
			get {return _Password;}
			set {_Password = value;}
		}

		public bool Sex
		{
			get {return _Sex;}
			set {_Sex	= value;}
		}

		public string Email
		{
			get {return _Email;}
			set {_Email = value;}
		}
		
		public int GroupId
		{
			get {return _GroupId;}
			set {_GroupId = value;}
		}
		
		public Group Group
		{
			// Computed on each read from the group id and the first credit's value, so at least
			// one credit must be loaded.
			get {return UserHandler.GetGroup(_GroupId, _Credits[0].Value, _conn);}
		}

		public DateTime GroupExpirty
		{
			get {return _GroupExpirty;}
			set {_GroupExpirty = value;}
		}

		public int RawGroupId
		{
			get {return _RawGroupId;}
			set {_RawGroupId = value;}
		}
		
		public string LastIp
		{
			get {return _LastIp;}
			set {_LastIp = value;}
		}

		public DateTime LastTime
		{
			get {return _LastTime;}
			set {_LastTime = value;}
		}
		
		public string JoinIp
		{
			get {return _JoinIp;}
			set {_JoinIp = value;}
		}
		
		public DateTime JoinTime
		{
			get {return _JoinTime;}
			set {_JoinTime = value;}
		}

		public bool Online
		{
			get {return _Online;}
			set {_Online = value;}
		}
		
		public int OnlineTotal
		{
			get {return _OnlineTotal;}
			set {_OnlineTotal = value;}
		}
		
		public string OnlineTotalText
		{
			get
			{
				// _OnlineTotal is taken as minutes; for example 1500 minutes gives 1 day, 1 hour
				// and 0 minutes, so the text is "1天1小时".
				TimeSpan ts		= new TimeSpan(0, _OnlineTotal, 0);
				string t		= "";
			
				// Each part is added only when it is above zero, so a total of 0 minutes returns
				// an empty string.
				if (ts.Days > 0)
					t			= t + ts.Days + "天";

				if (ts.Hours > 0)
					t			= t + ts.Hours + "小时";

				if (ts.Minutes > 0)
					t			= t + ts.Minutes + "分钟";

				return t;
			}
		}
		
		public int Topics
		{
			get {return _Topics;}
			set {_Topics = value;}
		}

		public int Replies
		{
			get {return _Replies;}
			set {_Replies = value;}
		}

		public int Elites
		{
			get {return _Elites;}
			set {_Elites = value;}
		}

		public int Logins
		{
			get {return _Logins;}
			set {_Logins = value;}
		}

		public int Deletes
		{
			get {return _Deletes;}
			set {_Deletes = value;}
		}
		
		public int TodayUploadTotal
		{
			get {return _TodayUploadTotal;}
			set {_TodayUploadTotal = value;}
		}

		public int TodayUploadCount
		{
			get {return _TodayUploadCount;}
			set {_TodayUploadCount = value;}
		}
		
		public bool Locked
		{
			get {return _Locked;}
			set {_Locked = value;}
		}
		
		public DateTime UnlockTime
		{
			get {return _UnlockTime;}
			set {_UnlockTime = value;}
		}
		
		public bool Approved
		{
			get {return _Approved;}
			set {_Approved = value;}
		}

		public bool Activated
		{
			get {return _Activated;}
			set {_Activated = value;}
		}
		
		public bool Deleted
		{
			get {return _Deleted;}
			set {_Deleted = value;}
		}

		public string Question
		{
			get {return _Question;}
			set {_Question = value;}
		}

		public string Answer
		{
			get {return _Answer;}
			set {_Answer = value;}
		}

		public string Referrer
		{
			get {return _Referrer;}
			set {_Referrer = value;}
		}
			
		public string Avatar
		{
			get {return _Avatar;}
			set {_Avatar = value;}
		}

		public int AWidth
		{
			get {return _AWidth;}
			set {_AWidth = value;}
		}

		public int AHeight
		{
			get {return _AHeight;}
			set {_AHeight = value;}
		}

		public string Visualization
		{
			get {return _Visualization;}
			set {_Visualization = value;}
		}
		
		public int VWidth
		{
			// A stored width of 0 reads as 100; VHeight has no such fallback and returns 0 as
			// stored.
			get {return _VWidth == 0 ? 100 : _VWidth;}
			set {_VWidth = value;}
		}

		public int VHeight
		{
			get {return _VHeight;}
			set {_VHeight = value;}
		}

		public string Signature
		{
			get {return _Signature;}
			set {_Signature = value;}
		}

		public string ParsedSignature
		{
			get
			{
				// Converts the stored UBB markup to HTML on every read; the setter stores raw text
				// exactly like Signature.
				Ubb ubb = UtilityHandler.GetUbb();
				return ubb.Ubb2Html(_Signature);
			}
			set {_Signature = value;}
		}

		public MemberInfo Info
		{
			get {return _Info;}
			set {_Info = value;}
		}
		
		public Level Level
		{
			// The level is looked up from topics plus replies, without subtracting deletes as Post
			// does.
			get {return UserHandler.GetLevel(_Topics + _Replies, _conn);}
		}

		public string Status
		{
			get
			{
				// Checks run in order: locked first, then not activated, then online, otherwise
				// offline. The remaining lock days use TimeSpan.Days, which truncates, plus one,
				// floored at zero. For example, an unlock 2.5 days ahead shows 3, and one 3 days
				// in the past shows 0.
				if (_Locked)
					return "锁定 (" + Math.Max(_UnlockTime.Subtract(DateTime.Now).Days + 1, 0) + "天)";

				if (! _Activated)
					return "未激活";

				if (_Online)
					return "在线";

				return "离线";
			}
		}

		public int Post
		{
			// For example, 10 topics, 5 replies and 3 deletes give 12.
			get {return _Topics + _Replies - _Deletes;}
		}

		public CreditCollection Credits
		{
			// There is no setter, but callers get the live collection and can change the values of
			// its entries.
			get {return _Credits;}
		}
		
		#endregion
	}
	#endregion
}
