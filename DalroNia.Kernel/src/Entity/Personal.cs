/*
 * Holds a member's personal display and messaging preferences as a simple settings object. The
 * constructor sets the defaults, after which each setting is a plain get/set with no validation or
 * range checks. ToString turns the whole object into XML through Serializer.ObjectToXml, so
 * whatever that serializer writes is the persisted shape.
 */
using System;
using DalroNia.Provider;

namespace DalroNia.Kernel.Entity
{
	public class Personal
	{
		/// <summary>
		/// Template, page sizes and date/time formats start empty or zero.
		/// </summary>
		private String _template;
        private int _topicPageSize;
        private int _replyPageSize;
        private string _dateFormat;
        private string _timeFormat;
		/// <summary>
		/// 有新短信是否弹出提示，0为不弹出，1为弹出
		/// </summary>
		private int _messagePrompt;
		/// <summary>
		/// 短信声音提示
		/// </summary>
		private string _messageSound;
        /// <summary>
        /// The constructor sets it to 9999 rather than leaving it at zero.
        /// </summary>
        private int _timeZone;
		/// <summary>
		/// 隐身方式登陆
		/// </summary>
		private bool _fadedLogin;
        private bool _showSignature;

        /// <summary>
        /// Defaults: prompt on new messages, sound "default", signatures shown; anything not listed
        /// keeps its type's default.
        /// </summary>
        public Personal()
        {
            _messageSound   = "default";
            _messagePrompt  = 1;
            _timeZone       = 9999;
            _template       = "";
            _topicPageSize  = 0;
            _replyPageSize  = 0;
            _dateFormat     = "";
            _timeFormat     = "";
            _showSignature  = true;
        }

	    public string Template
		{
			set {_template = value;}
			get {return _template;}
		}

        public int TopicPageSize
        {
            get { return _topicPageSize; }
            set { _topicPageSize	= value; }
        }

        public int ReplyPageSize
        {
            get { return _replyPageSize; }
            set { _replyPageSize	= value; }
        }

        public string DateFormat
        {
            get { return _dateFormat; }
            set { _dateFormat	= value; }
        }

        public string TimeFormat
        {
            get { return _timeFormat; }
            set { _timeFormat	= value; }
        }

		/// <summary>
		/// Any integer is accepted; only 0 and 1 carry the meaning given on the field.
		/// </summary>
		public int MessagePrompt
		{
			set {_messagePrompt = value;}
			get {return _messagePrompt;}
		}

		public string MessageSound
		{
			set {_messageSound = value;}
			get {return _messageSound;}
		}

        public int TimeZone
        {
            get { return _timeZone; }
            set { _timeZone = value; }
        }

        public bool FadedLogin
		{
			set {_fadedLogin = value;}
			get {return _fadedLogin;}
		}

        public bool ShowSignature
        {
            set { _showSignature = value; }
            get { return _showSignature; }
        }

        public override string ToString()
        {
            return Serializer.ObjectToXml(this);
        }
	}
}
