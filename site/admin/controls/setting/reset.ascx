<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Reset" %>
<table>
<tr><td>旧密码</td><td><input type="password" name="oldpassword" /></td></tr>
<tr><td>新密码</td><td><input type="password" name="newpassword" /></td></tr>
<tr><td>确认新密码</td><td><input type="password" name="confirmpassword" /></td></tr>
</table>
<asp:Button ID="btn" runat="server" Text="修改" OnClick="Modify" />
