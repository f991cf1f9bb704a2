<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Subject" %>
<%@ Register TagPrefix="dn" Namespace="DalroNia.Provider" Assembly="DalroNia.Provider" %>
<asp:Panel ID="list" runat="server">
<asp:Repeater ID="subjectlist" runat="server">
<HeaderTemplate><table><tr><th>主题分类</th><th>版面</th><th>简介</th><th>操作</th></tr></HeaderTemplate>
<ItemTemplate><tr><td><dn:Span ID="name" runat="server" /></td><td><dn:Span ID="boardname" runat="server" /></td><td><dn:Span ID="desc" runat="server" /></td><td><dn:Anchor ID="alter" runat="server" Text="编辑" /> <dn:Anchor ID="remove" runat="server" Text="删除" /></td></tr></ItemTemplate>
<FooterTemplate></table></FooterTemplate>
</asp:Repeater>
<h3>添加主题分类</h3>
<table>
<tr><td>版面</td><td><asp:DropDownList ID="Boards" runat="server" /></td></tr>
<tr><td>名称</td><td><asp:TextBox ID="Name" runat="server" /></td></tr>
<tr><td>简介</td><td><asp:TextBox ID="Desc" runat="server" /></td></tr>
</table>
<asp:Button ID="btn" runat="server" Text="添加" OnClick="Add" />
</asp:Panel>
<asp:Panel ID="ModifyPanel" runat="server">
<table>
<tr><td>名称</td><td><asp:TextBox ID="ModifyName" runat="server" /></td></tr>
<tr><td>简介</td><td><asp:TextBox ID="ModifyDesc" runat="server" /></td></tr>
</table>
<asp:Button ID="modify" runat="server" Text="保存" OnClick="Modify" /> <asp:Button ID="cancel" runat="server" Text="取消" OnClick="Cancel" />
</asp:Panel>
