/*
 * Shows a member's personal space. OnInit first checks that the viewer may see user info.
 * Page_Load then loads the member named by the numeric "id" query value and passes it to the
 * template. It also sets an IP-visibility flag, records what the viewer is doing and the
 * breadcrumb step, and renders the page.
 */
using System;
using System.Data;
using System.Web;
using System.Security.Cryptography;
using DalroNia.Kernel;
using DalroNia.Kernel.Config;
using DalroNia.Kernel.Entity;
using static DalroNia.Kernel.DALFactory.DataAccess;
using DalroNia.Provider;

namespace DalroNia.Presentation {
    /// <summary>
    /// 查看用户个人空间
    /// </summary>
    public class _Profile: Main {

	    private void Page_Load(System.Object sender, System.EventArgs e) {
			Using("info.profile.aspx");
			LoadUser();
			Output();
        }
        private int profileUid;
		private void LoadUser() {
			profileUid = GetInt("id");
			DataTable membDT = DataService.GetMemberById(profileUid, conn);
			if( membDT.Rows.Count < 1 ) {
				Prompt("对不起，您所浏览的用户不存在！");
			}
			Member memb = new Member(membDT.Rows[0],conn);
			Set("memb",memb);
			// ViewIP is true when the viewer has the view-IP permission or is looking at their own
			// profile.
			Set("ViewIP",user.NormalPermission.AllowViewIP || profileUid==user.UID);
			DalroNia.Kernel.Handlers.OnlineHandler.TraceUserStatus(user,"正在浏览用户 "+memb.Username+" 的个人空间",-1,conn);
			AddStep(memb.Username+"的个人空间","info.profile.aspx?id="+profileUid.ToString());
        }
		protected override void OnInit(System.EventArgs e) {
			CheckAction(user.NormalPermission.AllowViewUserInfo);

			InitializeComponent();
			base.OnInit(e);
		}
		private void InitializeComponent() {
			this.Load += new System.EventHandler(this.Page_Load);
		}
    }
}
