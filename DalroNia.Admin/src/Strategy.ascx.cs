/*
 * Shows and edits credit settings kept in two XML files. credits.config under Settings lists the
 * credit fields, and config/Creditsolution.config holds values Credit0 to Credit6 for each action.
 * On first load, Page_Load binds the root's child nodes of each file to a repeater. Roll names
 * each credit and greys it when disabled, and Roll2 writes text inputs named Credit<j>_<row>.
 * Submit reads those posted inputs back by the same names into the second file, saves it and
 * reloads the page.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using DalroNia.Components;
using DalroNia.Kernel;
using DalroNia.Provider;

namespace DalroNia.Admin
{
    /// <summary>
    /// 会员等级的控件
    /// </summary>
    public class Strategy : BaseControl
    {
        protected Repeater list;
        protected Repeater list2;

        /// <summary>
        /// Row counter for Roll2. It numbers the inputs in bind order, which must match the node
        /// order Submit walks; for example, Credit3_2 lands in the third node's Credit3.
        /// </summary>
        private int index;
        private string path;
        private string path2;

        #region Form Code
        public void Page_Load(object sender, EventArgs e)
        {
            // The paths are set on every request, so Submit has path2 on a postback.
            path = Fetch.MapPath("//Settings/credits.config");
            path2 = Fetch.MapPath("/config/Creditsolution.config");

            if (!IsPostBack)
            {
                XmlDocument d = new XmlDocument();
                d.Load(path);
                list.DataSource = d.DocumentElement.ChildNodes;
                list.DataBind();


                XmlDocument ds = new XmlDocument();
                ds.Load(path2);
                list2.DataSource = ds.DocumentElement.ChildNodes;
                list2.DataBind();
            }
        }


        public void Submit(object sender, EventArgs e)
        {

            XmlDocument d = new XmlDocument();
            d.Load(path2);
            XmlNodeList l = d.DocumentElement.ChildNodes;
            for (int i = 0; i < l.Count; i++)
            {
                // There are seven credit columns, 0 through 6. A node missing one of them gives
                // null here, and the assignment below then throws.
                for (int j = 0; j <= 6; j++)
                {
                    XmlNode n = l[i].SelectSingleNode("Credit" + j);
                    n.InnerText = Fetch.Post("Credit" + j + "_" + i);
                }
            }

            // The file is saved before the redirect. The reloaded page is not a postback, so it
            // binds the saved values.
            d.Save(path2);

            Response.Redirect(Fetch.CurrentUrl);
        }

        void Roll(object sender, RepeaterItemEventArgs e)
        {
            XmlNode d = (XmlNode)e.Item.DataItem;
            // DataItem is null when items are recreated without binding, such as from view state
            // on a postback, so nothing is filled then.
            if (d == null) return;
            Span n = e.Item.FindControl("name") as Span;
            // bool.Parse accepts True or False in any case and throws on other text. A disabled
            // credit shows its Field value instead of its Name.
            bool enabled = bool.Parse(d.SelectSingleNode("Enabled").InnerText);
            n.Text = enabled ? d.SelectSingleNode("Name").InnerText : d.SelectSingleNode("Field").InnerText;
            if (!enabled)
                n.Attributes.Add("style", "color:#888;");
        }

        void Roll2(object sender, RepeaterItemEventArgs e)
        {
            XmlNode n = (XmlNode)e.Item.DataItem;
            if (n == null) return;
            Span s = e.Item.FindControl("Action") as Span;
            s.Text = n.SelectSingleNode("Action").InnerText;
            for (int i = 0; i <= 6; i++)
            {
                string sid = "Credit" + i;
                s = e.Item.FindControl(sid) as Span;
                // For sid Credit2 in the second row (index 1), the input is named Credit2_1, the
                // name Submit reads.
                s.Text = string.Format("<input type='text' size='3' name='{0}_{1}' value='{2}' alt='numeric'/>", sid, index, n.SelectSingleNode(sid).InnerText);
            }
            index++;
        }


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
            list.ItemCreated += new RepeaterItemEventHandler(Roll);
            list2.ItemCreated += new RepeaterItemEventHandler(Roll2);

        }

        #endregion
    }
}
