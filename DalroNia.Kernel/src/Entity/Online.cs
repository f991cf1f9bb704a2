/*
 * Builds a snapshot of who is online, reusing a cached "onlines" entry when one exists and
 * otherwise loading the online list from the data service. On a fresh load, adjacent rows with the
 * same UID are collapsed, rows are counted as guests (GroupId 1) or users (any other GroupId), the
 * peak-online statistic is raised if beaten, and the snapshot is cached. OnlineData holds the
 * counts and table and turns rows into OnlineUser objects with its stored connection.
 */
using System;
using System.Data;
using DalroNia.Provider;
using static DalroNia.Kernel.DALFactory.DataAccess;
namespace DalroNia.Kernel.Entity
{
    public class Online
    {
        private OnlineData _onlineData;
        private Connection myConn;

        /// <summary>
        /// Its connection is passed to each OnlineUser it creates, so a cached instance keeps the
        /// connection it was built with.
        /// </summary>
        public class OnlineData
        {
            private Connection _conn;
            private Int32 _guests;
            private Int32 _users;
            private DataTable _dsource;
            public OnlineData(Connection conn)
            {
                _conn = conn;
            }
            public OnlineData(Int32 guests,Int32 users,DataTable datasource,Connection conn)
            {
                _conn=conn;
                _guests=guests;
                _users=users;
                _dsource=datasource;
            }
            public Int32 Guests
            {
                get{return _guests;}
                set{_guests = value;}
            }
            public Int32 Users
            {
                get{return _users;}
                set{_users = value;}
            }
            public Int32 Total
            {
                // For example, 3 guests and 7 users give a total of 10.
                get{return _guests + _users;}
            }
            public DataTable DataSource
            {
                get{return _dsource;}
                set{_dsource = value;}
            }
            public OnlineUser[] OnlineUsers
            {
                get
                {
                    // A new array is built from the table rows on every read.
                    OnlineUser[] tu = new OnlineUser[_dsource.Rows.Count];
                    for(int i=0;i<_dsource.Rows.Count;i++)
                    {
                        tu[i] = new OnlineUser(_dsource.Rows[i],_conn);
                    }
                    return tu;
                }
            }
            /// <summary>
            /// Wraps a chosen set of rows, such as the result of a Select on DataSource.
            /// </summary>
            public OnlineUser[] GetOnlineUsers(DataRow[] rows)
            {
                OnlineUser[] tu = new OnlineUser[rows.Length];
                for(int i=0;i<rows.Length;i++)
                {
                    tu[i] = new OnlineUser(rows[i],_conn);
                }
                return tu;
            }
        }
        /// <summary>
        /// 在线用户的实例化
        /// </summary>
        public  OnlineData OnlineList
        {
            get{return  _onlineData;}
        }
        public Online(Connection Conn)
        {
            _onlineData = new OnlineData(Conn);
            InitOnlines(Conn);
        }		

        private void InitOnlines(Connection conn_Inner)
        {
            DataTable dt = null;
            myConn = conn_Inner;

            // On a cache hit, the whole load, deduplication and statistics step below is skipped.
            object obj = CacheProvider.Get("onlines");

            if (obj == null)
            {
                dt = DataService.GetOnlineList(myConn);

                //去掉重复项
                for (int i = dt.Rows.Count - 1; i >= 0; i--)
                {
                    // Only neighbouring rows are compared. Walking backwards means a removal never
                    // shifts a row that is still to be checked.
                    int userId = (int)dt.Rows[i]["UID"];
                    // The last row has no following row to compare with.
                    if (i == dt.Rows.Count - 1) continue;
                    if (userId == (int)dt.Rows[i + 1]["UID"])
                    {
                        // If the following duplicate is a guest row, both rows stay, so rows with
                        // UIDs 5 and 5 and GroupIds 3 and 1 are both kept.
                        if ((int)dt.Rows[i + 1]["GroupId"] == 1) continue;
                        dt.Rows.RemoveAt(i);
                    }
                }
                // Commits the removals so the counts below see only the remaining rows.
                dt.AcceptChanges();

                _onlineData.DataSource = dt;
                _onlineData.Users = dt.Select("GroupId<>1").Length;
                _onlineData.Guests = dt.Select("GroupId=1").Length;

                // The peak count and its time are saved only when the current total is higher than
                // the stored maximum.
                if (_onlineData.Total > Settings.Statistic.MaxOnlines)
                {
                    Settings.Statistic.MaxOnlines = _onlineData.Total;
                    Settings.Statistic.MaxOnlineTime = DateTime.Now.ToString();
                    Settings.Statistic.Save();
                }
                CacheProvider.Set("onlines", _onlineData, null);
            }
            else
            {
                // This replaces the empty instance made in the constructor.
                _onlineData = (OnlineData)obj;
            }
        }
    }
}
