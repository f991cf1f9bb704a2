/*
 * Edits the credit definitions in the credits.config file under Settings, where each child of the
 * root element holds Field, Name, Unit, Rate and Enabled values. On the first request the repeater
 * is bound to those nodes, and Roll renders raw HTML inputs whose names end in a running index.
 * Submit reloads the file, reads the posted inputs back by the same index, saves the file and
 * redirects to the current URL.
 */
using System;
using System.Web.UI.WebControls;
using System.Xml;
using DalroNia.Kernel;
using DalroNia.Provider;

namespace DalroNia.Admin
{
	public class CreditSetting : BaseControl
	{
		protected Repeater list;
		/// <summary>
		/// Position of the next data-bound item; it starts at 0 on each request and must line up
		/// with the loop counter i in Submit.
		/// </summary>
		private int index;
		private string path;

		public void Page_Load(object sender, System.EventArgs e) 
		{
			path = Fetch.MapPath("//Settings/credits.config");
			if (!IsPostBack)
			{
				XmlDocument xmldoc = new XmlDocument();
				xmldoc.Load(path);

				list.DataSource = xmldoc.DocumentElement.ChildNodes;
				list.DataBind();
			}
		}

		public void Submit(object sender, EventArgs e)
		{
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.Load(path);
			XmlNodeList nodeList = xmldoc.DocumentElement.ChildNodes;

			for (int i = 0; i < nodeList.Count; i ++)
			{
				nodeList[i].SelectSingleNode("Name").InnerText = Fetch.Post("name" + i);
				nodeList[i].SelectSingleNode("Unit").InnerText = Fetch.Post("unit" + i);
				nodeList[i].SelectSingleNode("Rate").InnerText = Fetch.Post("rate" + i);
				// Roll renders the first two checkboxes disabled, and browsers do not post
				// disabled fields, so those two Enabled values stay as stored.
				if (i >= 2)
					nodeList[i].SelectSingleNode("Enabled").InnerText = (Fetch.Post("enabled" + i) == "") ? "False" : "True";
			}

			xmldoc.Save(path);
			Response.Redirect(Fetch.CurrentUrl);
		}

		private void Roll(object sender, RepeaterItemEventArgs e)
		{
			XmlNode node = (XmlNode) e.Item.DataItem;
			// ItemCreated also fires when items are rebuilt on postback without a DataItem; such
			// items render nothing and do not advance index.
			if (node == null) return;
			Span field = e.Item.FindControl("field") as Span;
			Span name = e.Item.FindControl("name") as Span;
			Span unit = e.Item.FindControl("unit") as Span;
			Span rate = e.Item.FindControl("rate") as Span;
			Span enabled = e.Item.FindControl("enabled") as Span;

			field.Text = node.SelectSingleNode("Field").InnerText;
			name.Text = string.Format("<input type='text' name='name{0}' value='{1}' />", index, node.SelectSingleNode("Name").InnerText);
			unit.Text = string.Format("<input type='text' name='unit{0}' value='{1}' />", index, node.SelectSingleNode("Unit").InnerText);
			rate.Text = string.Format("<input type='text' name='rate{0}' value='{1}' alt='numeric'/>", index, node.SelectSingleNode("Rate").InnerText);
			enabled.Text = string.Format("<input type='checkbox' name='enabled{0}' value='1'{1}{2} />", index, (bool.Parse(node.SelectSingleNode("Enabled").InnerText)) ? " checked='checked'" : "", (index < 2) ? " disabled='disabled'" : "");

			index ++;
		}
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Designer 支持所需的方法 - 不要使用代码编辑器修改
		///		此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(Page_Load);
			list.ItemCreated += new RepeaterItemEventHandler(Roll);
		}
		#endregion
	}
}
