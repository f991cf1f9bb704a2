/*
 * Builds a view model for one forum reply from a database row that combines the post with its
 * poster's profile. The constructor copies and parses every column once, turning database nulls
 * into defaults, and then attaches a UBB converter, a User built from the connection, and a
 * Parser. Most properties return the stored values, while a few compute on each read: Body,
 * Signature and Advertise render UBB to HTML, Attachs, GroupName and Level query through the
 * connection, and the button flags check the connection's User against the board and the author.
 */
using System;

namespace DalroNia.Kernel.Entity
{
    /// <summary>
    /// Reply 的摘要说明。
    /// </summary>
    public class Reply
    {
        #region Private Fields

        /// <summary>
        /// Kept so that the GroupName, Attachs, Level and Advertise getters, and a Parser rebuilt
        /// in Body, can query later.
        /// </summary>
        private Provider.Connection _connection;
        private Provider.Ubb _ubbProvider;
        /// <summary>
        /// Built from the connection in the constructor; IsAuthor and the two button flags test
        /// this object, not the poster fields read from the row.
        /// </summary>
        private User _user = null;
        private Parser _parser = null;
        /// <summary>
        /// 发帖用户的Uid.
        /// </summary>
        private int _uid;
        /// <summary>
        /// 发帖用户的用户名.
        /// </summary>
        private string _username;
        /// <summary>
        /// 性别.
        /// </summary>
        private bool _sex;
        /// <summary>
        /// 邮箱地址.
        /// </summary>
        private string _email;
        /// <summary>
        /// 主管级别
        /// </summary>
        private int _groupid;
        /// <summary>
        /// Filled from a fresh collection from UtilityHandler.GetCredits, with the value at index i
        /// taken from column "Credit" plus i.
        /// </summary>
        private CreditCollection _credits;
        /// <summary>
        /// 注册日期.
        /// </summary>
        private DateTime _jointime;
        /// <summary>
        /// 用户最后活跃的时间.
        /// </summary>
        private DateTime _lastactivity;
        /// <summary>
        /// 用户在线状况.
        /// true为在线, false为离线
        /// </summary>
        private bool _online;
        /// <summary>
        /// 是否被屏蔽.
        /// </summary>
        private bool _faded;
        /// <summary>
        /// 主题数.
        /// </summary>
        private int _topics;
        /// <summary>
        /// 回复数.
        /// </summary>
        private int _replies;
        /// <summary>
        /// 精华数.
        /// </summary>
        private int _elites;
        /// <summary>
        /// 登录次数.
        /// </summary>
        private int _logins;
        /// <summary>
        /// 删除的全部文章数.
        /// </summary>
        private int _deletes;
        /// <summary>
        /// 用户头像.
        /// </summary>
        private string _avatar;
        /// <summary>
        /// 头像的宽度.
        /// </summary>
        private int _avatarwidth;
        /// <summary>
        /// 头像的高度.
        /// </summary>
        private int _avatarheight;
        /// <summary>
        /// 个人形象图片.
        /// </summary>
        private string _visualization;
        /// <summary>
        /// 形象图片的宽度.
        /// </summary>
        private int _visualizationwidth;
        /// <summary>
        /// 形象图片的高度.
        /// </summary>
        private int _visualizationheight;
        /// <summary>
        /// 个性签名.
        /// </summary>
        private string _signature;
        /// <summary>
        /// 回复的Id.
        /// </summary>
        private int _id;
        /// <summary>
        /// 发表的版块Id.
        /// </summary>
        private int _boardid;
        /// <summary>
        /// 所属话题的Id.
        /// </summary>
        private int _topicid;
        /// <summary>
        /// 主体.
        /// </summary>
        private string _body;
        /// <summary>
        /// 发帖用户的Uid.
        /// </summary>
        private int _authorid;
        /// <summary>
        /// 发帖用户的用户名.
        /// </summary>
        private string _authorname = null;
        /// <summary>
        /// 发帖用户的Ip地址.
        /// </summary>
        private string _ip;
        /// <summary>
        /// 发帖时间.
        /// </summary>
        private DateTime _issuetime;
        /// <summary>
        /// 变换标记
        /// </summary>
        private int _tag;
        /// <summary>
        /// 楼层.
        /// </summary>
        private int _floor;
        /// <summary>
        /// 主帖的作者id.
        /// </summary>
        private int _authoridtopic;
        #endregion Private Fields

        /// <summary>
        /// The row must have every column named below, because the DataRow indexer throws on an
        /// unknown name. DBNull renders as "" through ToString, so the `!= ""` checks leave
        /// database nulls at the field defaults (0, false, DateTime.MinValue); columns without such
        /// a check, like Credit0 or UID, must hold real values. Floor is not read here and stays 0
        /// until a caller sets it.
        /// </summary>
        public Reply(System.Data.DataRow rs, int boardid, int topicauthorid, Provider.Connection conn)
        {
            _connection = conn;
            _boardid = boardid;
            _authoridtopic = topicauthorid;
            // Unboxed directly, so the UID column must hold a non-null int; any other stored type
            // makes the cast throw.
            _uid = (int)rs["UID"];
            _username = rs["Username"].ToString();
            // "1" and "true" in any letter case both count as true, and any other non-empty text
            // gives false; an empty or null value keeps the default false.
            if (rs["Sex"].ToString() != "")
            {
                if (rs["Sex"].ToString() == "1")
                {
                    _sex = true;
                }
                else if (rs["Sex"].ToString().ToLower() == "true")
                {
                    _sex = true;
                }
                else
                {
                    _sex = false;
                }
            }
            _email = rs["Email"].ToString();
            if (rs["GroupId"].ToString() != "")
            {
                _groupid = int.Parse(rs["GroupId"].ToString());
            }
            // The credit definitions decide how many columns are read: with three credits,
            // Credit0, Credit1 and Credit2 are parsed, and an empty value in any of them makes
            // int.Parse throw.
            _credits = DalroNia.Kernel.Handlers.UtilityHandler.GetCredits();
            for (int i = 0; i < _credits.Count; i++)
            {
                _credits[i].Value = int.Parse(rs["Credit" + i].ToString());
            }
            if (rs["JoinTime"].ToString() != "")
            {
                _jointime = DateTime.Parse(rs["JoinTime"].ToString());
            }
            if (rs["LastTime"].ToString() != "")
            {
                _lastactivity = DateTime.Parse(rs["LastTime"].ToString());
            }
            // The same three-way rule as Sex: "1" or "true" is online, other text is offline, and
            // empty keeps false.
            if (rs["Online"].ToString() != "")
                if (rs["Online"].ToString() == "1")
                    _online = true;
                else if (rs["Online"].ToString().ToLower() == "true")
                    _online = true;
                else
                    this._online = false;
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
            // Parsed with the same rule as Sex and Online.
            if (rs["Faded"].ToString() != "")
                if (rs["Faded"].ToString() == "1")
                    _faded = true;
                else if (rs["Faded"].ToString().ToLower() == "true")
                    _faded = true;
                else
                    _faded = false;
            // A non-empty Info column is treated as XML for a MemberInfo object; an empty one
            // yields a new MemberInfo, so Info is never left null by this constructor.
            if (rs["Info"].ToString() != "")
            {
                _info = (MemberInfo)Provider.Serializer.XmlToObject(typeof(MemberInfo), rs["Info"].ToString());
            }
            else
            {
                _info = new MemberInfo();
            }
            _avatar = rs["Avatar"].ToString();
            if (rs["AWidth"].ToString() != "")
            {
                _avatarwidth = int.Parse(rs["AWidth"].ToString());
            }
            if (rs["AHeight"].ToString() != "")
            {
                _avatarheight = int.Parse(rs["AHeight"].ToString());
            }
            _visualization = rs["Visualization"].ToString();
            if (rs["VWidth"].ToString() != "")
            {
                _visualizationwidth = int.Parse(rs["VWidth"].ToString());
            }
            if (rs["VHeight"].ToString() != "")
            {
                _visualizationheight = int.Parse(rs["VHeight"].ToString());
            }
            _signature = rs["Signature"].ToString();
            if (rs["Id"].ToString() != "")
            {
                _id = int.Parse(rs["Id"].ToString());
            }
            if (rs["TopicId"].ToString() != "")
            {
                _topicid = int.Parse(rs["TopicId"].ToString());
            }
            _body = rs["Body"].ToString();
            if (rs["AuthorId"].ToString() != "")
            {
                _authorid = int.Parse(rs["AuthorId"].ToString());
            }
            // AuthorName comes from the Username column, the same source as _username, and not
            // from a separate author-name column.
            _authorname = rs["Username"].ToString();
            _ip = rs["Ip"].ToString();
            if (rs["IssueTime"].ToString() != "")
                _issuetime = DateTime.Parse(rs["IssueTime"].ToString());
            if (rs["Tag"].ToString() != "")
                _tag = int.Parse(rs["Tag"].ToString());
            // Set up last, after all fields are read; Signature uses _ubbProvider without a null
            // check, and Body rebuilds it only if it is null.
            _ubbProvider = DalroNia.Kernel.Handlers.UtilityHandler.GetUbb();
            _user = new User(conn);
            _parser = new Parser(_user, _connection);
        }

        public int UID
        {
            get { return _uid; }
            set { _uid = value; }
        }

        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }

        public bool Sex
        {
            get { return _sex; }
            set { _sex = value; }
        }

        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        public int GroupId
        {
            get { return _groupid; }
            set { _groupid = value; }
        }
        /// <summary>
        /// Computed on each read from the group id and the first credit's value, so it relies on at
        /// least one credit being defined.
        /// </summary>
        public string GroupName
        {
            get
            {
                return DalroNia.Kernel.Handlers.UserHandler.GroupName(_groupid, _credits[0].Value, _connection);
            }
        }

        public string JoinTime
        {
            // Uses the shared DateTimeHandler format, while IssueTime uses its own fixed pattern;
            // the setter throws FormatException on text DateTime.Parse cannot read.
            get { return _jointime.ToString(Handlers.DateTimeHandler.DateTimeFormat); }
            set { _jointime = DateTime.Parse(value); }
        }

        public string LastTime
        {
            get { return _lastactivity.ToString(Handlers.DateTimeHandler.DateTimeFormat); }
            set { _lastactivity = DateTime.Parse(value); }
        }

        public bool Online
        {
            get { return _online; }
            set { _online = value; }
        }

        /// <summary>
        /// 发表的主题数.
        /// </summary>
        public int Topics
        {
            get { return _topics; }
            set { _topics = value; }
        }

        /// <summary>
        /// 发表的回复数.
        /// </summary>
        public int Replies
        {
            get { return _replies; }
            set { _replies = value; }
        }

        public int Elites
        {
            get { return _elites; }
            set { _elites = value; }
        }

        public int Logins
        {
            get { return _logins; }
            set { _logins = value; }
        }

        public int Deletes
        {
            get { return _deletes; }
            set { _deletes = value; }
        }

        /// <summary>
        /// Deleted posts are taken off the combined total: 10 topics + 25 replies - 3 deletes gives
        /// 32. Level, below, uses topics plus replies without taking off deletes.
        /// </summary>
        public int Posts
        {
            get { return _topics + _replies - _deletes; }
        }

        public bool Faded
        {
            get { return _faded; }
            set { _faded = value; }
        }

        /// <summary>
        /// 头像.
        /// </summary>
        public string Avatar
        {
            get { return _avatar; }
            set { _avatar = value; }
        }

        public int AWidth
        {
            get { return _avatarwidth; }
            set { _avatarwidth = value; }
        }

        public int AHeight
        {
            get { return _avatarheight; }
            set { _avatarheight = value; }
        }

        /// <summary>
        /// 个人形象图片.
        /// </summary>
        public string Visualization
        {
            get { return _visualization; }
            set { _visualization = value; }
        }

        public int VWidth
        {
            get { return _visualizationwidth; }
            set { _visualizationwidth = value; }
        }

        public int VHeight
        {
            get { return _visualizationheight; }
            set { _visualizationheight = value; }
        }

        /// <summary>
        /// 个性签名.
        /// </summary>
        public string Signature
        {
            // The stored text stays UBB; each read converts it to HTML, so assigning HTML here
            // would be converted again on the next read.
            get { return _ubbProvider.Ubb2Html(_signature); }
            set { _signature = value; }
        }

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public int BoardId
        {
            get { return _boardid; }
            set { _boardid = value; }
        }

        /// <summary>
        /// 所属的话题Id.
        /// </summary>
        public int TopicId
        {
            get { return _topicid; }
            set { _topicid = value; }
        }

        /// <summary>
        /// Each read first converts UBB to HTML and then passes that HTML to Parser.ParseAll. The
        /// converter and parser are recreated when null, so this getter still works if those fields
        /// were cleared.
        /// </summary>
        public string Body
        {
            get
            {
                if (_ubbProvider == null) _ubbProvider = new Provider.Ubb();
                if (_parser == null) _parser = new Parser(_user, _connection);
                return _parser.ParseAll(_ubbProvider.Ubb2Html(_body));
            }
            set { _body = value; }
        }

        /// <summary>
        /// 帖子的附件（保存时按 AttachIds 记下了本帖编号的附件）.
        /// </summary>
        public System.Data.DataRow[] Attachs
        {
            // Runs a new query on every access, and Select() with no filter returns all rows of
            // the result as an array, which is empty when the reply has no attachments.
            get { return DalroNia.Kernel.DALFactory.DataAccess.DataService.GetAttachByReplyId(_id, _connection).Select(); }
        }

        public int AuthorId
        {
            get { return _authorid; }
            set { _authorid = value; }
        }

        public string AuthorName
        {
            get { return _authorname; }
            set { _authorname = value; }
        }

        public string Ip
        {
            get { return _ip; }
            set { _ip = value; }
        }

        public string IssueTime
        {
            // Always formatted with the fixed Chinese date pattern, such as 2000年01月02日 13:04:05,
            // regardless of culture settings.
            get { return _issuetime.ToString("yyyy年MM月dd日 HH:mm:ss"); }
            set { _issuetime = DateTime.Parse(value); }
        }

        public int Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        /// <summary>
        /// Not filled by the constructor; the caller must assign the floor number, or First stays
        /// false.
        /// </summary>
        public int Floor
        {
            get { return _floor; }
            set { _floor = value; }
        }

        #region Levels

        /// <summary>
        /// 帖子级别.
        /// </summary>
        public Level Level
        {
            // The level comes from topics plus replies and is looked up through the connection on
            // each read.
            get { return DalroNia.Kernel.Handlers.UserHandler.GetLevel(_topics + _replies, _connection); }
        }

        public bool First
        {
            get
            {
                return _floor == 1;
            }
        }

        public bool IsAuthor
        {
            // True only when the connection's user matches the reply's AuthorId; a user whose UID
            // is 2 never counts as the author, even on a match.
            get { return _user.UID != 2 && _user.UID == _authorid; }
        }


        public bool IsAuthorReply
        {
            // Compares the reply's author with the topic author id passed to the constructor, so
            // it marks replies by the thread starter.
            get { return _authorid == _authoridtopic; }
        }

        #endregion Levels

        /// <summary>
        /// Granted to admins, managers and moderators of this reply's board, but not to the author;
        /// ShowModifyButton also allows the author.
        /// </summary>
        public bool ShowDeleteButton
        {
            get
            {
                if (_user.IsAdmin)
                    return true;
                if (_user.IsManager || _user.ModeratorOf(_boardid))
                    return true;
                return false;
            }
        }

        public bool ShowModifyButton
        {
            get
            {
                // The checks run in order and stop at the first true one, so ModeratorOf and
                // IsAuthor are evaluated only for users who are neither admin nor manager.
                if (_user.IsAdmin || _user.IsManager || _user.ModeratorOf(_boardid) || IsAuthor) return true;
                return false;
            }
        }

        /// <summary>
        /// Returns the same collection the constructor filled, so changes to its items affect this
        /// reply.
        /// </summary>
        public CreditCollection Credits
        {
            get { return _credits; }
        }

        private MemberInfo _info;

        public MemberInfo Info
        {
            get
            {
                return _info;
            }
        }

        /// <summary>
        /// 得到随机的一个广告.
        /// </summary>
        public string Advertise
        {
            // Fetches the advertisement table on every read and returns "" when it has no rows.
            // Otherwise Next(n) picks an index from 0 to n-1, so with 3 rows one of rows 0, 1 or 2
            // is chosen, and its Content is rendered from UBB to HTML.
            get
            {
                System.Random rnd = DalroNia.Kernel.Handlers.UtilityHandler.GetRandom();
                System.Data.DataTable rs = DalroNia.Kernel.Handlers.UtilityHandler.GetRandomAdvertise(_connection);
                if (rs.Rows.Count < 1) return "";
                if (_ubbProvider == null) _ubbProvider = new Provider.Ubb();
                return _ubbProvider.Ubb2Html(rs.Rows[rnd.Next(rs.Rows.Count)]["Content"].ToString());
            }
        }
    }
}
