<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Advertise" %>
<%@ Register TagPrefix="dn" Namespace="DalroNia.Provider" Assembly="DalroNia.Provider" %>
<asp:Panel ID="listpanel" runat="server">
<table>
<tr><th>删除</th><th>名称</th><th>类型</th></tr>
<asp:Repeater ID="list" runat="server"><ItemTemplate>
<tr><td><dn:Span ID="box" runat="server" /></td><td><dn:Span ID="name" runat="server" /></td><td><dn:Span ID="type" runat="server" /></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<p>新增广告：名称 <input type="text" id="ADDname" runat="server" /> 类型 <asp:DropDownList ID="ADDtype" runat="server"><asp:ListItem Value="1" Text="帖间广告" /></asp:DropDownList></p>
<p>内容 <textarea name="ADDcontent" rows="4" cols="60"></textarea></p>
<asp:Button ID="btn" runat="server" Text="提交" OnClick="Submit" />
</asp:Panel>
<asp:Panel ID="editpanel" runat="server" Visible="false">
<input type="hidden" id="EDid" runat="server" />
<p>名称 <input type="text" id="EDname" runat="server" /> 类型 <asp:DropDownList ID="EDtype" runat="server"><asp:ListItem Value="1" Text="帖间广告" /></asp:DropDownList></p>
<p>内容 <textarea name="EDcontent" rows="4" cols="60"><%= Server.HtmlEncode(EDcontentValue) %></textarea></p>
<asp:Button ID="edit" runat="server" Text="保存" OnClick="Sbedit" />
</asp:Panel>
