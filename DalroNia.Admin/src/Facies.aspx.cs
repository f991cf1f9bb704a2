/*
 * Hosts one interface-management control chosen by the action query value, or template when it is
 * empty. It marks the hyperlink with the same id as the action as selected, then loads
 * controls/facies/<action>.ascx into Holder.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using DalroNia.Provider;

namespace DalroNia.Admin
{
	/// <summary>
	/// 界面管理框架页面。
	/// </summary>		
    public class Facies : DalroNia.Kernel.AdminMain
    {
        protected PlaceHolder Holder;

        #region Form Code
        public void Page_Load(object sender, EventArgs e)
        {
            string action = Fetch.Get("action");
            if (action == "")
                action = "template";
            // The hyperlink ids must equal the action names for the highlight to work. A null
            // result just skips the highlight.
            HyperLink h = (HyperLink)Page.FindControl(action);
            if (h != null)
            {
                h.Attributes.Add("class", "selected");
            }
            UserControl c = (UserControl)Page.LoadControl("controls/facies/" + action +".ascx");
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
		
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
