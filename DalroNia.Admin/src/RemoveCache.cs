/*
 * Lists the page's cache keys as pre-checked boxes on first load. On postback, it removes the keys
 * sent back in the comma-separated senditems field and reports how many were removed through
 * Prompt.
 */
using System;
using System.Text;
using DalroNia.Kernel;
using DalroNia.Provider;

namespace DalroNia.Admin {

	public class RemoveCache:BaseControl
	{
		protected DalroNia.Provider.Span cacheditems;

        private void Page_Load(object sender, System.EventArgs e)
        {
			if(IsPostBack) {
				string removeditems = Fetch.Post("senditems");
				// An empty field means nothing was ticked, so Prompt reports that and links back
				// to this page.
				if(removeditems==string.Empty)
                    Prompt("操作完成，没有缓存项被删除。", null, "返回查看," + Fetch.CurrentUrl, Fetch.CurrentUrl, false);

				string[] items = removeditems.Split(',');
				// i counts the split pieces, so a field of "a,b" reports 2 removed items.
				int i = 0;
				foreach(string itemname in items) {
					CacheProvider.Remove(itemname);
					i++;
				}
				Prompt("操作完成，选定的" + i + "个缓存项已被删除，下一次触发时会自动重新创建。", null, "返回查看," + Fetch.CurrentUrl, Fetch.CurrentUrl, false);
                
			}
			else {
				if(Page.Cache.Count == 0) {
					cacheditems.Text="无";
					return;
				}
				System.Collections.IDictionaryEnumerator s = Page.Cache.GetEnumerator();
				StringBuilder tstr = new StringBuilder();
				tstr.Append("<table cellpadding='4' cellspacing='0' border='0'>\r\n");
				while(s.MoveNext()) {
					string itemname = s.Key.ToString();
					tstr.Append("\t<tr>\r\n");
					tstr.AppendFormat("\t\t<td><input type='checkbox' id='{0}' name='senditems' value='{0}' class='smallbox' align='absmiddle' checked='checked' /> {0}</td>\r\n",itemname);
					tstr.Append("\t</tr>\r\n");
			}
			tstr.Append("</table>");
				cacheditems.Text = tstr.ToString().Trim();
			}
			// Finish closes the connection only if one was opened.
			Finish();
		}

		protected override void OnInit(System.EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(Page_Load);
		}

	}
}
