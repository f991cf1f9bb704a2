/*
 * Represents an uploaded attachment read from a data row. Its getters return display-ready values:
 * names and titles are shortened, size and upload time are formatted, and the type number is
 * mapped to an icon path.
 */
using System;
using System.Data;

using DalroNia.Provider;
using DalroNia.Kernel;
using DalroNia.Kernel.Handlers;

namespace DalroNia.Kernel.Entity
{
	public class SimpleAttach
	{
		private Connection conn;
		private int _id;
		private int _topicId;
		private int _uid;
		private int _attachType;
		private int _attachSize;
		private int _downloads;
		private string _username;
		private string _attachName;
		private string _attachPath;
		private string _title;
		private bool _deleted;
		private DateTime _uploadTime;
		/// <summary>
		/// Icon file names indexed by attachment type minus one; only the DataRow constructor fills
		/// it.
		/// </summary>
		private string[] attachTypeArrayIcon;

		public SimpleAttach(Connection conn)
		{
			this.conn = conn;
		}
		public SimpleAttach(DataRow rs, Connection conn)
		{
			this.conn = conn;
			_id = (int)rs["Id"];
			_topicId = (int)rs["TopicId"];
			_uid = (int)rs["UID"];
			_attachType = (int)rs["AttachType"];
			_attachSize = (int)rs["AttachSize"];
			_downloads = (int)rs["Downloads"];
			// A NULL Deleted column counts as deleted.
			if (rs["Deleted"] is DBNull)
				_deleted = true;
			else
				_deleted = (bool)rs["Deleted"];
			_username = rs["Username"].ToString();
			_attachName = rs["AttachName"].ToString();
			_attachPath = rs["AttachPath"].ToString();
			_title = rs["Title"].ToString();
			_uploadTime = (DateTime)rs["UploadTime"];
			attachTypeArrayIcon = new string[] { "word.gif", "rar.gif", "flv.gif", "rm.gif", "wmv.gif" };
		}

		public int Id
		{
			get
			{
				return _id;
			}
		}
		public int TopicId
		{
			get
			{
				return _topicId;
			}
		}
		public int UID
		{
			get
			{
				return _uid;
			}
		}
		public int AttachType
		{
			get
			{
				return _attachType;
			}
		}
		public string AttachSize
		{
			get
			{
				// Stored as a raw number and turned into display text by UtilityHandler.ParseSize.
				return UtilityHandler.ParseSize(_attachSize);
			}
		}
		public int Downloads
		{
			get
			{
				return _downloads;
			}
		}
		public string Username
		{
			get
			{
				// Text.Left caps the display length at 20 here and at 36 for the name and title.
				return Text.Left(_username, 20);
			}
		}
		public string AttachName
		{
			get
			{
				return Text.Left(_attachName, 36);
			}
		}
		public string AttachPath
		{
			get
			{
				return _attachPath;
			}
		}
		public string Title
		{
			get
			{
				return Text.Left(_title, 36);
			}
		}
		public bool Deleted
		{
			get
			{
				return _deleted;
			}
		}
		public string UploadTime
		{
			get
			{
				return _uploadTime.ToString("M月d日 HH:mm");
			}
		}
		public bool IsImage
		{
			get
			{
				// Type 1 marks an image.
				return this._attachType == 1;
			}
		}
		public string AttachTypeIcon
		{
			get
			{
				// AttachType 3, for example, indexes element 2 and gives
				// "images/icon/fileType/flv.gif"; a type outside 1 to 5 falls outside the array.
				return "images/icon/fileType/" + attachTypeArrayIcon[this._attachType - 1] + "";
			}
		}
	}
}
