/*
 * Hosts one data-management control. Page_Load reads the action query value, falls back to
 * datamove when it is empty, and loads controls/data/<action>.ascx into Holder.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using DalroNia.Provider;

namespace DalroNia.Admin
{
    /// <summary>
    /// 数据管理主框架页面。
    /// </summary>		
    public class Data : DalroNia.Kernel.AdminMain
    {
        protected PlaceHolder Holder;

        #region Form Code
        public void Page_Load(object sender, EventArgs e)
        {
            string action = Fetch.Get("action");
            if (action == "")
                action = "datamove";
            // Each section is a file named after its action. An action with no matching file makes
            // LoadControl throw.
            UserControl c = (UserControl)Page.LoadControl("controls/data/" + action + ".ascx");
            Holder.Controls.Add(c);
        }
        #endregion

        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
        {
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
            // 不要使用代码编辑器修改它。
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
