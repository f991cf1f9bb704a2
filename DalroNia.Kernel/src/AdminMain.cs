/*
 * Guards admin pages: on page initialisation it verifies the user's status, then requires the
 * IsAdministrator or IsAdmin flag and a maintenance cookie whose password value matches a token
 * built from the user's name and UID.
 */
using System;
using System.Web;
using DalroNia.Provider;

namespace DalroNia.Kernel
{
	public class AdminMain : BasePage
	{	
		#region
		protected virtual void VerifyStatus()
		{
			base.user.VerifyStatus();
			// Either flag is enough; only a user with neither gets code 8001.
			if (!base.user.IsAdministrator)
			{
				if (!base.user.IsAdmin)
				{
					new Terminator().Throw("8001", null, "VNxthv1wWYtoDKB4I6cxo1YLHWeqNb30lSc7H4oCU-xKZzAm__fTr5mV1NEB-bzxjMYt--JOD_ruuzRdAYUZYw==", null, false);
				}
			}
			HttpCookie cookie = CookieProvider.Get("maintenance");
			if (cookie == null)
			{
				new Terminator().Throw("0000", null, "A4pwZ7U0GvyOBIqBrWlwds9aATEJDeGYWDXI6Hj2bJMhyUM4YnOMUMHpghNguYzYuse8ObP1BkNsXe2DmzZE8w==", null, false);
			}
			// On mismatch, both the verification and maintenance cookies are removed before EE06
			// is raised.
			if (cookie.Values["password"] != Text.Token(Server.UrlEncode(base.user.Username + base.user.UID)))
			{
				CookieProvider.Remove("verification");
				CookieProvider.Remove("maintenance");
				new Terminator().Throw("EE06", null, "6lI_ydEE2-RhfkrHUmB0Shm5aBnRCXq-_KU06Oaow_JcCoQF9QXg5neAsTg05UORU1W9aouMBuifYpDv2P9svw==", null, false);
			}
		}
		#endregion
		#region
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			this.VerifyStatus();
		}
		#endregion
	}
}
