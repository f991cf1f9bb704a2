/*
 * Builds a read-only snapshot of one online-session row, copying each column into a private field
 * when constructed. The connection passed in is kept so that Group and FadedAvatar can look up
 * group data through UserHandler.GetGroup each time they are read. Nothing is cached, so each such
 * read repeats the lookup and needs the connection to still be usable.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DalroNia.Provider;
using DalroNia.Kernel.Handlers;

namespace DalroNia.Kernel.Entity
{
	public class OnlineUser
	{
		private int _uid;
		private int _gid;
		private string _username;
		private DateTime _activetime;
		private bool _faded;
        private string _lastaction;
        private string _clientip;
        private string _agent;

        private Connection _conn;

		/// <summary>
		/// UID, GroupId, ActiveTime and Faded are cast directly, so a DBNull or differently typed
		/// value in those columns throws; the text columns use ToString, so a DBNull there becomes
		/// an empty string.
		/// </summary>
		public OnlineUser(DataRow rs, Connection conn)
		{
            _conn           = conn;
            _uid            = (int)rs["UID"];
            _gid            = (int)rs["GroupId"];
			_username		= rs["Username"].ToString();
            _activetime     = (DateTime)rs["ActiveTime"];
            _faded          = (bool)rs["Faded"];
            _lastaction     = rs["Action"].ToString();
            _clientip       = rs["Ip"].ToString();
            _agent          = rs["Agent"].ToString();
        }

        public int UID
		{
			get { return _uid; }
		}

        public Group Group
        {
            // Looked up afresh on every access using the stored group id and the kept connection.
            get { return UserHandler.GetGroup(_gid, -10000, _conn); }
        }

        public string Username
		{
			get { return _username; }
		}

		public string ActiveTime
		{
			// For example, an active time of 5 March 2021 14:07:09 comes back as 2021-03-05
			// 14:07:09, with a 24-hour clock.
			get { return _activetime.ToString("yyyy-MM-dd HH:mm:ss"); }
		}

		public bool Faded
		{
			get { return _faded; }
		}

        public bool IsGuest
        {
            // Guest status is decided only by group id 1.
            get { return _gid == 1; }
        }

        public string FadedAvatar
        {
            // Always takes the avatar of group 1, whatever this user's own group is.
            get { return UserHandler.GetGroup(1, 0, _conn).Avatar; }
        }

		public string Action
		{
			get { return _lastaction; }
		}

        public string IP
        {
            get { return _clientip; }
        }

        public string Agent
        {
            get { return _agent; }
        }

    }
}
