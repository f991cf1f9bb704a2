<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Files" %>
<%@ Register TagPrefix="dn" Namespace="DalroNia.Provider" Assembly="DalroNia.Provider" %>
<p>当前模板：<dn:Span ID="current" runat="server" /></p>
<asp:Panel ID="listfile" runat="server" Visible="false">
<asp:Repeater ID="list" runat="server">
<ItemTemplate><dn:Span ID="prefix" runat="server" Visible="false" /><dn:Anchor ID="name" runat="server" /> <dn:Anchor ID="delete" runat="server" Text="删除" /><br /></ItemTemplate>
</asp:Repeater>
<p>新建模板文件：<asp:TextBox ID="newtemplatefile" runat="server" /> <asp:Button ID="btn" runat="server" Text="新建" OnClick="Submit" /></p>
</asp:Panel>
<asp:Panel ID="edit" runat="server" Visible="false">
<p>文件：<dn:Span ID="filename" runat="server" /></p>
<asp:TextBox ID="content" runat="server" TextMode="MultiLine" Rows="30" Columns="100" />
<p><asp:Button ID="save" runat="server" Text="保存" OnClick="Save" /> <asp:Button ID="back" runat="server" Text="返回" /></p>
</asp:Panel>
