<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Confer" %>
<table>
<tr><td>用户名</td><td><asp:TextBox ID="Name" runat="server" TextMode="MultiLine" Rows="5" /> 每行一个</td></tr>
<tr><td>有效期至</td><td><input type="text" id="expirty" runat="server" /> 留空为永久</td></tr>
</table>
<asp:Button ID="btn" runat="server" Text="授予" OnClick="Add" />
