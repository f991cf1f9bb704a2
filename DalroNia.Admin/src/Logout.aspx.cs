/*
 * Removes the maintenance cookie and sends the browser to ../index.aspx, outside the admin folder.
 */
using System;
using DalroNia.Provider;

namespace DalroNia.Admin
{
    /// <summary>
    /// 退出页面，无任何控件
    /// </summary>
    public class Logout : DalroNia.Kernel.AdminMain
    {
        #region Form Code
        public void Page_Load(object sender, EventArgs e)
        {
            CookieProvider.Remove("maintenance");
            // Response.Redirect ends the response at this point, so nothing after it runs.
            Response.Redirect("../index.aspx");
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
