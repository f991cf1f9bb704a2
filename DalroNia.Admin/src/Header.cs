/*
 * User control for the admin header that, on each load, copies Version from a new Property
 * instance into the public Version field for the markup to show.
 */
using System;
using DalroNia.Kernel;
using DalroNia.Provider;

namespace DalroNia.Admin
{
    /// <summary>
    /// Header 的摘要说明。
    /// </summary>
    public class Header : BaseControl
    {
        public string Version; 

        public void Page_Load(object sender, EventArgs e)
        { 
            Version = new Property().Version;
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
            this.Load += new EventHandler(this.Page_Load);
        }
        #endregion
    }
}
