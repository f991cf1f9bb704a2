/*
 * Message holds one message row read from a DataRow: the constructor copies the columns into
 * private fields once, and the read-only properties return them, with Title and SendTime reshaped
 * on each read.
 */
using System;
using System.Data;
using DalroNia.Provider;
using DalroNia.Kernel.Handlers;

namespace DalroNia.Kernel.Entity
{
    public class Message
    {
        /// <summary>
        /// 構造
        /// </summary>
        /// <param name="rs">DataRow</param>
        public Message(DataRow rs)
        {
            // Direct casts throw InvalidCastException when a column holds DBNull or another type,
            // and a missing column name throws ArgumentException, so the row must carry all six
            // columns.
            this._id = (int)rs["ID"];
            this._uid = (int)rs["UID"];
            this._username = rs["Username"].ToString();
            this._title = rs["Title"].ToString();
            this._readed = (bool)rs["Readed"];
            this._sendtime = (DateTime)rs["SendTime"];
        }

        private int _id;
        /// <summary>
        /// Message ID
        /// </summary>
        public int Id
        {
            get { return _id; }
        }

        private int _uid;
        /// <summary>
        /// 會員 ID
        /// </summary>
        public int UID
        {
            get { return _uid; }
        }

        private string _username;
        /// <summary>
        /// 發送者
        /// </summary>
        public string Username
        {
            get { return _username; }
        }

        private string _title;
        /// <summary>
        /// Message 標題
        /// </summary>
        public string Title
        {
            // The full title stays in _title; each read passes it through Text.Left with 56 and
            // true.
            get { return Text.Left(_title, 56, true); }
        }

        private bool _readed;
        /// <summary>
        /// Message 是否已閱讀
        /// </summary>
        public bool Readed
        {
            get { return _readed; }
        }

        private DateTime _sendtime;
        /// <summary>
        /// 送出時間
        /// </summary>
        public string SendTime
        {
            // Callers get a string formatted with DateTimeHandler.DateTimeFormat, not the DateTime
            // itself.
            get { return _sendtime.ToString(DateTimeHandler.DateTimeFormat); }
        }
    }
}
