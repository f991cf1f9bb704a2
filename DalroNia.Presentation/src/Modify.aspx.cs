/*
 * Handles editing of an existing forum post, chosen by the "id" query value. A GET loads that
 * reply together with its topic, checks whether the current user may edit it, fills an Editor and
 * renders the "modify" template. A POST checks the editor's hidden token and runs Save. Save
 * stores uploaded files as attachments, rewrites their placeholders in the content, turns hide
 * blocks into stored rows, saves the result as a topic or reply modification and redirects back to
 * the topic. The voteIds field is shared: it is copied from the editor before Save, and
 * ProcessHideSnippet appends to it.
 */
using System;
using System.Web;
using System.Text.RegularExpressions;
using DalroNia.Provider;
using DalroNia.Kernel;
using DalroNia.Kernel.Handlers;
using DalroNia.Kernel.Entity;

public class _Modify : Main
{
	/// <summary>
	/// Created fresh in every Page_Load. On a POST ShowEditor is not called, so Save works with the
	/// values the Editor itself holds.
	/// </summary>
	Editor edt;
	
	int ReplyId = 0;
	/// <summary>
	/// Starts from edt.VoteIds on a POST. Each processed hide block then appends "|" and its new
	/// row id, and the final string goes to article.VoteIds.
	/// </summary>
	string voteIds = "";
	
	private void Page_Load(object sender, EventArgs e)
	{
		ReplyId = this.GetInt("id");
		edt = new Editor(this.TemplateName);
		if(!this.IsGet)
		{
			// The token is checked before any posted value is read or saved.
			edt.CheckHiddenInputToken();
			
			voteIds = edt.VoteIds;
			Save();
		}else{
			this.Using("modify");
			ShowEditor();
			// The form posts back to this page with the same id, so the POST sees the same
			// ReplyId.
			edt.st.SetAttribute("action", "/Modify.aspx?id=" + ReplyId);
			this.Set("voteeditor", edt.ToString());
			this.Output();
		}
	}
	
		
	private void ShowEditor()
	{
		System.Data.DataTable dt = this.conn.ExecuteQuery("SELECT r.*, t.BoardId, t.SubjectId, t.Title, t.Require, t.Price FROM [<@'@>Reply] r, [<@'@>Topic] t WHERE t.Id=r.TopicId AND r.Id=" + ReplyId);

		System.Data.DataRow rd = null;
		
		if(dt.Rows.Count < 1)
		{
			this.Prompt("没有发现对应的内容。");
		}
		
		rd = dt.Rows[0];
		
		if(!this.user.IsAdmin)
		{
			if((bool)rd["Deleted"])
			{
				this.Prompt("未知的错误。");
			}
		}
		
		edt.TopicId = (int)rd["TopicId"];
		
		edt.BoardId = (int)rd["BoardId"];
		
		edt.SubjectId = (int)rd["SubjectId"];
		
		edt.UID = (int)rd["AuthorId"];
		
		edt.Username = rd["AuthorName"].ToString();
		
		// Minutes since the post was issued, rounded to the nearest whole number: for example,
		// 90.6 minutes becomes 91.
		edt.EffectMinutes = Convert.ToInt32(DateTime.Now.Subtract((DateTime)rd["IssueTime"]).TotalMinutes);
		
		string html = rd["Body"].ToString();

		string x = "\\[attach:(\\d+)\\]";

		// Strips inline [attach:N] tags from the body before it is shown for editing, so "a
		// [attach:12] b" becomes "a  b".
		html = Regex.Replace(html, x, "").Trim();
		
		edt.Content = html;
		
		edt.Title = rd["Title"].ToString();
		
		edt.Require = (int)rd["require"];
		
		edt.Price = (int)rd["price"];

		edt.AttachIds = rd["attachids"].ToString();
		
		edt.VoteIds = rd["voteids"].ToString();
		
		this.AddStep(rd["Title"].ToString(), "Topic.aspx?id=" + rd["TopicId"].ToString());
		
		this.AddStep(Text.Left(rd["Body"].ToString(), 40, true), "Modify.aspx?id=" + rd["Id"].ToString());
		
		// The lowest reply Id in the topic marks its opening post. When ReplyId equals it, the
		// edit is treated as a topic edit, both for the permission messages and for the editor
		// mode.
		int firstId = (int)this.conn.ExecuteScalar("SELECT MIN(Id) FROM [<@'@>Reply] WHERE TopicId=" + edt.TopicId.ToString());
		
		if(!this.user.IsAdmin)
		{
			User user = new User(edt.UID, conn);
			
			// Entered when a non-admin edits someone else's post, or when the user is a manager,
			// even for their own post. A plain author editing their own post falls to the
			// time-limit branch instead.
			if(user.UID != this.user.UID || this.user.IsManager)
			{
				if(this.user.IsManager)
				{
					if(this.user.UID != user.UID)
					{
						if(firstId == ReplyId)
						{
							if(!this.user.ManagePermission.Moderator.AllowEditTopic)
							{
								this.Prompt("总版主没有编辑主题的权限；");
							}
						}else{
							if(!this.user.ManagePermission.Moderator.AllowEditTopic)
							{
								this.Prompt("总版主没有编辑回复的权限；");
							}
						}
						
						if(user.IsManager && !this.user.ManagePermission.Moderator.AllowOperateManager)
						{
							this.Prompt("总版主没有足够的权限编辑当前内容");
						}
						
						if(user.IsAdmin && !this.user.ManagePermission.Moderator.AllowOperateAdmin)
						{
							this.Prompt("版主没有足够的权限编辑当前内容");
						}
					}
				}else if(this.user.ModeratorOf(edt.BoardId)){
					if(this.user.UID != user.UID)
					{
						ModeratorPermission p = UserHandler.GetModeratorPermission(this.user.UID, edt.BoardId, conn);
						
						if(firstId == ReplyId)
						{
							if(!p.AllowEditTopic)
							{
								this.Prompt("版主没有编辑主题的权限；");
							}
						}else{
							if(!p.AllowEditReply)
							{
								this.Prompt("版主没有返回评论和游客发表内容的权限；");
							}
						}
						
						if(user.ModeratorOf(edt.BoardId) && !p.AllowOperateMedorator)
						{
							this.Prompt("版主没有足够的权限编辑当前内容；");
						}
						
						if(user.IsManager && !p.AllowOperateManager)
						{
							this.Prompt("总版主没有足够的权限编辑当前内容。");
						}
						
						if(user.IsAdmin && !p.AllowOperateAdmin)
						{
							this.Prompt("版主没有足够的权限编辑管理员发表的内容；");
						}
					}
				}else{
					this.Prompt("对不起，你在该版块没有编辑权限；");
				}
			}else if(!this.user.ModeratorOf(edt.BoardId)){
				int delay;

				DateTime nowTime=DateTime.Now;

		    	TimeSpan span=nowTime.Subtract((DateTime)rd["IssueTime"]);

		    	// TotalHours is rounded. With a 24-hour limit, 24.4 hours becomes 24 and passes,
		    	// while 24.6 becomes 25 and triggers the prompt.
		    	delay = Convert.ToInt32(span.TotalHours);

				if(delay > Settings.Access.MaxReeditDelayHours)
				{
					this.Prompt("注意：Forum 配置为帖子发表 " + Settings.Access.MaxReeditDelayHours + " 小时内不允许编辑，但对版主无效；");
				}
			}
			
			// The board restriction is checked for every non-admin, including authors and
			// moderators.
			Restrict restrict = UtilityHandler.GetBoardRestrict(edt.BoardId, conn);
			
			if(restrict.DisallowModifyTopic)
			{
				this.Prompt("该版块不允许编辑帖子；");
			}
		}
		
		if(firstId == ReplyId)
		{
			edt.Mode = "topic";
			
			// Subjects are loaded only in topic mode, where the subject can be changed.
			edt.Subjects = DalroNia.Kernel.DALFactory.DataAccess.DataService.GetBoardSubjectListByBoardId(edt.BoardId, this.conn).Select();
			
			edt.Caption = "编辑主题";
			
			this.AddStep("编辑主题", "");
		}else{
			edt.Mode = "reply";
			
			edt.Caption = "编辑回复";
			
			this.AddStep("编辑回复", "");
		}
		
		edt.Permission = this.user.NormalPermission;
	}
	
	#region Save
	
	private void Save()
	{
		string[] keys = Request.Files.AllKeys;

		
		string html = edt.Content;
		string attachIds = edt.AttachIds;
		
		foreach(string key in keys)
		{
			HttpPostedFile file = Request.Files[key];
			
			if(file == null)
			{
				continue;
			}
			
			Attach attach = new Attach(file, this.conn);
			
			attach.Save();
			
			// The upload key without its prefix names the placeholder. For example, key
			// "alimsetting_upfile_pic1" turns "[image:pic1]old[/image]" into "[image:ID]name
			// (size)[/image]" when AttachType is 1, and uses "attach" tags otherwise.
			string AttachName = key.Replace("alimsetting_upfile_", "");
			
			string keyword = "attach";
			
			if(attach.AttachType == 1)
			{
				keyword = "image";
			}
			
			html = System.Text.RegularExpressions.Regex.Replace(html, "\\[" + keyword + ":" + Regex.Escape(AttachName) + "\\](.*?)\\[/" + keyword + "\\]", "[" + keyword + ":" + attach.AttachId + "]" + attach.AttachName + " (" + UtilityHandler.ParseSize(attach.AttachSize) + ")[/" + keyword + "]");
			
			// Ids are comma-joined onto the existing list, so an empty starting list yields a
			// leading comma.
			attachIds = attachIds + "," + attach.AttachId;
		}
		
		html = ParseBBCode(html);
		
		
		Article article = new Article(this.conn);

		article.user = this.user;
		
		article.BoardId = edt.BoardId;
		
		article.TopicId = edt.TopicId;
		
		article.ReplyId = ReplyId;

		article.Author = edt.Username;
		
		article.UID = edt.UID;
		
		article.Title = edt.Title;
		
		article.Content = html;
		
		article.AttachIds = attachIds;
		
		article.VoteIds = voteIds;
		
		// Only topic mode saves Require, Price, IconId and SubjectId.
		if(edt.Mode == "topic")
		{
			article.Require = edt.Require;

			article.Price = edt.Price;

			article.IconId = edt.IconId;

			article.SubjectId = edt.SubjectId;
			
			article.SaveAsTopicModification(edt.EffectMinutes);
		}else{
			article.SaveAsReplyModification(edt.EffectMinutes);
		}
		
		Response.Redirect("Topic.aspx?id=" + article.TopicId + "&replyid=" + article.ReplyId);
	}
	
	private string ParseBBCode(string html)
	{
		// Matches hide blocks tagged with a 32-hex-digit id, ignoring case. The match is
		// non-greedy and, without Singleline, cannot span a newline. Only the opening id is used.
		return Regex.Replace(html, @"\[hide:([a-fA-F0-9]{32})\](.*?)\[/hide:([a-fA-F0-9]{32})\]",
                    new MatchEvaluator(ProcessHideSnippet), RegexOptions.IgnoreCase | RegexOptions.Compiled);
	}
	
	private string ProcessHideSnippet(Match m)
    {
        bool HasPermission = false;
        
        string SnippetId = m.Groups[1].Value;
        // The stored hide content comes from the posted "hide:" field, not from the text inside
        // the matched block.
        string HideCode = this.Post("hide:" + SnippetId);
        string[] newgroups = HideCode.Replace("&#92;r", "").Split('\n');
        
        if (newgroups.Length < 1) return "";
        
        int price = 0;
        int require = 0;
        
        // If a parse fails, the values after it keep their defaults; for example, a bad price
        // leaves require at 0 and paytype at 1.
        try
        {
            price = Int32.Parse(this.Post("hideprice:" + SnippetId));
            require = Int32.Parse(this.Post("hidereqrev:" + SnippetId));
            HasPermission = this.Post("hidepay:" + SnippetId) == "2";
        }
        catch { }
        
        this.conn.ExecuteNonQuery("INSERT INTO bx_Hidenreply(content,price,require,paytype) VALUES(" + Text.SqlEncode(HideCode) + "," + price + "," + require + "," + (HasPermission?"2":"1") + ")");

	    // @@Identity returns the id of the row just inserted. That id replaces the whole block as
	    // a hidden input and is added to voteIds.
	    int LastID = (int)this.conn.ExecuteScalar("SELECT @@Identity");

	    voteIds += "|" + LastID;

	    return "<input type=\"hidden\" title=\"replyid\" value=\"" + LastID + "\" />";
	}
	
	#endregion

	#region	PreInit
	protected override void OnInit(EventArgs e)
	{
		// Login is required before the Load handler is attached.
		UtilityHandler.RequireLogin();
		
		InitializeComponent();
		base.OnInit(e);
	}
	
	private void InitializeComponent()
	{
		this.Load += new System.EventHandler(Page_Load);
	}
	#endregion
}
