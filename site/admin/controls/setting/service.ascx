<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Service" %>
<table>
<tr><td>发信邮箱</td><td><asp:TextBox ID="ServiceMail" runat="server" /></td></tr>
<tr><td>邮箱密码</td><td><asp:TextBox ID="PasswordOfServiceMail" runat="server" /></td></tr>
<tr><td>SMTP 服务器</td><td><asp:TextBox ID="SmtpServerAddress" runat="server" /></td></tr>
</table>
<asp:Button ID="btn" runat="server" Text="保存" OnClick="Save" />
