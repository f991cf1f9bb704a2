/*
 * Loads and saves one board's restriction settings. On first load, Page_Load reads the board's
 * name and its Restrict column, turns the XML into a Restrict object (or uses a new one when the
 * column is empty) and copies each value into the matching text box or check box. Save goes the
 * other way: it builds a fresh Restrict from the form, writes it as XML into the same column,
 * drops the BoardList and Categories cache entries and shows a prompt. Both use the board id read
 * from the boardid query value on every request.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using DalroNia.Components;
using DalroNia.Kernel;
using DalroNia.Kernel.Entity;
using DalroNia.Provider;

namespace DalroNia.Admin
{
    /// <summary>
    /// 版面限制
    /// </summary>
    public class CRestrict : BaseControl
    {
        protected TextBox RequireCreditForNewTopic;
        protected TextBox RequireCreditForNewReply;
        protected TextBox RequireCreditForNewVote;
        protected TextBox RequireCreditForQuote;
        protected TextBox RequireCreditForVote;
        protected TextBox RequireCreditForViewElite;
        protected CheckBox DisabledBoard;
        protected CheckBox RequireLogin;
        protected CheckBox DisallowNewTopic;
        protected CheckBox DisallowNewReply;
        protected CheckBox DisallowModifyTopic;
        protected CheckBox DisallowDeleteTopic;
        protected CheckBox DisallowMoveTopic;
        /// <summary>
        /// Board id from the boardid query value. It is set on every request, postbacks included,
        /// so Save writes to the board the page was opened for.
        /// </summary>
        private int bid = 0;
        public string boardname;

        #region Form Code

        private void Page_Load(object sender, EventArgs e)
        {
            string sboardid = Fetch.Get("boardid");
            // A missing or non-numeric boardid gives 0, and the query then looks up id 0.
            bid = Text.IsNumeric(sboardid) ? int.Parse(sboardid) : 0;
            // The controls are filled only on first load, so the values posted back are still
            // there when Save reads them.
            if (!IsPostBack)
            {
                string sRestrict = "";
                Restrict r = null;
                IDataReader reader = conn.ExecuteReader("select BoardName, [Restrict] from [<@'@>board] where id=" + bid);
                if (reader.Read())
                {
                    boardname = reader["BoardName"].ToString();
                    sRestrict = reader["Restrict"].ToString();
                }
                reader.Close();
                // An empty column yields a default Restrict instead of XML parsing. When no row
                // matches, sRestrict keeps its initial "", so that case also yields the default.
                if (sRestrict != "")
                    r = (Restrict)Serializer.XmlToObject(typeof(Restrict), sRestrict);
                else
                    r = new Restrict();
                RequireCreditForNewTopic.Text = r.RequireCreditForNewTopic.ToString();
                RequireCreditForNewReply.Text = r.RequireCreditForNewReply.ToString();
                RequireCreditForNewVote.Text = r.RequireCreditForNewVote.ToString();
                RequireCreditForQuote.Text = r.RequireCreditForQuote.ToString();
                RequireCreditForVote.Text = r.RequireCreditForVote.ToString();
                RequireCreditForViewElite.Text = r.RequireCreditForViewElite.ToString();
                DisabledBoard.Checked = r.DisabledBoard;
                RequireLogin.Checked = r.RequireLogin;
                DisallowNewTopic.Checked = r.DisallowNewTopic;
                DisallowNewReply.Checked = r.DisallowNewReply;
                DisallowModifyTopic.Checked = r.DisallowModifyTopic;
                DisallowDeleteTopic.Checked = r.DisallowDeleteTopic;
                DisallowMoveTopic.Checked = r.DisallowMoveTopic;
            }
        }
        
        protected void Save(object sender, EventArgs e)
        {
            // A fresh object is built from the form, so every stored setting is replaced rather
            // than merged into the old XML.
            Restrict r=new Restrict();
            // int.Parse throws on blank or non-numeric text, and then nothing is written to the
            // database.
            r.RequireCreditForNewTopic=int.Parse(RequireCreditForNewTopic.Text);
            r.RequireCreditForNewReply=int.Parse(RequireCreditForNewReply.Text);
            r.RequireCreditForNewVote=int.Parse(RequireCreditForNewVote.Text);
            r.RequireCreditForQuote = int.Parse(RequireCreditForQuote.Text);
            r.RequireCreditForVote = int.Parse(RequireCreditForVote.Text);
            r.RequireCreditForViewElite = int.Parse(RequireCreditForViewElite.Text);
            r.DisabledBoard=DisabledBoard.Checked;
            r.RequireLogin = RequireLogin.Checked; 
            r.DisallowNewTopic=DisallowNewTopic.Checked; 
            r.DisallowNewReply=DisallowNewReply.Checked;
            r.DisallowModifyTopic=DisallowModifyTopic.Checked;
            r.DisallowDeleteTopic=DisallowDeleteTopic.Checked;
            r.DisallowMoveTopic = DisallowMoveTopic.Checked;
            conn.ExecuteNonQuery("update [<@'@>Board] set [Restrict]='" + Serializer.ObjectToXml(r) + "' where id=" + bid);
            // The cached board list and categories are dropped so that later reads do not serve
            // entries built before this change.
            DalroNia.Provider.CacheProvider.Remove("BoardList");
            DalroNia.Provider.CacheProvider.Remove("Categories");
            Prompt("保存修改成功！", null, "返回版面列表,structure.aspx?action=board&operation=list", null, false);
        }

        #endregion

        #region Web Form Designer generated code
        
        protected override void OnInit(EventArgs e)
        {
            // controls/restrict/restrict.ascx的设计器支持所需的方法 - 不要使用代码编辑器修改
            // 此方法的内容。
            //
            InitializeComponent();
            base.OnInit(e);
        }
        
        private void InitializeComponent()
        {    
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
    }
}
