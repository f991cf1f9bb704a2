/*
 * Admin edit form for one member, keyed by the uid query value. On the first request Page_Load
 * remembers the referring URL, and BindMember reads three things into the controls: the member
 * row, its info object and its serialized Personal preferences. On save, btSaveData checks numeric
 * fields with Number, escapes text with Quote and hashes the password and answer inputs. It then
 * rebuilds the info and personal objects from the form, writes everything in one update statement
 * and redirects back to the remembered URL.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Text.RegularExpressions;

using DalroNia.Provider;
using DalroNia.Kernel;
using DalroNia.Kernel.Entity;

namespace DalroNia.Admin
{
	public class Alter : BaseControl
	{
		protected Label Username;
		protected TextBox Password;
		protected TextBox Credit0;
		protected TextBox Credit1;
		protected TextBox Topics;
		protected TextBox Replies;
		protected TextBox Elites;
		protected TextBox Deletes;
		protected TextBox TodayUploadTotal;
		protected TextBox TodayUploadCount;
		protected TextBox Logins;
		protected TextBox LastIp;
		protected TextBox LastTime;
		protected TextBox JoinIp;
		protected TextBox JoinTime;
		protected TextBox OnlineTotal;
		protected HtmlInputText NickName;
		protected HtmlInputText Rank;
		protected HtmlInputText QQ;
		protected HtmlInputText Msn;
		protected HtmlInputText Yahoo;
		protected HtmlInputText GTalk;
		protected HtmlInputText Taobao;
		protected HtmlInputText Alipay;
		protected HtmlInputText Homepage;
		protected HtmlInputText Year;
		protected HtmlInputText Email;
		protected HtmlInputText IdNumber;
		protected HtmlInputText Telephone;
		protected HtmlInputText Cellphone;
		protected HtmlInputText Address;
		protected HtmlInputText Postcode;
		protected HtmlInputText GroupExpirty;
		protected HtmlInputText UnlockTime;
		protected HtmlInputText Question;
		protected HtmlInputText Answer;
		protected HtmlInputText LoginQuestion;
		protected HtmlInputText LoginAnswer;
		protected HtmlInputText Avatar;
		protected HtmlInputText Visualization;
		protected HtmlTextArea Signature;
		protected HtmlSelect Month;
		protected HtmlSelect Day;
		protected HtmlSelect Income;
		protected HtmlSelect Marriage;
		protected HtmlSelect Work;
		protected HtmlSelect Occupation;
		protected HtmlSelect Star;
		protected HtmlSelect Blood;
		protected HtmlSelect Education;
		protected HtmlSelect IdType;
		protected HtmlSelect Nationality;
		protected HtmlSelect template;
		protected HtmlSelect tps;
		protected HtmlSelect rps;
		protected HtmlSelect timezone;
		protected HtmlSelect dateformat;
		protected RadioButtonList Sex;
		protected RadioButtonList Online;
		protected RadioButtonList Locked;
		protected RadioButtonList Approved;
		protected RadioButtonList timeformat;
		protected RadioButtonList messageprompt;
 		protected RadioButtonList messagesound;
		protected RadioButtonList fadedlogin;
		protected RadioButtonList showsignature;
		protected DropDownList grouplist;

		/// <summary>
		/// Province and City have no server control here. BindMember sets them from the member's
		/// info, and btSaveData reads them back from posted form fields of those names instead.
		/// </summary>
		protected string Province;
		protected string City;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Binding only on the first request stops a postback from overwriting the admin's
			// edits with the stored values before btSaveData runs.
			if(!IsPostBack)
			{
				// Kept in view state because the save postback changes the referrer; this way
				// btSaveData can still redirect to the page the admin came from.
				ViewState["REF"] = Fetch.Referrer;
				BindMember();
			}
		}

		/// <summary>
		/// Escapes a text value for a single-quoted SQL literal by doubling each quote, so O'Neil
		/// becomes O''Neil. A null value becomes an empty string.
		/// </summary>
		private static string Quote(string value)
		{
			return value == null ? "" : value.Replace("'", "''");
		}

		/// <summary>
		/// After trimming, accepts an optional minus sign, digits and an optional decimal part, and
		/// returns the trimmed text: " 15 " gives "15" and "-3.5" passes. An empty box, "1e3" or
		/// "+2" throws FormatException, which aborts btSaveData before any SQL runs.
		/// </summary>
		private static string Number(string value)
		{
			if(value == null || !Regex.IsMatch(value.Trim(), @"^-?\d+(\.\d+)?$"))
				throw new FormatException("数值格式不正确");
			return value.Trim();
		}

		private void BindMember()
		{
			// int.Parse throws unless uid parses as an integer, so only a number reaches the
			// query.
			DataTable dt = conn.ExecuteQuery("select * from [<@'@>Member] where UID = " + int.Parse(Fetch.Get("uid")));
			if(dt.Rows.Count < 1)Prompt("用户不存在！");

			Kernel.Entity.Member member = new Kernel.Entity.Member(dt.Rows[0], conn);
			// Members with no stored info get an empty MemberInfo, so the many member.Info reads
			// below don't hit null.
			if(member.Info == null)member.Info = new MemberInfo();

			Username.Text = member.Username;
			NickName.Value = member.Info.NickName;

			Rank.Value = member.Info.Rank;
			QQ.Value = member.Info.QQ;
			Msn.Value = member.Info.Msn;
			Yahoo.Value = member.Info.Yahoo;
			GTalk.Value = member.Info.GTalk;
			Taobao.Value = member.Info.Taobao;
			Alipay.Value = member.Info.Alipay;
			Homepage.Value = member.Info.Homepage;
			Province = member.Info.Province;
			City = member.Info.City;
			Signature.Value = member.Signature;
			Year.Value = member.Info.Year;
			// Each list is selected by value. FindByValue returns null when nothing matches,
			// IndexOf then gives -1, and setting SelectedIndex to -1 leaves no item selected
			// rather than throwing.
			Month.SelectedIndex = Month.Items.IndexOf(Month.Items.FindByValue(member.Info.Month));
			Day.SelectedIndex = Day.Items.IndexOf(Day.Items.FindByValue(member.Info.Day));
			Sex.SelectedIndex = Sex.Items.IndexOf(Sex.Items.FindByValue(member.Sex?"1":"0"));
			Email.Value = member.Email;
			Income.SelectedIndex = Income.Items.IndexOf(Income.Items.FindByValue(member.Info.Income));
			Marriage.SelectedIndex = Marriage.Items.IndexOf(Marriage.Items.FindByValue(member.Info.Marriage));
			Work.SelectedIndex = Work.Items.IndexOf(Work.Items.FindByValue(member.Info.Work));
			Occupation.SelectedIndex = Occupation.Items.IndexOf(Occupation.Items.FindByValue(member.Info.Occupation));
			Star.SelectedIndex = Star.Items.IndexOf(Star.Items.FindByValue(member.Info.Star));
			Blood.SelectedIndex = Blood.Items.IndexOf(Blood.Items.FindByValue(member.Info.Blood));
			Education.SelectedIndex = Education.Items.IndexOf(Education.Items.FindByValue(member.Info.Education));
			IdType.SelectedIndex = IdType.Items.IndexOf(IdType.Items.FindByValue(member.Info.IdType));
			Nationality.SelectedIndex = Nationality.Items.IndexOf(Nationality.Items.FindByValue(member.Info.Nationality));
			IdNumber.Value = member.Info.IdNumber;
			Telephone.Value = member.Info.Telephone;
			Cellphone.Value = member.Info.Cellphone;
			Address.Value = member.Info.Address;
			Postcode.Value = member.Info.Postcode;

			// Columns not exposed by the Member entity are read straight from the row; ToString
			// turns DBNull into an empty string.
			GroupExpirty.Value = dt.Rows[0]["GroupExpirty"].ToString();
			Credit0.Text = dt.Rows[0]["Credit0"].ToString();
			Credit1.Text = dt.Rows[0]["Credit1"].ToString();
			Topics.Text = dt.Rows[0]["Topics"].ToString();
			Replies.Text = dt.Rows[0]["Replies"].ToString();
			Elites.Text = dt.Rows[0]["Elites"].ToString();
			Deletes.Text = dt.Rows[0]["Deletes"].ToString();
			TodayUploadTotal.Text = dt.Rows[0]["TodayUploadTotal"].ToString();
			TodayUploadCount.Text = dt.Rows[0]["TodayUploadCount"].ToString();
			Logins.Text = dt.Rows[0]["Logins"].ToString();
			LastIp.Text = dt.Rows[0]["LastIp"].ToString();
			LastTime.Text = dt.Rows[0]["LastTime"].ToString();
			JoinIp.Text = dt.Rows[0]["JoinIp"].ToString();
			JoinTime.Text = dt.Rows[0]["JoinTime"].ToString();
			// These casts need non-null bit columns. True maps to the list item with value 1,
			// false to the item with value 0.
			Online.SelectedIndex = Online.Items.IndexOf(Online.Items.FindByValue((bool)dt.Rows[0]["Online"]?"1":"0"));
			OnlineTotal.Text = dt.Rows[0]["OnlineTotal"].ToString();
			Locked.SelectedIndex = Locked.Items.IndexOf(Locked.Items.FindByValue((bool)dt.Rows[0]["Locked"]?"1":"0"));
			UnlockTime.Value = dt.Rows[0]["UnlockTime"].ToString();
			Approved.SelectedIndex = Approved.Items.IndexOf(Approved.Items.FindByValue((bool)dt.Rows[0]["Approved"]?"1":"0"));
			Question.Value = dt.Rows[0]["Question"].ToString();
			LoginQuestion.Value = dt.Rows[0]["LoginQuestion"].ToString();
			Avatar.Value = dt.Rows[0]["Avatar"].ToString();
			Visualization.Value = dt.Rows[0]["Visualization"].ToString();
			
			// Indexed by the group's type column, so index 0 is a placeholder and types 1 to 3
			// pick the three labels. Any larger type throws IndexOutOfRangeException.
			string[] groupTypes = ".,管理组,特殊组,会员组".Split(',');
			DataTable dt1 = conn.ExecuteQuery("SELECT id, type, groupname from [<@'@>group] order by type asc");
			ListItem li = null;
			foreach(DataRow dr in dt1.Rows)
			{
				// The group with id 1 is never offered, so a member can't be moved into it from
				// this form.
				if( dr["id"].ToString() != "1")
				{
					li = new ListItem();
					// For example, type 2 with name Moderators gives the third label in brackets,
					// two spaces, then Moderators.
					li.Text = "[" + groupTypes[(int)dr["type"]] + "]  " + dr["groupname"].ToString();
					li.Value = dr["id"].ToString();
					grouplist.Items.Add(li);
				}
			}
			// Selection has to follow the loop that fills the list. If the member's group is id 1
			// or absent, nothing is selected.
			grouplist.SelectedIndex = grouplist.Items.IndexOf(grouplist.Items.FindByValue(member.GroupId.ToString()));
			
			// Templates come from the site configuration and must be added before
			// personal.Template is matched against them.
			foreach(Template temp in TemplateConfig.Instance.Templates)
			{
				li = new ListItem();
				li.Text = temp.Name;
				li.Value = temp.Identifier;
				template.Items.Add(li);
			}

			//模板列表选择
			Personal personal = null;
			// An empty Personal column gives a fresh Personal, so the lists below select whatever
			// its defaults are; otherwise the stored XML is deserialized.
			if(dt.Rows[0]["Personal"].ToString() != "")
				personal = (Personal) Serializer.XmlToObject(typeof(Personal), dt.Rows[0]["Personal"].ToString());
			else personal = new Personal();
			template.SelectedIndex = template.Items.IndexOf(template.Items.FindByValue(personal.Template));
			tps.SelectedIndex = tps.Items.IndexOf(tps.Items.FindByValue(personal.TopicPageSize.ToString()));
			rps.SelectedIndex = rps.Items.IndexOf(rps.Items.FindByValue(personal.ReplyPageSize.ToString()));
			timezone.SelectedIndex = timezone.Items.IndexOf(timezone.Items.FindByValue(personal.TimeZone.ToString()));
			dateformat.SelectedIndex = dateformat.Items.IndexOf(dateformat.Items.FindByValue(personal.DateFormat.ToString()));
			timeformat.SelectedIndex = timeformat.Items.IndexOf(timeformat.Items.FindByValue(personal.TimeFormat.ToString()));
			messageprompt.SelectedIndex = messageprompt.Items.IndexOf(messageprompt.Items.FindByValue(personal.MessagePrompt.ToString()));
			messagesound.SelectedIndex = messagesound.Items.IndexOf(messagesound.Items.FindByValue(personal.MessageSound.ToString()));
			fadedlogin.SelectedIndex = fadedlogin.Items.IndexOf(fadedlogin.Items.FindByValue(personal.FadedLogin?"1":"0"));
			showsignature.SelectedIndex = showsignature.Items.IndexOf(showsignature.Items.FindByValue(personal.ShowSignature?"1":"0"));
		}

        /// <summary>
        /// Builds one update statement clause by clause. Every fixed or optional clause ends in a
        /// comma and the closing info, personal and where clause has none, so any mix of skipped
        /// clauses still yields valid SQL.
        /// </summary>
        protected void btSaveData(object sender, EventArgs e)
        {
            string TSql = "update [<@'@>member] set ";

            // A blank password box leaves the stored value alone; otherwise Text.MD5 of the
            // entered text is written.
            if (Password.Text != "")
                TSql += " Password='" + Text.MD5(Password.Text) + "' ,";
            // Sex, Online, Locked and Approved send their selected radio value. With nothing
            // selected, SelectedValue is empty and Number throws.
            TSql += " Sex=" + Number(Sex.SelectedValue) + " ,";
            TSql += " Email='" + Quote(Email.Value) + "' ,";
            TSql += " Credit0=" + Number(Credit0.Text) + " ,";
            TSql += " Credit1=" + Number(Credit1.Text) + " ,";

            TSql += " Topics=" + Number(Topics.Text) + " ,";
            TSql += " Replies=" + Number(Replies.Text) + " ,";
            TSql += " Elites=" + Number(Elites.Text) + " ,";
            TSql += " Deletes=" + Number(Deletes.Text) + " ,";

            TSql += " TodayUploadTotal=" + Number(TodayUploadTotal.Text) + " ,";
            TSql += " TodayUploadCount=" + Number(TodayUploadCount.Text) + " ,";

            TSql += " Logins=" + Number(Logins.Text) + " ,";
            TSql += " LastIp='" + Quote(LastIp.Text) + "' ,";
            TSql += " LastTime='" + Quote(LastTime.Text) + "' ,";
            TSql += " JoinIp='" + Quote(JoinIp.Text) + "' ,";
            TSql += " JoinTime='" + Quote(JoinTime.Text) + "' ,";

            TSql += " Online=" + Number(Online.SelectedValue) + " ,";
            TSql += " OnlineTotal=" + Number(OnlineTotal.Text) + " ,";

            TSql += " Locked=" + Number(Locked.SelectedValue) + " ,";
            TSql += " Avatar='" + Quote(Avatar.Value) + "' ,";
            TSql += " Visualization='" + Quote(Visualization.Value) + "' ,";

            // An empty date box is skipped, so the stored unlock time is kept.
            if (UnlockTime.Value != "")
                TSql += " UnlockTime='" + Quote(UnlockTime.Value) + "' ,";

            TSql += " Approved=" + Number(Approved.SelectedValue) + " ,";
            TSql += " GroupId=" + Number(grouplist.SelectedValue) + " ,";

            if (GroupExpirty.Value != "")
                TSql += " GroupExpirty='" + Quote(GroupExpirty.Value) + "' ,";

            // BindMember never fills the answer boxes, so a blank box keeps the stored answer and
            // any text is written as its hash.
            if (Answer.Value != "")
                TSql += " Answer='" + Text.MD5(Answer.Value) + "' ,";

            if (LoginAnswer.Value != "")
                TSql += " LoginAnswer='" + Text.MD5(LoginAnswer.Value) + "' ,";

            TSql += " Signature='" + Quote(Signature.Value) + "' ,";

            // Info is rebuilt entirely from the form, so any MemberInfo property not set here is
            // written with its default value.
            MemberInfo memberInfo = new MemberInfo();
            memberInfo.NickName = NickName.Value;
            memberInfo.Rank = Rank.Value;
            memberInfo.QQ = QQ.Value;
            memberInfo.Msn = Msn.Value;
            memberInfo.Yahoo = Yahoo.Value;
            memberInfo.GTalk = GTalk.Value;
            memberInfo.Taobao = Taobao.Value;
            memberInfo.Alipay = Alipay.Value;
            memberInfo.Homepage = Homepage.Value;
            memberInfo.Year = Year.Value;
            memberInfo.Month = Month.Value;
            memberInfo.Day = Day.Value;
            memberInfo.Income = Income.Value;
            memberInfo.Marriage = Marriage.Value;
            memberInfo.Work = Work.Value;
            memberInfo.Occupation = Occupation.Value;
            memberInfo.Star = Star.Value;
            memberInfo.Blood = Blood.Value;
            memberInfo.Education = Education.Value;
            memberInfo.IdType = IdType.Value;
            memberInfo.Nationality = Nationality.Value;
            memberInfo.IdNumber = IdNumber.Value;
            memberInfo.Telephone = Telephone.Value;
            memberInfo.Cellphone = Cellphone.Value;
            memberInfo.Address = Address.Value;
            memberInfo.Postcode = Postcode.Value;
            memberInfo.Province = Fetch.Post("Province");
            memberInfo.City = Fetch.Post("City");

            Personal personal = new Personal();
            personal.Template = template.Value;
            // int.Parse throws if one of these selects posts a non-integer value, which stops the
            // save.
            personal.TopicPageSize = int.Parse(tps.Value);
            personal.ReplyPageSize = int.Parse(rps.Value);
            personal.TimeZone = int.Parse(timezone.Value);
            personal.DateFormat = dateformat.Value;
            personal.TimeFormat = timeformat.SelectedValue;
            personal.MessagePrompt = int.Parse(messageprompt.SelectedValue);
            personal.MessageSound = messagesound.SelectedValue;
            personal.FadedLogin = fadedlogin.SelectedValue == "1";
            personal.ShowSignature = showsignature.SelectedValue == "1";
            
            // The where clause uses the uid from the query string, the same key BindMember loaded.
            // Info and personal are stored from their ToString output, and BindMember reads
            // personal back with Serializer.XmlToObject.
            TSql += " info='" + Quote(memberInfo.ToString()) + "', personal='" + Quote(personal.ToString()) + "' where uid=" + int.Parse(Fetch.Get("uid"));

            conn.ExecuteNonQuery(TSql);
            // Returns to the page remembered on the first request.
            Response.Redirect(ViewState["REF"].ToString());
        }
        /// <summary>
        /// Page_Load is attached before the base OnInit runs.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }
        private void InitializeComponent()
        {
            this.Load += new EventHandler(Page_Load);
        }
	}
}
