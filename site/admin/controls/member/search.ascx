<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Search" %>
<%@ Register TagPrefix="dn" Namespace="DalroNia.Provider" Assembly="DalroNia.Provider" %>
<table id="query">
<tr><td>用户</td><td><input type="text" name="username" value="<%= Server.HtmlEncode(Username) %>" /> <input type="radio" name="uid" value="0"<%= CheckedUsername %> />按用户名 <input type="radio" name="uid" value="1"<%= CheckedUID %> />按编号</td></tr>
<tr><td>用户组</td><td><select name="groupid"><option value="">全部</option><%= GroupList %></select></td></tr>
<tr><td>IP</td><td><input type="text" name="ip" value="<%= Server.HtmlEncode(Ip) %>" /> 可用 * 通配</td></tr>
<tr><td>最后访问早于</td><td><input type="text" name="lasttime" value="<%= Server.HtmlEncode(LastTime) %>" /></td></tr>
<tr><td>积分</td><td><input type="text" name="creditmin" value="<%= Server.HtmlEncode(CreditMin) %>" /> 至 <input type="text" name="creditmax" value="<%= Server.HtmlEncode(CreditMax) %>" /></td></tr>
<tr><td>状态</td><td><input type="checkbox" name="locked" value="1"<%= Locked %> />锁定 <input type="checkbox" name="activated" value="1"<%= Activated %> />未激活 <input type="checkbox" name="approved" value="1"<%= Approved %> />未审核</td></tr>
</table>
<input type="button" value="搜索" onclick="var q='';for(var i=0,f=document.getElementById('query').getElementsByTagName('*');i<f.length;i++)if(f[i].name&&(f[i].type!='radio'&&f[i].type!='checkbox'||f[i].checked))q+='&'+f[i].name+'='+encodeURIComponent(f[i].value);location.href='member.aspx?action=search&status=search'+q;" />
<table>
<tr><th></th><th>用户名</th><th>性别</th><th>等级</th><th>状态</th><th>发帖</th><th>积分</th><th>最后 IP</th><th>最后访问</th><th>注册时间</th><th></th></tr>
<asp:Repeater ID="list" runat="server"><ItemTemplate>
<tr><td><dn:Span ID="box" runat="server" /></td><td><dn:Anchor ID="name" runat="server" /></td><td><dn:Span ID="sex" runat="server" /></td><td><dn:Span ID="level" runat="server" /></td><td><dn:Span ID="status" runat="server" /></td><td><dn:Span ID="post" runat="server" /></td><td><dn:Span ID="credit" runat="server" /></td><td><dn:Span ID="lastip" runat="server" /></td><td><dn:Span ID="lasttime" runat="server" /></td><td><dn:Span ID="jointime" runat="server" /></td><td><dn:Anchor ID="alter" runat="server" Text="编辑" /></td></tr>
</ItemTemplate></asp:Repeater>
<tr id="operaterow" runat="server"><td colspan="11"><select name="option"><option value="activate">激活选中的用户</option><option value="delete">删除选中的用户</option></select> <input type="submit" value="执行" /></td></tr>
</table>
<dn:Span ID="result" runat="server" />
<dn:Pager ID="pager" runat="server" />
