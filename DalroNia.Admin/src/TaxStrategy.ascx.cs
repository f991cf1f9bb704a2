/*
 * Edits three groups of tax settings in Settings.Tax, namely Transfer, Topic and Attach, each with
 * Stage, HigherRate, LowerRate, Highest and Lowest. Page_Load copies the current values into
 * fifteen text boxes on first load only. Save parses every box back into the same settings, calls
 * Settings.Tax.Save and shows a prompt with a link back to this page. The box order in Save
 * mirrors Page_Load, so each value returns to the setting it came from.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using DalroNia.Components;
using DalroNia.Provider;
using DalroNia.Kernel;
using static DalroNia.Kernel.DALFactory.DataAccess;

namespace DalroNia.Admin
{
    /// <summary>
    /// 税率策略控件
    /// </summary>
    public class TaxStrategy : BaseControl
    {
        /// <summary>
        /// The text boxes are prefixed by group: E for Transfer, T for Topic and A for Attach.
        /// </summary>
        protected TextBox EStage;
        protected TextBox EHigherRate;
        protected TextBox ELowerRate;
        protected TextBox EHighest;
        protected TextBox ELowest;
        protected TextBox TStage;
        protected TextBox THigherRate;
        protected TextBox TLowerRate;
        protected TextBox THighest;
        protected TextBox TLowest;
        protected TextBox AStage;
        protected TextBox AHigherRate;
        protected TextBox ALowerRate;
        protected TextBox AHighest;
        protected TextBox ALowest;
        #region Form Code

        #region 页面加载
        public void Page_Load(object sender, EventArgs e)
        {
            // The boxes are filled only on first load, so the values posted back are still there
            // when Save reads them.
            if (!IsPostBack)
            {
                EStage.Text = Settings.Tax.Transfer.Stage.ToString();
                EHigherRate.Text = Settings.Tax.Transfer.HigherRate.ToString();
                ELowerRate.Text = Settings.Tax.Transfer.LowerRate.ToString();
                EHighest.Text = Settings.Tax.Transfer.Highest.ToString();
                ELowest.Text = Settings.Tax.Transfer.Lowest.ToString();

                TStage.Text = Settings.Tax.Topic.Stage.ToString();
                THigherRate.Text = Settings.Tax.Topic.HigherRate.ToString();
                TLowerRate.Text = Settings.Tax.Topic.LowerRate.ToString();
                THighest.Text = Settings.Tax.Topic.Highest.ToString();
                TLowest.Text = Settings.Tax.Topic.Lowest.ToString();

                AStage.Text = Settings.Tax.Attach.Stage.ToString();
                AHigherRate.Text = Settings.Tax.Attach.HigherRate.ToString();
                ALowerRate.Text = Settings.Tax.Attach.LowerRate.ToString();
                AHighest.Text = Settings.Tax.Attach.Highest.ToString();
                ALowest.Text = Settings.Tax.Attach.Lowest.ToString();
            }
        }
        #endregion
        #region 保存修改
        public void Save(object sender, EventArgs e)
        {
            // Each box goes through int.Parse. A blank or non-numeric box, such as "5%", throws
            // before Settings.Tax.Save is reached, so the settings are not saved.
            Settings.Tax.Transfer.Stage = int.Parse(EStage.Text);
            Settings.Tax.Transfer.HigherRate = int.Parse(EHigherRate.Text);
            Settings.Tax.Transfer.LowerRate = int.Parse(ELowerRate.Text);
            Settings.Tax.Transfer.Highest = int.Parse(EHighest.Text);
            Settings.Tax.Transfer.Lowest = int.Parse(ELowest.Text);

            Settings.Tax.Topic.Stage = int.Parse(TStage.Text);
            Settings.Tax.Topic.HigherRate = int.Parse(THigherRate.Text);
            Settings.Tax.Topic.LowerRate = int.Parse(TLowerRate.Text);
            Settings.Tax.Topic.Highest = int.Parse(THighest.Text);
            Settings.Tax.Topic.Lowest = int.Parse(TLowest.Text);

            Settings.Tax.Attach.Stage = int.Parse(AStage.Text);
            Settings.Tax.Attach.HigherRate = int.Parse(AHigherRate.Text);
            Settings.Tax.Attach.LowerRate = int.Parse(ALowerRate.Text);
            Settings.Tax.Attach.Highest = int.Parse(AHighest.Text);
            Settings.Tax.Attach.Lowest = int.Parse(ALowest.Text);
            // Saves only after all fifteen boxes have parsed.
            Settings.Tax.Save();
            // The third argument is a text,url pair whose URL is the current page, so the prompt
            // links back here.
            Prompt("保存修改成功！", null, "返回查看," + Fetch.CurrentUrl, null, false);
        }
        #endregion
        #endregion

        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
        {
            // controls/strategy/strategy.ascx的设计器支持所需的方法 - 不要使用代码编辑器修改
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
