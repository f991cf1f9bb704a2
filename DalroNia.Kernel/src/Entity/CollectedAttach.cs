/*
 * Turns one data row about a collected attachment into a read-only object. The constructor copies
 * the columns into fields. The getters format both times with DateTimeHandler.DateTimeFormat and
 * pass the name through Provider.Text.Left with length 36. When the row has no attachment, its
 * fields keep their defaults.
 */
using System;
using System.Data;

using DalroNia.Kernel.Handlers;

namespace DalroNia.Kernel.Entity
{
	public class CollectedAttach
	{
		private int id;
        private DateTime addTime;
        private int attachId;
        private string attachName;
        private int attachSize;
        private int uid;
        private string username;
        private int downloads;
        private DateTime uploadTime;
		
		public CollectedAttach(DataRow rs)
		{
            this.id = (int)rs["id"];
            this.addTime = (DateTime)rs["addtime"];
            // An empty attachid, such as a DBNull, whose ToString is empty, means there is no
            // attachment row. The other attachment columns are then not cast, so their fields stay
            // 0, null or DateTime.MinValue.
            if (rs["attachid"].ToString() != "")
			{
                this.attachId = (int)rs["attachid"];
                this.attachName = rs["attachname"].ToString();
                this.attachSize = (int)rs["attachsize"];
                this.uid = (int)rs["uid"];
                this.username = rs["username"].ToString();
                this.downloads = (int)rs["downloads"];
                this.uploadTime = (DateTime)rs["uploadtime"];
			}
		}
		
		#region Props
		public int Id
		{
			get { return id; }
		}
		public string AddTime
		{
            get { return addTime.ToString(DateTimeHandler.DateTimeFormat); }
		}
		public int AttachId
		{
            get { return attachId; }
		}
		public string AttachName
		{
            get { return Provider.Text.Left(attachName, 36); }
		}
        public int UID
		{
            get { return uid; }
		}
		public string Username
		{
            get { return username; }
		}
		public int Downloads
		{
            get { return downloads; }
		}
		public int AttachSize
		{
            get { return attachSize; }
		}
        public string UploadTime
		{
            get { return uploadTime.ToString(DateTimeHandler.DateTimeFormat); }
		}
		public bool AttachDeleted
		{
			// True when attachid was empty in the row, leaving the field at 0, or when the stored
			// id is 0.
			get{ return attachId == 0; }
		}
		#endregion
	}
}
