/*
 * Builds the HTML of a post editor from a string template and checks the form when it is posted
 * back. Each value property returns what the page assigned on a GET request and reads the matching
 * form field on any other request, so one object serves both showing the form and reading the
 * submission. ToString sets feature flags from the mode, pushes them and the values into the
 * template, computes an edit token from mode, topic, board, user name and user id, and stores that
 * token in the session under "fsu_". On the later post, CheckHiddenInputToken rebuilds the token
 * from the posted fields and compares it with the hidden "uploadToken" field and with the session
 * copy, after an optional captcha check.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Antlr.StringTemplate;

namespace DalroNia.Kernel
{
    /// <summary>
    /// Web control whose Render writes the same text ToString builds, so it can be placed on a page
    /// or turned into a string directly.
    /// </summary>
    public class Editor : System.Web.UI.Control
    {
        /// <summary>
        /// Loads the template group named by the argument and takes its "Editor/Main" template;
        /// this single instance collects every attribute set later by Initialize and ToString.
        /// </summary>
        public Editor(String template)
        {
            _template = template;
            StringTemplateGroup group = DalroNia.Kernel.Handlers.UtilityHandler.GetTemplateGroup(_template);
            st = group.GetInstanceOf("Editor/Main");
        }

        private String _template;
        //internal
        private String _caption;
        private String _attachIds;
        private String _voteIds;
        private String _username;
        private int _topicId;
        private int _boardId;
        private int _subjectId;
        private int _iconId;
        private int _require;
        private int _price;
        private String _title;
        private String _content;
        private String _mode;
        private int _uid;

        //public
        public String Mode
        {
            get
            {
                // On a GET request the page-assigned value is returned; otherwise the posted
                // "mode" field is, which lets GetEditToken rebuild the token from the submission.
                // Initialize reads the _mode field instead, not this getter.
                if (DalroNia.Provider.Fetch.IsGet)
                {
                    return _mode;
                }
                else
                {
                    return DalroNia.Provider.Fetch.Post("mode");
                }

            }
            set
            {
                _mode = value;
            }
        }
        /// <summary>
        /// Write-only; the value reaches the page only through the "caption" attribute set in
        /// ToString.
        /// </summary>
        public String Caption
        {
            set
            {
                _caption = value;
            }
        }
        public int TopicId
        {
            get
            {
                // On a non-GET request the posted "tid" field is parsed only when Text.IsNumeric
                // accepts it, otherwise 0 is returned; for example tid "42" gives 42 and tid "abc"
                // gives 0. BoardId, SubjectId, IconId, UID, Require, Price and EffectMinutes
                // follow the same numeric-or-zero rule over their own fields.
                if (DalroNia.Provider.Fetch.IsGet)
                {
                    return _topicId;
                }
                else
                {
                    if (DalroNia.Provider.Text.IsNumeric(DalroNia.Provider.Fetch.Post("tid")))
                    {
                        return int.Parse(DalroNia.Provider.Fetch.Post("tid"));
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            set
            {
                _topicId = value;
            }

        }
        public int BoardId
        {
            get
            {
                // Part of the edit token, so the posted "bid" must equal the board id the form was
                // rendered with for the token check to pass.
                if (DalroNia.Provider.Fetch.IsGet)
                {
                    return _boardId;
                }
                else
                {
                    if (DalroNia.Provider.Text.IsNumeric(DalroNia.Provider.Fetch.Post("bid")))
                    {
                        return int.Parse(DalroNia.Provider.Fetch.Post("bid"));
                    }
                    else
                    {
                        return 0;
                    }

                }
            }
            set
            {
                _boardId = value;
            }
        }
        public int SubjectId
        {
            get
            {
                if (DalroNia.Provider.Fetch.IsGet)
                {
                    return _subjectId;
                }
                else
                {
                    if (DalroNia.Provider.Text.IsNumeric(DalroNia.Provider.Fetch.Post("sid")))
                    {
                        return int.Parse(DalroNia.Provider.Fetch.Post("sid"));
                    }
                    else
                    {
                        return 0;
                    }

                }
            }
            set
            {
                _subjectId = value;
            }
        }
        public int IconId
        {
            get
            {
                if (DalroNia.Provider.Fetch.IsGet)
                {
                    return _iconId;
                }
                else
                {
                    if (DalroNia.Provider.Text.IsNumeric(DalroNia.Provider.Fetch.Post("iconid")))
                    {
                        return int.Parse(DalroNia.Provider.Fetch.Post("iconid"));
                    }
                    else
                    {
                        return 0;
                    }

                }
            }
            set
            {
                _iconId = value;
            }
        }        
        public String AttachIds
        {
            get
            {
                // The string properties return the posted field as-is on non-GET requests, with no
                // numeric or format check.
                if (DalroNia.Provider.Fetch.IsGet)
                {
                    return _attachIds;
                }
                else
                {
                    return DalroNia.Provider.Fetch.Post("attachids");
                }
            }
            set
            {
                _attachIds = value;
            }
        }
        public String VoteIds
        {
            get
            {
                if (DalroNia.Provider.Fetch.IsGet)
                {
                    return _voteIds;
                }
                else
                {
                    return DalroNia.Provider.Fetch.Post("voteids");
                }
            }
            set
            {
                _voteIds = value;
            }
        }

        public String Username
        {
            get
            {
                // User name and UID both feed GetEditToken, so changing either in the posted form
                // makes the token differ.
                if (DalroNia.Provider.Fetch.IsGet)
                {
                    return _username;
                }
                else
                {
                    return DalroNia.Provider.Fetch.Post("username");

                }
            }
            set
            {
                _username = value;
            }
        }
        public int UID
        {
            get
            {
                if (DalroNia.Provider.Fetch.IsGet)
                {
                    return _uid;
                }
                else
                {
                    if (DalroNia.Provider.Text.IsNumeric(DalroNia.Provider.Fetch.Post("uid")))
                    {
                        return int.Parse(DalroNia.Provider.Fetch.Post("uid"));
                    }
                    else
                    {
                        return 0;
                    }

                }
            }
            set
            {
                _uid = value;
            }
        }
        public int Require
        {
            get
            {
                if (DalroNia.Provider.Fetch.IsGet)
                {
                    return _require;
                }
                else
                {
                    if (DalroNia.Provider.Text.IsNumeric(DalroNia.Provider.Fetch.Post("require")))
                    {
                        return int.Parse(DalroNia.Provider.Fetch.Post("require"));
                    }
                    else
                    {
                        return 0;
                    }

                }
            }
            set
            {
                _require = value;
            }
        }
        public int Price
        {
            get
            {
                if (DalroNia.Provider.Fetch.IsGet)
                {
                    return _price;
                }
                else
                {
                    if (DalroNia.Provider.Text.IsNumeric(DalroNia.Provider.Fetch.Post("price")))
                    {
                        return int.Parse(DalroNia.Provider.Fetch.Post("price"));
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            set
            {
                _price = value;
            }
        }
        public String Title
        {
            get
            {
                if (DalroNia.Provider.Fetch.IsGet)
                {
                    return _title;
                }
                else
                {
                    return DalroNia.Provider.Fetch.Post("title");
                }
            }
            set
            {
                _title = value;
            }
        }
        public String Content
        {
            get
            {
                if (DalroNia.Provider.Fetch.IsGet)
                {
                    return _content;
                }
                else
                {
                    return DalroNia.Provider.Fetch.Post("content");

                }
            }
            set
            {
                _content = value;
            }
        }
        /// <summary>
        /// Rows are handed unchanged to the template's "subjects" attribute.
        /// </summary>
        public DataRow[] Subjects { get { return _subjects; } set { _subjects = value; } }
        /// <summary>
        /// When left null, GetUploadAccessInstance returns an empty string and the template gets no
        /// upload script.
        /// </summary>
        public DalroNia.Kernel.Entity.BoardPermission Permission { get; set; }
        public int EffectMinutes
        {
            get
            {
                if (DalroNia.Provider.Fetch.IsGet)
                {
                    return _effectMinutes;
                }
                else
                {
                    if (DalroNia.Provider.Text.IsNumeric(DalroNia.Provider.Fetch.Post("effectmin")))
                    {
                        return int.Parse(DalroNia.Provider.Fetch.Post("effectmin"));
                    }
                    else
                    {
                        return 0;
                    }

                }
            }
            set
            {
                _effectMinutes = value;
            }
        }

        //internal
        private int _effectMinutes;

        /// <summary>
        /// The flags start false and Initialize only ever sets them to true for the current mode
        /// before copying all of them into the template.
        /// </summary>
        private bool _allowAnonymous = false;
        private bool _hasCookieInfo = false;
        private bool _hasVote = false;
        private bool _hasBoardLimit = false;
        private bool _hasBoardSubject = false;
        private bool _hasBoardIcon = false;
        private bool _hasSelfContact = false;
        /// <summary>
        /// Public, so callers can set extra template attributes before ToString renders it.
        /// </summary>
        public Antlr.StringTemplate.StringTemplate st;
        private System.Data.DataRow[] _subjects;
        private bool _hasUploadAccess = false;

        /// <summary>
        /// Chooses flags by the _mode field, so on postback the page-assigned mode decides them,
        /// not the posted one. "topic.edit" shares the default branch, so a null or unrecognised
        /// mode also gets anonymous posting, upload access and cookie info. Example: "message.add"
        /// sets subject, board limit, self contact, vote, cookie info and icon, leaving anonymous
        /// and upload access false.
        /// </summary>
        private void Initialize()
        {
            switch (_mode)
            {
                case "topic.edit":
                default:
                    //编辑主题
                    _allowAnonymous = true;
                    _hasUploadAccess = true;
                    _hasCookieInfo = true;
                    break;
                case "topic.add":
                    //发表主题
                    _allowAnonymous = true;
                    _hasCookieInfo = true;
                    break;
                case "topic.reply":
                    //回复主题
                    _hasCookieInfo = true;
                    _hasBoardIcon = true;
                    _hasBoardSubject = true;
                    _hasUploadAccess = true;
                    break;
                case "message.edit":
                    //编辑回复
                    _hasBoardSubject = true;
                    _hasBoardLimit = true;
                    _hasSelfContact = true;
                    _hasVote = true;
                    _hasCookieInfo = true;
                    _hasBoardIcon = true;
                    break;
                case "message.reply":
                    //回复
                    _hasCookieInfo = true;
                    _hasBoardIcon = true;
                    _hasBoardSubject = true;
                    _hasUploadAccess = true;
                    break;
                case "message.add":
                    //发表
                    _hasBoardSubject = true;
                    _hasBoardLimit = true;
                    _hasSelfContact = true;
                    _hasVote = true;
                    _hasCookieInfo = true;
                    _hasBoardIcon = true;
                    break;
            }

            // Every flag is written whether or not its case touched it, so the template always
            // receives the mode plus all eight flags.
            st.SetAttribute("mode", _mode);
            st.SetAttribute("hasAnonymous", _allowAnonymous);
            st.SetAttribute("hasCookieInfo", _hasCookieInfo);
            st.SetAttribute("hasVote", _hasVote);
            st.SetAttribute("hasBoardLimit", _hasBoardLimit);
            st.SetAttribute("hasBoardSubject", _hasBoardSubject);
            st.SetAttribute("hasBoardIcon", _hasBoardIcon);
            st.SetAttribute("hasSelfContact", _hasSelfContact);
            st.SetAttribute("hasUploadAccess", _hasUploadAccess);
            st.SetAttribute("uploadAccessInstance", GetUploadAccessInstance());


        }

        /// <summary>
        /// Builds a run of JavaScript assignment statements that configure tinyMCE.xupload limits,
        /// upload rules and allowed media from Permission. Booleans are written as literal true and
        /// false because a C# bool formats as "True" or "False", which script would not read as a
        /// boolean keyword; numbers use default formatting.
        /// </summary>
        private String GetUploadAccessInstance()
        {
            if (Permission == null)
            {
                return "";
            }
            String _str = "";
            _str += "tinyMCE.xupload.Limit.require = " + Permission.LimitRequire + ";";
            _str += "tinyMCE.xupload.Limit.price = " + Permission.LimitPrice + ";";
            _str += "tinyMCE.xupload.Limit.maxSizeOfTopic = " + Permission.TopicContentSize + ";";
            _str += "tinyMCE.xupload.Limit.maxSizeOfReply = " + Permission.ReplyContentSize + ";";
            _str += "tinyMCE.xupload.Upload.upload = " + (Permission.AllowUpload ? "true" : "false") + ";";
            // The attach type is wrapped in double quotes to form a script string literal, with
            // its text inserted unchanged.
            _str += "tinyMCE.xupload.Upload.attachType = \"" + (Permission.AttachType) + "\";";
            _str += "tinyMCE.xupload.Upload.sizePerDay = " + Permission.AttachSizePerDay + ";";
            _str += "tinyMCE.xupload.Upload.countPerday = " + Permission.AttachCountPerDay + ";";
            _str += "tinyMCE.xupload.Media.image = " + (Permission.AllowImage ? "true" : "false") + ";";
            _str += "tinyMCE.xupload.Media.flash = " + (Permission.AllowFlash ? "true" : "false") + ";";
            _str += "tinyMCE.xupload.Media.media = " + (Permission.AllowMedia ? "true" : "false") + ";";
            _str += "tinyMCE.xupload.Media.code = " + (Permission.AllowCode ? "true" : "false") + ";";
            // The site address and the relative path are joined with no separator added between
            // them.
            _str += "tinyMCE.xupload.Img.flashPath =\"" + DalroNia.Provider.Fetch.SiteAddress + "CVTemplates/Common/Media/Swf/XUpload2K5Component.swf\";";
            _str += "tinyMCE.xupload.Info.baseURL = \"\";";
            return _str;
        }

        /// <summary>
        /// Joins Mode, TopicId, BoardId, Username and UID with no separators and passes the result
        /// to Text.Token; the leading "" forces string concatenation and a null string adds
        /// nothing. Example: mode "topic.add", topic 0, board 5, user "bob", uid 7 gives
        /// "topic.add05bob7". Since getters are used, it reads page values on GET and posted fields
        /// otherwise.
        /// </summary>
        private String GetEditToken()
        {
            return DalroNia.Provider.Text.Token("" + Mode + TopicId + BoardId + Username + UID);
        }

        /// <summary>
        /// Meant for the postback. The captcha is checked first when bit value 4 is set in
        /// Verifier.EnabledCode. The rebuilt token must then equal the posted "uploadToken", and,
        /// when the session holds an "fsu_" token from an earlier ToString, it must equal that too.
        /// </summary>
        public void CheckHiddenInputToken()
        {
            if ((DalroNia.Provider.Settings.Verifier.EnabledCode & 4) > 0)
            {
                CheckCaptcha();
            }
            String _editToken = GetEditToken();
            if (_editToken != DalroNia.Provider.Fetch.Post("uploadToken"))
            {
                DalroNia.Kernel.Handlers.UtilityHandler.Prompt("非法提交");
            }
            object _sessionToken = DalroNia.Provider.SessionProvider.Get("fsu_");
            // With no token in the session, only the posted-field comparison applies.
            if (_sessionToken == null)
            {
                return;
            }
            if (_sessionToken.ToString() != _editToken)
            {
                DalroNia.Kernel.Handlers.UtilityHandler.Prompt("非法主体");
            }


        }

        private void CheckCaptcha()
        {
            // Compares the session "Captcha" text with the posted "garbled" value upper-cased, so
            // answers typed in any case match as long as the stored value is upper case.
            String _garbled = DalroNia.Provider.Fetch.Post("garbled");
            if (DalroNia.Provider.SessionProvider.Get("Captcha") == null)
            {
                new DalroNia.Provider.Terminator().Alert("验证判断失效");
            }
            if (DalroNia.Provider.SessionProvider.Get("Captcha").ToString() == _garbled.ToUpper())
            {
                // Removing it on success makes each captcha usable once; a second post with the
                // same answer finds no session value.
                DalroNia.Provider.SessionProvider.Remove("Captcha");
                return;
            }
            new DalroNia.Provider.Terminator().Alert("验证判断失效");

        }


        public override string ToString()
        {

            // Initialize runs first so the flags and upload script are in the template before the
            // values.
            Initialize();
            String _editToken = GetEditToken();
            // Board, topic, user name and uid come through the getters, the same values the token
            // is built from; caption, title, content, subjects and the remaining ids come from
            // fields the page set.
            st.SetAttribute("boardId", BoardId);
            st.SetAttribute("topicId", TopicId);
            st.SetAttribute("username", Username);
            st.SetAttribute("uid", UID);
            st.SetAttribute("uploadToken", _editToken);
            st.SetAttribute("caption", _caption);
            st.SetAttribute("title", _title);
            st.SetAttribute("content", _content);
            st.SetAttribute("subjects", (object)_subjects);
            st.SetAttribute("subjectId", _subjectId);
            st.SetAttribute("iconId", _iconId);
            st.SetAttribute("require", _require);
            st.SetAttribute("price", _price);
            st.SetAttribute("attachids", _attachIds);
            st.SetAttribute("voteids", _voteIds);
            st.SetAttribute("effectMinutes", _effectMinutes);
            // Uses the same bit test as CheckHiddenInputToken, so the verification field is shown
            // exactly when the captcha will be checked.
            st.SetAttribute("hasVerification", ((DalroNia.Provider.Settings.Verifier.EnabledCode & 4) > 0));
            st.SetAttribute("emoticons", DalroNia.Kernel.Handlers.UtilityHandler.GetCredits());
            // Stored after all attributes are set, so each rendering replaces the token that the
            // next postback is checked against.
            DalroNia.Provider.SessionProvider.Set("fsu_", _editToken);
            return st.ToString();
        }
        /// <summary>
        /// Control rendering goes through ToString, so it also runs Initialize and refreshes the
        /// session token.
        /// </summary>
        protected override void Render(System.Web.UI.HtmlTextWriter output)
        {
            output.Write(ToString());
        }
    }
}
