<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Board" %>
<%@ Register TagPrefix="dn" Namespace="DalroNia.Provider" Assembly="DalroNia.Provider" %>
<p><a href="structure.aspx?action=board&amp;operation=list">版面列表</a> | <a href="structure.aspx?action=board&amp;operation=add">添加版面</a></p>
<asp:Panel ID="AddPanel" runat="server">
<table>
<tr><td>版面名称</td><td><asp:TextBox ID="Name" runat="server" /></td></tr>
<tr><td>所属分类</td><td><asp:DropDownList ID="CategoryId" runat="server" /></td></tr>
<tr><td>上级版面</td><td><select name="parentid" id="parentid"><option value="0">无（一级版面）</option></select></td></tr>
<tr><td>版面简介</td><td><textarea name="Desc"><%= Server.HtmlEncode(DescText ?? "") %></textarea></td></tr>
<tr><td>图标</td><td><asp:TextBox ID="Icon" runat="server" /></td></tr>
<tr><td>版面公告</td><td><textarea name="Announcement"><%= Server.HtmlEncode(AnnouncementText ?? "") %></textarea></td></tr>
<tr><td>隐藏</td><td><asp:CheckBox ID="Hidden" runat="server" /></td></tr>
<tr><td>子版面水平布局</td><td><asp:CheckBox ID="Horizontal" runat="server" /></td></tr>
<tr><td>子版面列数</td><td><asp:TextBox ID="Columns" runat="server" Text="2" /></td></tr>
</table>
<asp:Button ID="btn" runat="server" Text="保存" OnClick="Save" />
<script type="text/javascript">
var boards = new Array();
<%= BoardArray %>
function InitSubList(cid) {
	var s = document.getElementById('parentid');
	s.options.length = 1;
	for (var i = 0; i < boards.length; i++)
		if (boards[i][2] == cid)
			s.options[s.options.length] = new Option(boards[i][0], boards[i][1]);
}
function SelectSubList(pid) {
	document.getElementById('parentid').value = pid;
}
<%= InitModify %>
</script>
</asp:Panel>
<asp:Panel ID="list" runat="server">
<asp:Repeater ID="incategory" runat="server">
<HeaderTemplate><table><tr><th>版面</th><th>主题</th><th>回复</th><th>排序</th><th>操作</th></tr></HeaderTemplate>
<ItemTemplate>
<tr id="cat" runat="server" visible="false"><td colspan="5" runat="server"></td></tr>
<tr><td id="indent" runat="server"><asp:Label ID="boardname" runat="server" /></td><td><asp:Label ID="topics" runat="server" /></td><td><asp:Label ID="posts" runat="server" /></td><td><dn:Place ID="sortids" runat="server" /></td>
<td><dn:Anchor ID="alter" runat="server" Text="编辑" /> <dn:Anchor ID="remove" runat="server" Text="删除" /> <dn:Anchor ID="moderator" runat="server" Text="版主" /> <dn:Anchor ID="permit" runat="server" Text="许可证" /> <dn:Anchor ID="subject" runat="server" Text="主题分类" /> <dn:Anchor ID="restrict" runat="server" Text="限制" /></td></tr>
</ItemTemplate>
<FooterTemplate></table></FooterTemplate>
</asp:Repeater>
<asp:Button ID="reorder" runat="server" Text="保存排序" OnClick="ReOrder" />
</asp:Panel>
