<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Combine" %>
<table>
<tr><td>源用户名</td><td><input type="text" name="source" /> 合并后此用户的记录归入目的用户</td></tr>
<tr><td>目的用户名</td><td><input type="text" name="dest" /></td></tr>
</table>
<asp:Button ID="btn" runat="server" Text="合并" OnClick="Post" />
