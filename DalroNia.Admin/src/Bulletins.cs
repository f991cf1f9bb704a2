/*
 * Admin control that edits the forum bulletin held in Settings.Basis. Each load copies the current
 * text into BulletinText for the markup. Save writes the posted bulletinText back, persists the
 * settings and redirects to the same URL, so the form shows the stored value.
 */
using System;
using DalroNia.Kernel;
using DalroNia.Provider; 

namespace DalroNia.Admin
{
    /// <summary>
    /// 通告管理 的摘要说明。
    /// </summary>
    public class Bulletins : BaseControl
    {
        protected string BulletinText;
        

        public void Page_Load(object sender, System.EventArgs e)
        {
            BulletinText = Settings.Basis.Bulletin;
        }

        public void Save(object sender, EventArgs e)
        {
            Settings.Basis.Bulletin = Fetch.Post("bulletinText");
            Settings.Basis.Save();
            Response.Redirect(Fetch.CurrentUrl);
        }


        #region Web 窗体设计器生成的代码

        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
            //
            InitializeComponent();
            base.OnInit(e);
        }
        
        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器
        /// 修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {    
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
    }
}
