/*
 * On GET, shows the security form with the member row, whether a security question exists and an
 * operation token. On POST, checks that token and the old password, then builds one UPDATE from
 * whichever of new password, new question and login question were filled in. A bit mask records
 * which groups were included, so an empty submission is refused and the session password is reset
 * only after a password change. OnInit requires login before Load is wired.
 */
using System;
using System.Data;
using DalroNia.Provider;
using DalroNia.Kernel;
using DalroNia.Kernel.DALFactory;
using DalroNia.Kernel.Entity;
using DalroNia.Kernel.Handlers;

public class _Security : Main {
	void __Load(object sender, EventArgs e) {
		if (IsGet) {
			DalroNia.Kernel.Handlers.OnlineHandler.TraceUserStatus(user, "修改安全设置", -1, conn);
	
			AddStep("我的控制面板", "?action=userpanel");
			AddStep("安全设置", "?action=security");
	
			Using("usercp_security");
			DataTable dt;
			Member m;
			if ((dt = DalroNia.Kernel.DALFactory.DataAccess.DataService.GetMemberById(user.UID, conn)).Rows.Count < 1) {
				Prompt("非法请求，可能数据库中缺少了本论坛管理员的信息。");
			}
			m = new Member(dt.Rows[0], conn);
			Set("Member", m);
			Set("HasQuestion", m.Question != "");
			Set("OperationToken", UserHandler.OperationToken(user, "修改安全设置"));
			Output();
		} else {
			string _OperationToken = Post("OperationToken");
			// "SET UID = UID" changes nothing, so every optional clause below can start with a
			// comma.
			string SQL = "UPDATE [<@'@>Member] SET UID = UID";
			if (_OperationToken != UserHandler.OperationToken(user, "修改安全设置")) {
				Prompt("页面过期，请重新提交。");
			} else {
				DataTable dt;
				Member m;
				if (Text.MD5(Post("Password")) != user.Password) {
					Prompt("旧密码填写错误。");
				} else {
					// Bit 1 marks a new password, bit 2 a new question and bit 4 the login
					// question. Password plus question gives 3.
					int type = 0;
					if (Post("NewPassword") != "") {
						SQL += ", Password = '" + Text.MD5(Post("NewPassword")) + "' ";
						type |= 1;
					}
					if (Post("NewQuestion") != "") {
						if ((dt = DalroNia.Kernel.DALFactory.DataAccess.DataService.GetMemberById(user.UID, conn)).Rows.Count < 1) {
							Prompt("非法请求，可能数据库中缺少了本论坛管理员的信息。");
						}
						m = new Member(dt.Rows[0], conn);
						// The old answer is checked only when a question already exists, so
						// setting a first question needs no answer.
						if (m.Question != "") {
							if (Post("Answer") == "") {
								Prompt("请填写原安全提问的答案。");
							}
							if (m.Answer != Text.MD5(Post("Answer"))) {
								Prompt("原安全提问的答案填写错误。");
							}
						}
						SQL += ", Question = '" + SqlEncode(Post("NewQuestion")) + "' ";
						SQL += ", Answer = '" + Text.MD5(Post("NewAnswer")) + "' ";
						type |= 2;
					}
					if (Post("Advanced") == "1") {
						SQL += ", LoginQuestion = '" + SqlEncode(Post("Advanced")) + "' ";
						SQL += ", LoginAnswer = '" + Text.MD5(Post("AdvancedPassword")) + "' ";
						type |= 4;
					}
					// The WHERE clause matches both the username and the UID of the logged-in
					// user.
					SQL += " WHERE Username = '" + SqlEncode(user.Username) + "' ";
					SQL += " AND UID = " + user.UID;
					if (type == 0) {
						Prompt("发生错误，提交请求中未包含任何设置项。");
					} else {
						conn.ExecuteNonQuery(SQL);
	
						// ResetPassword receives the same MD5 hash that was just written to the
						// table.
						if ((type & 1) > 0) {
							UserHandler.ResetPassword(user, Text.MD5(Post("NewPassword")));
						}
						Prompt("安全设置修改成功。", null, "返回安全设置", "?action=security", false);
					}
				}
			}
		}
	}
	
	protected override void OnInit(EventArgs e) {
		UtilityHandler.RequireLogin();
		
		this.Load += new EventHandler(__Load);
		base.OnInit(e);
	}
}
