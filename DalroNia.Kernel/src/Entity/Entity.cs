/*
 * These classes are plain data holders for permissions, credit entries and administrator records.
 * The three permission classes override ToString to return XML from Serializer.ObjectToXml.
 * Administrator's DataRow constructor turns the Permission column's XML back into an
 * AdministerPermission. The field initializers are the defaults for a new object, and for one
 * built from an empty Permission column.
 */
using System;
using System.Data;
using DalroNia.Provider;
using System.Web;
using System.Web.UI;

namespace DalroNia.Kernel.Entity
{
	/// <summary>
	/// 管理权限
	/// </summary>
	public class ManagePermission
	{
		/// <summary>
		/// Both sections are created with the object, so neither is null on a new instance.
		/// </summary>
		public ModeratorPermission Moderator = new ModeratorPermission();
		public NormalPermission Normal = new NormalPermission();
		public override string ToString()
		{
			// ToString gives XML, not a display name, so concatenating or formatting any of these
			// objects inserts their XML.
			return Serializer.ObjectToXml(this);
		}
	}

	/// <summary>
	/// 版主权限管理
	/// </summary>
	public class ModeratorPermission
	{
		/// <summary>
		/// Of the 17 flags, the three AllowOperate ones default to false and the remaining 14
		/// default to true.
		/// </summary>
		public bool AllowOperateAdmin = false;
		public bool AllowOperateManager = false;
		public bool AllowOperateMedorator = false;
		public bool AllowMoveTopics = true;
		public bool AllowDeleteTopics = true;
		public bool AllowDeleteReplies = true;
		public bool AllowEditTopic = true;
		public bool AllowEditReply = true;
		public bool AllowLockTopics = true;
		public bool AllowTopTopics = true;
		public bool AllowTopAllTopics = true;
		public bool AllowEliteTopics = true;
		public bool AllowDecorateTopics = true;
		public bool AllowUnlockTopics = true;
		public bool AllowUntopTopics = true;
		public bool AllowUneliteTopics = true;
		public bool AllowUndecorateTopics = true;
		public override string ToString()
		{
			return Serializer.ObjectToXml(this);
		}
	}

	/// <summary>
	/// 积分明细
	/// </summary>
	public class Credit
	{
		/// <summary>
		/// These fields have no initializers: strings start null, Rate and Value start at 0, and
		/// Enabled starts false.
		/// </summary>
		public string Field;
		public string Name;
		public string Unit;
		public int Rate;
		public bool Enabled;
		public int Value;
	}

	/// <summary>
	/// 管理员对象
	/// </summary>
	public class Administrator
	{		
		private int _id;
		public int Id
		{
			get
			{
				return this._id;
			}
			set
			{
				this._id = value;
			}
		}
		
		/// <summary>
		/// 用户编号
		/// </summary>
		private int _uid;
		/// <summary>
		/// 用户编号
		/// </summary>
		public int UID
		{
			get
			{
				return this._uid;
			}
			set
			{
				this._uid = value;
			}
		}
		
		private int _logins;
		public int Logins
		{
			get
			{
				return this._logins;
			}
			set
			{
				this._logins = value;
			}
		}
		
		private string _username;
		public string Username
		{
			get
			{
				return this._username;
			}
			set
			{
				this._username = value;
			}
		}
		
		private string _password;
		public string Password
		{
			get
			{
				return this._password;
			}
			set
			{
				this._password = value;
			}
		}
		
		private string _lastIp;
		public string LastIp
		{
			get
			{
				return this._lastIp;
			}
			set
			{
				this._lastIp = value;
			}
		}
		
		private DateTime _expirty;
		public DateTime Expirty
		{
			get
			{
				return this._expirty;
			}
			set
			{
				this._expirty = value;
			}
		}
		
		private DateTime _addTime;
		public DateTime AddTime
		{
			get
			{
				return this._addTime;
			}
			set
			{
				this._addTime = value;
			}
		}
		
		private DateTime _lastTime;
		public DateTime LastTime
		{
			get
			{
				return this._lastTime;
			}
			set
			{
				this._lastTime = value;
			}
		}
		
		private AdministerPermission _permission;
		/// <summary>
		/// This property is read-only and only the DataRow constructor assigns it, so an
		/// Administrator made with the parameterless constructor has a null Permission.
		/// </summary>
		public AdministerPermission Permission
		{
			get
			{
				return this._permission;
			}
		}
		
		public Administrator()
		{
		}
		
		/// <summary>
		/// Id, UID and Logins are cast directly and throw on NULL. Each date is read only when its
		/// text is non-empty, so a NULL date, whose ToString is "", leaves DateTime.MinValue. An
		/// empty Permission column gets a default AdministerPermission.
		/// </summary>
		public Administrator(DataRow rs)
		{
			this._id = (int)rs["Id"];
			this._uid = (int)rs["UID"];
			this._logins = (int)rs["Logins"];
			this._username = rs["Username"].ToString();
			this._password = rs["Password"].ToString();
			this._lastIp = rs["LastIp"].ToString();
			if(rs["Expirty"].ToString()!="")
			{
			this._expirty = (DateTime)rs["Expirty"];
			}
			if(rs["AddTime"].ToString()!="")
			{
			this._addTime = (DateTime)rs["AddTime"];
			}
			if(rs["LastTime"].ToString()!="")
			{
			this._lastTime = (DateTime)rs["LastTime"];
			}
			if(rs["Permission"].ToString()!="")
			{
			this._permission = (AdministerPermission)Serializer.XmlToObject(typeof(AdministerPermission),rs["Permission"].ToString());
			}
			else
			{
				this._permission = new AdministerPermission();
			}
		}
	}

	/// <summary>
	/// AdministerPermissions对象
	/// </summary>
	public class AdministerPermission
	{
		/// <summary>
		/// This default also applies to any Administrator whose Permission column is empty.
		/// </summary>
		public bool AllowModifyBulletin = true;
		public override string ToString()
		{
			return Serializer.ObjectToXml(this);
		}
	}
}
