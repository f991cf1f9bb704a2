/*
 * Shows a logged-in user's permission settings: OnInit requires login and attaches the load
 * handler, which records the user's status, adds breadcrumb steps, selects the "usercp_permission"
 * template, exposes one boolean per permission bit, then renders.
 */
using System;
using DalroNia.Provider;
using DalroNia.Kernel;
using DalroNia.Kernel.DALFactory;
using DalroNia.Kernel.Handlers;

public class _Permission : Main {
	void __Load(object sender, EventArgs e) {
		DalroNia.Kernel.Handlers.OnlineHandler.TraceUserStatus(user, "查看权限设置", -1, conn);
		AddStep("我的控制面板", "?action=userpanel");
		AddStep("权限设置", "?action=permission");
	
		Using("usercp_permission");
		// Each flag masks one bit of a packed value; UserSignature of 5 yields UserSignature and
		// UserSignatureImage true, others false.
		Set("UserSearch", (user.NormalPermission.UserSearch & 1)  != 0);
		// Reads the second bit of UserSearch.
		Set("UserSkipVerify", (user.NormalPermission.UserSearch & 2)  != 0);
		Set("UserCustomFace", (user.NormalPermission.UserCustomFace & 1)  != 0);
		Set("UserAdvancedFace", (user.NormalPermission.UserCustomFace & 2)  != 0);
		Set("UserCustomFlash", (user.NormalPermission.UserCustomFace & 4)  != 0);
		Set("UserSignature", (user.NormalPermission.UserSignature & 1)  != 0);
		Set("UserAdvancedSignature", (user.NormalPermission.UserSignature & 2)  != 0);
		Set("UserSignatureImage", (user.NormalPermission.UserSignature & 4)  != 0);
		Set("UserSignatureFlash", (user.NormalPermission.UserSignature & 8)  != 0);
		Output();
	}
	
	protected override void OnInit(EventArgs e) {
		UtilityHandler.RequireLogin();
		
		this.Load += new EventHandler(__Load);
		base.OnInit(e);
	}
}
