/*
 * Loads a forum user group from a database row and holds its permission settings. Group.Initialize
 * copies the scalar columns into fields. It then turns the Permission column's XML into a
 * NormalPermission through Provider.Serializer, or creates a default one when that column is
 * empty. NormalPermission inherits the board-level flags and limits from BoardPermission and adds
 * user-level ones. Both classes pass themselves to Provider.Serializer.ObjectToXml in ToString, so
 * a freshly constructed object already carries the defaults.
 */
using System;
using System.Data;

namespace DalroNia.Kernel.Entity
{
	public class Group
	{
		private string _name;
		private string _avatar;
		private string _color;
		private int _id;
		private int _lowestcredit;
		private int _stars;
		private int _type;
		private NormalPermission _permission;

		public string Name{
			get{return _name;}
			set{_name = value;}
		}
		public string Avatar{
			get{return _avatar;}
			set{_avatar = value;}
		}
		public string Color{
			get{return _color;}
			set{_color = value;}
		}
		public int Id{
			get{return _id;}
			set{_id = value;}
		}
		public int LowestCredit{
			get{return _lowestcredit;}
			set{_lowestcredit = value;}
		}
		public int Stars
		{
			get{ return _stars;}
			set{_stars = value;}
		}
		public int Type{
			get{return _type;}
			set{_type = value;}
		}

		public NormalPermission Permission{
			get{return _permission;}
			set{_permission = value;}
		}

		/// <summary>
		/// The row needs every named column, and the int columns are unboxed directly, so a DBNull
		/// or non-int value throws instead of defaulting.
		/// </summary>
		public void Initialize (DataRow rs)
		{
			_id = (int)rs["Id"];
			_name = rs["GroupName"].ToString();
			_lowestcredit = (int)rs["LowestCredit"];
			_stars = (int)rs["Stars"];
			_type = (int)rs["Type"];
			_color = rs["Color"].ToString();
			_avatar = rs["Avatar"].ToString();
			// DBNull.ToString() yields an empty string, so a null Permission column takes the same
			// default path as an empty one.
			if(rs["Permission"].ToString()!="")
			{
				_permission = (NormalPermission)Provider.Serializer.XmlToObject(typeof(NormalPermission),rs["Permission"].ToString());
				// Returning here keeps the default assignment below from replacing the
				// deserialized permission.
				return;
			}

			_permission = new NormalPermission();
		}
	}

	public class NormalPermission: BoardPermission
	{
		public bool AllowAccessForum = true;
		//是否允看会员资料
		public bool AllowViewUserInfo = true;
		//是否允许发送短信
		public bool AllowSendMessage = true;
		//发短消息大小
		public int MessageSize = 500;
		//收藏夹数量
		public int FavouriteCount = 20;
		public bool AllowFade = true;
		public int UserSearch = 1;
		public bool AllowChangeStyle = true;

		public bool AllowViewOnlineList = true;
		public bool AllowViewUserList = true;
		public bool AllowViewAttachList = true;
		public bool AllowCustomHonor = true;
		public int UserCustomFace = 1;
		public int UserSignature = 1;
		public int SignatureSize = 255;
		public int FriendCount = 20;

		/// <summary>
		/// Unlike the other flags here, this one starts off, so viewing IPs must be granted
		/// explicitly.
		/// </summary>
		public bool AllowViewIP = false;

		/// <summary>
		/// Uses the same Provider.Serializer whose XmlToObject Group.Initialize calls when reading
		/// the Permission column.
		/// </summary>
		public override string ToString()
		{
			return Provider.Serializer.ObjectToXml(this);
		}
	}

	public class BoardPermission
	{
		//是否允许看
		public bool AllowAccess = true;
		//是否允许发起投票
		public bool AllowNewVote = true;
		//是否允许投票
		public bool AllowVote = true;
		//允许发贴
		public bool AllowNewTopic = true;
		//允许回贴
		public bool AllowNewReply = true;
		//允许浏览精华帖子
		public bool AllowViewElite = true;
		//发贴限制等级
		public int LimitRequire = 100;
		//发贴限制金币
		public int LimitPrice = 100;
		//主题大小
		public int TopicContentSize = 65535;
		//回复大小
		public int ReplyContentSize = 65535;
		//允许上传
		public bool AllowUpload = true;
		//文件类型
		public string AttachType = "jpg,gif,zip,png,rar";
		//每天上传大小
		public int AttachSizePerDay = 1048576;
		//每天上传数量
		public int AttachCountPerDay = 10;
		//允许使用图片
		public bool AllowImage = true;
		//允许使用Flash
		public bool AllowFlash = true;
		//允许使用多媒体
		public bool AllowMedia = true;
		//允许使用引用
		public bool AllowQuote = true;
		//允许使用代码
		public bool AllowCode = true;

		/// <summary>
		/// A call through a BoardPermission reference to a NormalPermission runs the derived
		/// override instead, though both hand the object to the same serializer.
		/// </summary>
		public override string ToString()
		{
			return Provider.Serializer.ObjectToXml(this);
		}
	}
}
