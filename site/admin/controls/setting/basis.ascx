<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Basis" %>
<table>
<tr><td>序列号</td><td><asp:TextBox ID="SerialNumber" runat="server" /></td></tr>
<tr><td>论坛名称</td><td><asp:TextBox ID="ForumName" runat="server" /></td></tr>
<tr><td>公司名称</td><td><asp:TextBox ID="CompanyName" runat="server" /></td></tr>
<tr><td>版权信息</td><td><asp:TextBox ID="CopyRight" runat="server" /></td></tr>
<tr><td>备案号</td><td><asp:TextBox ID="ICP" runat="server" /></td></tr>
<tr><td>前缀</td><td><asp:TextBox ID="Prefix" runat="server" /></td></tr>
<tr><td>令牌</td><td><asp:TextBox ID="Token" runat="server" /></td></tr>
<tr><td>关闭论坛</td><td><asp:CheckBox ID="ServiceDown" runat="server" /></td></tr>
<tr><td>关闭原因</td><td><textarea name="ReasonOfServiceDown"><%= Server.HtmlEncode(ReasonOfServiceDownText) %></textarea></td></tr>
</table>
<asp:Button ID="btn" runat="server" Text="保存" OnClick="Save" />
