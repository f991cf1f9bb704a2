using System;
using System.Data;

using DalroNia.Kernel;
using DalroNia.Provider;

namespace DalroNia.Kernel.Entity
{
    // An implementation of collected board of user in this forum system.

    public class CollectedBoard
    {
        // ID of a collected board in this forum system.

        private int _id;

        // Date that the board was added.

        private DateTime _addTime;

        // ID of the board.

        private int _boardId;

        // Name of the board.

        private string _boardName;

        // The count of topics in the board.

        private int _topics;

        // The count of replies in the board.

        private int _replies;

        // Id of the last topic.

        private int _lastTopicId;

        // Title of the last topic.

        private string _lastTopicTitle;

        // UID of the last author.

        private int _lastTopicUID;

        // Name of the last author.

        private string _lastTopicAuthor;

        // Date of the lastest topic ( posted time ).

        private DateTime _lastTopicTime;

        // Initializes a CollectedBoard object with a datarow.

        public CollectedBoard ( DataRow rs )
        {
            _id = (int)rs[SQLNames.CollectedBoard.ID];
            _addTime = (DateTime)rs[SQLNames.CollectedBoard.AddTime];
            _boardId = (int)rs[SQLNames.CollectedBoard.BoardID];
            _boardName = rs[SQLNames.CollectedBoard.BoardName].ToString( );
            _replies = (int)rs[SQLNames.CollectedBoard.Replies];
            _topics = (int)rs[SQLNames.CollectedBoard.Topics];
            if ( rs[SQLNames.CollectedBoard.LastTopicID].ToString() != "" )
            {
                _lastTopicId = (int)rs[SQLNames.CollectedBoard.LastTopicID];
                _lastTopicTitle = rs[SQLNames.CollectedBoard.LastTopicTitle].ToString();
                _lastTopicUID = (int)rs[SQLNames.CollectedBoard.LastTopicUID];
                _lastTopicAuthor = rs[SQLNames.CollectedBoard.LastTopicAuthor].ToString();
                _lastTopicTime = (DateTime)rs[SQLNames.CollectedBoard.LastTopicTime];
            }
        }

        // ID of a collected board ( property, read-only ).

        public int Id
        {
            get
            {
                return _id;
            }
        }

        // Date that the board was added ( property, read-only ).

        public string AddTime
        {
            get
            {
                return _addTime.ToString(Handlers.DateTimeHandler.DateTimeFormat);
            }
        }

        // ID of the board (  property, reed-only ).

        public int BoardId
        {
            get
            {
                return _boardId;
            }
        }

        // Name of the board ( property, read-only ).

        public string BoardName
        {
            get
            {
                return _boardName;
            }
        }

        // The count of topics in the board ( property, read-only ).

        public int Topics
        {
            get
            {
                return _topics;
            }
        }

        // The count of replies in the board ( property, read-only ).

        public int Replies
        {
            get
            {
                return _replies;
            }
        }

        // Id of the last topic ( property, read-only ).

        public int LastTopicId
        {
            get
            {
                return _lastTopicId;
            }
        }

        // Title of the last topic ( property, read-only ).

        public string LastTopicTitle
        {
            get
            {
                return _lastTopicTitle.Length > 30 ?
                    _lastTopicTitle.Substring(0, 30) + "..." : _lastTopicTitle;
            }
        }

        // UID of the last author ( property, read-only ).

        public int LastTopicUID
        {
            get
            {
                return _lastTopicUID;
            }
        }

        // Name of the last author ( property, read-only ).

        public string LastTopicAuthor
        {
            get
            {
                return _lastTopicAuthor;
            }
        }

        // Date of the latest topic ( posted time ) ( property, read-only ).

        public string LastTopicTime
        {
            get
            {
                return _lastTopicTime.ToString(Handlers.DateTimeHandler.DateTimeFormat);
            }
        }

        // Identify whether the board have last topic or not ( property, read-only ).

        public bool HasLastTopic
        {
            get
            {
                return _lastTopicId != 0;
            }
        }
    }
}
