<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Rename" %>
<table>
<tr><td>原用户名</td><td><input type="text" name="source" /></td></tr>
<tr><td>新用户名</td><td><input type="text" name="dest" /></td></tr>
</table>
<asp:Button ID="btn" runat="server" Text="改名" OnClick="Post" />
