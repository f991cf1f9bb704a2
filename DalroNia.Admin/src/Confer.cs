/*
 * Grants one medal, named by the medalid query value, to every listed username that exists and
 * doesn't already hold it. It then shows a prompt with links to grant more or view the granted
 * list.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using DalroNia.Kernel;
using DalroNia.Kernel.Entity;
using DalroNia.Provider;

namespace DalroNia.Admin
{
	public class Confer : BaseControl
	{
		protected TextBox Name;
		protected HtmlInputText expirty;

		int mid = 0;
		private void Page_Load(object sender, EventArgs e)
		{
			string medalid = Fetch.Get("medalid");
			// A missing or non-numeric medalid leaves mid at 0.
			mid = Text.IsNumeric(medalid)?int.Parse(medalid):0;
		}

		protected void Add(object sender, EventArgs e)
		{
			string [] ss = Name.Text.Split('\n');
			foreach(string s in ss)
			{
				// One username per line; Trim also drops the carriage return left by splitting
				// CRLF text on newline.
				User recipient = new User(s.Trim(), conn);
				if(recipient.Exists)
				{
					int ret = (int)conn.ExecuteScalar("select count(1) from [<@'@>conferred] where uid=" + recipient.UID + " and medalid=" + mid);
					if(ret < 1)
					{
						// A blank expiry is stored as NULL, which the conferred list shows as
						// permanent.
						conn.ExecuteNonQuery("insert into [<@'@>conferred](uid, username, medalid, expirty) values(" + recipient.UID + ", '" + recipient.Username.Replace("'", "''") + "', " + mid + ", " + (expirty.Value == ""?"NULL":"'" + expirty.Value.Replace("'", "''") + "'") + ")");
					}
				}
			}
			Prompt("授予勋章成功！", null, "继续授予勋章,member.aspx?action=medal|查看已授勋章列表,member.aspx?action=conferred");
		}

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
